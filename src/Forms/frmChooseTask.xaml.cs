/*
 * Lists the given tasks so the user can pick one. On OK, it opens the conditional-plugins view for
 * the picked task and writes back that task's edited plugins when the view is accepted. The
 * constructor copies the caller's list into Tasks, so adding or removing items here leaves the
 * caller's list alone, but edits to a task's plugins change the shared Task object itself.
 */
using MideVia.Classes.Objects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmChooseTask.xaml
    /// </summary>
    public partial class frmChooseTask : Window
    {
        public ObservableCollection<Task> Tasks { get; set; }

        public frmChooseTask(List<Task> tasks)
        {
            InitializeComponent();
            Tasks = new ObservableCollection<Task>(tasks);
            Bind();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            // Show conditional plugins view
            if (lsbTasks.SelectedItem != null)
            {
                // With no selection, OK just closes with a true result and opens nothing.
                Task task = (Task)lsbTasks.SelectedItem;
                frmViewConditionalPlugins form = new frmViewConditionalPlugins(task.ConditionalPlugins);
                if (form.ShowDialog().Value)
                {
                    task.ConditionalPlugins = form.ConditionalPlugins;
                }
            }


            this.Close();
        }

        private void Bind()
        {
            lsbTasks.ItemsSource = null;
            lsbTasks.ItemsSource = this.Tasks;
            lsbTasks.DisplayMemberPath = "ReadableDetail";
        }
    }
}
