/*
 * Edits a build version restriction made of a type plus one or two version strings, and returns it
 * through the BuildRestriction property. The type combo decides which version boxes and labels are
 * visible. The constructor fills the form from the given restriction and syncs the layout. OK
 * builds a new restriction from the controls and closes with DialogResult true.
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
	/// Interaction logic for frmBuildVersonDialog.xaml
	/// </summary>
	public partial class frmBuildVersonDialog : Window
	{
		/// <summary>
		/// Requires a non-null restriction, and the type list must be filled before SelectedValue
		/// is set. The handler is called directly because assigning the value that is already
		/// selected, such as type 0 after PopulateType, raises no SelectionChanged, so the boxes
		/// would otherwise not be laid out for it.
		/// </summary>
		public frmBuildVersonDialog(BuildRestriction buildRestriction)
		{
			InitializeComponent();
			PopulateType();
			this.BuildRestriction = buildRestriction;
			txtExactOrLowerVersion.Text = buildRestriction.ExactOrLowerVersion;
			txtHigherVersion.Text = buildRestriction.HigherVersion;
			cmbVersionRestriction.SelectedValue = ((int)buildRestriction.Type).ToString();
			cmbVersionRestriction_SelectionChanged(null, null);
		}

		public BuildRestriction BuildRestriction { get; set; }
		/// <summary>
		/// Shows only the boxes the chosen type uses; for example, Between ("4") shows both with
		/// lowest and highest labels, while an unmatched value changes nothing.
		/// </summary>
		private void cmbVersionRestriction_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			switch (cmbVersionRestriction.SelectedValue.ToString())
			{
				#region Case [None]
				case "0": //None
					lblExactOrLowerVersion.Visibility = System.Windows.Visibility.Hidden;
					lblHigherVersion.Visibility = System.Windows.Visibility.Hidden;
					txtHigherVersion.Visibility = System.Windows.Visibility.Hidden;
					txtExactOrLowerVersion.Visibility = System.Windows.Visibility.Hidden;
					break;
				#endregion
				#region Case [Equals]
				case "1": //Equals
					lblExactOrLowerVersion.Visibility = System.Windows.Visibility.Visible;
					lblHigherVersion.Visibility = System.Windows.Visibility.Hidden;
					txtHigherVersion.Visibility = System.Windows.Visibility.Hidden;
					txtExactOrLowerVersion.Visibility = System.Windows.Visibility.Visible;
					lblExactOrLowerVersion.Content = "Version";
					lblHigherVersion.Content = "";
					break;
				#endregion
				#region Case [LessThan]
				// LessThan uses the higher-version box alone, whereas Equals and GreaterThan use
				// the exact-or-lower box.
				case "2": //LessThan
					lblExactOrLowerVersion.Visibility = System.Windows.Visibility.Hidden;
					lblHigherVersion.Visibility = System.Windows.Visibility.Visible;
					txtHigherVersion.Visibility = System.Windows.Visibility.Visible;
					txtExactOrLowerVersion.Visibility = System.Windows.Visibility.Hidden;
					lblExactOrLowerVersion.Content = "";
					lblHigherVersion.Content = "Version";
					break;
				#endregion
				#region Case [GreaterThan]
				case "3": //GreaterThan
					lblExactOrLowerVersion.Visibility = System.Windows.Visibility.Visible;
					lblHigherVersion.Visibility = System.Windows.Visibility.Hidden;
					txtHigherVersion.Visibility = System.Windows.Visibility.Hidden;
					txtExactOrLowerVersion.Visibility = System.Windows.Visibility.Visible;
					lblExactOrLowerVersion.Content = "Version";
					lblHigherVersion.Content = "";
					break;
				#endregion
				#region Case [Between]
				case "4": //Between
					lblExactOrLowerVersion.Visibility = System.Windows.Visibility.Visible;
					lblHigherVersion.Visibility = System.Windows.Visibility.Visible;
					txtHigherVersion.Visibility = System.Windows.Visibility.Visible;
					txtExactOrLowerVersion.Visibility = System.Windows.Visibility.Visible;
					lblExactOrLowerVersion.Content = "Lowest Version";
					lblHigherVersion.Content = "Highest Version";
					break;
				#endregion
				default:
					break;
			}
		}

		/// <summary>
		/// Both texts are saved whatever the type, so a hidden box still passes on its earlier
		/// text; the cast relies on BuildRestrictionType having the numbers 0 to 4 used here.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			this.BuildRestriction = new BuildRestriction();
			this.BuildRestriction.Type = (BuildRestrictionType)int.Parse(cmbVersionRestriction.SelectedValue.ToString());
			this.BuildRestriction.ExactOrLowerVersion = txtExactOrLowerVersion.Text;
			this.BuildRestriction.HigherVersion = txtHigherVersion.Text;
			this.DialogResult = true;
			this.Close();
		}
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		/// <summary>
		/// These value strings are the ones the switch above matches, and index 0 makes None the
		/// default.
		/// </summary>
		private void PopulateType()
		{
			List<KeyValuePair<string, string>> types = new List<KeyValuePair<string, string>>();
			types.Add(new KeyValuePair<string, string>("None", "0"));
			types.Add(new KeyValuePair<string, string>("Equals", "1"));
			types.Add(new KeyValuePair<string, string>("LessThan", "2"));
			types.Add(new KeyValuePair<string, string>("GreaterThan", "3"));
			types.Add(new KeyValuePair<string, string>("Between", "4"));
			cmbVersionRestriction.ItemsSource = null;
			cmbVersionRestriction.DisplayMemberPath = "Key";
			cmbVersionRestriction.SelectedValuePath = "Value";
			cmbVersionRestriction.ItemsSource = types;
			cmbVersionRestriction.SelectedIndex = 0;
		}
	}
}
