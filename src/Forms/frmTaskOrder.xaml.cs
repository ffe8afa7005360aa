/*
 * Lets the user reorder a patch's tasks by dragging list items. The constructor copies patch.Tasks
 * into the observable Tasks collection, binds the list box to it and attaches drag-and-drop
 * handlers through an item container style. Each drop moves one task within Tasks, and the bound
 * list shows the change directly. OK renumbers every task's Priority from 0 in list order and then
 * writes the new order back to Patch.Tasks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MideVia.Classes.Objects;
using System.Collections.ObjectModel;
using System.Linq;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmTaskOrder.xaml
    /// </summary>
    public partial class frmTaskOrder : Window
    {
        public Patch Patch { get; set; }
        public ObservableCollection<Task> Tasks { get; set; }

        public frmTaskOrder(Patch patch)
        {
            InitializeComponent();

            Patch = patch;
            // A new collection over the same Task objects, so reordering it leaves the order in
            // patch.Tasks alone until OK, though Priority values are set on the shared objects.
            Tasks = new ObservableCollection<Task>(patch.Tasks);
            Bind();

            //Drag n Drop List items
            Style itemContainerStyle = new Style(typeof(ListBoxItem));
            // Applied through the style, every generated ListBoxItem accepts drops and raises both
            // handlers, so sender in each handler is the item itself.
            itemContainerStyle.Setters.Add(new Setter(ListBoxItem.AllowDropProperty, true));
            itemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(lsbTaskOrder_PreviewMouseLeftButtonDown)));
            itemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.DropEvent, new DragEventHandler(lsbTaskOrder_Drop)));
            lsbTaskOrder.ItemContainerStyle = itemContainerStyle;
        }

        private void lsbTaskOrder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                ListBoxItem draggedItem = sender as ListBoxItem;
                // DoDragDrop returns only once the drag ends, so the selection below happens after
                // the drop. The item's DataContext, its Task, is the dragged payload.
                DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, DragDropEffects.Move);
                draggedItem.IsSelected = true;
            }
        }

        private void lsbTaskOrder_Drop(object sender, DragEventArgs e)
        {
            // The payload is the Task object itself, so the first reported format reads it back.
            string format = e.Data.GetFormats()[0];
            Task droppedData = e.Data.GetData(format) as Task;
            Task target = ((ListBoxItem)(sender)).DataContext as Task;

            int removedIdx = lsbTaskOrder.Items.IndexOf(droppedData);
            int targetIdx = lsbTaskOrder.Items.IndexOf(target);

            // Example, moving down: drag A (0) onto C (2) in [A,B,C,D]. Insert at 3 gives
            // [A,B,C,A,D], and removing at 0 gives [B,C,A,D].
            if (removedIdx < targetIdx)
            {
                Tasks.Insert(targetIdx + 1, droppedData);
                Tasks.RemoveAt(removedIdx);
            }
            else
            {
                // The insert at targetIdx pushes the original one slot right. Example: drag D (3)
                // onto B (1), insert gives [A,D,B,C,D], remove at 4 gives [A,D,B,C]. Dropping an
                // item on itself inserts and removes it in place.
                int remIdx = removedIdx + 1;
                // Checked before the insert, which grows Count by one, so remIdx <= Count is a
                // valid index afterwards.
                if (Tasks.Count + 1 > remIdx)
                {
                    Tasks.Insert(targetIdx, droppedData);
                    Tasks.RemoveAt(remIdx);
                }
            }
            // In both branches the moved task ends at targetIdx.
            lsbTaskOrder.SelectedIndex = targetIdx;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // Renumbered before copying, so priorities match the final order.
            ReOrderPriorities();
            Patch.Tasks = Tasks.ToList<Task>();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
        /// <summary>
        /// Bind the lsbTaskOrder with the data
        /// </summary>
        private void Bind()
        {
            ReOrderPriorities();
            // Clearing the source first makes the list rebuild from Tasks.
            lsbTaskOrder.ItemsSource = null;
            lsbTaskOrder.ItemsSource = this.Tasks;
            lsbTaskOrder.DisplayMemberPath = "ReadableDetail";
        }

        private void ReOrderPriorities()
        {
            int count = 0;
            foreach (Task task in Tasks)
            {
                task.Priority = count;
                count++;
            }
        }
    }
}
