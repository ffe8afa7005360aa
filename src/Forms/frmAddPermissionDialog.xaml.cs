/*
 * Edits a single FilePermission: the user picks a file-name pattern or a specific path, an
 * account, a rights level and Allow or Deny, and the caller reads the result from Permission after
 * the dialog returns true. Both constructors call PopulateItems before anything else, because the
 * edit constructor selects combo items by the string codes that list assigns. btnOK_Click requires
 * both combos to have a selection. SetPermission then rebuilds Permission from the controls, and
 * the dialog closes only when the name or path and the account are non-empty. The codes "0" to "4"
 * and "0" to "1" are shared by PopulateItems, the edit constructor and SetPermission, and they
 * must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MideVia.Classes;
using MideVia.Classes.Objects;
using MessageBox = System.Windows.MessageBox;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmAddPermissionDialog.xaml
    /// </summary>
    public partial class frmAddPermissionDialog : Window
    {
        public frmAddPermissionDialog()
        {
            InitializeComponent();

            PopulateItems();
        }

        /// <summary>
        /// Loads an existing permission into the controls. Permission itself stays unset until OK
        /// builds a new object, so the passed object is not modified by this dialog.
        /// </summary>
        public frmAddPermissionDialog(FilePermission permission)
        {
            InitializeComponent();

            PopulateItems();

            switch (permission.FileType)
            {
                case PermissionFileType.FileName:
                    rdbAll.IsChecked = true;
                    txtAllFiles.Text = permission.FileNameOrPath;
                    break;
                case PermissionFileType.FilePath:
                    rdbSpecific.IsChecked = true;
                    txtSpecific.Text = permission.FileNameOrPath;
                    break;
            }

            txtUserAccount.Text = permission.AccountName;

            // Matching is on the exact integer, so Modify selects code "3". A value that is not
            // one of these five, such as Read combined with Write, leaves the combo unselected,
            // and OK then does nothing until the user picks one.
            switch (permission.FileSystemRights)
            {
                case (int)FileSystemRights.Write:
                    cmbFileSystemRights.SelectedValue = "0";
                    break;
                case (int)FileSystemRights.Read:
                    cmbFileSystemRights.SelectedValue = "1";
                    break;
                case (int)FileSystemRights.ReadAndExecute:
                    cmbFileSystemRights.SelectedValue = "2";
                    break;
                case (int)FileSystemRights.Modify:
                    cmbFileSystemRights.SelectedValue = "3";
                    break;
                case (int)FileSystemRights.FullControl:
                    cmbFileSystemRights.SelectedValue = "4";
                    break;
            }

            switch (permission.AccessControlType)
            {
                case AccessControlType.Allow:
                    cmbAccessControlType.SelectedValue = "0";
                    break;
                case AccessControlType.Deny:
                    cmbAccessControlType.SelectedValue = "1";
                    break;
            }
        }

        public FilePermission Permission { get; set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Returning without a message keeps the dialog open. SetPermission calls ToString on
            // both selected values and relies on this check.
            if (cmbFileSystemRights.SelectedValue == null || cmbAccessControlType.SelectedValue == null)
            {
                return;
            }

            // A new FilePermission is built on every attempt, so after a failed check below,
            // Permission holds that incomplete object rather than the earlier one.
            SetPermission();
            if (String.IsNullOrEmpty(Permission.FileNameOrPath))
            {
                return;
            }

            if (String.IsNullOrEmpty(Permission.AccountName))
            {
                return;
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
        /// Key is the text shown in the combo, and Value is the code the other methods switch on.
        /// Clearing ItemsSource first means the list is bound again only after both member paths
        /// are set.
        /// </summary>
        private void PopulateItems()
        {
            List<KeyValuePair<string, string>> lstFileSystemRights = new List<KeyValuePair<string, string>>();
            lstFileSystemRights.Add(new KeyValuePair<string, string>("Write", "0"));
            lstFileSystemRights.Add(new KeyValuePair<string, string>("Read", "1"));
            lstFileSystemRights.Add(new KeyValuePair<string, string>("ReadAndExecute", "2"));
            lstFileSystemRights.Add(new KeyValuePair<string, string>("Modify", "3"));
            lstFileSystemRights.Add(new KeyValuePair<string, string>("FullControl", "4"));

            cmbFileSystemRights.ItemsSource = null;
            cmbFileSystemRights.DisplayMemberPath = "Key";
            cmbFileSystemRights.SelectedValuePath = "Value";
            cmbFileSystemRights.ItemsSource = lstFileSystemRights;

            List<KeyValuePair<string, string>> lstAccessControllType = new List<KeyValuePair<string, string>>();
            lstAccessControllType.Add(new KeyValuePair<string, string>("Allow", "0"));
            lstAccessControllType.Add(new KeyValuePair<string, string>("Deny", "1"));

            cmbAccessControlType.ItemsSource = null;
            cmbAccessControlType.DisplayMemberPath = "Key";
            cmbAccessControlType.SelectedValuePath = "Value";
            cmbAccessControlType.ItemsSource = lstAccessControllType;
        }

        private void SetPermission()
        {
            Permission = new FilePermission();

            // Only rdbAll selects the file-name form. Anything else, including rdbSpecific, stores
            // the text of the specific-path box.
            if (rdbAll.IsChecked.Value)
            {
                Permission.FileType = PermissionFileType.FileName;
                Permission.FileNameOrPath = txtAllFiles.Text;
            }
            else
            {
                Permission.FileType = PermissionFileType.FilePath;
                Permission.FileNameOrPath = txtSpecific.Text;
            }

            Permission.AccountName = txtUserAccount.Text;

            // Each code maps back to the FileSystemRights value that the edit constructor maps
            // from; for example, "2" becomes ReadAndExecute, stored as an int.
            string value = cmbFileSystemRights.SelectedValue.ToString();
            switch (value)
            {
                case "0":
                    Permission.FileSystemRights = (int)FileSystemRights.Write;
                    break;
                case "1":
                    Permission.FileSystemRights = (int)FileSystemRights.Read;
                    break;
                case "2":
                    Permission.FileSystemRights = (int)FileSystemRights.ReadAndExecute;
                    break;
                case "3":
                    Permission.FileSystemRights = (int)FileSystemRights.Modify;
                    break;
                case "4":
                    Permission.FileSystemRights = (int)FileSystemRights.FullControl;
                    break;
            }

            value = cmbAccessControlType.SelectedValue.ToString();
            switch (value)
            {
                case "0":
                    Permission.AccessControlType = AccessControlType.Allow;
                    break;
                case "1":
                    Permission.AccessControlType = AccessControlType.Deny;
                    break;
            }
        }

        /// <summary>
        /// Supplies a fixed list of folder paths, relative and without a leading separator, every
        /// time the box asks for suggestions. PopulateComplete tells the box the list is ready.
        /// </summary>
        private void txtSpecific_Populating(object sender, PopulatingEventArgs e)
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
            
            txtSpecific.ItemsSource = lstPaths;
            txtSpecific.PopulateComplete();
        }
    }
}
