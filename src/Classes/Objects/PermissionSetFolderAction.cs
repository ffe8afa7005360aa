using System.Collections.Generic;

namespace MideVia.Classes.Objects
{
    public class PermissionSetFolderAction
    {
        public string Path { get; set; }
        public List<FilePermission> NewPermissions { get; set; }
        public List<FilePermission> PreviousPermissions { get; set; }
    }
}
