/*
 * Pairs an execution type with an action object of one of the types listed below.
 */
using System.Xml.Serialization;

namespace MideVia.Classes.Objects
{
    /// <summary>
    /// XmlSerializer can write the object-typed Action only as one of these included types; an
    /// action of any other type makes serialization throw.
    /// </summary>
    [XmlInclude(typeof(AddedNewFolderAction)), XmlInclude(typeof(AddedNewFileAction)), XmlInclude(typeof(BackupFileAction)),
     XmlInclude(typeof(BackupFolderAction)), XmlInclude(typeof(FileRenameAction)), XmlInclude(typeof(FolderRenameAction)),
     XmlInclude(typeof(PermissionSetFolderAction)), XmlInclude(typeof(PermissionSetFileAction)), XmlInclude(typeof(ServiceAction)),
     XmlInclude(typeof(RegistryChangeAction)), XmlInclude(typeof(DatabaseChangeAction)), XmlInclude(typeof(ProcessAction))]
    public class PatchExcecution
    {
        public ExecutionType Type { get; set; }
        public object Action { get; set; }
    }
}
