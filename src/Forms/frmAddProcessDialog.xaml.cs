/*
 * Creates or edits a ProcessCall that describes something to run, with an optional rollback
 * counterpart: an executable, a command line or a plugin, plus parameters, bitness, wait behaviour
 * and reference files. The parameterless constructor starts from a new ProcessCall. The edit
 * constructor keeps the caller's object, and btnOK_Click writes the control values straight into
 * it, so Cancel leaves that object untouched. The type combo drives which panels show through
 * cmbType_SelectionChanged, and the in-installation check boxes switch between typing a
 * root-relative path and browsing for a file. Browsing and reference selection copy the chosen
 * files into the current working directory and store only their bare names.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using MideVia.Classes;
using MideVia.Classes.Objects;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmAddProcessDialog.xaml
    /// </summary>
    public partial class frmAddProcessDialog : Window
    {
        public frmAddProcessDialog()
        {
            InitializeComponent();

            PopulateBitness();
            PopulateType();

            ProcessCall = new ProcessCall();
        }

        /// <summary>
        /// Order matters here: the type is selected and its handler run before IsFileInInstallation
        /// is applied, because the handler resets that box to a per-type default that the stored
        /// value must overwrite. The handler is called directly because selecting type "1", which
        /// is already selected by PopulateType, raises no change event.
        /// </summary>
        public frmAddProcessDialog(ProcessCall process)
        {
            InitializeComponent();

            PopulateBitness();
            PopulateType();

            txtProcess.Text = process.FilePath;
            txtRollbackProcess.Text = process.RollbackFilePath;
            txtParameters.Text = process.Paramaters;
            txtRollbackParameters.Text = process.RollbackParamaters;
            chkWaitForTermination.IsChecked = process.IsWaitForProcessTermination;
            chkIsRollbackFileInInstallation.IsChecked = process.IsRollbackFileInInstallation;
            // Enum values are turned into the string codes used as SelectedValue, so a Bitness
            // whose numeric value is 2 selects the "x64" item.
            cmbBitness.SelectedValue = ((int)process.BitnessDependancy).ToString();
            cmbType.SelectedValue = ((int)process.Type).ToString();
            cmbType_SelectionChanged(null, null);
            chkIsFileInInstallation.IsChecked = process.IsFileInInstallation;

            ProcessCall = process;
        }

        public ProcessCall ProcessCall { get; set; }

        /// <summary>
        /// The references chosen so far, given to ProcessCall by OK only.
        /// </summary>
        private List<string> referenceList, rollbackReferenceList;

        /// <summary>
        /// No fields are validated. Every control value is copied into ProcessCall, with the combo
        /// codes parsed back to integers and cast to the enums.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ProcessCall.FilePath = txtProcess.Text;
            ProcessCall.RollbackFilePath = txtRollbackProcess.Text;
            ProcessCall.Paramaters = txtParameters.Text;
            ProcessCall.RollbackParamaters = txtRollbackParameters.Text;
            ProcessCall.IsWaitForProcessTermination = chkWaitForTermination.IsChecked.Value;
            ProcessCall.BitnessDependancy = (Bitness)Convert.ToInt32(cmbBitness.SelectedValue);
            ProcessCall.Type = (ProcessCallType)Convert.ToInt32(cmbType.SelectedValue);
            ProcessCall.IsFileInInstallation = chkIsFileInInstallation.IsChecked.Value;
            ProcessCall.IsRollbackFileInInstallation = chkIsRollbackFileInInstallation.IsChecked.Value;
            // A null pending list means the matching references dialog was never confirmed, so the
            // list already on ProcessCall is kept.
            ProcessCall.ReferenceList = referenceList ?? ProcessCall.ReferenceList;
            ProcessCall.RollbackReferenceList = rollbackReferenceList ?? ProcessCall.RollbackReferenceList;

            // The rollback path panel is hidden for plugins, so the rollback path and its
            // in-installation flag are copied from the main ones.
            if (ProcessCall.Type == ProcessCallType.Plugin)
            {
                ProcessCall.RollbackFilePath = ProcessCall.FilePath;
                ProcessCall.IsRollbackFileInInstallation = ProcessCall.IsFileInInstallation;
            }

            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Same fixed folder suggestions as the permission dialog's path box, supplied each time
        /// the process box asks.
        /// </summary>
        private void txtProcess_Populating(object sender, PopulatingEventArgs e)
        {
            List<string> lstPaths = new List<string>();
            lstPaths.Add(@"Antispam");
            lstPaths.Add(@"Antispam\Data");
            lstPaths.Add(@"Antispam\MiddleLayer");
            lstPaths.Add(@"EmailSecurity");
            lstPaths.Add(@"EmailSecurity\Data");
            lstPaths.Add(@"EmailSecurity\MiddleLayer");
            lstPaths.Add(@"MiddleLayer");
            lstPaths.Add(@"Data");
            lstPaths.Add(@"wwwconf");
            lstPaths.Add(@"wwwconf\bin");
            lstPaths.Add(@"wwwconf\pages");
            lstPaths.Add(@"wwwservices\bin");

            txtProcess.ItemsSource = lstPaths;
            txtProcess.PopulateComplete();
        }

        /// <summary>
        /// Also called from the edit constructor with null arguments, which the body does not use.
        /// It needs cmbType to have a selection, which PopulateType provides by selecting index 0.
        /// Each type sets its own default for chkIsFileInInstallation, which runs the Checked or
        /// Unchecked handler when the value changes.
        /// </summary>
        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cmbType.SelectedValue.ToString())
            {
                case "1": //Execute File
                    grdProcess.Visibility = Visibility.Visible;
                    grdRollbackName.Visibility = Visibility.Visible;
                    chkIsFileInInstallation.IsChecked = true;
                    lblParameters.Content = "Parameters ([ROOT] tag for the product root):";
                    lblRollbackParameters.Content = "Rollback Parameters ([ROOT] tag for the product root):";
                    grdRollbackName.Visibility = Visibility.Visible;
                    grdWaitForTermination.Visibility = Visibility.Visible;
                    break;
                case "2": //Execute Command Line
                    grdProcess.Visibility = Visibility.Collapsed;
                    grdRollbackName.Visibility = Visibility.Collapsed;
                    chkIsFileInInstallation.IsChecked = true;
                    lblParameters.Content = "Command ([ROOT] tag for the product root):";
                    lblRollbackParameters.Content = "Rollback Command ([ROOT] tag for the product root):";
                    grdWaitForTermination.Visibility = Visibility.Visible;
                    break;
                case "3": //Plugin Execution
                    grdProcess.Visibility = Visibility.Visible;
                    grdRollbackName.Visibility = Visibility.Collapsed;
                    chkIsFileInInstallation.IsChecked = false;
                    lblParameters.Content = "Parameters ([ROOT] tag for the product root):";
                    lblRollbackParameters.Content = "Rollback Parameters ([ROOT] tag for the product root):";
                    grdWaitForTermination.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// With the file inside the installation, the path is typed relative to the product root.
        /// The box is therefore enabled and widened to 267, while the browse and references buttons
        /// are hidden.
        /// </summary>
        private void chkIsFileInInstallation_Checked(object sender, RoutedEventArgs e)
        {
            lblProcessPath.Content = "Process Path (Do not include root folder):";
            txtProcess.Width = 267;
            txtProcess.IsEnabled = true;
            btnReferences.Visibility = btnBrowseFile.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// For a file outside the installation, the box is disabled and narrowed to 185. The path
        /// can then only come from btnBrowseFile_Click, which also copies the file into place.
        /// </summary>
        private void chkIsFileInInstallation_Unchecked(object sender, RoutedEventArgs e)
        {
            lblProcessPath.Content = "Process Path:";
            txtProcess.Width = 185;
            txtProcess.IsEnabled = false;
            btnReferences.Visibility = btnBrowseFile.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rollback counterparts of the two handlers above, driving the rollback path box and its
        /// buttons the same way.
        /// </summary>
        private void chkIsRollbackFileInInstallation_Checked(object sender, RoutedEventArgs e)
        {
            lblRollbackProcessPath.Content = "Rollback Process Path (Do not include root folder):";
            txtRollbackProcess.Width = 267;
            txtRollbackProcess.IsEnabled = true;
            btnRollbackReferences.Visibility = btnBrowseRollbackFile.Visibility = Visibility.Collapsed;
        }

        private void chkIsRollbackFileInInstallation_Unchecked(object sender, RoutedEventArgs e)
        {
            lblRollbackProcessPath.Content = "Rollback Process Path:";
            txtRollbackProcess.Width = 185;
            txtRollbackProcess.IsEnabled = false;
            btnRollbackReferences.Visibility = btnBrowseRollbackFile.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies the chosen file into the current working directory under its bare name,
        /// overwriting any file there, unless the chosen file already is that file. For example,
        /// picking C:\tools\setup.exe while the working directory is D:\build copies it to
        /// D:\build\setup.exe, and the box shows "setup.exe".
        /// </summary>
        private void btnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Multiselect = false;

            if (openFile.ShowDialog() == true)
            {
                string fileName = Path.GetFileName(openFile.FileName);
                if (!string.Equals(Path.GetFullPath(openFile.FileName), Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase))
                    File.Copy(openFile.FileName, fileName, true);
                txtProcess.Text = fileName;
            }
        }

        /// <summary>
        /// Same copy rule as btnBrowseFile_Click, applied to the rollback file.
        /// </summary>
        private void btnBrowseRollbackFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Multiselect = false;

            if (openFile.ShowDialog() == true)
            {
                string fileName = Path.GetFileName(openFile.FileName);
                if (!string.Equals(Path.GetFullPath(openFile.FileName), Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase))
                    File.Copy(openFile.FileName, fileName, true);
                txtRollbackProcess.Text = fileName;
            }
        }

        /// <summary>
        /// Opens the selector seeded with the pending list if one exists, otherwise with the list
        /// on ProcessCall. On confirm, the pending list is replaced by the bare names of the chosen
        /// files, each copied into the working directory as in btnBrowseFile_Click. On cancel, the
        /// previous pending list stays.
        /// </summary>
        private void btnReferences_Click(object sender, RoutedEventArgs e)
        {
            frmMultipleFileSelecter fileSelecter = new frmMultipleFileSelecter(referenceList ?? ProcessCall.ReferenceList);
            if (fileSelecter.ShowDialog().Value)
            {
                referenceList = new List<string>();
                foreach (string file in fileSelecter.Files)
                {
                    if (!string.Equals(Path.GetFullPath(file), Path.GetFullPath(Path.GetFileName(file)), StringComparison.OrdinalIgnoreCase))
                        File.Copy(file, Path.GetFileName(file), true);
                    referenceList.Add(Path.GetFileName(file));
                }
            }
        }

        /// <summary>
        /// Rollback counterpart of btnReferences_Click, kept in rollbackReferenceList.
        /// </summary>
        private void btnRollbackReferences_Click(object sender, RoutedEventArgs e)
        {
            frmMultipleFileSelecter fileSelecter = new frmMultipleFileSelecter(rollbackReferenceList ?? ProcessCall.RollbackReferenceList);
            if (fileSelecter.ShowDialog().Value)
            {
                rollbackReferenceList = new List<string>();
                foreach (string file in fileSelecter.Files)
                {
                    if (!string.Equals(Path.GetFullPath(file), Path.GetFullPath(Path.GetFileName(file)), StringComparison.OrdinalIgnoreCase))
                        File.Copy(file, Path.GetFileName(file), true);
                    rollbackReferenceList.Add(Path.GetFileName(file));
                }
            }
        }

        /// <summary>
        /// The string codes are the integer values of Bitness, which btnOK_Click parses back with
        /// Convert.ToInt32. Index 0 makes "Any" the default.
        /// </summary>
        private void PopulateBitness()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("Any", "0"));
            list.Add(new KeyValuePair<string, string>("x32", "1"));
            list.Add(new KeyValuePair<string, string>("x64", "2"));

            cmbBitness.ItemsSource = null;
            cmbBitness.DisplayMemberPath = "Key";
            cmbBitness.SelectedValuePath = "Value";
            cmbBitness.ItemsSource = list;
            cmbBitness.SelectedIndex = 0;
        }

        /// <summary>
        /// Type codes start at "1" and are the codes cmbType_SelectionChanged switches on. Index 0
        /// makes File Execution the default.
        /// </summary>
        private void PopulateType()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("File Execution", "1"));
            list.Add(new KeyValuePair<string, string>("Command Prompt", "2"));
            list.Add(new KeyValuePair<string, string>("Plugin Execution", "3"));

            cmbType.ItemsSource = null;
            cmbType.DisplayMemberPath = "Key";
            cmbType.SelectedValuePath = "Value";
            cmbType.ItemsSource = list;
            cmbType.SelectedIndex = 0;
        }

    }
}
