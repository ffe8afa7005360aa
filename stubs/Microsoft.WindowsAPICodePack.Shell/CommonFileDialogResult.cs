// Stand-in for the Windows API Code Pack's CommonFileDialogResult (Microsoft.WindowsAPICodePack.Shell).
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }
}
