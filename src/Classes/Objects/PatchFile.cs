/*
 * Describes one file or folder task of a patch: a source, the destinations it goes to, the action
 * to take, and further options.
 */
using System.Collections.Generic;
using System.IO;
using Replica;

namespace MideVia.Classes.Objects
{
    public class PatchFile : Task
    {
        public string Source { get; set; }
        public string NewName { get; set; }
        public List<string> Destinations { get; set; } = new List<string>();
        public PatchFileAction Action { get; set; }
        public string FileVersion { get; set; }
        public string AssemblyVersion { get; set; }
        public bool IsCommonDLL { get; set; }
        public bool IsDeleteRecursive { get; set; }
        public string DeleteFilter { get; set; }
        public string ExceptionFilter { get; set; }
        public bool IsSigned { get; set; }

        /// <summary>
        /// Gets the file or folder name of the source.
        /// </summary>
        public string FileFolderName
        {
            // Trailing slashes are trimmed so that a folder source still yields its name:
            // "C:\App\Bin\" gives "Bin". A null Source throws here.
            get { return Path.GetFileName(Source.TrimEnd('\\', '/')); }
        }

        public override string ReadableDetail
        {
            // Destinations are joined with ", "; an empty list leaves nothing after "to".
            get { return string.Format("File action: {0} {1} to {2}. ", Action, Source, string.Join(", ", Destinations)); }
        }

        public PatchFile Clone()
        {
            return (PatchFile)new Duplicator().Copy(this);
        }
    }
}
