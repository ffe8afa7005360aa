using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MideVia.Classes.Statics;
using MideVia.Forms;

namespace MideVia.Classes.Core
{
    public class FileIO
    {
        /// <summary>
        /// Copies a file over an existing one, retrying when the destination is locked.
        /// </summary>
        public void CopyFile(string sourceFullFilePath, string destinationFullFilePath)
        {
            CopyFile(sourceFullFilePath, destinationFullFilePath, true, 3);
        }

        /// <summary>
        /// Copies a file. A locked destination is tried again <paramref name="retries"/> times; then the user
        /// is asked what to do with each process that holds it (no one is asked in a silent run: the copy fails).
        /// </summary>
        public void CopyFile(string sourceFullFilePath, string destinationFullFilePath, bool isOverwrite, int retries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destinationFullFilePath));
            int attempt = 0;
            while (true)
            {
                try
                {
                    File.Copy(sourceFullFilePath, destinationFullFilePath, isOverwrite);
                    return;
                }
                catch (IOException ex)
                {
                    if (!isOverwrite || !File.Exists(destinationFullFilePath))
                    {
                        throw;
                    }

                    if (attempt < retries)
                    {
                        attempt++;
                        Common.LogInThread("{0} is in use, trying again ({1}/{2})", destinationFullFilePath, attempt, retries);
                        Thread.Sleep(1000);
                        continue;
                    }

                    if (Common.IsSilentRun || Common._frmPatch == null || !IsReleasedByUser(destinationFullFilePath))
                    {
                        throw new IOException(string.Format("{0} is locked: {1}", destinationFullFilePath, ex.Message), ex);
                    }
                }
            }
        }

        public void RenameFile(string fullFilePath, string newFullFilePath)
        {
            File.Move(fullFilePath, newFullFilePath);
        }

        public void RenameFolder(string fullFolderPath, string newFullFolderPath)
        {
            Directory.Move(fullFolderPath, newFullFolderPath);
        }

        /// <summary>
        /// Deletes a file, read-only or not.
        /// </summary>
        public void DeleteNormalFile(string fullFilePath)
        {
            File.SetAttributes(fullFilePath, FileAttributes.Normal);
            File.Delete(fullFilePath);
        }

        /// <summary>
        /// Deletes a folder with all its content.
        /// </summary>
        public void DeleteFolder(string fullFolderPath)
        {
            foreach (string file in Directory.GetFiles(fullFolderPath, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(fullFolderPath, true);
        }

        /// <summary>
        /// Copies a folder with all its content, overwriting the files that are there.
        /// </summary>
        public void CopyFolder(string sourceFullFolderPath, string destinationFullFolderPath)
        {
            Directory.CreateDirectory(destinationFullFolderPath);
            foreach (string folder in Directory.GetDirectories(sourceFullFolderPath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(destinationFullFolderPath, folder.Substring(sourceFullFolderPath.Length + 1)));
            }
            foreach (string file in Directory.GetFiles(sourceFullFolderPath, "*", SearchOption.AllDirectories))
            {
                CopyFile(file, Path.Combine(destinationFullFolderPath, file.Substring(sourceFullFolderPath.Length + 1)));
            }
        }

        /// <summary>
        /// Asks the user about each process that has the file loaded: Kill it, Retry, Skip to the next one or Abort.
        /// </summary>
        /// <returns><c>true</c> when the copy is to be tried again.</returns>
        private bool IsReleasedByUser(string fullFilePath)
        {
            List<Process> lockingProcesses = Process.GetProcesses().Where(process => IsFileLoadedBy(process, fullFilePath)).ToList();
            foreach (Process process in lockingProcesses)
            {
                ServiceKillDialogResult result = AskServiceKillDialog(process.ProcessName, fullFilePath, lockingProcesses.Count);
                Common.LogInThread("Process {0} is locking {1}: {2}", process.ProcessName, fullFilePath, result);
                switch (result)
                {
                    case ServiceKillDialogResult.Kill:
                        process.Kill();
                        process.WaitForExit();
                        return true;
                    case ServiceKillDialogResult.Retry:
                        return true;
                    case ServiceKillDialogResult.Skip:
                        continue;
                    default:
                        return false;
                }
            }
            return false;
        }

        private static bool IsFileLoadedBy(Process process, string fullFilePath)
        {
            try
            {
                return process.Modules.Cast<ProcessModule>().Any(module => string.Equals(module.FileName, fullFilePath, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                // Processes of other users or bitness cannot be read
                return false;
            }
        }

        /// <summary>
        /// Shows frmServiceKillDialog on frmPatch's dispatcher (the only code here that touches a window).
        /// </summary>
        private static ServiceKillDialogResult AskServiceKillDialog(string processName, string fileName, int processCount)
        {
            frmPatch patchWindow = (frmPatch)Common._frmPatch;
            ServiceKillDialogResult result = ServiceKillDialogResult.None;
            patchWindow.Dispatcher.Invoke(new Action(delegate()
            {
                frmServiceKillDialog dialog = patchWindow.GetNewServiceDialog();
                dialog.SetLockingProcess(processName, fileName, processCount);
                dialog.ShowDialog();
                result = dialog.ServiceKillDialogResult;
            }));
            return result;
        }
    }
}
