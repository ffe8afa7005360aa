/*
 * Lets the user maintain a list of dependency IDs. The list box starts with the strings passed in,
 * Add accepts only text that parses as a GUID, and Remove drops the selected entries. OK copies
 * the list box contents into Dependancies and sets DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmDependancies.xaml
    /// </summary>
    public partial class frmDependancies : Window
    {
        /// <summary>
        /// The passed list must not be null; its entries are shown as they are, without GUID
        /// validation.
        /// </summary>
        public frmDependancies(List<string> dependancies)
        {
            InitializeComponent();

            foreach (string dependancy in dependancies)
            {
                lstDependancies.Items.Add(dependancy);
            }
        }

        public List<string> Dependancies { get; set; }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Dependancies stays unset until OK is pressed, so callers should read it only after
            // DialogResult is true.
            Dependancies = new List<string>();
            foreach (string item in lstDependancies.Items)
            {
                Dependancies.Add(item);
            }
            this.DialogResult = true;
            this.Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Guid depGuid;
            bool isValidGuid = Guid.TryParse(txtPatchID.Text, out depGuid);

            if (isValidGuid)
            {
                // Stores the parsed GUID in its standard lowercase hyphenated form, so braces or
                // uppercase in the input are normalized; duplicates are not checked.
                lstDependancies.Items.Add(depGuid.ToString());
            }
            else
            {
                MessageBox.Show("The ID is not a valid GUID");
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Selected items are copied first because removing from Items while enumerating
            // SelectedItems would change the collection being enumerated.
            List<string> itemsToRemove = new List<string>();
            foreach (string removeItem in lstDependancies.SelectedItems)
            {
                itemsToRemove.Add(removeItem);
            }

            foreach (string itemToRemove in itemsToRemove)
            {
                lstDependancies.Items.Remove(itemToRemove);
            }
        }
    }
}
