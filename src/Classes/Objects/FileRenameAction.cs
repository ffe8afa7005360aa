/*
 * Pairs a file's original name with the name it was given.
 */
namespace MideVia.Classes.Objects
{
    public class FileRenameAction
    {
        public string OriginalFileName { get; set; }
        public string NewFileName { get; set; }
    }
}
