/*
 * Holds the process-wide state shared by the deploy and build code: folder paths, the installed
 * build string, the current patch, the silent flag, the recorded executions and the conditional
 * plug-ins. It also holds one instance of each command class. The log is a list guarded by one
 * lock, so threads can add lines while another thread reads them from an index onward. The bitness
 * helpers match tasks to the operating system and tell when a 32-bit process runs on 64-bit
 * Windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideVia.Classes.Core;
using MideVia.Classes.Objects;

namespace MideVia.Classes.Statics
{
    public static class Common
    {
        /// <summary>
        /// Every access to logs takes this lock, so adding, reading and clearing never overlap.
        /// </summary>
        private static readonly object logLock = new object();
        private static readonly List<string> logs = new List<string>();

        public static string RootFolder { get; set; }
        public static string ParentPatchFolder { get; set; }
        public static string PatchFolderPath { get; set; }
        public static string CommonFolder { get; set; }
        public static string BuildVersionString { get; set; }
        public static Patch Patch { get; set; }
        public static bool IsSilentRun { get; set; }
        public static List<PatchExcecution> PatchExecutions { get; set; } = new List<PatchExcecution>();

        /// <summary>
        /// Gets or sets the conditional plug-ins defined so far.
        /// </summary>
        public static List<ConditionalPlugin> ConditionalPlugins { get; set; } = new List<ConditionalPlugin>();

        /// <summary>
        /// The deploying window (a frmPatch), held as object so that no WPF type is loaded with this class.
        /// </summary>
        public static object _frmPatch;

        /// <summary>
        /// Each command instance is created once, with the class, and shared by every caller.
        /// </summary>
        public static FileCommand_Core FileCore { get; } = new FileCommand_Core();
        public static FileCommand_Patch FilePatch { get; } = new FileCommand_Patch();
        public static FileIO FileIO { get; } = new FileIO();
        public static BackupExecutionCommand BackupExecutionCommand { get; } = new BackupExecutionCommand();
        public static PatchStateCommand PatchStateCommand { get; } = new PatchStateCommand();
        public static DependancyCommand DependancyCommand { get; } = new DependancyCommand();
        public static PermissionCommand Permission { get; } = new PermissionCommand();
        public static ProcessCommand ProcessCommand { get; } = new ProcessCommand();
        public static RegistryCommand RegistryCommand { get; } = new RegistryCommand();
        public static DBScriptCommand DBScriptCommand { get; } = new DBScriptCommand();
        public static XMLCommand XMLCommand { get; } = new XMLCommand();
        public static ServiceCommand ServiceCommand { get; } = new ServiceCommand();
        public static VersionCommand VersionCommand { get; } = new VersionCommand();

        /// <summary>
        /// Adds a line to the log that the deploying window shows.
        /// </summary>
        public static void LogInThread(string format, params object[] args)
        {
            lock (logLock)
            {
                // With no arguments the text is added as it is, so braces in a message without
                // arguments do not make string.Format throw.
                logs.Add(args.Length == 0 ? format : string.Format(format, args));
            }
        }

        public static void LogInThread(Exception ex, string where)
        {
            LogInThread("Error in {0}: {1}", where, ex.Message);
        }

        public static List<string> GetLogsInThread()
        {
            return GetLogsInThread(0);
        }

        /// <summary>
        /// Example: with 10 lines, GetLogsInThread(7) returns the last 3, so a reader can pass the
        /// count it already has and get only the new lines. A start index past the end returns an
        /// empty list.
        /// </summary>
        public static List<string> GetLogsInThread(int from)
        {
            lock (logLock)
            {
                // ToList copies the lines inside the lock, so the returned list does not change as
                // more lines are added.
                return logs.Skip(from).ToList();
            }
        }

        public static void ClearLogsInThread()
        {
            lock (logLock)
            {
                logs.Clear();
            }
        }

        /// <summary>
        /// Determines whether the task is meant for the bitness of this system.
        /// </summary>
        public static bool IsTaskMatchBitness(Task task)
        {
            // Example: an x32 task runs only on 32-bit Windows, even when this process is 32-bit
            // on 64-bit Windows. Any other bitness value runs everywhere.
            switch (task.BitnessDependancy)
            {
                case Bitness.x32:
                    return !Environment.Is64BitOperatingSystem;
                case Bitness.x64:
                    return Environment.Is64BitOperatingSystem;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Determines whether this 32-bit process runs on a 64-bit system.
        /// </summary>
        public static bool InternalCheckIsWow64()
        {
            // This is true only when the system is 64-bit and the process is not, which is the
            // case under WOW64.
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }
    }
}
