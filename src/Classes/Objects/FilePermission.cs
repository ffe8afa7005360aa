/*
 * Describes a file or folder permission change as a serializable task and turns its settings into
 * an English summary. The properties hold the target, the account, the rights and the inheritance
 * options, and ReadableDetail reads them in order, adding notes on matching files and bitness only
 * when they apply.
 */
namespace MideVia.Classes.Objects
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;
    using System.Security.AccessControl;
    using System.Security.Principal;

    [Serializable()]
    public class FilePermission: Task
    {
        public string FileNameOrPath{ get; set; }
        public PermissionFileType FileType { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// Kept as a plain int and cast to FileSystemRights only for display, so the summary shows
        /// the enum's flag names.
        /// </summary>
        public int FileSystemRights { get; set; }
        public AccessControlType AccessControlType { get; set; }
        /// <summary>
        /// These two flag settings are stored but never appear in ReadableDetail's text.
        /// </summary>
        public InheritanceFlags InheritanceFlags { get; set; }
        public PropagationFlags PropagationFlags { get; set; }
        public override string ReadableDetail
        { 
            get 
            { 
                StringBuilder sb = new StringBuilder();
                sb.Append("Permission action: ");
                sb.AppendFormat("File/Folder to be changed is {0}. ", this.FileNameOrPath);
                // Only the FileName type adds the every-match note; other types describe just the
                // given path.
                if (this.FileType == PermissionFileType.FileName)
                {
                    sb.Append("Change every matching file/folder. ");
                }

                sb.AppendFormat("Account name to be added is {0}. ", this.AccountName);
                
                var strAccessControl = String.Empty;
                // Anything other than Allow reads as "denied".
                if (this.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                {
                        strAccessControl = "allowed";
                }
                else
                {
                        strAccessControl = "denied";
                }

                sb.AppendFormat("The rights to be {0} are {1}. ", strAccessControl, (System.Security.AccessControl.FileSystemRights)this.FileSystemRights);
                // The bitness note is left out when the task runs under any bitness.
                if (base.BitnessDependancy != Bitness.Any)
                {
                    sb.AppendFormat("Bitness should be {0}. ", base.BitnessDependancy);
                }
                return sb.ToString();
            } 
        }
    }
}
