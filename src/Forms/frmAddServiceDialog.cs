/*
 * Shows the services installed on this machine and copies the chosen names into the parent
 * window's Patch.Services, refreshing that window after each change. Selected list rows and a name
 * typed into the suggestion box are both added, and a name already in the list is never added
 * twice. The dialog stays open after adding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MideVia.Classes.Objects;

namespace MideVia.Forms
{
	/// <summary>
	/// Interaction logic for frmAddServiceDialog.xaml
	/// </summary>
	public partial class frmAddServiceDialog : Window
	{
		MainWindow parentWindow;
		public frmAddServiceDialog(MainWindow parentWindow)
		{
			InitializeComponent();
			// Sorting is applied to the view, so rows appear ordered by DisplayName while each
			// item still yields its ServiceName.
			ServiceController[] services = ServiceController.GetServices();
			lsbServices.ItemsSource = services;
			lsbServices.DisplayMemberPath = "DisplayName";
			lsbServices.SelectedValuePath = "ServiceName";
			lsbServices.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));
			this.parentWindow = parentWindow;
		}

		public string Service { get; set; }

		/// <summary>
		/// Rebinds the parent only when something may have changed, and leaves the window open so
		/// several batches can be added.
		/// </summary>
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			foreach (object selectedItem in lsbServices.SelectedItems)
			{
				string service = ((ServiceController)selectedItem).ServiceName;
				// True exactly when the list already holds this name, so each selected service is
				// added only once.
				bool existsAlready = (from item in parentWindow.Patch.Services
									  where parentWindow.Patch.Services.Contains(service)
									  select item).Count() > 0;

				if (!existsAlready)
					parentWindow.Patch.Services.Add(service);
			}
			if (lsbServices.SelectedItems.Count > 0)
				parentWindow.Bind();

			// A name typed in (or picked from the suggestions) that the list did not add already
			if (!string.IsNullOrWhiteSpace(txtService.Text) && !parentWindow.Patch.Services.Contains(txtService.Text))
			{
				parentWindow.Patch.Services.Add(txtService.Text);
				parentWindow.Bind();
			}
		}

		private void lsbServices_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// When several rows are selected, SelectedItem is the first of them, so the text box
			// shows a single name.
			if (lsbServices.SelectedItem != null)
				txtService.Text = ((ServiceController)lsbServices.SelectedItem).ServiceName;
		}

		private void txtService_Populating(object sender, PopulatingEventArgs e)
		{
			List<string> serviceNames = new List<string>();
			serviceNames.Add("listserv");
			serviceNames.Add("gfiasmlhost");
			serviceNames.Add("gfiscans");
			serviceNames.Add("msecavupdate");
			serviceNames.Add("gfiscanm");
			serviceNames.Add("msecmlhost");
			serviceNames.Add("gfimetrxsvc");
			serviceNames.Add("gfiasmsecatt");
			serviceNames.Add("csecmlhost");
			serviceNames.Add("gfipop2exch");
			serviceNames.Add("gfibackend");
			serviceNames.Add("gfimesattendant");
			serviceNames.Add("IISAdmin");
			txtService.ItemsSource = serviceNames;
			txtService.PopulateComplete();
		}
	}
}
