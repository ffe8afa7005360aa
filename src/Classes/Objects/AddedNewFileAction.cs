/*
 * Holds the path of one added file as an execution's action.
 */
namespace MideVia.Classes.Objects
{
    public class AddedNewFileAction
    {
        public string FilePath { get; set; }
    }
}
