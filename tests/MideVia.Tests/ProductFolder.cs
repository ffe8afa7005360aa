/*
 * Gives each test a throwaway product under the temp folder. The constructor points the static
 * Common paths and Common.Patch at it, and Write and Read put files in and fetch them back.
 * ReadExecutions loads the execution log written by Common's backup commands, and Rollback undoes
 * those executions in logged order. Because all of this lives in static Common state, the assembly
 * attribute runs tests one at a time. Dispose removes the folder tree but leaves Common's values
 * for the next ProductFolder to overwrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MideVia.Tests
{
    /// <summary>
    /// A temporary installed product, with Common set up as frmPatch's constructor and Patch button set it,
    /// and the rollback run as frmPatch's StartRollback runs it.
    /// </summary>
    public sealed class ProductFolder : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps the folders of separate tests apart.
        /// </summary>
        private readonly string top = Path.Combine(Path.GetTempPath(), "midevia-" + Guid.NewGuid().ToString("N"));

        public ProductFolder()
        {
            // The product's registry Path ends with a separator, as installers write it
            Root = Path.Combine(top, "product") + Path.DirectorySeparatorChar;
            Sources = Path.Combine(top, "sources");
            Directory.CreateDirectory(Sources);
            // ParentPatchFolder is built from Common.RootFolder, and PatchFolderPath needs the new
            // patch's ID, so these assignments must stay in this order.
            Common.RootFolder = Root;
            Common.ParentPatchFolder = Path.Combine(Common.RootFolder, "Patches");
            Common.Patch = new Patch { IsEnabledRollback = true };
            Common.PatchFolderPath = Path.Combine(Common.ParentPatchFolder, string.Format("PatchBackup-{0}", Common.Patch.ID));
            Common.CommonFolder = Path.Combine(top, "common");
            // Creating the backup folder also creates Root and Patches above it. Sources was
            // created earlier, while CommonFolder is only assigned, not created.
            Directory.CreateDirectory(Common.PatchFolderPath);
            // Without these two clears, executions and logs from an earlier test would carry into
            // this one.
            Common.PatchExecutions.Clear();
            Common.ClearLogsInThread();
        }

        public string Root { get; private set; }

        public string Sources { get; private set; }

        /// <summary>
        /// Works under any folder, such as Sources or Root, creating missing directories and
        /// returning the full path it wrote.
        /// </summary>
        public string Write(string folder, string relativePath, string content)
        {
            string path = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public string Read(string relativePath)
        {
            string path = Path.Combine(Root, relativePath);
            // A missing file gives null, so a test can tell a file removed by rollback from one
            // left with empty content.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public List<PatchExcecution> ReadExecutions()
        {
            // The log is named after the patch ID and kept in the patch's backup folder.
            // FileMode.Open throws if no log was written.
            using (FileStream fs = new FileStream(Path.Combine(Common.PatchFolderPath, string.Format("PatchExecutions-{0}.xml", Common.Patch.ID)), FileMode.Open))
            {
                return (List<PatchExcecution>)new XmlSerializer(typeof(List<PatchExcecution>)).Deserialize(fs);
            }
        }

        public void Rollback()
        {
            foreach (PatchExcecution execution in ReadExecutions())
            {
                // Execution types with no case here, such as service status and folder permission
                // changes, are passed over.
                switch (execution.Type)
                {
                    case ExecutionType.BackedUpAndCopiedExistingFile:
                        Common.FilePatch.CopyFileRollback(execution.Action as BackupFileAction);
                        break;
                    case ExecutionType.BackedUpExistingFolder:
                        Common.FilePatch.CopyFolderRollback(execution.Action as BackupFolderAction);
                        break;
                    case ExecutionType.AddedNewFile:
                        Common.FilePatch.NewFileRollback(execution.Action as AddedNewFileAction);
                        break;
                    case ExecutionType.AddedNewFolder:
                        Common.FilePatch.NewFolderRollback(execution.Action as AddedNewFolderAction);
                        break;
                    case ExecutionType.RegistryChange:
                        Common.RegistryCommand.RegistryRollback(execution.Action as RegistryChangeAction);
                        break;
                    case ExecutionType.RenameFile:
                        Common.FilePatch.RenameFileRollback(execution.Action as FileRenameAction);
                        break;
                    case ExecutionType.RenameFolder:
                        Common.FilePatch.RenameFolderRollback(execution.Action as FolderRenameAction);
                        break;
                    case ExecutionType.DBChange:
                        Common.FilePatch.DBChangeRollback(execution.Action as DatabaseChangeAction);
                        break;
                    case ExecutionType.ProcessChange:
                        Common.FilePatch.ProcessCallRollback(execution.Action as ProcessAction);
                        break;
                }
            }
            // Once the executions are undone, the backup folder is removed along with its log.
            Common.FileIO.DeleteFolder(Common.PatchFolderPath);
        }

        public void Dispose()
        {
            if (Directory.Exists(top))
            {
                // The recursive delete removes the product, sources and common folders together
                // with every file the test left.
                Directory.Delete(top, true);
            }
        }
    }
}
