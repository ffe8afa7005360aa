/*
 * Drives one patch through a WPF window. The constructor finds the installed product through the
 * registry, writes the derived backup and shared-folder paths into the static Common state, and
 * decides which of the Patch and Rollback buttons are enabled. Patching starts from the button, or
 * directly in a silent run. It prepares the backup folder and hands StartPatching to a worker
 * thread, which runs the version, dependency and service steps, then every task whose bitness and
 * plugin conditions match, and finally saves the executions. StartRollback reads that saved list
 * back and reverses each entry by its type. Both workers log through Common, and a 100 ms timer
 * copies new lines into the status list.
 */
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Serialization;
using Replica;
using MideVia.Classes.Core;

namespace MideVia.Forms
{
    public partial class frmPatch : Window
    {
        /// <summary>
        /// Ticks every 100 ms while a patch or rollback worker runs, calling OnLogCheck on a
        /// thread-pool thread. It is created in the constructor and started and stopped only by
        /// StartPatching and StartRollback.
        /// </summary>
        private System.Timers.Timer logTimer;
        /// <summary>
        /// Serializes OnLogCheck runs with each other and with StartRollback's clearing of the
        /// shared log and the list, so a tick cannot copy lines while both are being emptied.
        /// </summary>
        private object logLock = new object();

        /// <summary>
        /// Gets or sets the patch backup file.
        /// </summary>
        /// <value>
        /// The patch backup file.
        /// </value>
        public string PatchBackupFile
        {
            // Set by the constructor to PatchExecutions-{ID}.xml inside the patch backup folder.
            // Its existence marks the patch as applied, and StartRollback deserializes the
            // execution list from it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parent window.
        /// </summary>
        /// <value>
        /// The parent window.
        /// </value>
        public MainWindow ParentWindow
        {
            // Receives the restored patch model and a Bind call when patching finishes. Its
            // visibility also decides whether closing this window ends the process.
            get;
            set;
        }

        /// <summary>
        /// Collects consecutive period key presses typed in the description box. Five in a row show
        /// the parent window and close this one.
        /// </summary>
        string backToDevEgg = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="frmPatch" /> class.
        /// </summary>
        /// <param name="patch">The patch.</param>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="isSilentRun">if set to <c>true</c> [is silent run].</param>
        public frmPatch(Patch patch, MainWindow parentWindow, bool isSilentRun)
        {
            InitializeComponent();

            // Registers this window, the patch and the silent flag in the static Common state,
            // which the command classes read while patching.
            Common._frmPatch = this;

            Common.Patch = patch;
            Common.IsSilentRun = isSilentRun;
            ParentWindow = parentWindow;

            txtPatchDescription.Text = Common.Patch.Description;

            // Opens SOFTWARE\{Brand}\{RegistryProductName} writable in the 64-bit registry view,
            // and the next statement opens the same path in the 32-bit view. Either result is null
            // when the key does not exist there.
            var hklmSub64 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(string.Format(@"SOFTWARE\{0}\{1}", Common.Patch.Brand, Common.Patch.RegistryProductName), true);
            var hklm64 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(string.Format(@"SOFTWARE\{0}\{1}", Common.Patch.Brand, Common.Patch.RegistryProductName), true);

            // Use the LANDETRO products path or the please install dialog
            Microsoft.Win32.RegistryKey regKey = null;
            // Tries the 64-bit view first and falls back to the 32-bit view. A missing key is
            // turned into NullReferenceException so it shares one catch with a missing Path value,
            // which throws from ToString. If neither view yields a Path, both buttons are disabled
            // and the constructor returns early, so the log timer is never created and a silent
            // run never starts.
            try
            {
                if (hklmSub64 == null)
                {
                    throw new NullReferenceException();
                }
                Common.RootFolder = hklmSub64.GetValue("Path").ToString();
                regKey = hklmSub64;
            }
            catch (NullReferenceException)
            {
                try
                {
                    if (hklm64 == null)
                    {
                        throw new NullReferenceException();
                    }
                    Common.RootFolder = hklm64.GetValue("Path").ToString();
                    regKey = hklm64;
                }
                catch (NullReferenceException)
                {
                    System.Windows.MessageBox.Show("Make sure the product is installed on this machine!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    btnPatch.IsEnabled = btnRollback.IsEnabled = false;
                    return;
                }
            }

            // Paths derive from the install root. For example, root C:\App and ID 7 give
            // C:\App\Patches\PatchBackup-7 and, inside it, the backup file PatchExecutions-7.xml.
            Common.ParentPatchFolder = Path.Combine(Common.RootFolder, "Patches");
            Common.PatchFolderPath = Path.Combine(Common.ParentPatchFolder, string.Format("PatchBackup-{0}", Common.Patch.ID));

            PatchBackupFile = Path.Combine(Common.PatchFolderPath, string.Format("PatchExecutions-{0}.xml", Common.Patch.ID));

            // Picks the x86 common program files folder when InternalCheckIsWow64 reports true and
            // the native one otherwise, then appends the fixed common subfolder.
            if (Common.InternalCheckIsWow64())
            {
                Common.CommonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
            }
            else
            {
                Common.CommonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            }

            Common.CommonFolder = Path.Combine(Common.CommonFolder, "LANDETRO", "common");

            // Set the warning if needed to disable the ability to rollback
            if (!File.Exists(PatchBackupFile))
            {
                // With no execution file there is nothing to roll back, so the button starts
                // disabled.
                btnRollback.IsEnabled = false;
            }
            else   // Set the warning message about this patch already being applied
            {
                lblWarn.Content = "This patch is already applied!";
            }

            try
            {
                // regKey is whichever key supplied Path. A missing Build value throws
                // NullReferenceException from ToString and leaves the build string empty.
                Common.BuildVersionString = regKey.GetValue("Build").ToString();
            }
            catch (NullReferenceException)
            {
                Common.BuildVersionString = string.Empty;
            }
            // Both keys are closed only here, after the Build read, because regKey refers to one
            // of them.
            hklmSub64?.Close();
            hklm64?.Close();

            // Ensure that the rollback button can never be on if this patch doesn't support rollbacks at all.
            if (btnRollback.IsEnabled && !Common.Patch.IsEnabledRollback)
            {
                btnRollback.IsEnabled = false;
            }

            // The timer is created stopped. The workers start it, and its Elapsed handler runs
            // OnLogCheck off the UI thread.
            logTimer = new System.Timers.Timer(100);
            logTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnLogCheck);

            if (Common.IsSilentRun)
            {
                // A silent run starts patching at once with null arguments, which the handler
                // never reads. This happens inside the constructor, before any caller can show the
                // window.
                btnPatch_Click(null, null);
            }
        }


        /// <summary>
        /// Called when [log check].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs" /> instance containing the event data.</param>
        private void OnLogCheck(object source, ElapsedEventArgs e)
        {
            // Copies only log lines not yet in the list, using the list count as the index of the
            // first new line. For example, 12 logged lines and 9 listed ones fetch lines from
            // index 9 onward. Each line is added, selected and scrolled into view through three
            // synchronous dispatcher calls. The workers also call this directly with null
            // arguments at the end to flush any remaining lines.
            lock (logLock)
            {
                List<string> logsInThread = Common.GetLogsInThread();
                if (logsInThread.Count > lstStatus.Items.Count)
                {
                    List<string> newLogs = Common.GetLogsInThread(this.lstStatus.Items.Count);
                    foreach (string newLog in newLogs)
                    {
                        lstStatus.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(
                            delegate() { lstStatus.Items.Add(newLog); }));
                        lstStatus.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(
                                                   delegate() { lstStatus.SelectedIndex = lstStatus.Items.Count - 1; }));
                        lstStatus.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(
                            delegate() { lstStatus.ScrollIntoView(newLog); }));
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the btnPatch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnPatch_Click(object sender, RoutedEventArgs e)
        {
            // PatchFolderPath is only set after the constructor has read the product's Path value,
            // so it is empty when no install was found.
            if (string.IsNullOrWhiteSpace(Common.PatchFolderPath))
            {
                System.Windows.MessageBox.Show("Make sure the product is installed on this machine!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // BUILD ENSURANCE
            // Build Parent PatchFolder if it doesnt exist
            if (!Directory.Exists(Common.ParentPatchFolder))
            {
                // The Patches folder is set up only when it is first created. Its rules are put
                // into canonical order, then a full-control allow rule inherited by subfolders and
                // files is added. That rule is for the Network Service account on Windows major
                // version 6 and above, or for the NT Authority SID below that.
                Directory.CreateDirectory(Common.ParentPatchFolder);
                DirectoryInfo patchInfo = new DirectoryInfo(Common.ParentPatchFolder);
                DirectorySecurity dirSecurity = patchInfo.GetAccessControl(AccessControlSections.Access);
                
                CanonicalizeDacl(dirSecurity);
                
                bool bModified = false;
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // Vista and above
                    SecurityIdentifier networkServiceSId = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
                    dirSecurity.ModifyAccessRule(
                        AccessControlModification.Add,
                        new FileSystemAccessRule(
                            networkServiceSId,
                            FileSystemRights.FullControl,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow),
                        out bModified);
                }
                else
                {
                    // XP and below
                    SecurityIdentifier systemSId = new SecurityIdentifier(WellKnownSidType.NTAuthoritySid, null);
                    dirSecurity.ModifyAccessRule(
                        AccessControlModification.Add,
                        new FileSystemAccessRule(
                            systemSId,
                            FileSystemRights.FullControl,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow),
                        out bModified);
                }

                // Writes the modified rules back to the folder. Until this call the changes exist
                // only in dirSecurity.
                Directory.SetAccessControl(Common.ParentPatchFolder, dirSecurity);
            }

            // Remove the patch folder
            if (Directory.Exists(Common.PatchFolderPath))
            {
                Common.FileIO.DeleteFolder(Common.PatchFolderPath); // Delete it, and create again so we know its not messy
            }
            // The folder is recreated empty before the worker starts, so the backups inside come
            // only from this run. Any earlier PatchExecutions file is removed along with it.
            Directory.CreateDirectory(Common.PatchFolderPath);

            // Sets the window height to 470 and empties the status list so the timer's count-based
            // copy starts at zero, matching ClearLogsInThread in the worker.
            base.Height = 470;
            lstStatus.Items.Clear();

            // Patching runs on its own thread. Every UI change it makes goes through a
            // Dispatcher.Invoke call.
            Thread patchThread = new Thread(StartPatching);
            patchThread.Start();
        }

        /// <summary>
        /// Canonicalizes the dacl.
        /// </summary>
        /// <param name="objectSecurity">The object security.</param>
        private void CanonicalizeDacl(NativeObjectSecurity objectSecurity)
        {
            // Returns at once when the rules are already canonical; otherwise the DACL is rebuilt
            // from its SDDL form.
            if (objectSecurity == null)
            {
                throw new ArgumentNullException("objectSecurity");
            }
            if (objectSecurity.AreAccessRulesCanonical)
            {
                return;
            }

            // A canonically ordered ACL must have explicit entries before inherited entries
            RawSecurityDescriptor descriptor = new RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access));

            // Non-inherited entries are sorted into four buckets by type, with deny ahead of
            // allow, and inherited entries are kept together. Entries of any other type match no
            // case and are not placed, which the count check below detects.
            List<CommonAce> implicitDenyDacl = new List<CommonAce>();
            List<CommonAce> implicitDenyObjectDacl = new List<CommonAce>();
            List<CommonAce> inheritedDacl = new List<CommonAce>();
            List<CommonAce> implicitAllowDacl = new List<CommonAce>();
            List<CommonAce> implicitAllowObjectDacl = new List<CommonAce>();

            foreach (CommonAce ace in descriptor.DiscretionaryAcl)
            {
                if ((ace.AceFlags & AceFlags.Inherited) == AceFlags.Inherited)
                {
                    inheritedDacl.Add(ace);
                    continue;
                }

                switch (ace.AceType)
                {
                    case AceType.AccessAllowed:
                        implicitAllowDacl.Add(ace);
                        break;
                    case AceType.AccessDenied:
                        implicitDenyDacl.Add(ace);
                        break;
                    case AceType.AccessAllowedObject:
                        implicitAllowObjectDacl.Add(ace);
                        break;
                    case AceType.AccessDeniedObject:
                        implicitDenyObjectDacl.Add(ace);
                        break;
                }
            }

            int aceIndex = 0;
            // The rebuilt order is explicit deny, explicit object deny, explicit allow, explicit
            // object allow, then inherited. aceIndex counts the inserted entries.
            RawAcl newDacl = new RawAcl(descriptor.DiscretionaryAcl.Revision, descriptor.DiscretionaryAcl.Count);

            implicitDenyDacl.ForEach(
                delegate(CommonAce x)
                {
                    newDacl.InsertAce(aceIndex++, x);
                }
            );

            implicitDenyObjectDacl.ForEach(
                delegate(CommonAce x)
                {
                    newDacl.InsertAce(aceIndex++, x);
                }
            );

            implicitAllowDacl.ForEach(
                delegate(CommonAce x)
                {
                    newDacl.InsertAce(aceIndex++, x);
                }
            );

            implicitAllowObjectDacl.ForEach(
                delegate(CommonAce x)
                {
                    newDacl.InsertAce(aceIndex++, x);
                }
            );

            inheritedDacl.ForEach(
                delegate(CommonAce x)
                {
                    newDacl.InsertAce(aceIndex++, x);
                }
            );

            // If any entry was not placed, for example 5 entries in the DACL but only 4 inserted,
            // the security object is left unchanged rather than losing an entry.
            if (aceIndex != descriptor.DiscretionaryAcl.Count)
            {
                return;
            }

            // Swaps in the ordered DACL and writes it back through SDDL, so the caller's
            // dirSecurity carries the new order.
            descriptor.DiscretionaryAcl = newDacl;
            objectSecurity.SetSecurityDescriptorSddlForm(descriptor.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
        }

        /// <summary>
        /// Handles the Click event of the btnCopyToClipboard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Joins every status line, each followed by a line break (including the last), and
            // puts the text on the clipboard.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string listText in lstStatus.Items)
            {
                stringBuilder.AppendLine(listText);
            }
            System.Windows.Clipboard.SetText(stringBuilder.ToString());
        }

        /// <summary>
        /// Handles the Click event of the btnRollback control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRollback_Click(object sender, RoutedEventArgs e)
        {
            // Like patching, this clears the list and runs on a worker thread; StartRollback also
            // clears the shared log itself.
            base.Height = 470;
            lstStatus.Items.Clear();
            Thread rollbackThread = new Thread(StartRollback);
            rollbackThread.Start();
        }

        /// <summary>
        /// Called when [closing].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Usually False, but on patch data side, its true
            if (ParentWindow.Visibility != Visibility.Visible)
            {
                // When the parent is hidden, this window is the only visible one, so closing it
                // ends the process with code 0.
                Environment.Exit(0);
            }
        }

        private void txtPatchDescription_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key other than a period resets the sequence, so only five consecutive period
            // presses match. The parent is made visible before Close, so Window_Closing does not
            // exit the process.
            switch (e.Key)
            {
                case Key.OemPeriod:
                    backToDevEgg += ".";
                    break;
                default:
                    backToDevEgg = string.Empty;
                    break;
            }
            if (backToDevEgg.Contains("....."))
            {
                ParentWindow.Visibility = Visibility.Visible;
                backToDevEgg = string.Empty;
                base.Close();
            }
        }

        #region Patching

        /// <summary>
        /// Starts the patching.
        /// </summary>
        private void StartPatching()
        {
            // Holds a clone taken before any step runs. The finally block puts it back into
            // Common.Patch and hands it to the parent window, so changes made to the model while
            // patching do not persist.
            Patch oldPatch = null;
            try
            {
                // Clears the shared log before starting the timer, so OnLogCheck's count
                // comparison begins from an empty list.
                Common.ClearLogsInThread();
                logTimer.Start();

                Common.LogInThread("Patching started");
                Common.LogInThread("Patch ID: {0}", Common.Patch.ID);

                // Status becomes Installing here, then Installed on success or Failed in the
                // catch.
                Common.PatchStateCommand.SavePatchStatus(Common.Patch.ID.ToString(), PatchStatus.Installing);

                // Clear the collection incase for some reason the same patch was applied twice in the session
                Common.PatchExecutions.Clear();

                oldPatch = Common.Patch.Clone();

                #region Version Check
                Common.LogInThread("-----------------------------");
                // An exception from these checks or any later step jumps to the catch. That skips
                // the remaining tasks, the service restart and the saving of executions.
                Common.VersionCommand.ProductVersionCheck();
                Common.LogInThread("-----------------------------");
                #endregion

                #region Dependency Check
                Common.LogInThread("-----------------------------");
                Common.DependancyCommand.DependancyCheck();
                Common.LogInThread("-----------------------------");
                #endregion

                #region Service Stopping Items
                Common.LogInThread("-----------------------------");
                Common.ServiceCommand.StopPatchServices();
                Common.LogInThread("-----------------------------");
                #endregion

                // Copy orphaned files that are supposed to be removed into the patch backup folder
                Common.FileCore.AddOrphansFilesToPatch();

                // This will perform the core updates, think of it as the progress bar of patching (Ex. 1/4: Patching Files)
                List<Task> patchTasks = Common.Patch.Tasks;

                // Patch!
                foreach (Task task in patchTasks)
                {
                    // Skip tasks for different bit systems
                    if (!Common.IsTaskMatchBitness(task))
                    {
                        // Tasks for the other bitness are skipped before their conditions are
                        // evaluated, so their plugins are never loaded.
                        continue;
                    }

                    // Check task conditional states
                    if (IsConditionsMet(task.ConditionalPlugins))
                    {
                        // Run chain of operations based on changes
                        if (task is PatchFile)
                        {
                            // Each task type goes to its own command. A task of any other type
                            // matches no branch and is skipped without a log line.
                            Common.LogInThread("-----------------------------");
                            Common.FileCore.FilePatch(task as PatchFile);
                            Common.LogInThread("-----------------------------");
                        }
                        else if (task is FilePermission)
                        {
                            Common.LogInThread("-----------------------------");
                            Common.Permission.PermissionPatch(task as FilePermission);
                            Common.LogInThread("-----------------------------");
                        }
                        else if (task is ProcessCall)
                        {
                            Common.LogInThread("-----------------------------");
                            Common.ProcessCommand.ProcessPatch(task as ProcessCall);
                            Common.LogInThread("-----------------------------");
                        }
                        else if (task is RegistryChange)
                        {
                            Common.LogInThread("-----------------------------");
                            Common.RegistryCommand.RegistryPatch(task as RegistryChange);
                            Common.LogInThread("-----------------------------");
                        }
                        else if (task is DatabaseScript)
                        {
                            Common.LogInThread("-----------------------------");
                            Common.DBScriptCommand.DBScriptPatch(task as DatabaseScript);
                            Common.LogInThread("-----------------------------");
                        }
                        else if (task is XMLChange)
                        {
                            Common.LogInThread("-----------------------------");
                            Common.XMLCommand.XMLChangePatch(task as XMLChange);
                            Common.LogInThread("-----------------------------");
                        }
                    }
                }

                #region Service Starting Items
                Common.LogInThread("-----------------------------");
                // Services are started again only after all tasks, so every task runs while they
                // are stopped.
                Common.ServiceCommand.StartPatchServices();
                Common.LogInThread("-----------------------------");
                #endregion



                // Save the rollback file
                Common.BackupExecutionCommand.SaveExecutions();

                // Finished Patching
                Common.LogInThread("Patch Complete");
                // Rollback becomes available only after the executions are saved. The button is
                // changed through its dispatcher because this code runs on the worker thread.
                if (Common.Patch.IsEnabledRollback)
                {
                    btnRollback.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(
                        delegate() { btnRollback.IsEnabled = true; }));
                }

                Common.PatchStateCommand.SavePatchStatus(Common.Patch.ID.ToString(), PatchStatus.Installed);
            }
            catch (Exception ex)
            {
                // On failure, an interactive run asks whether to roll back when the patch allows
                // it. A silent run always rolls back, whatever IsEnabledRollback says. In both
                // cases StartRollback runs on this same worker thread.
                Common.LogInThread(ex, "Start Patching");

                // Check to rollback
                if (Common.Patch.IsEnabledRollback && !Common.IsSilentRun)
                {
                    MessageBoxResult messageRes = System.Windows.MessageBox.Show("Patch was not successful. Would you like to rollback the changes?", "Error Patching", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (messageRes == MessageBoxResult.Yes)
                    {
                        StartRollback();
                    }
                }

                // If its a silent run, rollback
                if (Common.IsSilentRun)
                {
                    StartRollback();
                }

                // Failed is saved even after a rollback, overwriting the Pending status that a
                // successful StartRollback has just written.
                Common.PatchStateCommand.SavePatchStatus(Common.Patch.ID.ToString(), PatchStatus.Failed);
            }
            finally
            {
                // The final flush, timer stop and model restore are wrapped so that their own
                // exceptions are only logged. The inner finally makes a silent run exit with code
                // 0 whatever happened.
                try
                {
                    // Run one last log check
                    OnLogCheck(null, null);

                    logTimer.Stop();

                    // Set the repository object to the old object, because it didn't change at all, all a model for patching
                    Common.Patch = oldPatch;
                    // Parent updates are marshalled to its dispatcher: it receives the restored
                    // patch and is then re-bound.
                    ParentWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(
                         delegate() { ParentWindow.Patch = Common.Patch; }));
                    ParentWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(
                        delegate() { ParentWindow.Bind(); }));
                }
                catch (Exception ex)
                {
                    // Log the exception, but we dont do anything
                    Common.LogInThread(ex, "Start Patching Finally");
                }
                finally
                {
                    if (Common.IsSilentRun)
                    {
                        // Close the application after the silent run
                        Environment.Exit(0);
                    }
                }
            }
        }

        /// <summary>
        /// Ises the conditions met.
        /// </summary>
        /// <param name="conditions">The conditions.</param>
        /// <returns></returns>
        public bool IsConditionsMet(List<ConditionalPlugin> conditions)
        {
            // Every condition must match. The first one whose result differs from ExpectedResult
            // returns false, and an empty list returns true. Each condition loads its assembly
            // from FilePath, takes the first type implementing IPatchConditionPlugin and creates
            // it through its parameterless constructor. First throws when no type implements the
            // interface, which fails the whole patch.
            foreach (ConditionalPlugin condition in conditions)
            {
                Common.LogInThread("Loading conditional plugin: {0}", condition);

                Assembly plugin = Assembly.LoadFrom(condition.FilePath);
                Type pluginType = plugin.GetTypes()
                    .Where(t => t.GetInterfaces()
                    .Contains(typeof(IPatchConditionPlugin))).First();

                IPatchConditionPlugin conditionPlugin = (IPatchConditionPlugin)Activator.CreateInstance(pluginType);

                Common.LogInThread("Checking for condition: {0}", conditionPlugin.GetConditionDescription());

                // [ROOT] is replaced by the install root in double quotes before
                // ProcessCommand.CommandLineToArgs splits the string. For example, "[ROOT] x" with
                // root C:\App becomes "\"C:\App\" x".
                string paramaterString = condition.Paramaters.Replace("[ROOT]", string.Format("\"{0}\"", Common.RootFolder));
                bool result = conditionPlugin.GetConditionResult(ProcessCommand.CommandLineToArgs(paramaterString));

                if (condition.ExpectedResult != result)
                {
                    Common.LogInThread("Condition was not met. Skipping task.");
                    return false;
                }
                Common.LogInThread("Condition was met");
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Starts the rollback.
        /// </summary>
        private void StartRollback()
        {
            try
            {
                // Clears the shared log and the list together under logLock, so a timer tick
                // cannot copy old lines between the two clears. This runs from the button's thread
                // or from StartPatching's catch, both off the UI thread.
                lock (logLock)
                {
                    Common.ClearLogsInThread();
                    lstStatus.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(
                        delegate() { lstStatus.Items.Clear(); }));
                }
                logTimer.Start();

                Common.LogInThread("Rollback started");

                // Check if the patch backup file exists
                if (!File.Exists(PatchBackupFile))
                {
                    // Without the execution file there is nothing to reverse. The catch below logs
                    // this and the saved status is left unchanged.
                    throw new Exception("Execution file does not exist: " + PatchBackupFile);
                }

                // Deserialize the rollback
                List<PatchExcecution> patches;
                // The file holds the execution list as XML in the form List<PatchExcecution>.
                using (FileStream fs = new FileStream(PatchBackupFile, System.IO.FileMode.Open))
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(List<PatchExcecution>));
                    patches = (List<PatchExcecution>)mySerializer.Deserialize(fs);
                }

                Common.LogInThread("-----------------------------");
                Common.LogInThread("Reversing {0} executions.", patches.Count);
                Common.LogInThread("-----------------------------");

                // Entries are replayed in the order stored in the file. Each type maps to one
                // rollback call, with the action cast to its matching class, and types without a
                // case are skipped.
                foreach (PatchExcecution execution in patches)
                {
                    switch (execution.Type)
                    {
                        case ExecutionType.ServiceStatusChange:

                            Common.LogInThread("-----------------------------");
                            Common.ServiceCommand.ServiceRollback(execution.Action as ServiceAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        // File Execution Cases
                        case ExecutionType.BackedUpAndCopiedExistingFile:

                            Common.LogInThread("-----------------------------");
                            Common.FilePatch.CopyFileRollback(execution.Action as BackupFileAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.BackedUpExistingFolder:

                            Common.LogInThread("-----------------------------");
                            Common.FilePatch.CopyFolderRollback(execution.Action as BackupFolderAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.AddedNewFile:

                            Common.LogInThread("-----------------------------");
                            Common.FilePatch.NewFileRollback(execution.Action as AddedNewFileAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.AddedNewFolder:

                            Common.LogInThread("-----------------------------");
                            Common.FilePatch.NewFolderRollback(execution.Action as AddedNewFolderAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.PermissionSetFolder:

                            Common.LogInThread("-----------------------------");
                            Common.Permission.PermissionFolderRollback(execution.Action as PermissionSetFolderAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.PermissionSetFile:

                            Common.LogInThread("-----------------------------");
                            Common.Permission.PermissionFileRollback(execution.Action as PermissionSetFileAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.RegistryChange:

                            Common.LogInThread("-----------------------------");
                            Common.RegistryCommand.RegistryRollback(execution.Action as RegistryChangeAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.RenameFile:

                            Common.LogInThread("-----------------------------");
                            Common.FilePatch.RenameFileRollback(execution.Action as FileRenameAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.RenameFolder:

                            Common.LogInThread("-----------------------------");
                            Common.FilePatch.RenameFolderRollback(execution.Action as FolderRenameAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.DBChange:

                            Common.LogInThread("-----------------------------");
                            Common.FilePatch.DBChangeRollback(execution.Action as DatabaseChangeAction);
                            Common.LogInThread("-----------------------------");
                            break;

                        case ExecutionType.ProcessChange:

                            Common.LogInThread("-----------------------------");
                            Common.FilePatch.ProcessCallRollback(execution.Action as ProcessAction);
                            Common.LogInThread("-----------------------------");
                            break;
                    }
                }

                // Restart all services that were stopped at startup of service manager (they should still be started)
                List <PatchExcecution> serviceManagerStart = patches.Where(execution => execution.Type == ExecutionType.ServiceStatusChange &&
                    (execution.Action as ServiceAction).Status == ServiceControllerStatus.Stopped).ToList();
                // After the replay, each service entry recorded as Stopped is replayed again with
                // its status set to Running, so those services end up started. Setting Status
                // changes the deserialized action object itself.
                foreach (PatchExcecution execution in serviceManagerStart)
                {
                    ServiceAction action = execution.Action as ServiceAction;
                    action.Status = ServiceControllerStatus.Running;
                    Common.ServiceCommand.ServiceRollback(action);
                }

                Common.LogInThread("-----------------------------");
                Common.LogInThread("Deleting patch backups");
                // Deletes the backup folder together with the execution file. A later rollback
                // then finds no file, and the constructor disables rollback next time.
                Common.FileIO.DeleteFolder(Common.PatchFolderPath);
                Common.LogInThread("-----------------------------");

                Common.LogInThread("Rollback Complete");
                // Pending is saved only when every step above succeeded. Any failure is logged by
                // the catch and leaves the earlier status in place.
                Common.PatchStateCommand.SavePatchStatus(Common.Patch.ID.ToString(), PatchStatus.Pending);
            }
            catch (Exception ex)
            {
                Common.LogInThread(ex, "Rollbacking");
            }
            finally
            {
                // Run one last log check
                OnLogCheck(null, null);

                // The timer stops after a final flush. When this runs from StartPatching, that
                // method flushes and stops the timer once more.
                logTimer.Stop();
            }
        }

        /// <summary>
        /// Gets the new service dialog.
        /// </summary>
        /// <returns></returns>
        public frmServiceKillDialog GetNewServiceDialog()
        {
            // Returns a new dialog on each call without showing it.
            return new frmServiceKillDialog();
        }
    }
}
