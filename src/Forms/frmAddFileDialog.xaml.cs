using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MideVia.Classes.Objects;
using MideVia.Classes;
using Microsoft.Win32;
using System.Data.SqlServerCe;
using System.IO;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmAddFileDialog.xaml
    /// </summary>
    public partial class frmAddFileDialog : Window
    {
        /// <summary>
        /// Loads a blank template of the dialog
        /// </summary>
        public frmAddFileDialog()
        {
            InitializeComponent();
            PopulateBitness();
            PopulateActionType();
        }

        /// <summary>
        /// Loads a pre-poulated template of the dialog for editing
        /// </summary>
        /// <param name="file"></param>
        public frmAddFileDialog(PatchFile file)
        {
            // Both dropdowns must be populated before the constructor selects the saved bitness
            // and action.
            InitializeComponent();
            PopulateBitness();
            PopulateActionType();

            //Populate the dialog box with the given data
            File = file;

            //Populate the dialog with the object data
            txtSourceFile.Text = file.Source;

            //Populate the list box with the destinations
            foreach (string item in file.Destinations)
            {
                lsbDestinations.Items.Add(item);
            }

            //Select the bitness
            cmbBitness.SelectedValue = ((int)file.BitnessDependancy).ToString();

            //Select the action type
            cmbActionType.SelectedValue = ((int)file.Action).ToString();

            txtFileVersion.Text = file.FileVersion;
            txtAssemblyVersion.Text = file.AssemblyVersion;
            txtNewName.Text = file.NewName;

            //Check the is common folder (don't use file.IsCommonFolder because I'm testing the Common folder dropdown instead)
            chkIsCommonFolder.IsChecked = file.IsCommonDLL;

            //Populate the delete fields
            txtDeleteFilter.Text = file.DeleteFilter;
            txtDeleteExclusionFilter.Text = file.ExceptionFilter;
            chkIsDeleteRecursive.IsChecked = file.IsDeleteRecursive;

            //Signing
            chkSignFile.IsChecked = file.IsSigned;
        }

        /// <summary>
        /// Handles the click event for Ok on the dialog box
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            //Create a new Patch file for return
            File = new PatchFile();
            // File is replaced by a new PatchFile, so the object given to the edit constructor is
            // left unchanged; callers read the result from File.
            File.Source = txtSourceFile.Text;
            File.NewName = txtNewName.Text;
            
            //Populate the destinations
            foreach (var item in lsbDestinations.Items)
            {
                File.Destinations.Add(item.ToString());
            }

            //If we don't have any destinations, add the default one
            if (File.Destinations.Count() == 0)
            {
                // With no destinations, the fallback is a wildcard entry, e.g. source
                // "C:\build\a.dll" gives "*\a.dll". btnAddDestination_Click recognises and clears
                // entries of this "*\" form.
                File.Destinations.Add(string.Format("*\\{0}", Path.GetFileName(File.Source)));
            }

            //Action type
            File.Action = (PatchFileAction)Convert.ToInt32(cmbActionType.SelectedValue);

            //Bitness
            File.BitnessDependancy = (Bitness)Convert.ToInt32(cmbBitness.SelectedValue);
            File.AssemblyVersion = txtAssemblyVersion.Text;
            File.FileVersion = txtFileVersion.Text;
            // IsChecked.Value throws if a check box is ever indeterminate, so these check boxes
            // must stay two-state.
            File.IsCommonDLL = chkIsCommonFolder.IsChecked.Value;
            File.NewName = txtNewName.Text;
            File.DeleteFilter = txtDeleteFilter.Text;
            File.ExceptionFilter = txtDeleteExclusionFilter.Text;
            File.IsDeleteRecursive = chkIsDeleteRecursive.IsChecked.Value;

            //For wildcard deletes, we use the DeleteFilter property as the Source for simplicity elsewhere
            if (File.Action == PatchFileAction.FilesInFolderDelete || File.Action == PatchFileAction.FoldersInFolderDelete)
            {
                // This must run after DeleteFilter is assigned, because wildcard deletes store the
                // filter as the Source and replace the chosen source file.
                File.Source = File.DeleteFilter;
            }

            //Signing
            File.IsSigned = chkSignFile.IsChecked.Value;

            //Close with success
            this.DialogResult = true;
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            this.Close();
        }

        /// <summary>
        /// Handles the click event for Cancel on the dialog box
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //Close without success
            this.DialogResult = false;
            this.Close();
        }



        /// <summary>
        /// Handles the click event for the Browse source button
        /// </summary>
        private void btnBrowseSource_Click(object sender, RoutedEventArgs e)
        {
            //Create a file chooser and choose the source file
            OpenFileDialog fd = new OpenFileDialog();
            // ShowDialog returns a nullable bool, so only an explicit true updates the text;
            // cancelling keeps the old source.
            if (fd.ShowDialog() == true)
            { 
                //Add the text to the textbox
                txtSourceFile.Text = fd.FileName;
            }
        }


        /// <summary>
        /// Handles the click event for the Add destination button
        /// </summary>
        private void btnAddDestination_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Get the action type
                PatchFileAction action = (PatchFileAction)Convert.ToInt32(cmbActionType.SelectedValue);

                //Prep file name
                string fileName = string.Empty;

                //Do nothing if we are doing a wildcard file delete
                if (action != PatchFileAction.FilesInFolderDelete && action != PatchFileAction.FoldersInFolderDelete)
                {
                    //Don't do anything if there is no source selected first
                    if (string.IsNullOrWhiteSpace(txtSourceFile.Text))
                    {
                        MessageBox.Show("Please add the file source first!", "Empty source", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    //Clip the file name from the source file and combine it with the destination so we get a full path
                    fileName = new FileInfo(txtSourceFile.Text).Name;
                }

                // For wildcard deletes fileName is empty, and combining with an empty string
                // leaves the destination as typed. Otherwise "wwwconf\bin" with "a.dll" gives
                // "wwwconf\bin\a.dll".
                string destination = Path.Combine(txtDestination.Text, fileName);
                // Wildcard destinations may only come from the OK handler's default, never from
                // manual input.
                if (destination.StartsWith("*"))
                {
                    MessageBox.Show("The destination cannot be configured with a wild card manually!\n\r\n\rTo replace every file in the build, remove every destination.", "Invalid Wildcard", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //Clear out the list box if it holds a wildcard
                bool hasWildCard = false;
                // A "*\" entry means the file goes everywhere, so the first concrete destination
                // replaces it rather than being added next to it.
                foreach (string entry in lsbDestinations.Items)
                {
                    if (entry.StartsWith(@"*\"))
                    {
                        hasWildCard = true;
                    }
                }

                if (hasWildCard)
                {
                    lsbDestinations.Items.Clear();
                }

                if (action != PatchFileAction.FilesInFolderDelete && action != PatchFileAction.FoldersInFolderDelete)
                {
                    //Add it to the list box
                    lsbDestinations.Items.Add(destination);
                }
                else
                {
                    //Add directly if delete
                    lsbDestinations.Items.Add(txtDestination.Text);
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as invalid path characters reaching Path.Combine or
                // FileInfo, is shown to the user instead of escaping the handler.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Handles the click event for the button to remove a destination
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            //Get the selected item in the list box and remove it
            lsbDestinations.Items.Remove(lsbDestinations.SelectedItem);
        }

        /// <summary>
        /// Handles the event to set suggestions for the destinations
        /// </summary>
        private void txtDestination_Populating(object sender, PopulatingEventArgs e)
        {
            //Create a new entry of possible destinations
            List<string> possibilities = new List<string>();
            possibilities.Add("Antispam");
            possibilities.Add(@"Antispam\Data");
            possibilities.Add(@"Antispam\MiddleLayer");
            possibilities.Add(@"EmailSecurity");
            possibilities.Add(@"EmailSecurity\Data");
            possibilities.Add(@"EmailSecurity\MiddleLayer");
            possibilities.Add(@"MiddleLayer");
            possibilities.Add(@"Data");
            possibilities.Add(@"wwwconf");
            possibilities.Add(@"wwwconf\bin");
            possibilities.Add(@"wwwconf\pages");
            possibilities.Add(@"wwwservices\bin");

            txtDestination.ItemsSource = possibilities;
            txtDestination.PopulateComplete();
        }

        /// <summary>
        /// Disabling the list does not clear it; its entries are still saved by the OK handler.
        /// </summary>
        private void chkIsCommonFolder_Checked(object sender, RoutedEventArgs e)
        {
            //Disable destinations if this is a common folder
            this.lsbDestinations.IsEnabled = !chkIsCommonFolder.IsChecked.Value;
        }

        private void cmbActionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Fetch the dropdown selected value
            PatchFileAction newSelectedValue = (PatchFileAction)Int32.Parse(((KeyValuePair<string, string>)e.AddedItems[0]).Value);

            //Select the grid to be shown for the action
            switch (newSelectedValue)
            {
                //File related
                case PatchFileAction.FileCreateOrUpdate:
                case PatchFileAction.FileUpdateOnly:

                    grdNewName.Visibility = Visibility.Collapsed;
                    grdVersions.Visibility = Visibility.Visible;
                    grdDeletePattern.Visibility = Visibility.Collapsed;
                    grdSource.Visibility = Visibility.Visible;
                    btnBrowseSource.Visibility = Visibility.Visible;

                    break;
                case PatchFileAction.FolderRename:
                    grdNewName.Visibility = Visibility.Visible;
                    grdVersions.Visibility = Visibility.Collapsed;
                    grdDeletePattern.Visibility = Visibility.Collapsed;
                    grdSource.Visibility = Visibility.Visible;
                    btnBrowseSource.Visibility = Visibility.Collapsed;
                    break;
                case PatchFileAction.FileRename:

                    grdNewName.Visibility = Visibility.Visible;
                    grdVersions.Visibility = Visibility.Visible;
                    grdDeletePattern.Visibility = Visibility.Collapsed;
                    grdSource.Visibility = Visibility.Visible;
                    btnBrowseSource.Visibility = Visibility.Collapsed;
                    break;
                case PatchFileAction.FolderCreate:
                case PatchFileAction.FolderDelete:

                    grdNewName.Visibility = Visibility.Collapsed;
                    grdVersions.Visibility = Visibility.Collapsed;
                    grdDeletePattern.Visibility = Visibility.Collapsed;
                    grdSource.Visibility = Visibility.Visible;
                    btnBrowseSource.Visibility = Visibility.Collapsed;

                    break;
                case PatchFileAction.FileDelete:

                    grdNewName.Visibility = Visibility.Collapsed;
                    grdVersions.Visibility = Visibility.Visible;
                    grdDeletePattern.Visibility = Visibility.Collapsed;
                    grdSource.Visibility = Visibility.Visible;
                    btnBrowseSource.Visibility = Visibility.Collapsed; 

                    break;
                case PatchFileAction.FilesInFolderDelete:

                    grdNewName.Visibility = Visibility.Collapsed;
                    grdVersions.Visibility = Visibility.Collapsed;
                    grdDeletePattern.Visibility = Visibility.Visible;
                    grdSource.Visibility = Visibility.Collapsed;
                    break;
                case PatchFileAction.FoldersInFolderDelete:

                    grdNewName.Visibility = Visibility.Collapsed;
                    grdVersions.Visibility = Visibility.Collapsed;
                    grdDeletePattern.Visibility = Visibility.Visible;
                    grdSource.Visibility = Visibility.Collapsed;
                    break;
                // Any other value leaves the panels as they were.
                default:
                    break;
            }
        }

        /// <summary>
        /// Get ot the XAML populated object
        /// </summary>
        public PatchFile File { get; set; }

        /// <summary>
        /// Populate the bitness dropdown
        /// </summary>
        private void PopulateBitness()
        {
            //Create datasources for drops down
            List<KeyValuePair<string, string>> bitnessList = new List<KeyValuePair<string, string>>();
            // The Value strings are cast to Bitness in the OK handler, so they must match that
            // enum's numbers.
            bitnessList.Add(new KeyValuePair<string, string>("Any", "0"));
            bitnessList.Add(new KeyValuePair<string, string>("x32", "1"));
            bitnessList.Add(new KeyValuePair<string, string>("x64", "2"));

            //Populate the combobox
            cmbBitness.ItemsSource = null;
            // Key is the label shown, while Value is what SelectedValue reads and sets.
            cmbBitness.DisplayMemberPath = "Key";
            cmbBitness.SelectedValuePath = "Value";
            cmbBitness.ItemsSource = bitnessList;
            // "Any" is the default bitness.
            cmbBitness.SelectedIndex = 0;
        }

        /// <summary>
        /// Populate action type dropdown
        /// </summary>
        private void PopulateActionType()
        {
            //Create datasources for drops down
            List<KeyValuePair<string, string>> actionTypeList = new List<KeyValuePair<string, string>>();
            actionTypeList.Add(new KeyValuePair<string, string>("Create or update file", "0"));
            actionTypeList.Add(new KeyValuePair<string, string>("Update file only", "1"));
            actionTypeList.Add(new KeyValuePair<string, string>("Rename file", "2"));
            actionTypeList.Add(new KeyValuePair<string, string>("Delete file", "3"));
            actionTypeList.Add(new KeyValuePair<string, string>("Create Folder", "4"));
            actionTypeList.Add(new KeyValuePair<string, string>("Rename folder", "5"));
            actionTypeList.Add(new KeyValuePair<string, string>("Delete folder", "6"));
            actionTypeList.Add(new KeyValuePair<string, string>("Delete files within folder", "7"));
            actionTypeList.Add(new KeyValuePair<string, string>("Delete folders within folder", "8"));

            //Populate the combobox data soures
            cmbActionType.ItemsSource = null;
            cmbActionType.DisplayMemberPath = "Key";
            cmbActionType.SelectedValuePath = "Value";
            cmbActionType.ItemsSource = actionTypeList;
            // Setting SelectedIndex raises SelectionChanged, so a blank dialog starts with the
            // panels for "Create or update file".
            cmbActionType.SelectedIndex = 0;
        }
    }
}
