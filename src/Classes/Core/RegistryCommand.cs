/*
 * Applies registry edits under the product's HKLM key and records each one through
 * BackupExecutionCommand so it can be undone later. RegistryPatch locates the product key with
 * GetProductKey. For CreateOrUpdate it creates the subkey if missing and sets the value, capturing
 * any earlier value first. For Delete it removes a single value, or exports the whole subkey with
 * regedit and then deletes its tree. RegistryRollback reads a recorded RegistryChangeAction and
 * either reimports an exported file or uses the previous and new key and value fields to delete or
 * restore. GetValue reads one value as a string, defaulting to the product key.
 */
using System;
using Microsoft.Win32;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using System.Diagnostics;
using System.IO;

namespace MideVia.Classes.Core
{
    public class RegistryCommand
    {
        /// <summary>
        /// Logs every field of the request, then applies it relative to the product key, and
        /// records enough prior state for RegistryRollback to reverse the change.
        /// </summary>
        public void RegistryPatch(RegistryChange registryChange)
        {
            Common.LogInThread("Registry Action Started");
            Common.LogInThread("Action: {0}", registryChange.Action);
            Common.LogInThread("KeyPath: {0}", registryChange.KeyPath);
            Common.LogInThread("ValueName: {0}", registryChange.ValueName);
            Common.LogInThread("ValueData: {0}", registryChange.ValueData);
            Common.LogInThread("RegistryValueKind: {0}", registryChange.RegistryValueKind);
            Common.LogInThread("BitnessDependancy: {0}", registryChange.BitnessDependancy);

            // The export file name is passed through FilePatchHandleSameFilename before use; it is
            // only used when a whole key is exported in the Delete branch.
            string regBackupFileName = Path.Combine(Common.PatchFolderPath, "0.reg");
            regBackupFileName = Common.FileCore.FilePatchHandleSameFilename(regBackupFileName, false);

            // Two separate handles are taken because each branch replaces its variable with a
            // subkey handle, while the tree delete still needs the product key itself.
            // GetProductKey returns null when neither registry view has the key.
            RegistryKey registryBackupKey = GetProductKey();
            RegistryKey registryModifyKey = GetProductKey();
            switch (registryChange.Action)
            {
                case RegistryAction.CreateOrUpdate:
                    // This read-only open is used only to test whether the key exists; the
                    // returned handle is not kept.
                    if (registryBackupKey.OpenSubKey(registryChange.KeyPath) == null)
                    {
                        registryBackupKey = registryBackupKey.CreateSubKey(registryChange.KeyPath);
                        Common.LogInThread("Key created");

                        // Only a new key path is recorded here and the previous key path is left
                        // empty, which is the case RegistryRollback treats as a created key and
                        // deletes as a whole tree.
                        Common.BackupExecutionCommand.AddRegistryExecution(RegistryAction.CreateOrUpdate, string.Empty, string.Empty, string.Empty, string.Empty, RegistryValueKind.Unknown, registryBackupKey.ToString(), string.Empty, string.Empty, RegistryValueKind.Unknown);
                    }
                    else
                    {
                        // The key is reopened writable because the SetValue below needs write
                        // access.
                        registryBackupKey = registryBackupKey.OpenSubKey(registryChange.KeyPath, true);
                    }

                    // An empty ValueName means the request only ensures the key exists, so nothing
                    // more is written or recorded.
                    if (!string.IsNullOrEmpty(registryChange.ValueName))
                    {
                        string subKeyName = registryBackupKey.ToString();
                        object valueData = registryBackupKey.GetValue(registryChange.ValueName);
                        string valueName = registryChange.ValueName;
                        RegistryValueKind valueType = RegistryValueKind.Unknown;

                        // The old value is captured before it is overwritten. For example, an
                        // existing DWord "Port" of 80 is recorded with its kind, so rollback can
                        // write 80 back as a DWord.
                        if (valueData != null)
                        {
                            valueType = registryBackupKey.GetValueKind(registryChange.ValueName);
                        }
                        else
                        {
                            // When the value did not exist, the previous name and data are
                            // blanked. Rollback then takes its "added a new value" path and
                            // deletes the new value name instead of restoring anything.
                            valueData = string.Empty;
                            valueName = string.Empty;
                        }

                        if (subKeyName == null)
                        {
                            subKeyName = string.Empty;
                        }

                        // The write happens only after the previous state has been read, so the
                        // recorded data is the state before the change.
                        registryBackupKey.SetValue(registryChange.ValueName, registryChange.ValueData, registryChange.RegistryValueKind);
                        Common.LogInThread("Value set");

                        Common.BackupExecutionCommand.AddRegistryExecution(RegistryAction.CreateOrUpdate, string.Empty, subKeyName, valueName, valueData, valueType, registryBackupKey.ToString(), registryChange.ValueName, registryChange.ValueData, registryChange.RegistryValueKind);
                    }
                    break;
                case RegistryAction.Delete:
                    // A missing key makes this null, so nothing is deleted and nothing is
                    // recorded.
                    registryModifyKey = registryModifyKey.OpenSubKey(registryChange.KeyPath, true);
                    if (registryModifyKey != null)
                    {
                        if (!string.IsNullOrEmpty(registryChange.ValueName))
                        {
                            string subKeyName = registryModifyKey.ToString();
                            object valueData = registryModifyKey.GetValue(registryChange.ValueName);
                            string valueName = registryChange.ValueName;
                            RegistryValueKind valueType = RegistryValueKind.Unknown;
                            if (valueData != null)
                            {
                                valueType = registryModifyKey.GetValueKind(registryChange.ValueName);
                            }
                            else
                            {
                                // When the value is absent, the previous key path is blanked as
                                // well. RegistryRollback's Delete case then finds no
                                // HKEY_LOCAL_MACHINE prefix and restores nothing.
                                valueData = string.Empty;
                                valueName = string.Empty;
                                subKeyName = string.Empty;
                            }
                            
                            // Passing false makes DeleteValue not throw when the value is already
                            // missing.
                            registryModifyKey.DeleteValue(registryChange.ValueName, false);
                            Common.LogInThread("Key value deleted");

                            Common.BackupExecutionCommand.AddRegistryExecution(RegistryAction.Delete, string.Empty, subKeyName, valueName, valueData, valueType, string.Empty, string.Empty, string.Empty, RegistryValueKind.Unknown);
                        }
                        else
                        {
                            // regedit /e exports the key and all its subkeys to the file, and Name
                            // gives the full path starting with the hive. Waiting for exit ensures
                            // the export is finished before the tree is deleted.
                            using (Process p = Process.Start("regedit.exe", string.Format("/e \"{0}\" \"{1}\"", regBackupFileName, registryModifyKey.Name)))
                            {
                                p.WaitForExit();
                            }

                            Common.LogInThread("Key backed up");

                            // The tree is deleted relative to the product key. Passing false means
                            // a key that has already gone causes no exception.
                            registryBackupKey.DeleteSubKeyTree(registryChange.KeyPath, false);
                            Common.LogInThread("Key tree deleted");

                            // Only the export file name is recorded, so the whole key is restored
                            // later by reimporting that file.
                            Common.BackupExecutionCommand.AddRegistryExecution(RegistryAction.Delete, regBackupFileName, string.Empty, string.Empty, string.Empty, RegistryValueKind.Unknown, string.Empty, string.Empty, string.Empty, RegistryValueKind.Unknown);
                        }
                    }
                    
                    break;
            }
            Common.LogInThread("Registry Action Complete");
        }

        /// <summary>
        /// Reverts one recorded change. An export file takes priority; otherwise the Action and
        /// whether the previous key path and value name are empty choose between deleting a key,
        /// deleting a value or restoring a value.
        /// </summary>
        public void RegistryRollback(RegistryChangeAction action)
        {
            Common.LogInThread("Reverting registry change");

            Process p;

            // registry export was performed
            if (!string.IsNullOrEmpty(action.BackedUpKeyPath))
            {
                Common.LogInThread("BackedUpKeyPath - {0}", action.BackedUpKeyPath);

                if (File.Exists(action.BackedUpKeyPath))
                {
                    // regedit /s imports the file silently, recreating the exported key and its
                    // values.
                    p = Process.Start("regedit.exe", string.Format("/s \"{0}\"", action.BackedUpKeyPath));
                    p.WaitForExit();
                    p.Dispose();
                    Common.LogInThread("Registry backup restored.");
                }
                else
                {
                    Common.LogInThread("Registry backup not found. Skipping.");
                }

                // The reimport restores the whole key, so the remaining fields are not consulted.
                return;
            }

            switch (action.Action)
            {
                case RegistryAction.CreateOrUpdate:
                    // created a registry sub key
                    // if it exists remove it
                    if (string.IsNullOrEmpty(action.PreviousKeyPath))
                    {
                        // Only HKEY_LOCAL_MACHINE paths are handled. The prefix is stripped to get
                        // a path relative to Registry.LocalMachine, so
                        // "HKEY_LOCAL_MACHINE\SOFTWARE\B\P\Sub" becomes "SOFTWARE\B\P\Sub"; paths
                        // under other hives are left untouched.
                        if (action.NewKeyPath.Contains("HKEY_LOCAL_MACHINE\\"))
                        {
                            string subKeyPath = action.NewKeyPath.Replace("HKEY_LOCAL_MACHINE\\", string.Empty);

                            Registry.LocalMachine.DeleteSubKeyTree(subKeyPath, false);

                            Common.LogInThread("Deleted key {0}", action.NewKeyPath);
                        }
                    }
                    // added a new value to an existing key
                    // if the key is still available delete the value again
                    else if (string.IsNullOrEmpty(action.PreviousValueName))
                    {
                        if (action.PreviousKeyPath.Contains("HKEY_LOCAL_MACHINE\\"))
                        {
                            string subKeyPath = action.PreviousKeyPath.Replace("HKEY_LOCAL_MACHINE\\", string.Empty);
                            RegistryKey key = Registry.LocalMachine.OpenSubKey(subKeyPath, true);
                            if (key == null)
                            {
                                Common.LogInThread("Key does not exist {0}... skipping", action.PreviousKeyPath);
                                // Returning here ends the whole rollback, which in this method has
                                // the same effect as breaking out of the switch.
                                return;
                            }

                            key.DeleteValue(action.NewValueName, false);
                            key.Close();

                            Common.LogInThread("Deleted value {0}", action.NewValueName);
                        }
                    }
                    // the tool just modified the subkey so change it back to what it was
                    else
                    {
                        if (!string.IsNullOrEmpty(action.PreviousValueName))
                        {
                            if (action.PreviousKeyPath.Contains("HKEY_LOCAL_MACHINE\\"))
                            {
                                string subKeyPath = action.PreviousKeyPath.Replace("HKEY_LOCAL_MACHINE\\", string.Empty);
                                RegistryKey key = Registry.LocalMachine.OpenSubKey(subKeyPath, true);
                                if (key == null)
                                {
                                    Common.LogInThread("Key does not exist {0}... skipping", action.PreviousKeyPath);
                                    return;
                                }

                                // The recorded previous data is written back with its recorded
                                // kind, overwriting whatever the patch set.
                                key.SetValue(action.PreviousValueName, action.PreviousValueData, action.PreviousRegistryValueKind);
                                key.Close();

                                Common.LogInThread("Restored value {0} with data {1} or type {2}", action.PreviousValueName, action.PreviousValueData, action.PreviousRegistryValueKind);
                            }
                        }
                    }
                    break;

                case RegistryAction.Delete:
                    // When the deleted value had not existed, the previous key path was recorded
                    // as empty, so this check fails and nothing is restored.
                    if (action.PreviousKeyPath.Contains("HKEY_LOCAL_MACHINE\\"))
                    {
                        string subKeyPath = action.PreviousKeyPath.Replace("HKEY_LOCAL_MACHINE\\", string.Empty);
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(subKeyPath, true);
                        if (key == null)
                        {
                            Common.LogInThread("Key does not exist {0}... skipping", action.PreviousKeyPath);
                            return;
                        }

                        // Only a single deleted value is restored here; deleted key trees were
                        // handled earlier by reimporting the export file.
                        key.SetValue(action.PreviousValueName, action.PreviousValueData, action.PreviousRegistryValueKind);
                        key.Close();

                        Common.LogInThread("Restored value {0} with data {1} or type {2}", action.PreviousValueName, action.PreviousValueData, action.PreviousRegistryValueKind);
                    }

                    break;
            }
        }

        /// <summary>
        /// Opens the product key writable, first as SOFTWARE\Brand\RegistryProductName in the
        /// 64-bit view, then under Wow6432Node in the 32-bit view. Returns null if neither exists.
        /// </summary>
        public RegistryKey GetProductKey()
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(string.Format(@"SOFTWARE\{0}\{1}", Common.Patch.Brand, Common.Patch.RegistryProductName), true);
            if (key == null)
            {
                key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(string.Format(@"SOFTWARE\Wow6432Node\{0}\{1}", Common.Patch.Brand, Common.Patch.RegistryProductName), true);
            }
            return key;
        }

        /// <summary>
        /// Returns a value's data as text, or null when the key, the subkey or the value is
        /// missing. Without a key it starts from the product key, and a null valueName reads the
        /// key's default value.
        /// </summary>
        public string GetValue(RegistryKey keyToLookInto = null, string subKeyPath = null, string valueName = null)
        {
            if (keyToLookInto == null)
            {
                // open the product registry key
                keyToLookInto = GetProductKey();
            }

            if (keyToLookInto == null)
            {
                // this key does not exist
                return null;
            }

            // The subkey is opened read-only, and it replaces the starting handle, which is not
            // disposed at this point.
            if (!string.IsNullOrWhiteSpace(subKeyPath))
            {
                // go into the subkey
                keyToLookInto = keyToLookInto.OpenSubKey(subKeyPath);
            }

            if (keyToLookInto == null)
            {
                // subkey doesnot exist
                return null;
            }

            // The using block disposes whichever key is being read, including a key the caller
            // passed in, so callers cannot use that handle afterwards.
            using (keyToLookInto)
            {
                // get the value for the queried key
                object value = keyToLookInto.GetValue(valueName);

                // the queried object might not exist
                if (value == null)
                {
                    return null;
                }

                // Non-string data is converted with ToString, so a DWord of 80 comes back as "80".
                return value.ToString();
            }
        }
    }
}
