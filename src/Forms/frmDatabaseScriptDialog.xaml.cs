/*
 * Edits a DatabaseScript in a WPF window. Both constructors first fill the bitness and
 * database-type combo boxes, whose selected values are enum numbers stored as strings. The editing
 * constructor then copies an existing script into the controls. The type selection switches
 * between a server panel and a file-path panel. On OK a fresh DatabaseScript is built from the
 * controls and exposed through the DatabaseScript property, with DialogResult true telling the
 * caller to read it; Cancel sets DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MideVia.Classes.Objects;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmDatabaseScriptDialog.xaml
    /// </summary>
    public partial class frmDatabaseScriptDialog : Window
    {
        public frmDatabaseScriptDialog()
        {
            InitializeComponent();
            PopulateBitness();
            PopulateDatabaseTypes();
        }

        /// <summary>
        /// Holds the script passed in for editing until OK replaces it with a newly built object;
        /// the dialog never writes to the passed-in object itself.
        /// </summary>
        public DatabaseScript DatabaseScript { get; set;}
        
        public frmDatabaseScriptDialog(DatabaseScript databaseScript)
        {
            InitializeComponent();
            PopulateBitness();
            PopulateDatabaseTypes();
            this.DatabaseScript = databaseScript;

            // SelectedValuePath is "Value", so the item is matched by the enum's integer written
            // as a string, the same form PopulateDatabaseTypes stores.
            cmbDatabaseType.SelectedValue = ((int)databaseScript.DatabaseType).ToString();
            txtPath.Text = databaseScript.DatabasePath;
            txtServer.Text = databaseScript.Server;
            txtDatabase.Text = databaseScript.Database;
            txtUsername.Text = databaseScript.Username;
            txtPassword.Password = databaseScript.Password;
            txtScript.Text = databaseScript.Script;
            txtRollbackScript.Text = databaseScript.RollbackScript;
            cmbBitness.SelectedValue = ((int)databaseScript.BitnessDependancy).ToString();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A new object is built rather than updating the edited one, so only the fields set
            // below carry over. The fields of the connection kind not in use are blanked to empty
            // strings.
            DatabaseScript = new DatabaseScript();
            DatabaseScript.DatabaseType = (DatabaseType)(Int32.Parse(cmbDatabaseType.SelectedValue.ToString()));
            switch (DatabaseScript.DatabaseType)
            {
                case DatabaseType.MSSQLServer:
                    DatabaseScript.Server = txtServer.Text;
                    DatabaseScript.Database = txtDatabase.Text;
                    DatabaseScript.Username = txtUsername.Text;
                    DatabaseScript.Password = txtPassword.Password;
                    DatabaseScript.DatabasePath = String.Empty;
                    break;
                case DatabaseType.MSAccess:
                case DatabaseType.Firebird:
                case DatabaseType.MSSQLServerCE:
                    DatabaseScript.DatabasePath = txtPath.Text;
                    DatabaseScript.Server = String.Empty;
                    DatabaseScript.Database = String.Empty;
                    DatabaseScript.Username = String.Empty;
                    DatabaseScript.Password = String.Empty;
                    break;
            }
            
            DatabaseScript.Script = txtScript.Text;
            DatabaseScript.RollbackScript = txtRollbackScript.Text;
            // The bitness values are "0", "1" and "2", so choosing x64 converts "2" to (Bitness)2.
            DatabaseScript.BitnessDependancy = (Bitness)Convert.ToInt32(cmbBitness.SelectedValue);
            
            // DialogResult true tells the caller that the DatabaseScript property now holds the
            // values entered.
            this.DialogResult = true;
            this.Close();
            
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void cmbDatabaseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableDisableControls();  
        }

        /// <summary>
        /// Fills the bitness combo with display-text/value pairs and selects "Any" at index 0.
        /// ItemsSource is cleared before the display and value paths are set and the new list is
        /// assigned.
        /// </summary>
        private void PopulateBitness()
        {
            List<KeyValuePair<string, string>> bitness = new List<KeyValuePair<string, string>>();

            bitness.Add(new KeyValuePair<string, string>("Any", "0"));
            bitness.Add(new KeyValuePair<string, string>("x32", "1"));
            bitness.Add(new KeyValuePair<string, string>("x64", "2"));

            cmbBitness.ItemsSource = null;
            cmbBitness.DisplayMemberPath = "Key";
            cmbBitness.SelectedValuePath = "Value";
            cmbBitness.ItemsSource = bitness;
            cmbBitness.SelectedIndex = 0;

        }
        private void PopulateDatabaseTypes()
        {
            // Each item uses the enum name as display text and its integer as a string as value.
            // This matches how the constructor and btnOK_Click convert values; index 0 selects
            // MSAccess by default.
            List<KeyValuePair<string, string>> databaseTypes = new List<KeyValuePair<string, string>>();

            databaseTypes.Add(new KeyValuePair<string, string>("MSAccess", ((int)DatabaseType.MSAccess).ToString()));
            databaseTypes.Add(new KeyValuePair<string, string>("MSSQLServer", ((int)DatabaseType.MSSQLServer).ToString()));
            databaseTypes.Add(new KeyValuePair<string, string>("Firebird", ((int)DatabaseType.Firebird).ToString()));
            databaseTypes.Add(new KeyValuePair<string, string>("MSSQLServerCE", ((int)DatabaseType.MSSQLServerCE).ToString()));

            cmbDatabaseType.ItemsSource = null;
            cmbDatabaseType.DisplayMemberPath = "Key";
            cmbDatabaseType.SelectedValuePath = "Value";
            cmbDatabaseType.ItemsSource = databaseTypes;
            cmbDatabaseType.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the server panel only for MSSQLServer and the file-path panel for the three
        /// file-based types; any other value leaves both panels as they were.
        /// </summary>
        private void EnableDisableControls()
        {
            DatabaseType selectedDatabaseType = (DatabaseType)(Int32.Parse(cmbDatabaseType.SelectedValue.ToString()));
            switch (selectedDatabaseType)
            {
                case DatabaseType.MSSQLServer:
                    stpFileBase.Visibility = System.Windows.Visibility.Collapsed;
                    stpServerBase.Visibility = System.Windows.Visibility.Visible;
                    break;
                case DatabaseType.MSSQLServerCE:
                case DatabaseType.MSAccess:
                case DatabaseType.Firebird:
                    stpServerBase.Visibility = System.Windows.Visibility.Collapsed;
                    stpFileBase.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Supplies the same fixed list of relative folder suggestions on every populate request,
        /// whatever has been typed. PopulateComplete then tells the path box that the list is
        /// ready.
        /// </summary>
        private void txtPath_Populating(object sender, PopulatingEventArgs e)
        {
            List<string> folders = new List<string>();
            folders.Add("Antispam");
            folders.Add(@"Antispam\Data");
            folders.Add(@"Antispam\MiddleLayer");
            folders.Add("EmailSecurity");
            folders.Add(@"EmailSecurity\Data");
            folders.Add(@"EmailSecurity\MiddleLayer");
            folders.Add("MiddleLayer");
            folders.Add("Data");
            folders.Add("wwwconf");
            folders.Add(@"wwwconf\bin");
            folders.Add(@"wwwconf\pages");
            folders.Add(@"wwwservices\bin");

            txtPath.ItemsSource = folders;
            txtPath.PopulateComplete();
        }
    }
}
