/*
 * Records each change a patch makes as a typed entry in the shared Common.PatchExecutions list,
 * then rewrites the whole list to an XML file in the patch folder, so the file on disk matches
 * memory after every step. Each Add method builds one action object holding that change's details,
 * such as paths, permission lists, service status, old and new registry values, a database script
 * or a process call. It wraps the action in a PatchExcecution tagged with the matching
 * ExecutionType, appends it in call order and calls SaveExecutions. Common.PatchFolderPath and
 * Common.Patch must be set before any Add call, because the save reads both.
 */
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
namespace MideVia.Classes.Core
{
    public class BackupExecutionCommand
    {
        public BackupExecutionCommand()
        { }
        /// <summary>
        /// Only the new folder's path is stored, and no earlier state is captured with it.
        /// </summary>
        public void AddNewFolderExecution(string newFolderPath)
        {
            AddedNewFolderAction action = new AddedNewFolderAction();
            action.NewFolderName = newFolderPath;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.AddedNewFolder;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// Keeps both where the copy of the existing file was written and where the original lives,
        /// so one entry links the two locations.
        /// </summary>
        public void AddBackupExecution(string backedUpFilePath, string originalFilePath)
        {
            BackupFileAction action = new BackupFileAction();
            action.BackedUpFilePath = backedUpFilePath;
            action.OriginalFilePath = originalFilePath;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.BackedUpAndCopiedExistingFile;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// Folder counterpart of AddBackupExecution, tagged BackedUpExistingFolder instead.
        /// </summary>
        public void AddFolderBackupExecution(string backedUpFolderPath, string originalFolderPath)
        {
            BackupFolderAction action = new BackupFolderAction();
            action.BackedUpFolderPath = backedUpFolderPath;
            action.OriginalFolderPath = originalFolderPath;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.BackedUpExistingFolder;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// The new path comes first in the parameter list and the original second, the reverse of
        /// the assignment order below, so callers must pass them in that order.
        /// </summary>
        public void AddRenameFileExecution(string newFilePath, string originalFilePath)
        {
            FileRenameAction action = new FileRenameAction();
            action.OriginalFileName = originalFilePath;
            action.NewFileName = newFilePath;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.RenameFile;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// Same argument order as the file rename: new folder path first, original second.
        /// </summary>
        public void AddRenameFolderExecution(string newFolderPath, string originalFolderPath)
        {
            FolderRenameAction action = new FolderRenameAction();
            action.OriginalFolderName = originalFolderPath;
            action.NewFolderName = newFolderPath;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.RenameFolder;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        public void AddNewFileExecution(string filePath)
        {
            AddedNewFileAction action = new AddedNewFileAction();
            action.FilePath = filePath;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.AddedNewFile;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// Stores the permission lists before and after the change together with the path, so one
        /// entry holds both sides.
        /// </summary>
        public void AddFolderPermissionExecution(List<FilePermission> newDirectorySecurity, List<FilePermission> previousDirectorySecurity, string path)
        {
            PermissionSetFolderAction action = new PermissionSetFolderAction();
            action.NewPermissions = newDirectorySecurity;
            action.PreviousPermissions = previousDirectorySecurity;
            action.Path = path;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.PermissionSetFolder;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }
        /// <summary>
        /// Same shape as the folder variant but tagged PermissionSetFile; the parameter names still
        /// say directory even though this records a file.
        /// </summary>
        public void AddFilePermissionExecution(List<FilePermission> newDirectorySecurity, List<FilePermission> previousDirectorySecurity, string path)
        {
            PermissionSetFileAction action = new PermissionSetFileAction();
            action.NewPermissions = newDirectorySecurity;
            action.PreviousPermissions = previousDirectorySecurity;
            action.Path = path;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.PermissionSetFile;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// Only the service name and the single status passed in are stored; the caller decides
        /// which status that is.
        /// </summary>
        public void AddServiceExecution(string serviceName, System.ServiceProcess.ServiceControllerStatus status)
        {
            ServiceAction action = new ServiceAction();
            action.ServiceName = serviceName;
            action.Status = status;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.ServiceStatusChange;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// One entry carries the RegistryAction kind, the backed-up key path, and the previous and
        /// new key path, value name, data and value kind.
        /// </summary>
        public void AddRegistryExecution(RegistryAction actionType, string backedUpKeyPath, string PreviousKeyPath, string PreviousValueName, object PreviousValueData, Microsoft.Win32.RegistryValueKind PreviousRegistryValueKind, string NewKeyPath, string NewValueName, object NewValueData, Microsoft.Win32.RegistryValueKind NewRegistryValueKind)
        {
            RegistryChangeAction action = new RegistryChangeAction();
            action.Action = actionType;
            action.BackedUpKeyPath = backedUpKeyPath;
            action.PreviousKeyPath = PreviousKeyPath;
            action.PreviousValueName = PreviousValueName;
            action.PreviousValueData = PreviousValueData;
            action.PreviousRegistryValueKind = PreviousRegistryValueKind;
            action.NewKeyPath = NewKeyPath;
            action.NewValueName = NewValueName;
            action.NewValueData = NewValueData;
            action.NewRegistryValueKind = NewRegistryValueKind;

            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.RegistryChange;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }
        /// <summary>
        /// Stores the whole DatabaseScript object as the action's payload.
        /// </summary>
        public void AddDatabaseExecution(DatabaseScript script)
        {
            DatabaseChangeAction action = new DatabaseChangeAction();
            action.DatabaseScript = script;

            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.DBChange;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// Stores the whole ProcessCall object as the action's payload.
        /// </summary>
        public void AddProcessExecution(ProcessCall processCall)
        {
            ProcessAction action = new ProcessAction();
            action.ProcessCall = processCall;
            PatchExcecution execution = new PatchExcecution();
            execution.Type = ExecutionType.ProcessChange;
            execution.Action = action;
            Common.PatchExecutions.Add(execution);
            SaveExecutions();
        }

        /// <summary>
        /// Writes every recorded entry, not only the newest, so each call costs more as the list
        /// grows.
        /// </summary>
        public void SaveExecutions()
        {
            // The file name comes from the patch ID: for example, ID "42" gives
            // "PatchExecutions-42.xml" in Common.PatchFolderPath.
            string path = Path.Combine(Common.PatchFolderPath, "PatchExecutions-" + Common.Patch.ID + ".xml");
            // FileMode.Create truncates an existing file on open, so if serializing throws
            // partway, the earlier contents are already gone.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<PatchExcecution>));
                xmlSerializer.Serialize(fs, Common.PatchExecutions);
            }
        }
    }
}
