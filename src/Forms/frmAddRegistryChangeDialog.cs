/*
 * Lets the user enter or edit one registry change in a modal window and hands it back through the
 * RegistryChange property. Three combo boxes are filled with name/number-string pairs before
 * anything else, and the editing constructor then selects the matching entries. Pressing OK reads
 * the controls into a new RegistryChange, checks the key path and value data, and closes with
 * DialogResult true only if both checks pass.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MideVia.Classes.Objects;
using Microsoft.Win32;

namespace MideVia.Forms
{
	/// <summary>
	/// Interaction logic for frmAddRegistryChangeDialog.xaml
	/// </summary>
	public partial class frmAddRegistryChangeDialog : Window
	{
		/// <summary>
		/// Starts a new change with the first entries preselected by the populate methods: Create
		/// or Update, Unknown value type and Any bitness.
		/// </summary>
		public frmAddRegistryChangeDialog()
		{
			InitializeComponent();
			PopulateBitness();
			PopulateActions();
			PopulateValueTypes();
		}
		/// <summary>
		/// The lists must be filled before any SelectedValue is assigned, because a SelectedValue
		/// only takes effect when an item with that Value string exists; for example, action 1
		/// becomes "1" and selects Delete.
		/// </summary>
		public frmAddRegistryChangeDialog(RegistryChange registryChange)
		{
			InitializeComponent();
			PopulateBitness();
			PopulateActions();
			PopulateValueTypes();
			this.RegistryChange = registryChange;
			cmbActions.SelectedValue = ((int)registryChange.Action).ToString();
			txtRegPath.Text = registryChange.KeyPath;
			txtValueName.Text = registryChange.ValueName;
			txtValueData.Text = registryChange.ValueData.ToString();
			cmbValueType.SelectedValue = ((int)registryChange.RegistryValueKind).ToString();
			// Bitness is mapped to the combo strings by hand, but btnOK_Click converts it back
			// with a plain cast, so the round trip holds only while Any, x32 and x64 are 0, 1 and
			// 2; any other value keeps the default Any.
			switch (registryChange.BitnessDependancy)
			{
				case Bitness.Any:
					cmbBitness.SelectedValue = "0";
					break;
				case Bitness.x32:
					cmbBitness.SelectedValue = "1";
					break;
				case Bitness.x64:
					cmbBitness.SelectedValue = "2";
					break;
				default:
					break;
			}
		}

		public RegistryChange RegistryChange
		{
			get;
			set;
		}

		/// <summary>
		/// Builds a new RegistryChange instead of changing the one passed in, so callers read the
		/// result from the property after a true dialog result.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			this.RegistryChange = new RegistryChange();
			this.RegistryChange.Action = (RegistryAction)Convert.ToInt32(cmbActions.SelectedValue);
			this.RegistryChange.KeyPath = txtRegPath.Text;
			this.RegistryChange.ValueName = txtValueName.Text;
			this.RegistryChange.ValueData = txtValueData.Text;
			this.RegistryChange.RegistryValueKind = (RegistryValueKind)Convert.ToInt32(cmbValueType.SelectedValue);
			this.RegistryChange.BitnessDependancy = (Bitness)Convert.ToInt32(cmbBitness.SelectedValue);

			#region Validation
			// The property is replaced before these checks run, so a rejected click leaves it
			// holding the entered values while the dialog stays open with no DialogResult.
			if (string.IsNullOrEmpty(this.RegistryChange.KeyPath))
			{
				MessageBox.Show("Please enter a key path!");
				return;
			}
			// Data is required only for Create or Update with a named value; a Delete, or an empty
			// value name, passes with empty data.
			if (this.RegistryChange.Action == RegistryAction.CreateOrUpdate && !string.IsNullOrEmpty(this.RegistryChange.ValueName) && string.IsNullOrEmpty(txtValueData.Text))
			{
				MessageBox.Show("Please enter the value's data!");
				return;
			}
			#endregion

			this.DialogResult = true;
			this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		/// <summary>
		/// Gives the path box the same fixed suggestion list on every request, and PopulateComplete
		/// tells the control the items are ready.
		/// </summary>
		private void txtRegPath_Populating(object sender, PopulatingEventArgs e)
		{
			List<string> keyPaths = new List<string>();
			keyPaths.Add("Antispam");
			keyPaths.Add("Backend");
			keyPaths.Add("Config");
			keyPaths.Add("EmailSecurity");
			keyPaths.Add("Ext");
			keyPaths.Add("LicSvc");
			keyPaths.Add("Setup");
			keyPaths.Add("StandardSchema");
			keyPaths.Add("UL");
			keyPaths.Add("UnpackingEngine");
			keyPaths.Add("WwwConf");
			txtRegPath.ItemsSource = keyPaths;
			txtRegPath.PopulateComplete();
		}

		/// <summary>
		/// Each combo shows the Key and uses the Value string as SelectedValue, which btnOK_Click
		/// converts to int; index 0 is the default.
		/// </summary>
		private void PopulateBitness()
		{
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
		private void PopulateValueTypes()
		{
			List<KeyValuePair<string, string>> types = new List<KeyValuePair<string, string>>();
			types.Add(new KeyValuePair<string, string>("Unknown", ((int)RegistryValueKind.Unknown).ToString()));
			types.Add(new KeyValuePair<string, string>("String", ((int)RegistryValueKind.String).ToString()));
			types.Add(new KeyValuePair<string, string>("ExpandString", ((int)RegistryValueKind.ExpandString).ToString()));
			types.Add(new KeyValuePair<string, string>("Binary", ((int)RegistryValueKind.Binary).ToString()));
			types.Add(new KeyValuePair<string, string>("DWord", ((int)RegistryValueKind.DWord).ToString()));
			types.Add(new KeyValuePair<string, string>("MultiString", ((int)RegistryValueKind.MultiString).ToString()));
			types.Add(new KeyValuePair<string, string>("QWord", ((int)RegistryValueKind.QWord).ToString()));
			cmbValueType.ItemsSource = null;
			cmbValueType.DisplayMemberPath = "Key";
			cmbValueType.SelectedValuePath = "Value";
			cmbValueType.ItemsSource = types;
			cmbValueType.SelectedIndex = 0;
		}
		private void PopulateActions()
		{
			List<KeyValuePair<string, string>> actions = new List<KeyValuePair<string, string>>();
			actions.Add(new KeyValuePair<string, string>("Create or Update", "0"));
			actions.Add(new KeyValuePair<string, string>("Delete", "1"));
			cmbActions.ItemsSource = null;
			cmbActions.DisplayMemberPath = "Key";
			cmbActions.SelectedValuePath = "Value";
			cmbActions.ItemsSource = actions;
			cmbActions.SelectedIndex = 0;
		}
	}
}
