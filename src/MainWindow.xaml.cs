/*
 * Runs the patch builder window. It keeps one Patch, shows it through data binding, and edits it
 * through dialogs for tasks, services, dependencies, build restriction, conditions, task order and
 * patch info. A task edit reads Patch.Tasks, changes that list, assigns it back so the typed lists
 * are rebuilt, and then calls Bind to refresh the screen. Save writes Patch.xml beside the exe,
 * the file App checks at startup to deploy instead of build. Deploy opens the deploying window on
 * the patch in memory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using MideVia.Forms;

namespace MideVia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the patch builder.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The patch file beside the exe: saved by the builder, deployed when the program starts beside it.
        /// </summary>
        public static readonly string PatchFilePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Patch.xml");

        public MainWindow()
        {
            InitializeComponent();
            Patch = new Patch();
            Bind();
        }

        /// <summary>
        /// Gets or sets the patch being built.
        /// </summary>
        public Patch Patch { get; set; }

        /// <summary>
        /// Loads a patch file, and the conditional plug-ins of its tasks as the ones defined so far.
        /// </summary>
        public void LoadPatch(string path)
        {
            // Load replaces the whole patch object, so Bind below must point the bindings at the
            // new one.
            Patch = Patch.Load(path);
            // Tasks can share plug-in IDs, so only the first plug-in of each ID is kept. A new
            // ConditionalPlugin then numbers itself after the highest ID loaded.
            Common.ConditionalPlugins = Patch.Tasks.SelectMany(task => task.ConditionalPlugins)
                .GroupBy(plugin => plugin.ID).Select(plugins => plugins.First()).ToList();
            Bind();
        }

        /// <summary>
        /// Shows the patch in the window.
        /// </summary>
        public void Bind()
        {
            // Setting null first makes WPF re-evaluate every binding, even when Patch is the same
            // object as before.
            DataContext = null;
            DataContext = Patch;
            // Patch.Tasks builds a new list on each call, so this assignment alone refreshes the
            // task list.
            lstTasks.ItemsSource = Patch.Tasks;
            // Services stays the same list object, so the source is cleared first to make the list
            // box read it again.
            lstServices.ItemsSource = null;
            lstServices.ItemsSource = Patch.Services;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than the five named buttons opens the XML change dialog.
            Window dialog = sender == btnAddFile ? new frmAddFileDialog()
                : sender == btnAddPermission ? new frmAddPermissionDialog()
                : sender == btnAddProcess ? new frmAddProcessDialog()
                : sender == btnAddRegistry ? new frmAddRegistryChangeDialog()
                : sender == btnAddDatabaseScript ? new frmDatabaseScriptDialog()
                : (Window)new frmXMLChangeDialog();
            ShowTaskDialog(dialog, null);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Task task = lstTasks.SelectedItem as Task;
            if (task == null)
            {
                return;
            }

            // A task that is none of the first five types is cast to XMLChange.
            Window dialog = task is PatchFile ? new frmAddFileDialog((PatchFile)task)
                : task is FilePermission ? new frmAddPermissionDialog((FilePermission)task)
                : task is ProcessCall ? new frmAddProcessDialog((ProcessCall)task)
                : task is RegistryChange ? new frmAddRegistryChangeDialog((RegistryChange)task)
                : task is DatabaseScript ? new frmDatabaseScriptDialog((DatabaseScript)task)
                : (Window)new frmXMLChangeDialog((XMLChange)task);
            ShowTaskDialog(dialog, task);
        }

        /// <summary>
        /// Shows a task's dialog; its task goes last in the order, or takes the place of the edited one.
        /// </summary>
        private void ShowTaskDialog(Window dialog, Task oldTask)
        {
            dialog.Owner = this;
            // ShowDialog returns false or null on cancel; the patch changes only when it returns
            // true.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            Task newTask = dialog is frmAddFileDialog ? ((frmAddFileDialog)dialog).File
                : dialog is frmAddPermissionDialog ? ((frmAddPermissionDialog)dialog).Permission
                : dialog is frmAddProcessDialog ? ((frmAddProcessDialog)dialog).ProcessCall
                : dialog is frmAddRegistryChangeDialog ? ((frmAddRegistryChangeDialog)dialog).RegistryChange
                : dialog is frmDatabaseScriptDialog ? ((frmDatabaseScriptDialog)dialog).DatabaseScript
                : (Task)((frmXMLChangeDialog)dialog).XMLChange;
            // Patch.Tasks is a fresh list, so changes to it take effect only when it is assigned
            // back below.
            List<Task> tasks = Patch.Tasks;
            if (oldTask == null)
            {
                // Example: priorities 0, 3 and 4 give the new task 5; in an empty patch the first
                // task gets 0.
                newTask.Priority = tasks.Count == 0 ? 0 : tasks.Max(task => task.Priority) + 1;
                tasks.Add(newTask);
            }
            else
            {
                // The dialog's task takes over the old task's priority and conditional plug-ins,
                // so its place in the order and its conditions stay the same.
                newTask.Priority = oldTask.Priority;
                newTask.ConditionalPlugins = oldTask.ConditionalPlugins;
                // IndexOf finds the old task because the fresh list holds the same task objects as
                // the typed lists.
                tasks[tasks.IndexOf(oldTask)] = newTask;
            }
            Patch.Tasks = tasks;
            Bind();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            List<Task> tasks = Patch.Tasks;
            // With no selection the cast gives null and nothing is removed, so the patch is
            // assigned back unchanged.
            tasks.Remove(lstTasks.SelectedItem as Task);
            Patch.Tasks = tasks;
            Bind();
        }

        private void btnRemoveService_Click(object sender, RoutedEventArgs e)
        {
            // This removes the first matching service name; with nothing selected, nothing is
            // removed.
            Patch.Services.Remove(lstServices.SelectedItem as string);
            Bind();
        }

        private void btnServices_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other edits, no Bind follows this dialog here.
            new frmAddServiceDialog(this) { Owner = this }.ShowDialog();
        }

        private void btnDependancies_Click(object sender, RoutedEventArgs e)
        {
            // The patch keeps its dependencies unless the dialog returns true.
            frmDependancies dialog = new frmDependancies(Patch.Dependancies) { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                Patch.Dependancies = dialog.Dependancies;
            }
        }

        private void btnBuildRestriction_Click(object sender, RoutedEventArgs e)
        {
            frmBuildVersonDialog dialog = new frmBuildVersonDialog(Patch.BuildRestriction) { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                Patch.BuildRestriction = dialog.BuildRestriction;
            }
        }

        private void btnConditions_Click(object sender, RoutedEventArgs e)
        {
            // The list is fresh, but its task objects are the patch's own, so changes made to
            // those tasks reach the patch without assigning Tasks back.
            new frmChooseTask(Patch.Tasks) { Owner = this }.ShowDialog();
        }

        private void btnTaskOrder_Click(object sender, RoutedEventArgs e)
        {
            // Bind runs whatever the dialog returns, since frmTaskOrder gets the patch itself.
            new frmTaskOrder(Patch) { Owner = this }.ShowDialog();
            Bind();
        }

        private void btnPatchInfo_Click(object sender, RoutedEventArgs e)
        {
            new frmPatchInfoDialog(Patch) { Owner = this }.ShowDialog();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // This overwrites Patch.xml beside the exe; at the next start, App finds the file and
            // deploys it instead of opening the builder.
            Patch.Save(PatchFilePath);
            MessageBox.Show(string.Format("The patch is saved as {0}", PatchFilePath), "Save");
        }

        private void btnDeploy_Click(object sender, RoutedEventArgs e)
        {
            // This deploys the patch in memory, not the saved file, and never runs silently.
            new frmPatch(Patch, this, false).Show();
        }
    }
}
