/*
 * Applies one patch entry (a PatchFile) to the installed tree and records each step with
 * Common.LogInThread. Bulk-delete actions are expanded into one FileDelete or FolderDelete entry
 * per matching item, and FilePatch calls itself for each. Every other action is resolved against
 * Common.CommonFolder when IsCommonDLL is set, and against Common.RootFolder otherwise, and the
 * real copy, rename or delete is handed to Common.FilePatch. Destinations starting with "*\" are
 * searched for everywhere under RootFolder, skipping anything under Common.ParentPatchFolder, and
 * file changes are gated by FilePatchVersionCheck. AddOrphansFilesToPatch extends
 * Common.Patch.Files before patching, and FilePatchHandleSameFilename finds a free name in
 * Common.PatchFolderPath.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using Replica;
using System.Reflection;

namespace MideVia.Classes.Core
{
    /// <summary>
    /// Holds no state of its own; every method reads and writes the shared Common members, so
    /// results depend on RootFolder, CommonFolder, ParentPatchFolder and Patch being set
    /// beforehand.
    /// </summary>
    public class FileCommand_Core
    {
        /// <summary>
        /// Carries out a single PatchFile and returns nothing; exceptions from the file-system
        /// calls below (for instance Directory.GetFiles on a missing folder) are not caught here
        /// and reach the caller.
        /// </summary>
        public void FilePatch(PatchFile file)
        {
            Common.LogInThread("File/Folder Action Started");
            Common.LogInThread("Source: {0}", file.Source);
            Common.LogInThread("NewName: {0}", file.NewName);
            Common.LogInThread("Destinations: {0}", string.Join(", ", file.Destinations));
            Common.LogInThread("Action: {0}", file.Action);
            Common.LogInThread("BitnessDependancy: {0}", file.BitnessDependancy);
            Common.LogInThread("FileVersion: {0}", file.FileVersion);
            Common.LogInThread("AssemblyVersion: {0}", file.AssemblyVersion);
            Common.LogInThread("IsCommonDLL: {0}", file.IsCommonDLL);

            // Only the three folder actions mark the entry as a directory; every other action that
            // gets past the switch is handled as a file action.
            bool isDirectory = false;
            switch (file.Action)
            {
                case PatchFileAction.FolderCreate:
                case PatchFileAction.FolderRename:
                case PatchFileAction.FolderDelete:
                    isDirectory = true;
                    break;
                // Bulk file delete: for each destination folder the matching files are listed, and
                // each one is turned into its own FileDelete entry that is applied by a recursive
                // call, after which the method returns without reaching the per-destination code
                // below.
                case PatchFileAction.FilesInFolderDelete:
                    foreach (var destination in file.Destinations)
                    {
                        var option = SearchOption.TopDirectoryOnly;
                        if (file.IsDeleteRecursive)
                        {
                            option = SearchOption.AllDirectories;
                        }

                        // Destinations are relative folders, placed under CommonFolder instead of
                        // RootFolder when IsCommonDLL is set.
                        var destinationFolder = Path.Combine(Common.RootFolder, destination);
                        if (file.IsCommonDLL)
                        {
                            destinationFolder = Path.Combine(Common.CommonFolder, destination);
                        }

                        var files = Directory.GetFiles(destinationFolder, file.DeleteFilter, option);
                        var excepted = Directory.GetFiles(destinationFolder, file.ExceptionFilter, option);
                        // Except compares full path strings, so a file that matches both filters
                        // is kept; with DeleteFilter "*.log" and ExceptionFilter "keep*.log",
                        // keep1.log survives while other.log is deleted.
                        files = files.Except(excepted).ToArray();

                        foreach (var deleteItem in files)
                        {
                            // Both sides are lowercased and the root text is removed, so
                            // "C:\App\Logs\a.log" under root "C:\App" becomes "\logs\a.log"; the
                            // leading backslash is stripped again later in the
                            // explicit-destination branch.
                            var filterItem = deleteItem.ToLowerInvariant().Replace(Common.RootFolder.ToLowerInvariant(), string.Empty);
                            if (file.IsCommonDLL)
                            {
                                filterItem = deleteItem.ToLowerInvariant().Replace(Common.CommonFolder.ToLowerInvariant(), string.Empty);
                            }

                            var fileClone = file.Clone();
                            // The clone becomes a single-destination FileDelete, so the recursive
                            // call takes the ordinary per-destination path instead of landing in
                            // this case again.
                            fileClone.Action = PatchFileAction.FileDelete;
                            fileClone.Destinations.Clear();
                            fileClone.Destinations.Add(filterItem);
                            // For IsCommonDLL entries the recursive call only uses the file name
                            // from Source, so the deleted file is looked up directly in
                            // CommonFolder.
                            fileClone.Source = Path.GetFileName(filterItem);

                            Common.LogInThread("Recursing method...");
                            FilePatch(fileClone);
                            Common.LogInThread("Recursing method...ok");

                        }

                    }

                    Common.LogInThread("File Action Complete");
                    return;
                // Bulk folder delete works the same way as the bulk file delete above, but lists
                // subfolders and recurses with FolderDelete entries.
                case PatchFileAction.FoldersInFolderDelete:
                    foreach (var destination in file.Destinations)
                    {
                        var option = SearchOption.TopDirectoryOnly;
                        if (file.IsDeleteRecursive)
                        {
                            option = SearchOption.AllDirectories;
                        }

                        var destinationFolder = Path.Combine(Common.RootFolder, destination);
                        if (file.IsCommonDLL)
                        {
                            destinationFolder = Path.Combine(Common.CommonFolder, destination);
                        }

                        // With IsDeleteRecursive set, nested folders that match the filter are
                        // listed as well as top-level ones.
                        var subDirectories = Directory.GetDirectories(destinationFolder, file.DeleteFilter, option);
                        var excepted = Directory.GetDirectories(destinationFolder, file.ExceptionFilter, option);
                        subDirectories = subDirectories.Except(excepted).ToArray();

                        foreach (var deleteItem in subDirectories)
                        {
                            var filterItem = deleteItem.ToLowerInvariant().Replace(Common.RootFolder.ToLowerInvariant(), string.Empty);
                            if (file.IsCommonDLL)
                            {
                                filterItem = deleteItem.ToLowerInvariant().Replace(Common.CommonFolder.ToLowerInvariant(), string.Empty);
                            }

                            var fileClone = file.Clone();
                            fileClone.Action = PatchFileAction.FolderDelete;
                            fileClone.Destinations.Clear();
                            fileClone.Destinations.Add(filterItem);
                            fileClone.Source = Path.GetFileName(filterItem);

                            Common.LogInThread("Recursing method...");
                            FilePatch(fileClone);
                            Common.LogInThread("Recursing method...ok");

                        }

                    }

                    Common.LogInThread("File Action Complete");
                    return;
            }

            string sourcePath = null;
            string sourceItemName = null;

            // Source is turned into a full path; a relative Source is resolved against the
            // process's current directory, as FileInfo and DirectoryInfo do.
            if (!isDirectory)
            {
                var fileInfo = new FileInfo(file.Source);
                sourcePath = fileInfo.FullName;
                sourceItemName = Path.GetFileName(fileInfo.FullName);
            }
            else
            {
                var dirInfo = new DirectoryInfo(file.Source);
                sourcePath = dirInfo.FullName;
                sourceItemName = Path.GetFileName(dirInfo.FullName);
            }

            // sourceItemName is only logged here; the wildcard branches below reuse the variable
            // as their search pattern.
            Common.LogInThread("Processing {0}", sourceItemName);

            // simpler solution for common folder (no destinations, no bitness, no BS, good for high impact patch with no need for file distribution config)
            if (file.IsCommonDLL)
            {
                // Files in the common branch always go to CommonFolder under the source's own file
                // name; Destinations are ignored.
                if (!isDirectory)
                {
                    var commonFilePath = Path.Combine(Common.CommonFolder, Path.GetFileName(file.Source));

                    // Version present in system does not match the expected one, skip
                    if (File.Exists(commonFilePath) && !FilePatchVersionCheck(commonFilePath, file.FileVersion, file.AssemblyVersion))
                    {
                        // The version check runs only when the target already exists, so a missing
                        // file still reaches the create step.
                        return;
                    }

                    switch (file.Action)
                    {
                        case PatchFileAction.FileCreateOrUpdate:
                        case PatchFileAction.FileUpdateOnly:
                            // The flag passed is true only for FileCreateOrUpdate, which is how
                            // that action is told apart from FileUpdateOnly inside
                            // FilePatchAddFile.
                            Common.FilePatch.FilePatchAddFile(file.Source, commonFilePath, file.Action == PatchFileAction.FileCreateOrUpdate);
                            Common.LogInThread("File copied");
                            break;
                        case PatchFileAction.FileRename:
                            Common.FilePatch.FilePatchRenameFile(commonFilePath, file.NewName);
                            Common.LogInThread("File renamed");
                            break;
                        case PatchFileAction.FileDelete:
                            Common.FilePatch.FilePatchDeleteFile(commonFilePath);
                            Common.LogInThread("File deleted");
                            break;
                    }
                }
                else
                {
                    // Common folders are located by FileFolderName rather than by Source.
                    var containingFolder = Path.Combine(Common.CommonFolder, file.FileFolderName);

                    switch (file.Action)
                    {
                        case PatchFileAction.FolderCreate:
                            Common.FilePatch.FilePatchAddFolder(containingFolder);
                            Common.LogInThread("Folder created");
                            break;
                        case PatchFileAction.FolderRename:
                            Common.FilePatch.FilePatchRenameFolder(containingFolder, file.NewName);
                            Common.LogInThread("Folder renamed");
                            break;
                        case PatchFileAction.FolderDelete:
                            Common.FilePatch.FilePatchDeleteFolder(containingFolder);
                            Common.LogInThread("Folder deleted");
                            break;
                    }
                }

                Common.LogInThread("File Action Complete");
                return;
            }

            // Default Destination handling (normal file handling)
            // DLLs and non-common files handling here:
            if (!isDirectory)
            {
                // With no destinations, a non-common file entry changes nothing and only logs
                // completion.
                if (file.Destinations.Count > 0)
                {

                    Common.LogInThread("Destination configured");
                    foreach (string destination in file.Destinations)
                    {

                        // If starts with *\, search source path for all instances of file
                        if (destination.StartsWith("*\\"))
                        {
                            // Wildcard destinations are searched under RootFolder only, never
                            // under CommonFolder.
                            var root = new DirectoryInfo(Common.RootFolder);

                            switch (file.Action)
                            {
                                case PatchFileAction.FileCreateOrUpdate:
                                case PatchFileAction.FileUpdateOnly:
                                    // A ".pdb" destination is not searched for directly; instead
                                    // the matching .exe and .dll binaries are found and the PDB is
                                    // written beside each of them.
                                    var isPDB = Path.GetExtension(destination).ToLower() == ".pdb";

                                    if (!isPDB)
                                    {
                                        // Path.GetFileName("*\\Foo.dll") gives "Foo.dll", which
                                        // becomes the search pattern used across all subfolders.
                                        sourceItemName = Path.GetFileName(destination);
                                        var itemsInDir = root.GetFiles(sourceItemName, SearchOption.AllDirectories);

                                        foreach (var item in itemsInDir)
                                        {
                                            // Matches inside the patch's own folder are skipped,
                                            // compared case-insensitively, so the staged patch
                                            // files are never overwritten by themselves.
                                            if (item.FullName.ToLower().Contains(Common.ParentPatchFolder.ToLower()))
                                            {
                                                continue;
                                            }

                                            // Version present in system does not match the expected one, skip
                                            if (!FilePatchVersionCheck(item.FullName, file.FileVersion, file.AssemblyVersion))
                                            {
                                                continue;
                                            }

                                            // The copy reads from the resolved full source path
                                            // and writes over each matching file that passed the
                                            // version check.
                                            Common.FilePatch.FilePatchAddFile(sourcePath, item.FullName, file.Action == PatchFileAction.FileCreateOrUpdate);
                                            Common.LogInThread("File copied");

                                        }

                                        // This break only ends the switch case early; it is
                                        // reached after the loop, so it just adds the log line
                                        // when nothing matched.
                                        if (itemsInDir.Count() == 0)
                                        {
                                            Common.LogInThread("Destination file does not exist. Skipping...");
                                            break;
                                        }

                                    }

                                    if (isPDB)
                                    {
                                        // For destination "*\\Tool.pdb" this searches for both
                                        // "Tool.exe" and "Tool.dll".
                                        var exeFileName = string.Format("{0}.exe", Path.GetFileNameWithoutExtension(destination));
                                        var dllFileName = string.Format("{0}.dll", Path.GetFileNameWithoutExtension(destination));
                                        
                                        var itemsInDir = root.GetFiles(exeFileName, SearchOption.AllDirectories);
                                        var itemsInDirDLL = root.GetFiles(dllFileName, SearchOption.AllDirectories);

                                        var filesToPatch = new List<FileInfo>();
                                        
                                        filesToPatch.AddRange(itemsInDir);
                                        filesToPatch.AddRange(itemsInDirDLL);

                                        foreach (var item in filesToPatch)
                                        {
                                            if (item.FullName.ToLower().Contains(Common.ParentPatchFolder.ToLower()))
                                            {
                                                continue;
                                            }

                                            Common.LogInThread("Handling PDBs");

                                            // The four-character extension is swapped, so
                                            // "C:\App\bin\Tool.dll" becomes "C:\App\bin\Tool.pdb";
                                            // PDB copies skip the version check and always pass
                                            // true as the create flag.
                                            var finalPath = string.Format("{0}.pdb", item.FullName.Substring(0, item.FullName.Length - 4));
                                            Common.FilePatch.FilePatchAddFile(sourcePath, finalPath, true, true);

                                            Common.LogInThread("File copied");

                                        }

                                        if (filesToPatch.Count() == 0)
                                        {
                                            Common.LogInThread("Destination PDB binary file does not exist. Skipping...");
                                            break;
                                        }
                                    }

                                    break;
                                case PatchFileAction.FileRename:
                                    {
                                        // Every matching file under RootFolder that passes the
                                        // version check is renamed to NewName.
                                        sourceItemName = Path.GetFileName(destination);
                                        var itemsInDir = root.GetFiles(sourceItemName, SearchOption.AllDirectories);

                                        foreach (var item in itemsInDir)
                                        {
                                            if (item.FullName.ToLower().Contains(Common.ParentPatchFolder.ToLower()))
                                            {
                                                continue;
                                            }

                                            Common.LogInThread("Before Processes");

                                            // Version present in system does not match the expected one, skip
                                            if (!FilePatchVersionCheck(item.FullName, file.FileVersion, file.AssemblyVersion))
                                            {
                                                continue;
                                            }

                                            Common.FilePatch.FilePatchRenameFile(item.FullName, file.NewName);
                                            Common.LogInThread("File renamed");

                                        }

                                        if (itemsInDir.Count() == 0)
                                        {
                                            Common.LogInThread("Destination file does not exist. Skipping...");
                                            break;
                                        }
                                        break;
                                    }
                                case PatchFileAction.FileDelete:
                                    {
                                        // Every matching file under RootFolder that passes the
                                        // version check is deleted.
                                        sourceItemName = Path.GetFileName(destination);
                                        var itemsInDir = root.GetFiles(sourceItemName, SearchOption.AllDirectories);

                                        foreach (var item in itemsInDir)
                                        {
                                            if (item.FullName.ToLower().Contains(Common.ParentPatchFolder.ToLower()))
                                            {
                                                continue;
                                            }

                                            Common.LogInThread("Before Processes");

                                            // Version present in system does not match the expected one, skip
                                            if (!FilePatchVersionCheck(item.FullName, file.FileVersion, file.AssemblyVersion))
                                            {
                                                continue;
                                            }

                                            Common.FilePatch.FilePatchDeleteFile(item.FullName);
                                            Common.LogInThread("File deleted");

                                        }

                                        if (itemsInDir.Count() == 0)
                                        {
                                            Common.LogInThread("Destination file does not exist. Skipping...");
                                            break;
                                        }
                                        break;
                                    }
                            }


                            // Moves on to the next destination so the explicit-path handling below
                            // is not applied to a wildcard destination.
                            continue;
                        }

                        else
                        {
                            // If starts with \, or does not have the filename, it contains more than one \, meaning there is a specific folder somewhere in the path, search
                            // there is bug that causes \ starts with paths in the xml file, remove the first \ if present

                            var fullPath = Path.Combine(Common.RootFolder, destination);
                            // Path.Combine returns its second argument unchanged when that
                            // argument is rooted, and "\bin\a.dll" counts as rooted, so without
                            // removing the backslash the result would leave RootFolder; with it,
                            // the path becomes RootFolder\bin\a.dll.
                            if (destination.StartsWith("\\"))
                            {
                                fullPath = Path.Combine(Common.RootFolder, destination.Remove(0, 1));
                            }

                            // Version present in system does not match the expected one, skip this destination
                            if (File.Exists(fullPath) && !FilePatchVersionCheck(fullPath, file.FileVersion, file.AssemblyVersion))
                            {
                                // Only this destination is skipped; later destinations of the same
                                // entry are still processed.
                                continue;
                            }

                            switch (file.Action)
                            {
                                case PatchFileAction.FileCreateOrUpdate:
                                case PatchFileAction.FileUpdateOnly:
                                    // Unlike the wildcard branch, this copy passes file.Source as
                                    // given rather than the resolved full path.
                                    Common.FilePatch.FilePatchAddFile(file.Source, fullPath, file.Action == PatchFileAction.FileCreateOrUpdate);
                                    Common.LogInThread("File copied");
                                    break;
                                case PatchFileAction.FileRename:
                                    Common.FilePatch.FilePatchRenameFile(fullPath, file.NewName);
                                    Common.LogInThread("File renamed");
                                    break;
                                case PatchFileAction.FileDelete:
                                    Common.FilePatch.FilePatchDeleteFile(fullPath);
                                    Common.LogInThread("File deleted");
                                    break;
                            }


                        }

                    }

                }

            }

            else
            {
                // Folder actions follow the same destination rules as file actions but never run a
                // version check.
                if (file.Destinations.Count > 0)
                {
                    Common.LogInThread("Destination configured");
                    foreach (string destination in file.Destinations)
                    {
                        if (destination.StartsWith("*\\"))
                        {
                            var root = new DirectoryInfo(Common.RootFolder);

                            switch (file.Action)
                            {
                                case PatchFileAction.FolderCreate:
                                    // Inside the switch, continue applies to the foreach loop, so
                                    // a wildcard FolderCreate is skipped and processing moves on
                                    // to the next destination.
                                    continue;
                                case PatchFileAction.FolderRename:
                                    {

                                        sourceItemName = Path.GetFileName(destination);
                                        // Each folder under RootFolder whose name matches, outside
                                        // the patch folder, is renamed to NewName; unlike the
                                        // delete case, no log line is written when nothing
                                        // matches.
                                        var itemsInDir = root.GetDirectories(sourceItemName, SearchOption.AllDirectories);

                                        foreach (var item in itemsInDir)
                                        {
                                            if (item.FullName.ToLower().Contains(Common.ParentPatchFolder.ToLower()))
                                            {
                                                continue;
                                            }

                                            Common.FilePatch.FilePatchRenameFolder(item.FullName, file.NewName);
                                            Common.LogInThread("Folder renamed");

                                        }

                                        break;
                                    }
                                case PatchFileAction.FolderDelete:
                                    {

                                        // Each folder under RootFolder whose name matches is
                                        // deleted, except those inside the patch folder.
                                        sourceItemName = Path.GetFileName(destination);
                                        var itemsInDir = root.GetDirectories(sourceItemName, SearchOption.AllDirectories);

                                        foreach (var item in itemsInDir)
                                        {
                                            if (item.FullName.ToLower().Contains(Common.ParentPatchFolder.ToLower()))
                                            {
                                                continue;
                                            }

                                            Common.FilePatch.FilePatchDeleteFolder(item.FullName);
                                            Common.LogInThread("Folder deleted");

                                        }

                                        if (itemsInDir.Count() == 0)
                                        {
                                            Common.LogInThread("Destination folder does not exist. Skipping...");
                                            break;
                                        }

                                        break;
                                    }
                            }


                            continue;
                        }
                        else
                        {
                            // If starts with \, or does not have the filename, it contains more than one \, meaning there is a specific folder somewhere in the path
                            // there is bug that causes \ starts with paths in the xml file, remove the first \ if present                            
                            var fullPath = Path.Combine(Common.RootFolder, destination);
                            // Leading-backslash destinations are trimmed for the same Path.Combine
                            // reason as in the file branch.
                            if (destination.StartsWith("\\"))
                            {
                                fullPath = Path.Combine(Common.RootFolder, destination.Remove(0, 1));
                            }

                            switch (file.Action)
                            {
                                case PatchFileAction.FolderCreate:
                                    Common.FilePatch.FilePatchAddFolder(fullPath);
                                    Common.LogInThread("Folder created");
                                    break;
                                case PatchFileAction.FolderRename:
                                    Common.FilePatch.FilePatchRenameFolder(fullPath, file.NewName);
                                    Common.LogInThread("Folder renamed");
                                    break;
                                case PatchFileAction.FolderDelete:
                                    Common.FilePatch.FilePatchDeleteFolder(fullPath);
                                    Common.LogInThread("Folder deleted");
                                    break;
                            }

                        }

                    }

                }

            }

            // Reached by every non-recursive path except the early returns in the common branch,
            // which log the same line themselves.
            Common.LogInThread("File Action Complete");
        }


        /// <summary>
        /// Returns true when both expectations are empty; each non-empty expectation must exactly
        /// equal the target's version, and a target that lacks that kind of version fails the
        /// check.
        /// </summary>
        public bool FilePatchVersionCheck(string currentFullFilePath, string expectedFileVersion, string expectedAssemblyVersion)
        {
            if (!string.IsNullOrEmpty(expectedFileVersion))
            {
                
                var currentTargetFileVersionInfo = FileVersionInfo.GetVersionInfo(currentFullFilePath);
                if(string.IsNullOrEmpty(currentTargetFileVersionInfo.FileVersion))
                {
                    Common.LogInThread("File does not have a file version. Skipping...");
                    return false;
                }

                var currentTargetFileVersionInfoVersion = new Version(currentTargetFileVersionInfo.FileVersion.Split(' ')[0]);
                var expectedVersionVersion = new Version(expectedFileVersion);

                // Version equality also compares unset parts, so an expected "1.2" does not match
                // a file version of 1.2.0.0.
                if (currentTargetFileVersionInfoVersion!= expectedVersionVersion)
                {
                    Common.LogInThread("Current file version {0} does not match expected version {1}. Skipping...", currentTargetFileVersionInfoVersion, expectedVersionVersion);
                    return false;
                }

            }

            if (!string.IsNullOrEmpty(expectedAssemblyVersion))
            {
                Version currentTargetFileAssemblyVersion = null;
                try
                {
                    // GetAssemblyName throws BadImageFormatException for files that are not
                    // managed assemblies, which is turned into a failed check; other exceptions,
                    // such as a missing file, propagate.
                    currentTargetFileAssemblyVersion = AssemblyName.GetAssemblyName(currentFullFilePath).Version;
                }
                catch (BadImageFormatException)
                {
                    Common.LogInThread("File does not have an assembly version. Skipping...");
                    return false;
                }
                var expectedAssemblyVersionVersion = new Version(expectedAssemblyVersion);
                
                if (currentTargetFileAssemblyVersion != expectedAssemblyVersionVersion)
                {
                    Common.LogInThread("Current assembly version {0} does not match expected version {1}. Skipping...", currentTargetFileAssemblyVersion, expectedAssemblyVersionVersion);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Should run before the entries are applied; each file in the executable's "Files" folder
        /// whose lowercased name matches no entry's FileFolderName gets a new entry, so it is
        /// copied over every existing copy found under RootFolder.
        /// </summary>
        public void AddOrphansFilesToPatch()
        {
            // The folder is located beside the running executable rather than relative to the
            // current directory.
            var filesFolder = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Files");
            if (Directory.Exists(filesFolder))
            {
                var filesDirectory = new DirectoryInfo(filesFolder);
                var filesSpecified = Common.Patch.Files.Select((file) => { return file.FileFolderName.ToLowerInvariant(); }).ToList();
                // Only top-level files are compared, because GetFiles is called without a search
                // option, and names are lowercased on both sides so the match ignores case.
                var filesPresent = filesDirectory.GetFiles().Select((file) => { return file.Name.ToLowerInvariant(); }).ToList();

                var difference = filesPresent.Where((file) => { return !filesSpecified.Contains(file); }).ToList();

                Common.LogInThread("Orphan files to be added: {0}", difference.Count);

                foreach (var orphanFile in difference)
                {
                    var file = new PatchFile();
                    // Orphans are update-only and carry no expected versions, so
                    // FilePatchVersionCheck passes them and only files that already exist
                    // somewhere under RootFolder are replaced.
                    file.BitnessDependancy = Bitness.Any;
                    file.Action = PatchFileAction.FileUpdateOnly;
                    file.IsCommonDLL = false;
                    file.Source = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Files", orphanFile);
                    // The wildcard destination is built from FileFolderName after Source has been
                    // set.
                    file.Destinations.Add(string.Format("*\\{0}", file.FileFolderName));

                    Common.Patch.Files.Add(file);
                }

            }
        }

        /// <summary>
        /// Returns the given path if nothing exists there; otherwise it tries "2.name", "3.name"
        /// and so on inside Common.PatchFolderPath until one is free, so "X\a.dll" with an existing
        /// a.dll gives PatchFolderPath\2.a.dll.
        /// </summary>
        public string FilePatchHandleSameFilename(string fullFilePath, bool isDirectory = false)
        {
            var fileOrFolderName = Path.GetFileName(fullFilePath);

            // store new name if other files are already present in the folder
            var num = 1;

            // Only the first test uses the caller's folder; every later candidate is built in
            // PatchFolderPath, and the loop ends only when a free name is found.
            while ((isDirectory && Directory.Exists(fullFilePath)) || (!isDirectory && File.Exists(fullFilePath)))
            {
                num++;
                var newName = string.Format("{0}.{1}", num, fileOrFolderName);
                fullFilePath = Path.Combine(Common.PatchFolderPath, newName);
            }

            return fullFilePath;
        }



    }
}
