/*
 * Holds the name of one added folder as an execution's action.
 */
namespace MideVia.Classes.Objects
{
    public class AddedNewFolderAction
    {
        public string NewFolderName { get; set; }
    }
}
