/*
 * Pairs a folder's original name with the name it was given.
 */
namespace MideVia.Classes.Objects
{
    public class FolderRenameAction
    {
        public string OriginalFolderName { get; set; }
        public string NewFolderName { get; set; }
    }
}
