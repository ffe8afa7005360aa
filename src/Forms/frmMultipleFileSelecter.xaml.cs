using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MideVia.Classes;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmMultipleFileSelecter.xaml
    /// </summary>
    public partial class frmMultipleFileSelecter : Window
    {
        public frmMultipleFileSelecter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new list is built from the list box on every read, so changes to it never reach the
        /// dialog. It returns the current contents even after Cancel.
        /// </summary>
        public List<string> Files
        {
            get
            {
                List<string> filesInListBox = new List<string>();
                foreach (string file in lstFiles.Items)
                {
                    filesInListBox.Add(file);
                }
                return filesInListBox;
            }
        }
        
        /// <summary>
        /// The list must not be null. Its entries are added without the duplicate check that
        /// btnAdd_Click applies.
        /// </summary>
        public frmMultipleFileSelecter(List<string> files)
        {
            InitializeComponent();
            foreach (string file in files)
            {
                lstFiles.Items.Add(file);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Multiselect = true;
            bool? result = ofd.ShowDialog();

            if (result == true)
            {
                string[] selectedFiles = ofd.FileNames;
                foreach (string file in selectedFiles)
                {
                    bool alreadyAdded = false;
                    foreach (string fileInListBox in lstFiles.Items)
                    {
                        // Paths are compared case-insensitively, so one file picked with different
                        // casing is added once. Each file is checked against items added earlier
                        // in the same loop too.
                        if (file.ToLowerInvariant() == fileInListBox.ToLowerInvariant())
                        {
                            alreadyAdded = true;
                            break;
                        }
                        
                    }
                    if (!alreadyAdded)
                    {
                        lstFiles.Items.Add(file);
                    }
                }
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            List<string> selectedItems = new List<string>();
            // The selection is copied first, because removing items while enumerating
            // SelectedItems would change that collection mid-loop.
            foreach (string item in lstFiles.SelectedItems)
            {
                selectedItems.Add(item);
            }

            foreach (string item in selectedItems)
            {
                lstFiles.Items.Remove(item);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is copied here. Callers read Files after the dialog closes.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
