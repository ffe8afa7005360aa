/*
 * Collects release details for a patch and writes them as an XML-serialized PatchRelease file into
 * a folder the user picks. The constructor fills the build number from the patch's build
 * restriction and builds a download URL template from that number and the patch ID.
 * PopulatePatchStatus offers four severities. OK gathers the form fields along with the patch's ID
 * and description, and it closes with a true result only after the file is written.
 */
using MideVia.Classes.Objects;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Xml.Serialization;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmPatchInfoDialog.xaml
    /// </summary>
    public partial class frmPatchInfoDialog : Window
    {
        private Patch _patch = null;

        public frmPatchInfoDialog(Patch patch)
        {
            InitializeComponent();
            _patch = patch;
            // Equals and GreaterThan show ExactOrLowerVersion, while LessThan and Between show
            // HigherVersion; any other type leaves the text unchanged.
            switch (_patch.BuildRestriction.Type)
            {
                case BuildRestrictionType.Equals: txtBuildNumber.Text = _patch.BuildRestriction.ExactOrLowerVersion; break;
                case BuildRestrictionType.LessThan: txtBuildNumber.Text = _patch.BuildRestriction.HigherVersion; break;
                case BuildRestrictionType.GreaterThan: txtBuildNumber.Text = _patch.BuildRestriction.ExactOrLowerVersion; break;
                case BuildRestrictionType.Between: txtBuildNumber.Text = _patch.BuildRestriction.HigherVersion; break;
            }

            string buildRestriction = "[BUILDNUMBER]";
            // An empty build number keeps the "[BUILDNUMBER]" placeholder in the URL; for example,
            // build "1234" and patch ID 7 give a path ending in /1234/Patch-7.cab.
            if (!string.IsNullOrEmpty(txtBuildNumber.Text))
            {
                buildRestriction = txtBuildNumber.Text;
            }

            txtDownloadURL.Text = "http://cdnpatches.example/[PRODUCTCODE]/" + buildRestriction + "/Patch-" + _patch.ID + ".cab";

            PopulatePatchStatus();
        }

        private void PopulatePatchStatus()
        {
            // Create dictionary values
            List<KeyValuePair<string, string>> severities = new List<KeyValuePair<string, string>>();
            // The values are numeric strings that btnOK_Click parses and casts to PatchSeverity,
            // so "Moderate" becomes (PatchSeverity)2.
            severities.Add(new KeyValuePair<string, string>("Critical", "0"));
            severities.Add(new KeyValuePair<string, string>("Important", "1"));
            severities.Add(new KeyValuePair<string, string>("Moderate", "2"));
            severities.Add(new KeyValuePair<string, string>("Low", "3"));

            // Assign
            this.cmbStatus.ItemsSource = null;
            this.cmbStatus.DisplayMemberPath = "Key";
            this.cmbStatus.SelectedValuePath = "Value";
            this.cmbStatus.ItemsSource = severities;

            this.cmbStatus.SelectedIndex = 0;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            using (CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog())
            {
                openFileDialog.IsFolderPicker = true;
                openFileDialog.Title = "Please choose a destination to save your patch information file";
                // Cancelling the folder picker leaves this dialog open and writes nothing.
                if (openFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    PatchRelease release = new PatchRelease();
                    // Build takes the box text as typed, not the URL's placeholder.
                    release.Build = this.txtBuildNumber.Text;
                    release.Date = DateTime.Now;
                    release.Name = this.txtPatchName.Text;
                    release.Severity = (PatchSeverity)int.Parse(this.cmbStatus.SelectedValue.ToString());
                    release.ReadMe = _patch.Description;
                    release.Url = this.txtDownloadURL.Text;
                    release.Id = _patch.ID.ToString();

                    // The name comes from the patch ID, so ID 7 gives p7.txt; FileMode.Create
                    // overwrites an existing file of that name, and the content is XML despite the
                    // extension.
                    string filePath = Path.Combine(openFileDialog.FileName, string.Format("p{0}.txt", _patch.ID));
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(PatchRelease));
                        xmlSerializer.Serialize(fs, release);
                    }
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }
    }
}
