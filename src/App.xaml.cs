using System;
using System.IO;
using System.Linq;
using System.Windows;
using MideVia.Forms;

namespace MideVia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A patch file beside the exe deploys it (silently with /silent); none opens the patch builder.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RunMode runMode = File.Exists(MideVia.MainWindow.PatchFilePath) ? RunMode.deployPatch : RunMode.buildPatch;
            MideVia.MainWindow mainWindow = new MideVia.MainWindow();

            switch (runMode)
            {
                case RunMode.deployPatch:
                    mainWindow.LoadPatch(MideVia.MainWindow.PatchFilePath);
                    bool isSilentRun = e.Args.Any(arg => arg.Equals("/silent", StringComparison.OrdinalIgnoreCase));
                    new frmPatch(mainWindow.Patch, mainWindow, isSilentRun).Show();
                    break;
                case RunMode.buildPatch:
                    mainWindow.Show();
                    break;
            }
        }
    }
}
