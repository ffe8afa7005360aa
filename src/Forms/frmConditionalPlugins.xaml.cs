/*
 * Edits the shared Common.ConditionalPlugins collection and lets the user pick one of its plugins
 * as the dialog result. PopulatePlugins fills cmbCondition with a "New" entry of ID 0, then each
 * plugin's display text and ID. Choosing an entry loads its fields into the editor, or clears them
 * for "New". Add and Update write the editor fields into a new or existing plugin, and Delete
 * removes the chosen one; each then rebuilds the combo box, which selects "New" again. Browsed
 * DLLs and references are copied into the working directory and stored by file name only.
 */
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmConditionalPlugins.xaml
    /// </summary>
    public partial class frmConditionalPlugins : Window
    {
        /// <summary>
        /// Holds the plugin returned to the caller; only btnOK_Click replaces it, with the entry
        /// from Common.ConditionalPlugins whose ID was chosen.
        /// </summary>
        public ConditionalPlugin ConditionalPlugin { get; set; }

        /// <summary>
        /// The references of the plugin chosen in cmbCondition, given to it by Add or Update.
        /// </summary>
        private List<string> referenceList = new List<string>();

        public frmConditionalPlugins()
        {
            InitializeComponent();
            ConditionalPlugin = new ConditionalPlugin();
            PopulatePlugins();
            PopulateExpectedResults();
        }

        public frmConditionalPlugins(ConditionalPlugin plugin)
        {
            InitializeComponent();
            ConditionalPlugin = plugin;
            PopulatePlugins();
            PopulateExpectedResults();
            // Runs after both combo boxes are filled, so rebuilding the item source cannot reset
            // this selection and the selection handler can match ExpectedResult in cmbResult; the
            // ID must exist in Common.ConditionalPlugins for First to find it.
            cmbCondition.SelectedValue = plugin.ID;
        }

        private void cmbCondition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                KeyValuePair<string, int> selectedItem = (KeyValuePair<string, int>)e.AddedItems[0];
                // ID 0 is the "New" entry that PopulatePlugins always puts first, so it resets the
                // editor and disables Delete.
                if (selectedItem.Value == 0)
                {
                    // Selected "New";
                    txtPlugin.Text = string.Empty;
                    txtParameters.Text = string.Empty;
                    cmbResult.SelectedIndex = 0;
                    referenceList = new List<string>();
                    btnAdd.Content = "Add";
                    btnDelete.IsEnabled = false;
                }
                else
                {
                    ConditionalPlugin plugin = Common.ConditionalPlugins.Where(conditionalPlugin => conditionalPlugin.ID == selectedItem.Value).First();
                    txtPlugin.Text = plugin.FilePath;
                    txtParameters.Text = plugin.Paramaters;
                    cmbResult.SelectedValue = plugin.ExpectedResult;
                    // Taking a copy means edits made through btnReferences_Click reach the stored
                    // plugin only when Add or Update assigns them.
                    referenceList = new List<string>(plugin.ReferenceList);
                    btnAdd.Content = "Update";
                    btnDelete.IsEnabled = true;
                }
            }
        }

        private void btnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "DLLs (.dll)|*.dll";
            ofd.Multiselect = false;

            if (ofd.ShowDialog() == true)
            {
                string filePath = Path.GetFileName(ofd.FileName);
                // A bare file name resolves against the current working directory, so the copy
                // runs only when the chosen DLL lives elsewhere. For example, picking
                // C:\libs\a.dll while running in C:\app copies it to C:\app\a.dll, overwriting any
                // file of that name, and stores "a.dll".
                if (!string.Equals(Path.GetFullPath(ofd.FileName), Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(ofd.FileName, filePath, true);
                }
                txtPlugin.Text = filePath;
            }
        }

        private void btnReferences_Click(object sender, RoutedEventArgs e)
        {
            frmMultipleFileSelecter formMultipleFileSelecter = new frmMultipleFileSelecter(referenceList);
            if (formMultipleFileSelecter.ShowDialog().Value)
            {
                // The accepted selection replaces the previous references entirely; each file is
                // copied into the working directory the same way as in btnBrowseFile_Click and
                // kept by file name.
                referenceList.Clear();

                foreach (string filePath in formMultipleFileSelecter.Files)
                {
                    if (!string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(Path.GetFileName(filePath)), StringComparison.OrdinalIgnoreCase)) // Change Directory
                    {
                        File.Copy(filePath, Path.GetFileName(filePath), true);
                    }
                    referenceList.Add(Path.GetFileName(filePath));
                }
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;

            ConditionalPlugin plugin = new ConditionalPlugin();
            // The caption set by the selection handler picks the mode: "Update" edits the stored
            // plugin in place, and "Add" appends the new object.
            if (button.Content == "Update")
            {
                int pluginID = (int)cmbCondition.SelectedValue;
                plugin = Common.ConditionalPlugins.Where(conditionalPlugin => conditionalPlugin.ID == pluginID).First();
            }

            plugin.ExpectedResult = (bool)cmbResult.SelectedValue;
            plugin.FilePath = txtPlugin.Text;
            plugin.Paramaters = txtParameters.Text;
            // The plugin takes this same list instance, not a copy.
            plugin.ReferenceList = referenceList;
            if (button.Content == "Add")
            {
                Common.ConditionalPlugins.Add(plugin);
            }

            // Rebuilding selects "New" again, which clears the editor.
            PopulatePlugins();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The "New" entry has no plugin behind it, so OK is refused until a stored plugin is
            // chosen.
            if ((int)cmbCondition.SelectedValue == 0)
            {
                MessageBox.Show("Please choose a plugin!");
                return;
            }
            this.ConditionalPlugin = Common.ConditionalPlugins.Where(conditionalPlugin => conditionalPlugin.ID == (int)cmbCondition.SelectedValue).First();
            this.DialogResult = true;
            this.Close();
        }

        private void PopulatePlugins()
        {
            List<KeyValuePair<string, int>> conditionalPlugins = new List<KeyValuePair<string, int>>();
            conditionalPlugins.Add(new KeyValuePair<string, int>("New", 0));

            foreach (ConditionalPlugin conditionalPlugin in Common.ConditionalPlugins)
            {
                conditionalPlugins.Add(new KeyValuePair<string, int>(conditionalPlugin.ToString(), conditionalPlugin.ID));
            }

            // Clearing ItemsSource first lets both paths be set before the new list is bound; Key
            // is shown, and Value, the plugin ID, becomes SelectedValue.
            this.cmbCondition.ItemsSource = null;
            this.cmbCondition.DisplayMemberPath = "Key";
            this.cmbCondition.SelectedValuePath = "Value";
            this.cmbCondition.ItemsSource = conditionalPlugins;
            this.cmbCondition.SelectedIndex = 0;
        }

        private void PopulateExpectedResults()
        {
            List<KeyValuePair<string, bool>> expectedResults = new List<KeyValuePair<string, bool>>();
            expectedResults.Add(new KeyValuePair<string, bool>("True", true));
            expectedResults.Add(new KeyValuePair<string, bool>("False", false));

            this.cmbResult.ItemsSource = null;
            this.cmbResult.DisplayMemberPath = "Key";
            this.cmbResult.SelectedValuePath = "Value";
            // The values are bools, so the SelectedValue cast in btnAdd_Click matches
            // ExpectedResult.
            this.cmbResult.ItemsSource = expectedResults;
            this.cmbResult.SelectedIndex = 0;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selection handler disables Delete whenever "New" is selected, so this ID refers
            // to a stored plugin.
            int pluginID = (int)this.cmbCondition.SelectedValue;
            ConditionalPlugin plugin = Common.ConditionalPlugins.Where(conditionalPlugin => conditionalPlugin.ID == pluginID).First();
            Common.ConditionalPlugins.Remove(plugin);
            PopulatePlugins();
        }
    }
}
