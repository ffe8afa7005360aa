/*
 * Runs one configured process step: an executable, a command line through CMD.exe, or a plugin
 * assembly whose first IPatchPlugin type is created and started. ProcessPatch resolves the path
 * under Common.RootFolder or under the application base directory and expands [ROOT] in the
 * parameters. It then runs the step and, when Common.Patch.IsEnabledRollback is set, records the
 * call with Common.BackupExecutionCommand. CommandLineToArgs splits the plugin's parameter string
 * through the shell32 API.
 */
using System;

using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;

namespace MideVia.Classes.Core
{
    public class ProcessCommand
    {
        /// <summary>
        /// SetLastError lets the Win32Exception in CommandLineToArgs read the failure code of this
        /// call.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        private static extern IntPtr CommandLineToArgvW(
    [MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        /// <summary>
        /// Every failure is reported by throwing, which also skips the rollback record at the end
        /// of the method.
        /// </summary>
        public void ProcessPatch(ProcessCall processCall)
        {
            Common.LogInThread("Process Action Started");
            Common.LogInThread("Type: {0}", processCall.Type);
            Common.LogInThread("FilePath: {0}", processCall.FilePath);
            Common.LogInThread("Paramaters: {0}", processCall.Paramaters);
            Common.LogInThread("IsWaitForProcessTermination: {0}", processCall.IsWaitForProcessTermination);
            Common.LogInThread("BitnessDependancy: {0}", processCall.BitnessDependancy);
            string fileExePath;
            if (processCall.IsFileInInstallation == true)
            {
                fileExePath = Path.Combine(Common.RootFolder, processCall.FilePath);
            }
            else
            {
                Common.LogInThread("Will execute relative to (current dir): {0}", AppDomain.CurrentDomain.BaseDirectory);
                fileExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, processCall.FilePath);
            }
            // CommandPrompt calls never use fileExePath, so only the other types require the file
            // to exist.
            if (processCall.Type != ProcessCallType.CommandPrompt && File.Exists(fileExePath) == false)
            {
                throw new Exception(fileExePath + " doesn't exist. Either file doesn't exist or the given path is invalid");
            }

            // [ROOT] is replaced by the root folder in double quotes, so a path with spaces stays
            // one argument. For example, with root C:\My App, -dir [ROOT] becomes -dir "C:\My
            // App".
            string param = processCall.Paramaters.Replace("[ROOT]",String.Format("\"{0}\"",Common.RootFolder));
            if (processCall.Type == ProcessCallType.CommandPrompt || processCall.Type == ProcessCallType.File)
            {
                Process newProcess = null;
                switch (processCall.Type)
                {
                    case ProcessCallType.File:
                        if (String.IsNullOrEmpty(param))
                        {
                            Common.LogInThread("Will execute: " + fileExePath);
                            newProcess = Process.Start(fileExePath);
                        }
                        else
                        {
                            Common.LogInThread("Will execute: " + fileExePath + " " + param);
                            newProcess = Process.Start(fileExePath, param);
                        }
                        break;
                    case ProcessCallType.CommandPrompt:
                        Common.LogInThread("Will execute: CMD /C " + param);
                        newProcess = Process.Start("CMD.exe", String.Format("/C {0}", param));
                        break;
                }

                // Process.Start can return null when no new process is started, for example when
                // an existing one is reused; that case is turned into an exception.
                if (newProcess != null)
                {
                    Common.LogInThread("Process Started successfully");
                }
                else
                {
                    throw new Exception("The process action failed to execute. This is most probably due to a configuration issue.");
                }
                // Waiting blocks this thread until the process ends. Otherwise the process keeps
                // running on its own after Dispose releases only the handle.
                if (processCall.IsWaitForProcessTermination == true)
                {
                    Common.LogInThread("Waiting for process termination");
                    newProcess.WaitForExit();
                }
                newProcess.Dispose();
            }
            else if (processCall.Type == ProcessCallType.Plugin)
            {
                // First throws if the assembly has no type implementing IPatchPlugin.
                // Activator.CreateInstance needs a public parameterless constructor on that type.
                Assembly assembly = Assembly.LoadFrom(fileExePath); 
                Type typeClass = assembly.GetTypes().Where(t => t.GetInterfaces().Contains(typeof(IPatchPlugin))).First();

                IPatchPlugin patchPlugin = (IPatchPlugin)Activator.CreateInstance(typeClass);

                // The plugin receives the [ROOT]-expanded parameters split into an argument array;
                // an empty parameter string gives it an empty array.
                EndResult endResult = patchPlugin.StartPlugin(CommandLineToArgs(param));
                
                // Only Fail and None stop the action. SoftFail is logged, and the step still goes
                // on to the rollback record.
                switch (endResult)
                {
                    case EndResult.Success:
                         Common.LogInThread("Plugin has been executed successfully!");
                        break;
                    case EndResult.SoftFail:
                        Common.LogInThread("Plugin threw a soft fail!");
                        break;
                    case EndResult.Fail:
                        throw new Exception("Plugin threw a fail!");
                    case EndResult.None:
                        throw new Exception("Plugin does not have a return result set!");
                }
            }

            // The call is recorded only after the step has run, so a step that threw is never
            // recorded.
            if (Common.Patch.IsEnabledRollback == true)
            {
                //store process action
                Common.BackupExecutionCommand.AddProcessExecution(processCall);
            }
            Common.LogInThread("Process Action Complete");
        }

        // C# implementation of CommandLineToArgs
        public static String[] CommandLineToArgs(String commandLine)
        {
            // Empty input returns early because the API, given an empty string, returns the path
            // of the current executable as the sole argument.
            if (String.IsNullOrEmpty(commandLine))
                return new String[0];
            int argc;
            // argv points to one native block holding argc string pointers. Each pointer is read
            // at offset i * IntPtr.Size and copied into a managed string before the block is freed
            // in finally.
            var argv = CommandLineToArgvW(commandLine, out argc);
            if (argv == IntPtr.Zero)
                throw new Win32Exception();
            try
            {
                var args = new string[argc];
                for (var i = 0; i < args.Length; i++)
                {
                    var p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                    args[i] = Marshal.PtrToStringUni(p);
                }
                return args;
            }
            finally
            {
                Marshal.FreeHGlobal(argv);
            }
        }
    }
}
