/*
 * Shows which process is locking a file and records the user's choice of Skip, Kill, Retry or
 * Abort in ServiceKillDialogResult. The caller fills in the message with SetLockingProcess, shows
 * the window, then reads the property after it closes. Each button handler sets the property and
 * then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using MideVia.Classes;

namespace MideVia.Forms
{
    /// <summary>
    /// Interaction logic for frmServiceKillDialog.xaml
    /// </summary>
    public partial class frmServiceKillDialog : Window
    {
        public frmServiceKillDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// If the window is closed without a button, no handler runs and the property keeps
        /// whatever value it already held.
        /// </summary>
        public ServiceKillDialogResult ServiceKillDialogResult { get; set; }

        public void SetLockingProcess(string processName, string fileName, int processCount)
        {
            // Skip is only offered when more than one process is involved; with a count of 0 or 1
            // the button is hidden, and Hidden still keeps its layout space.
            if(processCount < 2)
                btnSkip.Visibility = Visibility.Hidden;

            lblServiceText.Content = string.Format("Process {0} is locking {1}.\r\n\r\nWould would you like to do?", processName, fileName);
        }

        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            ServiceKillDialogResult = ServiceKillDialogResult.Skip;
            Close();           
        }

        private void btnKill_Click(object sender, RoutedEventArgs e)
        {
            ServiceKillDialogResult = ServiceKillDialogResult.Kill;
            Close();           
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            ServiceKillDialogResult = ServiceKillDialogResult.Retry;
            Close();          
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            ServiceKillDialogResult = ServiceKillDialogResult.Abort;
            Close();           
        }

    }
}
