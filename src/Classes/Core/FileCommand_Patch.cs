/*
 * Applies file and folder patch steps (add, rename, delete, create) and reverses them later. Each
 * forward method checks whether its target exists. When backups are on, it copies the old content
 * into Common.PatchFolderPath, makes the change, and then records an entry through
 * Common.BackupExecutionCommand. The rollback methods take recorded action objects and undo the
 * step: they copy backups back, delete added items or rename items back. DBChangeRollback runs a
 * stored rollback script against one of four database kinds. ProcessCallRollback launches a
 * program, a command line or a plugin from the rollback settings.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using FbConnection = FirebirdSql.Data.FirebirdClient.FbConnection;
using FirebirdSql.Data.FirebirdClient;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using FbCommand = FirebirdSql.Data.FirebirdClient.FbCommand;

namespace MideVia.Classes.Core
{
    /// <summary>
    /// Stateless; every method works through the shared Common helpers and the file system, so
    /// instances hold nothing between calls.
    /// </summary>
    public class FileCommand_Patch
    {
        /// <summary>
        /// Proceeds when the destination exists or isAddIfNotExist is true, since the condition
        /// reduces to exists || isAddIfNotExist. For example, exists=false with
        /// isAddIfNotExist=false logs a skip, while exists=true copies regardless of the flag.
        /// </summary>
        public void FilePatchAddFile(string sourceFullFilePath, string destinationFullFilePath, bool isAddIfNotExist, bool isBackup = true)
        {
            bool exists = File.Exists(destinationFullFilePath);
            if ((exists && !isAddIfNotExist) || isAddIfNotExist)
            {
                // The backup name comes from the source file's name, not the destination's. For
                // example, source C:\p\app.dll gives PatchFolderPath\app.dll.bak even if the
                // destination is named differently.
                string destinationBackupFile = Path.Combine(Common.PatchFolderPath, string.Format("{0}.bak", Path.GetFileName(sourceFullFilePath)));
                if (isBackup)
                {
                    if (exists)
                    {
                        // Passes false for a file path; FilePatchDeleteFolder passes true for
                        // folders.
                        destinationBackupFile = Common.FileCore.FilePatchHandleSameFilename(destinationBackupFile, false);
                        Common.FileIO.CopyFile(destinationFullFilePath, destinationBackupFile);
                        Common.LogInThread("Original file backed up.");
                    }
                }
                // Runs after the backup copy so the old destination content is captured before it
                // is overwritten.
                Common.FileIO.CopyFile(sourceFullFilePath, destinationFullFilePath, true, 3);
                if (isBackup)
                {
                    // An existing file records a backup/original pair to restore from. A newly
                    // added file records only its path, because there was nothing there before.
                    if (exists)
                        Common.BackupExecutionCommand.AddBackupExecution(destinationBackupFile, destinationFullFilePath);
                    else
                        Common.BackupExecutionCommand.AddNewFileExecution(destinationFullFilePath);
                }
                Common.LogInThread("New file copied.");
            }
            else
            {
                Common.LogInThread("Destination file does not exist. Skipping...");
            }
        }

        /// <summary>
        /// newName is a bare name joined to the original file's directory, so this only renames in
        /// place and never moves the file elsewhere.
        /// </summary>
        public void FilePatchRenameFile(string fullFilePath, string newName, bool isBackup = true)
        {
            string newPath = Path.Combine(Path.GetDirectoryName(fullFilePath), newName);

            // The collision check runs before the source existence check, so an occupied new name
            // throws even when the source file is missing.
            if (File.Exists(newPath))
            {
                throw new Exception("A file with the new name already exists.");
            }

            bool exists = File.Exists(fullFilePath);
            if (exists)
            {
                Common.FileIO.RenameFile(fullFilePath, newPath);

                if (isBackup)
                {
                    // Records the new path first and the original second; RenameFileRollback
                    // renames NewFileName back to OriginalFileName.
                    Common.BackupExecutionCommand.AddRenameFileExecution(newPath, fullFilePath);
                }
            }
            else
            {
                Common.LogInThread("File does not exist. Skipping...");
            }
        }

        public void FilePatchDeleteFile(string fullFilePath, bool isBackup = true)
        {
            bool exists = File.Exists(fullFilePath);
            if (exists)
            {
                // The backup name is worked out even when isBackup is false, but it is only used
                // inside the isBackup branches.
                string destinationBackupFile = Path.Combine(Common.PatchFolderPath, string.Format("{0}.bak", Path.GetFileName(fullFilePath)));
                destinationBackupFile = Common.FileCore.FilePatchHandleSameFilename(destinationBackupFile, false);
                if (isBackup)
                {
                    Common.FileIO.CopyFile(fullFilePath, destinationBackupFile);
                    Common.LogInThread("Original file backed up.");
                }
                // The delete runs only after the backup copy has completed. With isBackup false
                // nothing is recorded, and the file cannot be restored.
                Common.FileIO.DeleteNormalFile(fullFilePath);
                if (isBackup)
                    Common.BackupExecutionCommand.AddBackupExecution(destinationBackupFile, fullFilePath);
            }
            else
            {
                Common.LogInThread("Destination file does not exist. Skipping...");
            }
        }

        public void FilePatchRenameFolder(string fullFolderPath, string newName, bool isBackup = true)
        {
            // Same in-place rename as for files. The collision check uses Directory.Exists, so an
            // existing file with the new name does not trigger the exception here.
            string newPath = Path.Combine(Path.GetDirectoryName(fullFolderPath), newName);

            if (Directory.Exists(newPath))
            {
                throw new Exception("A file with the new name already exists.");
            }

            bool exists = Directory.Exists(fullFolderPath);
            if (exists)
            {
                Common.FileIO.RenameFolder(fullFolderPath, newPath);

                if (isBackup)
                {
                    Common.BackupExecutionCommand.AddRenameFolderExecution(newPath, fullFolderPath);
                }
            }
            else
            {
                Common.LogInThread("Folder does not exist. Skipping...");
            }
        }

        public void FilePatchDeleteFolder(string fullFolderPath, bool isBackup = true)
        {
            bool exists = Directory.Exists(fullFolderPath);
            if (exists)
            {
                // Stays null when isBackup is false; it is only passed on inside the second
                // isBackup branch.
                string destinationBackupFolderPath = null;
                if (isBackup)
                {
                    destinationBackupFolderPath = Path.Combine(Common.PatchFolderPath, string.Format("{0}.bak", Path.GetFileName(fullFolderPath)));
                    // Passes true because the path is a folder, unlike the file methods above.
                    destinationBackupFolderPath = Common.FileCore.FilePatchHandleSameFilename(destinationBackupFolderPath, true);
                    Common.FileIO.CopyFolder(fullFolderPath, destinationBackupFolderPath);
                    Common.LogInThread("Original folder backed up.");
                }
                Common.FileIO.DeleteFolder(fullFolderPath);
                if (isBackup)
                    Common.BackupExecutionCommand.AddFolderBackupExecution(destinationBackupFolderPath, fullFolderPath);
            }
            else
            {
                Common.LogInThread("Destination folder does not exist. Skipping...");
            }
        }

        /// <summary>
        /// Only a folder this call creates is recorded. An already existing folder is logged and
        /// left unrecorded.
        /// </summary>
        public void FilePatchAddFolder(string fullFolderPath, bool isBackup = true)
        {
            bool exists = Directory.Exists(fullFolderPath);
            if (!exists)
            {
                // CreateDirectory also creates any missing parent folders, but only fullFolderPath
                // itself is recorded.
                Directory.CreateDirectory(fullFolderPath);
                if (isBackup)
                    Common.BackupExecutionCommand.AddNewFolderExecution(fullFolderPath);
            }
            else
            {
                Common.LogInThread("Folder alread exists. Skipping...");
            }
        }

        /// <summary>
        /// Copies the backup file back to its original location. The backup itself stays in the
        /// patch folder.
        /// </summary>
        public void CopyFileRollback(BackupFileAction action)
        {
            Common.LogInThread("Restoring backup.");
            Common.LogInThread("OriginalFilePath - {0}", action.OriginalFilePath);
            Common.LogInThread("BackedUpFilePath - {0}", action.BackedUpFilePath);
            if (File.Exists(action.BackedUpFilePath))
            {
                // FileInfo.FullName turns the stored backup path into an absolute path before
                // copying.
                FileInfo fileInfo = new FileInfo(action.BackedUpFilePath);

                Common.FileIO.CopyFile(fileInfo.FullName, action.OriginalFilePath);

                Common.LogInThread("Original file rolled back up.");
            }
            else
            {
                Common.LogInThread("Backup file does not exist. Skipping...");
            }
        }

        /// <summary>
        /// Folder counterpart of CopyFileRollback: copies the whole backed-up folder back to the
        /// original folder path.
        /// </summary>
        public void CopyFolderRollback(BackupFolderAction action)
        {
            Common.LogInThread("Restoring backup.");
            Common.LogInThread("OriginalFilePath - {0}", action.OriginalFolderPath);
            Common.LogInThread("BackedUpFilePath - {0}", action.BackedUpFolderPath);
            if (Directory.Exists(action.BackedUpFolderPath))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(action.BackedUpFolderPath);

                Common.FileIO.CopyFolder(directoryInfo.FullName, action.OriginalFolderPath);

                Common.LogInThread("Original folder rolled back up.");
            }
            else
            {
                Common.LogInThread("Backup folder does not exist. Skipping...");
            }
        }

        /// <summary>
        /// Undoes an added file by deleting it; a missing file is only logged.
        /// </summary>
        public void NewFileRollback(AddedNewFileAction action)
        {
            Common.LogInThread("Deleting file");
            Common.LogInThread("FilePath - {0}", action.FilePath);
            if (File.Exists(action.FilePath))
            {
                Common.FileIO.DeleteNormalFile(action.FilePath);

                Common.LogInThread("File deleted.");
            }
            else
            {
                Common.LogInThread("File does not exist. Skipping...");
            }
        }

        public void NewFolderRollback(AddedNewFolderAction action)
        {
            Common.LogInThread("Deleting folder");
            // NewFolderName holds a full path, which is used directly for the existence check and
            // the delete.
            Common.LogInThread("FilePath - {0}", action.NewFolderName);
            if (Directory.Exists(action.NewFolderName))
            {
                Common.FileIO.DeleteFolder(action.NewFolderName);

                Common.LogInThread("Folder deleted.");
            }
            else
            {
                Common.LogInThread("Folder does not exist. Skipping...");
            }
        }

        /// <summary>
        /// Renames NewFileName back to OriginalFileName. The success path writes no further log
        /// line.
        /// </summary>
        public void RenameFileRollback(FileRenameAction action)
        {
            Common.LogInThread("Renaming file");

            if (File.Exists(action.NewFileName))
            {
                Common.FileIO.RenameFile(action.NewFileName, action.OriginalFileName);

            }
            else
            {
                Common.LogInThread("File does not exist. Skipping...");
            }
        }

        /// <summary>
        /// Folder counterpart of RenameFileRollback: renames NewFolderName back to
        /// OriginalFolderName.
        /// </summary>
        public void RenameFolderRollback(FolderRenameAction action)
        {
            Common.LogInThread("Renaming folder");

            if (Directory.Exists(action.NewFolderName))
            {
                Common.FileIO.RenameFolder(action.NewFolderName, action.OriginalFolderName);

            }
            else
            {
                Common.LogInThread("Folder does not exist. Skipping...");
            }
        }

        /// <summary>
        /// The RootFolder-relative path is used as the data file for Access, Firebird and SQL
        /// Server CE. SQL Server builds its connection from the script's server and database fields
        /// instead. A DatabaseType outside the four cases runs no script but still reaches the
        /// recording step at the end.
        /// </summary>
        public void DBChangeRollback(DatabaseChangeAction action)
        {
            Common.LogInThread("Running rollback script");
            Common.LogInThread("Original Script - {0}", action.DatabaseScript.Script);
            Common.LogInThread("Rollback Script - {0}", action.DatabaseScript.RollbackScript);
            string fullPath = Path.Combine(Common.RootFolder, action.DatabaseScript.DatabasePath);

            DatabaseType type = action.DatabaseScript.DatabaseType;
            switch (type)
            {
                case DatabaseType.MSAccess:
                    // The Jet 4.0 OLE DB provider opens an Access database file with the admin
                    // user and an empty password.
                    string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id=admin;Password=;", fullPath);
                    using (OleDbConnection connection = new OleDbConnection(connectionString))
                    {
                        try
                        {
                            connection.Open();

                            using (OleDbCommand command = connection.CreateCommand())
                            {
                                // For Access, CRLF line breaks become spaces, so a multi-line
                                // script runs as one line. The other providers keep line breaks as
                                // "\n".
                                command.CommandText = action.DatabaseScript.RollbackScript.Replace("\r\n", " ");
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception E)
                        {
                            throw E;
                        }
                        finally
                        {
                            // Close in finally runs whether the command succeeded or threw; the
                            // using block also disposes the connection.
                            connection.Close();
                        }
                    }

                    break;
                case DatabaseType.MSSQLServer:
                    // Uses SQL Server authentication with the user name and password stored on the
                    // script, not the current Windows user.
                    string sqlConnectionString = string.Format("Server={0};Database={1};User Id={2};Password={3};",
                        action.DatabaseScript.Server, action.DatabaseScript.Database, action.DatabaseScript.Username,
                        action.DatabaseScript.Password);
                    using (SqlConnection connection = new SqlConnection(sqlConnectionString))
                    {

                        try
                        {
                            connection.Open();

                            using (SqlCommand command = connection.CreateCommand())
                            {
                                command.CommandText = action.DatabaseScript.RollbackScript.Replace("\r\n", "\n");
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception E)
                        {
                            throw E;
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }

                    break;
                case DatabaseType.Firebird:
                    // Embedded server type opens the Firebird database file in-process, without a
                    // separate server, using fixed credentials.
                    FbConnectionStringBuilder fbBuilder = new FbConnectionStringBuilder();
                    fbBuilder.Database = fullPath;
                    fbBuilder.UserID = "SYSDBA";
                    fbBuilder.Password = "masterkey";
                    fbBuilder.Pooling = true;
                    fbBuilder.ServerType = FbServerType.Embedded;

                    string fbConnectionString = fbBuilder.ToString();
                    using (FbConnection connection = new FbConnection(fbConnectionString))
                    {
                        try
                        {
                            connection.Open();

                            using (FbCommand command = connection.CreateCommand())
                            {
                                command.CommandText = action.DatabaseScript.RollbackScript.Replace("\r\n", "\n");
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception E)
                        {
                            throw E;
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                    break;
                case DatabaseType.MSSQLServerCE:
                    // SQL Server CE opens the database file at fullPath directly.
                    string sqlCeConnectionString = string.Format("Data Source={0};Persist Security Info=False;", fullPath);
                    using (var connection = new SqlCeConnection(sqlCeConnectionString))
                    {
                        try
                        {
                            connection.Open();

                            using (var command = connection.CreateCommand())
                            {
                                command.CommandText = action.DatabaseScript.RollbackScript.Replace("\r\n", "\n");
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception E)
                        {
                            throw E;
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                    break;
            }

            // After the rollback script has run, and only when rollback is enabled on
            // Common.Patch, the same DatabaseScript is recorded again through
            // AddDatabaseExecution.
            if (Common.Patch.IsEnabledRollback)
            {
                Common.BackupExecutionCommand.AddDatabaseExecution(action.DatabaseScript);
            }
        }

        public void ProcessCallRollback(ProcessAction action)
        {
            Common.LogInThread("Running rollback script");
            Common.LogInThread("Original FilePath - {0}", action.ProcessCall.FilePath);
            Common.LogInThread("Rollback FilePath - {0}", action.ProcessCall.RollbackFilePath);
            Common.LogInThread("Original Paramaters - {0}", action.ProcessCall.Paramaters);
            Common.LogInThread("Rollback Paramaters - {0}", action.ProcessCall.RollbackParamaters);
            string fullPath;
            // The rollback executable is resolved against the installation root or against the
            // running application's base directory.
            if (action.ProcessCall.IsRollbackFileInInstallation)
            {
                fullPath = Path.Combine(Common.RootFolder, action.ProcessCall.RollbackFilePath);
            }
            else
            {
                Common.LogInThread("Will execute relative to (current dir): {0}", AppDomain.CurrentDomain.BaseDirectory);
                fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, action.ProcessCall.RollbackFilePath);
            }

            // CommandPrompt skips the existence check because it launches CMD.exe with the
            // parameters and never uses fullPath.
            if (action.ProcessCall.Type != ProcessCallType.CommandPrompt && !File.Exists(fullPath))
            {
                throw new Exception(fullPath + " doesn't exist.  Either file doesn't exist or the given path is invalid");
            }

            // Replaces the [ROOT] token with the quoted root folder. For example, "/p [ROOT]" with
            // root C:\App becomes /p "C:\App".
            string paramaters = action.ProcessCall.RollbackParamaters.Replace("[ROOT]", string.Format("\"{0}\"", Common.RootFolder));
            if (action.ProcessCall.Type == ProcessCallType.CommandPrompt || action.ProcessCall.Type == ProcessCallType.File)
            {
                Process process = null;
                switch (action.ProcessCall.Type)
                {
                    case ProcessCallType.File:
                        if (string.IsNullOrEmpty(paramaters))
                        {
                            Common.LogInThread("Will execute: " + fullPath);
                            // Process.Start can return null. That case is turned into an exception
                            // below, so a null process never reaches WaitForExit.
                            process = Process.Start(fullPath);
                        }
                        else
                        {
                            Common.LogInThread("Will execute: " + fullPath + " " + paramaters);
                            process = Process.Start(fullPath, paramaters);
                        }
                        break;
                    case ProcessCallType.CommandPrompt:
                        Common.LogInThread("Will execute: CMD /C " + paramaters);
                        process = Process.Start("CMD.exe", string.Format("/C {0}", paramaters));
                        break;
                }

                if (process != null)
                {
                    Common.LogInThread("Process Started successfully");
                }
                else
                {
                    throw new Exception("The process action failed to execute. This is most probably due to a configuration issue.");
                }

                // Without waiting, rollback continues while the started process may still be
                // running.
                if (action.ProcessCall.IsWaitForProcessTermination)
                {
                    Common.LogInThread("Waiting for process termination");
                    process.WaitForExit();
                }
                // Dispose releases the Process handle only; it does not stop a process that is
                // still running.
                process.Dispose();
            }
            else if (action.ProcessCall.Type == ProcessCallType.Plugin)
            {
                // Loads the plugin assembly from the file and instantiates the first type that
                // implements IPatchPlugin. First throws if no such type exists, and
                // Activator.CreateInstance needs a parameterless constructor.
                Assembly assembly = Assembly.LoadFrom(fullPath);

                Type type =
                    assembly.GetTypes().Where(t => t.GetInterfaces().Contains(typeof(IPatchPlugin))).First();
                IPatchPlugin patchPlugin = (IPatchPlugin)Activator.CreateInstance(type);

                // The parameter string is split into an argument array by CommandLineToArgs.
                // SoftFail is only logged, while Fail and None abort the rollback with an
                // exception.
                switch (patchPlugin.StartRollback(ProcessCommand.CommandLineToArgs(paramaters)))
                {
                    case EndResult.Success:
                        Common.LogInThread("Plugin has been rollbacked successfully!");
                        break;
                    case EndResult.SoftFail:
                        Common.LogInThread("Plugin rollback threw a soft fail!");
                        break;
                    case EndResult.Fail:
                        throw new Exception("Plugin rollback threw a fail!");
                    case EndResult.None:
                        throw new Exception("Plugin rollback does not have a return result set!");
                    default:
                        break;
                }
            }

            Common.LogInThread("Process Action Complete");
        }
    }
}
