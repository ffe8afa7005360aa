/*
 * Pairs a folder's original path with its backed-up copy's path.
 */
namespace MideVia.Classes.Objects
{
    public class BackupFolderAction
    {
        public string BackedUpFolderPath { get; set; }
        public string OriginalFolderPath { get; set; }
    }
}
