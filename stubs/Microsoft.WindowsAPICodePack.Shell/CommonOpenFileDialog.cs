// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (Microsoft.WindowsAPICodePack.Shell),
// which no package registry serves: as a folder picker it hands on to WinForms' FolderBrowserDialog.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    using System;
    using System.Windows.Forms;

    public class CommonOpenFileDialog : IDisposable
    {
        private readonly FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

        public bool IsFolderPicker { get; set; }

        public string Title { get; set; }

        public string FileName
        {
            get { return folderBrowserDialog.SelectedPath; }
        }

        public CommonFileDialogResult ShowDialog()
        {
            folderBrowserDialog.Description = Title;
            return folderBrowserDialog.ShowDialog() == DialogResult.OK ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
            folderBrowserDialog.Dispose();
        }
    }
}
