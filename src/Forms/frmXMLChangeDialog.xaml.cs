/*
 * Edits a single XMLChange in a WPF dialog. Both constructors fill the change-type and bitness
 * combo boxes with entries that pair a label with a numeric string code, and the second
 * constructor then copies an existing change into the fields. The change-type selection handler
 * shows, hides and relabels the input boxes to fit each kind of change. On OK a fresh XMLChange is
 * built from the fields and DialogResult is set to true, while Cancel sets it to false. The path
 * box suggests a fixed list of relative folder paths whenever it asks for suggestions.
 */
using System;
using System.Collections.Generic;
using MideVia.Classes.Objects;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmXMLChangeDialog.xaml
    /// </summary>
    public partial class frmXMLChangeDialog
    {
        #region Properties

        /// <summary>
        /// Gets or sets the XML change
        /// </summary>
        public XMLChange XMLChange { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="frmXMLChangeDialog" /> class.
        /// </summary>
        public frmXMLChangeDialog()
        {
            // The combo boxes and text boxes come from the XAML, so they must be created here
            // before the populate methods touch them.
            InitializeComponent();
            // Each populate method ends by selecting index 0, so a new dialog starts on "Add node"
            // with bitness "Any".
            PopulateChangeTypes();
            PopulateBitness();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="frmXMLChangeDialog" /> class.
        /// </summary>
        /// <param name="xmlChange">The XML change.</param>
        public frmXMLChangeDialog(XMLChange xmlChange)
        {
            InitializeComponent();
            PopulateChangeTypes();
            PopulateBitness();

            // Kept only until OK is pressed; btnOK_Click replaces it with a new object instead of
            // editing this one, so the caller's instance is not changed by the dialog.
            XMLChange = xmlChange;
            // SelectedValuePath is "Value", so selection matches the string code: an enum whose
            // underlying number is 3 becomes "3" and selects "Change node value". The enum numbers
            // must line up with the codes 1 to 9 for the right entry to be chosen.
            cmbChangeType.SelectedValue = ((int) xmlChange.Type).ToString();
            txtXMLPath.Text = xmlChange.XMLPath;
            txtXpath.Text = xmlChange.XPath;
            txtText.Text = xmlChange.Text;
            // If we have a Free Text type
            if (xmlChange.Type == XMLChangeType.AddFreeText)
            {
                // Put it to another textbox
                txtFreeText.Text = xmlChange.Value;
            }
            else
            {
                // Use normal value textbox
                txtValue.Text = xmlChange.Value;
            }
            // Same mapping for bitness, where 0, 1 and 2 select "Any", "x32" and "x64".
            cmbBitness.SelectedValue = ((int) xmlChange.BitnessDependancy).ToString();
            // Called directly with null arguments because the handler reads only
            // cmbChangeType.SelectedValue; it has to run after the selection above so the visible
            // boxes and labels fit the loaded type.
            cmbChangeType_SelectionChanged(null, null);
        }

        #endregion

        #region Populate

        /// <summary>
        /// Populates the change types.
        /// </summary>
        private void PopulateChangeTypes()
        {
            // Key is the text shown in the list and Value is the code as a string, so the
            // selection handler compares strings and btnOK_Click parses the code back to a number.
            List<KeyValuePair<string, string>> types = new List<KeyValuePair<string, string>>();

            types.Add(new KeyValuePair<string, string>("Add node", "1"));
            types.Add(
                new KeyValuePair<string, string>("Rename node", "2"));
            types.Add(new KeyValuePair<string, string>("Change node value",
                                                       "3"));
            types.Add(new KeyValuePair<string, string>("Remove node",
                                                       "4"));
            types.Add(new KeyValuePair<string, string>("Add attribute",
                                                       "5"));
            types.Add(new KeyValuePair<string, string>("Rename attribute",
                                                       "6"));
            types.Add(new KeyValuePair<string, string>("Change attribute value",
                                                       "7"));
            types.Add(new KeyValuePair<string, string>("Remove attribute",
                                                       "8"));
            types.Add(new KeyValuePair<string, string>("Add Free Text",
                                                       "9"));

            // The list is unbound first and the member paths are set before it is bound again, so
            // display and value paths are in place when the items arrive.
            cmbChangeType.ItemsSource = null;
            cmbChangeType.DisplayMemberPath = "Key";
            cmbChangeType.SelectedValuePath = "Value";
            cmbChangeType.ItemsSource = types;
            cmbChangeType.SelectedIndex = 0;
        }


        /// <summary>
        /// Populates the bitness.
        /// </summary>
        private void PopulateBitness()
        {
            // Bitness codes are strings "0" to "2", read back in btnOK_Click with Convert.ToInt32
            // and cast to Bitness.
            List<KeyValuePair<string, string>> types = new List<KeyValuePair<string, string>>();

            types.Add(new KeyValuePair<string, string>("Any", "0"));
            types.Add(new KeyValuePair<string, string>("x32", "1"));
            types.Add(new KeyValuePair<string, string>("x64", "2"));

            cmbBitness.ItemsSource = null;
            cmbBitness.DisplayMemberPath = "Key";
            cmbBitness.SelectedValuePath = "Value";
            cmbBitness.ItemsSource = types;
            cmbBitness.SelectedIndex = 0;
        }

        #endregion

        #region Events

        #region Form

        /// <summary>
        /// Handles the SelectionChanged event of the cmbChangeType control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs" /> instance containing the event data.</param>
        private void cmbChangeType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // An item must be selected here, since SelectedValue is converted to a string. A code
            // outside "1" to "9" matches no case and leaves the layout as it was.
            switch (cmbChangeType.SelectedValue.ToString())
            {
                // Text holds the new node's name, Value an optional starting value, and the XPath
                // points at the parent that receives the node.
                case "1": // Add node
                    lblText.Visibility = System.Windows.Visibility.Visible;
                    txtText.Visibility = System.Windows.Visibility.Visible;

                    lblValue.Visibility = System.Windows.Visibility.Visible;
                    txtValue.Visibility = System.Windows.Visibility.Visible;

                    lblText.Content = "Node Name";
                    lblValue.Content = "Default Value (Optional)";
                    lblXPath.Content = "Parent Node XPath";

                    lblFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    txtFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // Only the new name in Text is needed; the value box is hidden and its label
                // blanked.
                case "2": // Rename node
                    lblText.Visibility = System.Windows.Visibility.Visible;
                    txtText.Visibility = System.Windows.Visibility.Visible;

                    lblValue.Visibility = System.Windows.Visibility.Collapsed;
                    txtValue.Visibility = System.Windows.Visibility.Collapsed;

                    lblText.Content = "Rename To";
                    lblValue.Content = "";
                    lblXPath.Content = "Node XPath";

                    lblFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    txtFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // Only Value and the XPath of the node are used, so the name box is hidden.
                case "3": // Change node value
                    lblText.Visibility = System.Windows.Visibility.Collapsed;
                    txtText.Visibility = System.Windows.Visibility.Collapsed;

                    lblValue.Visibility = System.Windows.Visibility.Visible;
                    txtValue.Visibility = System.Windows.Visibility.Visible;

                    lblText.Content = "";
                    lblValue.Content = "Node Value";
                    lblXPath.Content = "Node XPath";

                    lblFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    txtFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // The XPath alone identifies the node to remove, so both the name and value boxes
                // are hidden.
                case "4": // Remove node
                    lblText.Visibility = System.Windows.Visibility.Collapsed;
                    txtText.Visibility = System.Windows.Visibility.Collapsed;

                    lblValue.Visibility = System.Windows.Visibility.Collapsed;
                    txtValue.Visibility = System.Windows.Visibility.Collapsed;

                    lblText.Content = "";
                    lblValue.Content = "";
                    lblXPath.Content = "Node XPath";

                    lblFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    txtFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // For attribute changes Text always carries the attribute name and the XPath
                // selects the owning node.
                case "5": // Add attribute
                    lblText.Visibility = System.Windows.Visibility.Visible;
                    txtText.Visibility = System.Windows.Visibility.Visible;

                    lblValue.Visibility = System.Windows.Visibility.Visible;
                    txtValue.Visibility = System.Windows.Visibility.Visible;

                    lblText.Content = "Attribute Name";
                    lblValue.Content = "Default Value (Optional)";
                    lblXPath.Content = "Node XPath";

                    lblFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    txtFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // Value is reused to carry the attribute's new name.
                case "6": // Rename attribute
                    lblText.Visibility = System.Windows.Visibility.Visible;
                    txtText.Visibility = System.Windows.Visibility.Visible;

                    lblValue.Visibility = System.Windows.Visibility.Visible;
                    txtValue.Visibility = System.Windows.Visibility.Visible;

                    lblText.Content = "Attribute Name";
                    lblValue.Content = "Attribute New Name";
                    lblXPath.Content = "Node XPath";

                    lblFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    txtFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // Value carries the new attribute value.
                case "7": // Change attribute value
                    lblText.Visibility = System.Windows.Visibility.Visible;
                    txtText.Visibility = System.Windows.Visibility.Visible;

                    lblValue.Visibility = System.Windows.Visibility.Visible;
                    txtValue.Visibility = System.Windows.Visibility.Visible;

                    lblText.Content = "Attribute Name";
                    lblValue.Content = "Attribute New Value";
                    lblXPath.Content = "Node XPath";

                    lblFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    txtFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // The attribute name alone is needed, so the value box is hidden.
                case "8": // Remove attribute
                    lblText.Visibility = System.Windows.Visibility.Visible;
                    txtText.Visibility = System.Windows.Visibility.Visible;

                    lblValue.Visibility = System.Windows.Visibility.Collapsed;
                    txtValue.Visibility = System.Windows.Visibility.Collapsed;

                    lblText.Content = "Attribute Name";
                    lblValue.Content = "";
                    lblXPath.Content = "Node XPath";

                    lblFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    txtFreeText.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                // Only the free-text box is shown. The labels are not reset here, so lblXPath
                // keeps whatever the previous selection set.
                case "9": // Add free text
                    lblText.Visibility = System.Windows.Visibility.Collapsed;
                    txtText.Visibility = System.Windows.Visibility.Collapsed;

                    lblValue.Visibility = System.Windows.Visibility.Collapsed;
                    txtValue.Visibility = System.Windows.Visibility.Collapsed;

                    lblFreeText.Visibility = System.Windows.Visibility.Visible;
                    txtFreeText.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Handles the Click event of the btnOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The caller reads this property after ShowDialog returns true, so it must be fully
            // filled before DialogResult is set.
            XMLChange = new XMLChange();
            // Parses the string code, so "9" becomes 9 and is cast to XMLChangeType.
            XMLChange.Type = (XMLChangeType) int.Parse(cmbChangeType.SelectedValue.ToString());
            // Hidden boxes still hold their text, so switching from "Add node" to "Remove node"
            // still carries the typed node name into Text.
            XMLChange.Text = txtText.Text;
            XMLChange.Value = txtValue.Text;
            XMLChange.XPath = txtXpath.Text;
            // Convert.ToInt32 turns the selected code, such as "2", into 2, which is then cast to
            // Bitness.
            XMLChange.BitnessDependancy = (Bitness) Convert.ToInt32(cmbBitness.SelectedValue);
            XMLChange.XMLPath = txtXMLPath.Text;
            // If we have a Free Text type
            if (XMLChange.Type == XMLChangeType.AddFreeText)
            {
                // Use the correct Free Text textbox
                XMLChange.Value = txtFreeText.Text;
            }
            // True signals ShowDialog's caller that XMLChange holds the edited change.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On cancel XMLChange is left as it was: null after the parameterless constructor, or
            // the change that was passed in.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Handles the Populating event of the txtXMLPath control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.PopulatingEventArgs" /> instance containing the event data.</param>
        private void txtXMLPath_Populating(object sender, System.Windows.Controls.PopulatingEventArgs e)
        {
            // The suggestions are the same fixed backslash-separated relative folder paths on
            // every request and do not depend on the text typed so far.
            List<string> paths = new List<string>();
            // Antispam
            paths.Add("Antispam");
            paths.Add("Antispam\\Data");
            paths.Add("Antispam\\MiddleLayer");
            // Email Security
            paths.Add("EmailSecurity");
            paths.Add("EmailSecurity\\Data");
            paths.Add("EmailSecurity\\MiddleLayer");
            // MIDL
            paths.Add("MiddleLayer");
            paths.Add("Data");
            // WebServices
            paths.Add("wwwconf");
            paths.Add("wwwconf\\bin");
            paths.Add("wwwconf\\pages");
            paths.Add("wwwservices\\bin");
            // Set them
            txtXMLPath.ItemsSource = paths;
            // Tells the path box that its suggestion list is ready to display.
            txtXMLPath.PopulateComplete();
        }

        #endregion

        #endregion
    }
}
