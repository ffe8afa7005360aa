/*
 * Grants one access rule to files or folders under the installation root and can later put back
 * their earlier explicit rules. PermissionPatch resolves the target either as one relative path or
 * as a file-name pattern searched through every subfolder. For each target it snapshots the
 * explicit rules, adds the requested rule in memory and snapshots again. A comparison of the two
 * snapshots then decides whether to write the descriptor and record both snapshots with
 * Common.BackupExecutionCommand. The two rollback methods rebuild a descriptor from recorded
 * earlier rules, using GetFileSystemRights to turn stored integers back into rights flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;

namespace MideVia.Classes.Core
{
    /// <summary>
    /// Holds no fields; every method works only from its arguments and the shared Common settings.
    /// </summary>
    public class PermissionCommand
    {
        /// <summary>
        /// Dispatches on permission.FileType. FilePath treats FileNameOrPath as one path relative
        /// to Common.RootFolder; any other value treats it as a search pattern. FileSystemRights
        /// travels as an int and is cast to the enum only when the new rule is built.
        /// </summary>
        public void PermissionPatch(FilePermission permission)
        {
            Common.LogInThread("Permission Action Started");
            // Every input field is logged before any work, so a failed action still shows in the
            // log what it was asked to do.
            Common.LogInThread("FileType: {0}", permission.FileType);
            Common.LogInThread("FileNameOrPath: {0}", permission.FileNameOrPath);
            Common.LogInThread("AccountName: {0}", permission.AccountName);
            Common.LogInThread("FileSystemRights: {0}", permission.FileSystemRights);
            Common.LogInThread("AccessControlType: {0}", permission.AccessControlType);

            if(permission.FileType == PermissionFileType.FilePath)
            {
                // Without a leading separator the relative path is appended to the root. For
                // example, root C:\App and conf\a.ini give C:\App\conf\a.ini.
                string fileOrDirPath = Path.Combine(Common.RootFolder, permission.FileNameOrPath);

                // Path.Combine returns its second argument unchanged when that argument is rooted,
                // and a leading backslash counts as rooted, so the first character is dropped. For
                // example, root C:\App and \bin\app.exe would combine to just \bin\app.exe; after
                // Remove(0, 1) the result is C:\App\bin\app.exe.
                if (permission.FileNameOrPath.StartsWith("\\") == true)
                {
                    fileOrDirPath = Path.Combine(Common.RootFolder, permission.FileNameOrPath.Remove(0, 1));
                }

                bool isDir = false;

                // File.GetAttributes works for both files and folders and throws when the path
                // does not exist, so a missing target ends the action here, before any access rule
                // is read or written.
                FileAttributes attr = File.GetAttributes(fileOrDirPath); 
                if((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    isDir = true;
                }
                if(isDir == true)
                {
                    // Only explicit rules are read (includeInherited false), with identities
                    // translated to NTAccount names. The snapshot therefore holds the rules
                    // written on this folder itself, with accounts as names that can be compared
                    // as strings and later passed back to FileSystemAccessRule.
                    DirectorySecurity directorySecurity = Directory.GetAccessControl(fileOrDirPath);
                    AuthorizationRuleCollection authorizationRuleCollection = directorySecurity.GetAccessRules(includeExplicit: true, includeInherited: false, typeof(NTAccount));

                    // Each rule is copied into a FilePermission, the shape consumed by the backup
                    // and rollback code; FileNameOrPath and FileType are left as constructed on
                    // these copies.
                    var authorizationPrevList = new List<FilePermission>();
                    foreach (FileSystemAccessRule accessRule in authorizationRuleCollection)
                    {
                        FilePermission rulePermission = new FilePermission();
                        rulePermission.FileSystemRights = (int)accessRule.FileSystemRights;
                        rulePermission.AccountName = accessRule.IdentityReference.Value;
                        rulePermission.AccessControlType = accessRule.AccessControlType;
                        rulePermission.InheritanceFlags = accessRule.InheritanceFlags;
                        rulePermission.PropagationFlags = accessRule.PropagationFlags;

                        authorizationPrevList.Add(rulePermission);
                    }

                    //Apply file System rights

                    directorySecurity.AddAccessRule(new FileSystemAccessRule(
                        permission.AccountName,
                        (FileSystemRights)permission.FileSystemRights,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        permission.AccessControlType));

                    // The new rule so far exists only in the in-memory descriptor; nothing reaches
                    // disk until SetAccessControl. It uses ContainerInherit and ObjectInherit, so
                    // subfolders and files pick it up. AddAccessRule can merge it into an existing
                    // rule for the same account and type, so the rules are re-read to see exactly
                    // what would be written.
                    var authorizationNewRuleCollection = directorySecurity.GetAccessRules(includeExplicit: true, includeInherited: false, typeof(NTAccount));
                    var authorizationCurrentList = new List<FilePermission>();
                    foreach (FileSystemAccessRule accessRule in authorizationNewRuleCollection)
                    {
                        FilePermission rulePermission = new FilePermission();
                        rulePermission.FileSystemRights = (int)accessRule.FileSystemRights;
                        rulePermission.AccountName = accessRule.IdentityReference.Value;
                        rulePermission.AccessControlType = accessRule.AccessControlType;
                        rulePermission.InheritanceFlags = accessRule.InheritanceFlags;
                        rulePermission.PropagationFlags = accessRule.PropagationFlags;

                        authorizationCurrentList.Add(rulePermission);
                    }

                    // Two checks decide whether anything changed. A larger count means the rule
                    // was appended as a new entry. With equal counts, every earlier rule must
                    // still have an exact match. For example, with Bob Allow Read before, adding
                    // Bob Allow Write merges into one Bob Allow Read|Write rule. Counts are 1 and
                    // 1, but no current entry has Read alone, so the change is found.
                    bool isPermissionDifferent = false;
                    if (authorizationPrevList.Count != authorizationCurrentList.Count)
                    {
                        isPermissionDifferent = true;
                    }
                    else
                    {
                        foreach (var previous in authorizationPrevList)
                        {
                            bool isApplied = false;
                            foreach (var current in authorizationCurrentList)
                            {
                                // FileNameOrPath and FileType are never assigned on either
                                // snapshot, so the other five fields decide whether two rules
                                // match.
                                if ((current.AccessControlType == previous.AccessControlType) &&
                                    (current.AccountName == previous.AccountName) &&
                                    (current.FileNameOrPath == previous.FileNameOrPath) &&
                                    (current.FileSystemRights == previous.FileSystemRights) &&
                                    (current.FileType == previous.FileType) &&
                                    (current.InheritanceFlags == previous.InheritanceFlags) &&
                                    (current.PropagationFlags == previous.PropagationFlags))
                                {
                                    isApplied = true;
                                    break;
                                }
                            }
                            // One unmatched earlier rule is enough to call the descriptor changed,
                            // so the outer loop stops there.
                            if (isApplied == false)
                            {
                                isPermissionDifferent = true;
                                break;
                            }
                        }
                    }

                    // When the requested rule was already fully present, both snapshots are
                    // identical. Nothing is written and no rollback entry is recorded, so a
                    // repeated run adds no second entry.
                    if (isPermissionDifferent == true)
                    {
                        // SetAccessControl runs before the backup call, so if the write throws, no
                        // rollback entry is stored for this path.
                        Directory.SetAccessControl(fileOrDirPath, directorySecurity);

                        //Save permission for rollback
                        Common.BackupExecutionCommand.AddFolderPermissionExecution(authorizationCurrentList, authorizationPrevList, fileOrDirPath);
                    }
                    else
                    {
                        Common.LogInThread("Permission not different... Skipping");
                    }
                }
                else
                {
                    // Files get the same snapshot, add and compare sequence as folders. The added
                    // rule uses the constructor without inheritance flags, because a file has no
                    // children to pass it on to.
                    FileSecurity fileSecurity = File.GetAccessControl(fileOrDirPath);
                    AuthorizationRuleCollection authorizationRuleCollection = fileSecurity.GetAccessRules(includeExplicit: true, includeInherited: false, typeof(NTAccount));

                    var prevAccessRuleCollection = new List<FilePermission>();
                    foreach (FileSystemAccessRule fileSystemAccessRule in authorizationRuleCollection)
                    {
                        FilePermission rulePermission = new FilePermission();
                        rulePermission.FileSystemRights = (int)fileSystemAccessRule.FileSystemRights;
                        rulePermission.AccountName = fileSystemAccessRule.IdentityReference.Value;
                        rulePermission.AccessControlType = fileSystemAccessRule.AccessControlType;
                        rulePermission.InheritanceFlags = fileSystemAccessRule.InheritanceFlags;
                        rulePermission.PropagationFlags = fileSystemAccessRule.PropagationFlags;

                        prevAccessRuleCollection.Add(rulePermission);
                    }

                    fileSecurity.AddAccessRule(new FileSystemAccessRule(permission.AccountName, (FileSystemRights)permission.FileSystemRights, permission.AccessControlType));

                    // The descriptor is re-read after the add so that a merged or an appended rule
                    // shows up exactly as it would be written.
                    var newAccessRuleCollection = fileSecurity.GetAccessRules(includeExplicit: true, includeInherited: false, typeof(NTAccount));
                    var currentPermissionList = new List<FilePermission>();
                    foreach (FileSystemAccessRule fileSystemAccessRule in newAccessRuleCollection)
                    {
                        FilePermission rulePermission = new FilePermission();
                        rulePermission.FileSystemRights = (int)fileSystemAccessRule.FileSystemRights;
                        rulePermission.AccountName = fileSystemAccessRule.IdentityReference.Value;
                        rulePermission.AccessControlType = fileSystemAccessRule.AccessControlType;
                        rulePermission.InheritanceFlags = fileSystemAccessRule.InheritanceFlags;
                        rulePermission.PropagationFlags = fileSystemAccessRule.PropagationFlags;

                        currentPermissionList.Add(rulePermission);
                    }

                    bool isPermissionDifferent = false;
                    // This is the same change test as the folder branch: a different count, or any
                    // earlier rule without an exact match among the new ones.
                    if (prevAccessRuleCollection.Count != currentPermissionList.Count)
                    {
                        isPermissionDifferent = true;
                    }
                    else
                    {
                        foreach (var previous in prevAccessRuleCollection)
                        {
                            bool isApplied = false;
                            foreach (var current in currentPermissionList)
                            {
                                if ((current.AccessControlType == previous.AccessControlType) &&
                                    (current.AccountName == previous.AccountName) &&
                                    (current.FileNameOrPath == previous.FileNameOrPath) &&
                                    (current.FileSystemRights == previous.FileSystemRights) &&
                                    (current.FileType == previous.FileType) &&
                                    (current.InheritanceFlags == previous.InheritanceFlags) &&
                                    (current.PropagationFlags == previous.PropagationFlags))
                                {
                                    isApplied = true;
                                    break;
                                }
                            }
                            if (isApplied == false)
                            {
                                isPermissionDifferent = true;
                                break;
                            }
                        }
                    }

                    if (isPermissionDifferent == true)
                    {
                        // The backup receives this file's two snapshots together with its full
                        // resolved path, which the rollback later checks with File.Exists.
                        File.SetAccessControl(fileOrDirPath, fileSecurity);

                        //Save permission for rollback
                        Common.BackupExecutionCommand.AddFilePermissionExecution(currentPermissionList, prevAccessRuleCollection, fileOrDirPath);
                    }
                    else
                    {
                        Common.LogInThread("Permission not different... Skipping");
                    }
                }
                // This line is logged whether the write happened or the comparison skipped it.
                Common.LogInThread("Permission set");
            }
            else
            {
                // Here FileNameOrPath is a search pattern, such as *.config, matched against file
                // names in Common.RootFolder and all its subfolders. If nothing matches, the loop
                // does nothing and the action still logs completion.
                DirectoryInfo directoryInfo = new DirectoryInfo(Common.RootFolder);
                FileInfo[] files = directoryInfo.GetFiles(permission.FileNameOrPath,SearchOption.AllDirectories);

                foreach (var file in files)
                {
                    bool isDir = false;

                    FileAttributes attr = File.GetAttributes(file.FullName);
                    if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        isDir = true;
                    }
                    if (isDir == true)
                    {
                        // Builds the folder snapshots for this entry's full path, with the same
                        // inheriting rule as the single-path folder branch.
                        DirectorySecurity directorySecurity = Directory.GetAccessControl(file.FullName);
                        AuthorizationRuleCollection authorizationRuleCollection = directorySecurity.GetAccessRules(includeExplicit: true, includeInherited: false, typeof(NTAccount));

                        var authorizationPrevList = new List<FilePermission>();
                        foreach (FileSystemAccessRule accessRule in authorizationRuleCollection)
                        {
                            FilePermission rulePermission = new FilePermission();
                            rulePermission.FileSystemRights = (int)accessRule.FileSystemRights;
                            rulePermission.AccountName = accessRule.IdentityReference.Value;
                            rulePermission.AccessControlType = accessRule.AccessControlType;
                            rulePermission.InheritanceFlags = accessRule.InheritanceFlags;
                            rulePermission.PropagationFlags = accessRule.PropagationFlags;

                            authorizationPrevList.Add(rulePermission);
                        }

                        //Apply file System rights

                        directorySecurity.AddAccessRule(new FileSystemAccessRule(
                            permission.AccountName,
                            (FileSystemRights)permission.FileSystemRights,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            permission.AccessControlType));

                        var authorizationNewRuleCollection = directorySecurity.GetAccessRules(includeExplicit: true, includeInherited: false, typeof(NTAccount));
                        var authorizationCurrentList = new List<FilePermission>();
                        foreach (FileSystemAccessRule accessRule in authorizationNewRuleCollection)
                        {
                            FilePermission rulePermission = new FilePermission();
                            rulePermission.FileSystemRights = (int)accessRule.FileSystemRights;
                            rulePermission.AccountName = accessRule.IdentityReference.Value;
                            rulePermission.AccessControlType = accessRule.AccessControlType;
                            rulePermission.InheritanceFlags = accessRule.InheritanceFlags;
                            rulePermission.PropagationFlags = accessRule.PropagationFlags;

                            authorizationCurrentList.Add(rulePermission);
                        }

                        bool isPermissionDifferent = false;
                        foreach (var previous in authorizationPrevList)
                        {
                            foreach (var current in authorizationCurrentList)
                            {
                                if ((current.AccessControlType == previous.AccessControlType) &&
                                    (current.AccountName == previous.AccountName) &&
                                    (current.FileNameOrPath == previous.FileNameOrPath) &&
                                    (current.FileSystemRights == previous.FileSystemRights) &&
                                    (current.FileType == previous.FileType) &&
                                    (current.InheritanceFlags == previous.InheritanceFlags) &&
                                    (current.PropagationFlags == previous.PropagationFlags))
                                {
                                    isPermissionDifferent = true;
                                    break;
                                }
                            }
                            if (isPermissionDifferent == true)
                            {
                                break;
                            }
                        }
                        if (isPermissionDifferent == true)
                        {
                            // Writes this entry's descriptor and records both snapshots under its
                            // full path.
                            Directory.SetAccessControl(file.FullName, directorySecurity);

                            //Save permission for rollback
                            Common.BackupExecutionCommand.AddFolderPermissionExecution(authorizationCurrentList, authorizationPrevList, file.FullName);
                        }
                        else
                        {
                            Common.LogInThread("Permission not different... Skipping");
                        }
                    }
                    else
                    {
                        // This is the per-file version of the single-path file branch: snapshot
                        // the explicit rules, add the non-inheriting rule in memory, then snapshot
                        // again.
                        FileSecurity fileSecurity = File.GetAccessControl(file.FullName);
                        AuthorizationRuleCollection authorizationRuleCollection = fileSecurity.GetAccessRules(includeExplicit: true, includeInherited: false, typeof(NTAccount));

                        // Record all the access rules
                        var authorizationPrevList = new List<FilePermission>();
                        foreach (FileSystemAccessRule accessRule in authorizationRuleCollection)
                        {
                            FilePermission rulePermission = new FilePermission();
                            rulePermission.FileSystemRights = (int)accessRule.FileSystemRights;
                            rulePermission.AccountName = accessRule.IdentityReference.Value;
                            rulePermission.AccessControlType = accessRule.AccessControlType;
                            rulePermission.InheritanceFlags = accessRule.InheritanceFlags;
                            rulePermission.PropagationFlags = accessRule.PropagationFlags;

                            authorizationPrevList.Add(rulePermission);
                        }

                        //Apply file System rights

                        fileSecurity.AddAccessRule(new FileSystemAccessRule(permission.AccountName, (FileSystemRights)permission.FileSystemRights, permission.AccessControlType));

                        var authorizationNewRuleCollection = fileSecurity.GetAccessRules(includeExplicit: true, includeInherited: false, typeof(NTAccount));
                        var authorizationCurrentList = new List<FilePermission>();
                        foreach (FileSystemAccessRule accessRule in authorizationNewRuleCollection)
                        {
                            FilePermission rulePermission = new FilePermission();
                            rulePermission.FileSystemRights = (int)accessRule.FileSystemRights;
                            rulePermission.AccountName = accessRule.IdentityReference.Value;
                            rulePermission.AccessControlType = accessRule.AccessControlType;
                            rulePermission.InheritanceFlags = accessRule.InheritanceFlags;
                            rulePermission.PropagationFlags = accessRule.PropagationFlags;

                            authorizationCurrentList.Add(rulePermission);
                        }

                        bool isPermissionDifferent = false;
                        // A rule added as a new entry raises the count. A rule merged into an
                        // existing one keeps the count and is caught by the per-rule match below.
                        if (authorizationPrevList.Count != authorizationCurrentList.Count)
                        {
                            isPermissionDifferent = true;
                        }
                        else
                        {
                            foreach (var previous in authorizationPrevList)
                            {
                                bool isApplied = false;
                                foreach (var current in authorizationCurrentList)
                                {
                                    if ((current.AccessControlType == previous.AccessControlType) &&
                                        (current.AccountName == previous.AccountName) &&
                                        (current.FileNameOrPath == previous.FileNameOrPath) &&
                                        (current.FileSystemRights == previous.FileSystemRights) &&
                                        (current.FileType == previous.FileType) &&
                                        (current.InheritanceFlags == previous.InheritanceFlags) &&
                                        (current.PropagationFlags == previous.PropagationFlags))
                                    {
                                        isApplied = true;
                                        break;
                                    }
                                }
                                if (isApplied == false)
                                {
                                    isPermissionDifferent = true;
                                    break;
                                }
                            }
                        }

                        if (isPermissionDifferent == true)
                        {
                            // Each matched file is written and backed up on its own. If a later
                            // file throws, earlier files are already changed and already have
                            // rollback entries.
                            File.SetAccessControl(file.FullName, fileSecurity);

                            //Save permission for rollback
                            Common.BackupExecutionCommand.AddFilePermissionExecution(authorizationCurrentList, authorizationPrevList, file.FullName);
                        }
                        else
                        {
                            Common.LogInThread("Permission not different... Skipping");
                        }
                    }
                }
            }
            // This line is reached only when no target threw; an exception leaves the action
            // without this line.
            Common.LogInThread("Permission Action Complete");
        }

        /// <summary>
        /// Restores a folder's explicit rules from a recorded action. A fresh DirectorySecurity is
        /// filled only with the earlier rules and then written. The rule added by PermissionPatch
        /// is therefore absent, as is any other explicit rule not in the list. Inherited rules were
        /// never recorded, so they are not rebuilt here.
        /// </summary>
        public void PermissionFolderRollback(PermissionSetFolderAction action)
        {
            Common.LogInThread("Reversing access control");
            Common.LogInThread("Path - {0}", action.Path);
            // A folder removed since the patch is logged and skipped instead of throwing.
            if (Directory.Exists(action.Path) == true)
            {
                DirectorySecurity directorySecurity = new DirectorySecurity();
                
                foreach (FilePermission previousPermission in action.PreviousPermissions)
                {
                    // Each stored int goes through GetFileSystemRights before use, and the
                    // recorded inheritance and propagation flags are reused as they were read.
                    directorySecurity.AddAccessRule(new FileSystemAccessRule(previousPermission.AccountName, GetFileSystemRights(previousPermission.FileSystemRights), previousPermission.InheritanceFlags, previousPermission.PropagationFlags, previousPermission.AccessControlType));
                }

                Directory.SetAccessControl(action.Path, directorySecurity);
                Common.LogInThread("Access Control Restored");
            }
            else
            {
                Common.LogInThread("Folder does not exist. Skipping...");
            }
        }

        /// <summary>
        /// This is the file counterpart of PermissionFolderRollback, using the same
        /// rebuild-and-replace approach. A file that no longer exists is logged and skipped.
        /// </summary>
        public void PermissionFileRollback(PermissionSetFileAction action)
        {
            Common.LogInThread("Reversing access control");
            Common.LogInThread("Path - {0}", action.Path);
            if (File.Exists(action.Path) == true)
            {
                FileSecurity fileSecurity = new FileSecurity();

                foreach (FilePermission previousPermission in action.PreviousPermissions)
                {
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(previousPermission.AccountName, GetFileSystemRights(previousPermission.FileSystemRights), previousPermission.InheritanceFlags, previousPermission.PropagationFlags, previousPermission.AccessControlType));
                }

                File.SetAccessControl(action.Path, fileSecurity);
                Common.LogInThread("Access Control Restored");
            }
            else
            {
                Common.LogInThread("File does not exist. Skipping...");
            }
        }

        /// <summary>
        /// Rebuilds a FileSystemRights value from a stored integer by testing known flags one by
        /// one and OR-ing the matches. A flag counts only when all its bits are set, and bits
        /// outside the tested flags are dropped. For example, 0x301BF (Modify) matches Modify plus
        /// subsets such as Read, Write and ReadAndExecute, and their OR is 0x301BF again.
        /// </summary>
        public FileSystemRights GetFileSystemRights(int fileSystemRightsValue)
        {
            List<FileSystemRights> activeRights = new List<FileSystemRights>();

            if ((fileSystemRightsValue & (int)FileSystemRights.AppendData) == (int)FileSystemRights.AppendData)
            {
                activeRights.Add(FileSystemRights.AppendData);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.ChangePermissions) == (int)FileSystemRights.ChangePermissions)
            {
                activeRights.Add(FileSystemRights.ChangePermissions);
            }
            // CreateDirectories and AppendData share one bit value in FileSystemRights, so adding
            // AppendData sets that same bit. The same holds below for CreateFiles and WriteData,
            // ListDirectory and ReadData, and Traverse and ExecuteFile.
            if ((fileSystemRightsValue & (int)FileSystemRights.CreateDirectories) == (int)FileSystemRights.CreateDirectories)
            {
                activeRights.Add(FileSystemRights.AppendData);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.CreateFiles) == (int)FileSystemRights.CreateFiles)
            {
                activeRights.Add(FileSystemRights.WriteData);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.Delete) == (int)FileSystemRights.Delete)
            {
                activeRights.Add(FileSystemRights.Delete);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.DeleteSubdirectoriesAndFiles) == (int)FileSystemRights.DeleteSubdirectoriesAndFiles)
            {
                activeRights.Add(FileSystemRights.DeleteSubdirectoriesAndFiles);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.ExecuteFile) == (int)FileSystemRights.ExecuteFile)
            {
                activeRights.Add(FileSystemRights.ExecuteFile);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.FullControl) == (int)FileSystemRights.FullControl)
            {
                // FullControl is added only when every one of its bits is present; a value missing
                // any of them still gets its parts through the single-bit tests.
                activeRights.Add(FileSystemRights.FullControl);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.ListDirectory) == (int)FileSystemRights.ListDirectory)
            {
                activeRights.Add(FileSystemRights.ReadData);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.Modify) == (int)FileSystemRights.Modify)
            {
                activeRights.Add(FileSystemRights.Modify);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.Read) == (int)FileSystemRights.Read)
            {
                activeRights.Add(FileSystemRights.Read);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.ReadAndExecute) == (int)FileSystemRights.ReadAndExecute)
            {
                activeRights.Add(FileSystemRights.ReadAndExecute);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.ReadAttributes) == (int)FileSystemRights.ReadAttributes)
            {
                activeRights.Add(FileSystemRights.ReadAttributes);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.ReadData) == (int)FileSystemRights.ReadData)
            {
                activeRights.Add(FileSystemRights.ReadData);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.ReadExtendedAttributes) == (int)FileSystemRights.ReadExtendedAttributes)
            {
                activeRights.Add(FileSystemRights.ReadExtendedAttributes);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.ReadPermissions) == (int)FileSystemRights.ReadPermissions)
            {
                activeRights.Add(FileSystemRights.ReadPermissions);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.Synchronize) == (int)FileSystemRights.Synchronize)
            {
                activeRights.Add(FileSystemRights.Synchronize);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.TakeOwnership) == (int)FileSystemRights.TakeOwnership)
            {
                activeRights.Add(FileSystemRights.TakeOwnership);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.Traverse) == (int)FileSystemRights.Traverse)
            {
                activeRights.Add(FileSystemRights.ExecuteFile);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.Write) == (int)FileSystemRights.Write)
            {
                activeRights.Add(FileSystemRights.Write);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.WriteAttributes) == (int)FileSystemRights.WriteAttributes)
            {
                activeRights.Add(FileSystemRights.WriteAttributes);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.WriteData) == (int)FileSystemRights.WriteData)
            {
                activeRights.Add(FileSystemRights.WriteData);
            }
            if ((fileSystemRightsValue & (int)FileSystemRights.WriteExtendedAttributes) == (int)FileSystemRights.WriteExtendedAttributes)
            {
                activeRights.Add(FileSystemRights.WriteExtendedAttributes);
            }
            // Generic read
            if ((fileSystemRightsValue & (int)GenericRights.GENERIC_READ) == (int)GenericRights.GENERIC_READ)
            {
                // Generic bits have no FileSystemRights member, so each one found is replaced by a
                // specific right: read, write, execute or full control. Without these four tests
                // those bits would match no flag and be lost.
                activeRights.Add(FileSystemRights.Read);
            }
            // Generic write
            if ((fileSystemRightsValue & (int)GenericRights.GENERIC_WRITE) == (int)GenericRights.GENERIC_WRITE)
            {
                activeRights.Add(FileSystemRights.Write);
            }
            // Generic execute
            if ((fileSystemRightsValue & (int)GenericRights.GENERIC_EXECUTE) == (int)GenericRights.GENERIC_EXECUTE)
            {
                activeRights.Add(FileSystemRights.ExecuteFile);
            }
            // Generic all
            if ((fileSystemRightsValue & (int)GenericRights.GENERIC_ALL) == (int)GenericRights.GENERIC_ALL)
            {
                activeRights.Add(FileSystemRights.FullControl);
            }

            // The result starts with no rights, so an input with none of the tested bits returns
            // 0. Rights added more than once in activeRights are harmless under OR.
            FileSystemRights returnRights = 0;
            foreach (FileSystemRights rights in activeRights)
            {
                returnRights = returnRights | rights;
            }
            return returnRights;
        }
    }
}
