/*
 * Shows conditional plugins in a grid and lets the user add, edit and remove them. The constructor
 * keeps the caller's List itself, so every change lands in that list. Add and double-click open
 * frmConditionalPlugins, and a confirmed result is appended or swapped in. Each change calls Bind
 * to rebuild the grid's source, and OK only sets DialogResult.
 */
using System.Windows;
using System.Windows.Input;
using MideVia.Classes.Objects;
using System.Collections.Generic;
using System.ComponentModel;
namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmViewConditionalPlugins.xaml
    /// </summary>
    public partial class frmViewConditionalPlugins : Window
    {
        public List<ConditionalPlugin> ConditionalPlugins { get; set; }
        public frmViewConditionalPlugins(List<ConditionalPlugin> conditionalPlugins)
        {
            InitializeComponent();
            ConditionalPlugins = conditionalPlugins;
            Bind();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new frmConditionalPlugins();
            var results = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; the plugin is added only on a true result with a
            // non-null plugin.
            if (results != null && results.Value && dlg.ConditionalPlugin != null)
            {
                ConditionalPlugins.Add(dlg.ConditionalPlugin);
                Bind();
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            foreach (ConditionalPlugin item in grdFiles.SelectedItems)
            {
                ConditionalPlugins.Remove(item);
            }
            Bind();
        }

        private void Bind()
        {
            grdFiles.ItemsSource = null;
            // The grid gets a new BindingList over ConditionalPlugins after the source is cleared,
            // so it reflects the current list contents.
            grdFiles.ItemsSource = new BindingList<ConditionalPlugin>(ConditionalPlugins);
        }

        private void grdFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (grdFiles.SelectedItems.Count > 0)
            {
                // Only the first selected row is edited when several are selected.
                var plugin = (ConditionalPlugin)grdFiles.SelectedItems[0];
                var dlg = new frmConditionalPlugins(plugin);
                var result = dlg.ShowDialog();
                if (result != null && result.Value)
                {
                    // The edited plugin replaces the original at the same index, keeping list
                    // order.
                    ConditionalPlugins[ConditionalPlugins.IndexOf(plugin)] = dlg.ConditionalPlugin;
                }
                // Rebinds even when the edit dialog was cancelled.
                Bind();
            }
        }
    }
}
