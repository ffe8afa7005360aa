/*
 * Pairs a file's original path with its backed-up copy's path.
 */
namespace MideVia.Classes.Objects
{
    public class BackupFileAction
    {
        public string BackedUpFilePath { get; set; }
        public string OriginalFilePath { get; set; }
    }
}
