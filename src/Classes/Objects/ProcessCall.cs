/*
 * Describes a process to run as a patch task, with its own file, parameters and reference list for
 * the rollback call.
 */
using System.Collections.Generic;

namespace MideVia.Classes.Objects
{
    public class ProcessCall : Task
    {
        public ProcessCallType Type { get; set; }
        public string FilePath { get; set; }
        public string Paramaters { get; set; }
        public string RollbackFilePath { get; set; }
        public string RollbackParamaters { get; set; }
        public bool IsWaitForProcessTermination { get; set; }
        public bool IsFileInInstallation { get; set; }
        public bool IsRollbackFileInInstallation { get; set; }
        public List<string> ReferenceList { get; set; } = new List<string>();
        public List<string> RollbackReferenceList { get; set; } = new List<string>();

        public override string ReadableDetail
        {
            // Only the forward call is shown; the rollback file and parameters are left out of the
            // detail.
            get { return string.Format("Process action: {0} {1} {2}. ", Type, FilePath, Paramaters); }
        }
    }
}
