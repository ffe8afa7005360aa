/*
 * Runs a patch's database script against one of four database engines. DBScriptPatch first makes
 * sure the native files for embedded Firebird or SQL Server CE sit beside the running executable,
 * copying them from anywhere under Common.RootFolder when they are missing. It then logs the
 * script settings, resolves the database path against the root folder and hands off to the
 * matching engine's RunScript. The script is added to the rollback record only after RunScript
 * returns without throwing, and only when the patch has rollback enabled.
 */
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MideVia.Classes.Core
{
    public class DBScriptCommand
    {
        /// <summary>
        /// A listed file that is already beside the executable is left untouched, and one found
        /// nowhere under rootFolder is skipped without error.
        /// </summary>
        public void EnsureFirebirdDeployed(string rootFolder)
        {
            List<string> files = new List<string> {
                "fbembed.dll",
                "firebird.msg",
                "firebirdsql.data.firebird.dll",
                "FirebirdSql.Data.FirebirdClient.dll",
                "gds32.dll",
                "ib_util.dll",
                "icudt30.dll",
                "icuin30.dll",
                "icuuc30.dll"
                };

            string executableFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            foreach (string file in files)
            {
                string filePath = Path.Combine(executableFolder, file);
                if (!File.Exists(filePath))
                {
                    // Find the correct file
                    DirectoryInfo rootFolderInfo = new DirectoryInfo(rootFolder);
                    // Passing a bare file name as the search pattern matches that name in
                    // rootFolder and in every subfolder.
                    FileInfo[] sourceFileInfo = rootFolderInfo.GetFiles(file, System.IO.SearchOption.AllDirectories);
                    if (sourceFileInfo != null && sourceFileInfo.Length > 0)
                    {
                        // Copies without overwrite, which cannot collide because the target was
                        // just found to be absent.
                        sourceFileInfo[0].CopyTo(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Each file name is paired with an expected size in bytes, and only a match under
        /// rootFolder with exactly that length is copied, so a file with the same name but a
        /// different size is ignored.
        /// </summary>
        public void EnsureSQLServerCEDeployed(string rootFolder)
        {
            Dictionary<string, long> files = new Dictionary<string, long>{
                {"sqlceca35.dll", 342384},
                {"sqlcecompact35.dll", 83312},
                {"sqlceer35EN.dll", 147312},
                {"sqlceme35.dll", 63344},
                {"sqlceoledb35.dll", 169328},
                {"sqlceqp35.dll", 640880},
                {"sqlcese35.dll", 361840},
                {"System.Data.SqlServerCe.dll", 296816}
                };

            string executableFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            foreach (var file in files)
            {
                string filePath = Path.Combine(executableFolder, file.Key);
                if (!File.Exists(filePath))
                {
                    // Find the correct file
                    DirectoryInfo rootFolderInfo = new DirectoryInfo(rootFolder);
                    FileInfo[] sourceFileInfo = rootFolderInfo.GetFiles(file.Key, System.IO.SearchOption.AllDirectories);
                    if (sourceFileInfo != null && sourceFileInfo.Length > 0)
                    {
                        foreach (var info in sourceFileInfo)
                        {
                            // For example, if two copies of "sqlceme35.dll" are found and only one
                            // is 63344 bytes long, that copy is used; the break stops the search
                            // after the first copy.
                            if (info.Length == file.Value)
                            {
                                info.CopyTo(filePath);
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void DBScriptPatch(DatabaseScript databaseScript)
        {
            Common.LogInThread("Database Action Started");
            // Only the two embedded engines need local files here; Access and SQL Server skip this
            // step.
            if (databaseScript.DatabaseType == DatabaseType.Firebird)
            {
                EnsureFirebirdDeployed(Common.RootFolder);
            }
            else if (databaseScript.DatabaseType == DatabaseType.MSSQLServerCE)
            {
                EnsureSQLServerCEDeployed(Common.RootFolder);
            }

            Common.LogInThread("DatabaseType: {0}", databaseScript.DatabaseType);
            Common.LogInThread("DatabasePath: {0}", databaseScript.DatabasePath);
            Common.LogInThread("Server: {0}", databaseScript.Server);
            Common.LogInThread("Database: {0}", databaseScript.Database);
            Common.LogInThread("Username: {0}", databaseScript.Username);
            // The username and the script text are logged, but the password is not.
            Common.LogInThread("Script: {0}", databaseScript.Script);
            Common.LogInThread("BitnessDependancy: {0}", databaseScript.BitnessDependancy);

            // Path.Combine returns DatabasePath unchanged when it is rooted; a relative
            // DatabasePath is appended to RootFolder.
            string fullDBPath = Path.Combine(Common.RootFolder, databaseScript.DatabasePath);
            // Any other DatabaseType matches no case, so no script runs, yet it is still recorded
            // for rollback and logged as complete.
            switch (databaseScript.DatabaseType)
            {
                case DatabaseType.MSAccess:
                    MSAccessScriptCommand.RunScript(fullDBPath, databaseScript);
                    break;
                case DatabaseType.MSSQLServer:
                    MSSQLScriptCommand.RunScript(databaseScript);
                    break;
                case DatabaseType.Firebird:
                    FirebirdScriptCommand.RunScript(fullDBPath, databaseScript);
                    break;
                case DatabaseType.MSSQLServerCE:
                    MSSQLServerCECommand.RunScript(fullDBPath, databaseScript);
                    break;
            }

            // Reached only if RunScript did not throw, so a failed script never enters the
            // rollback record.
            if (Common.Patch.IsEnabledRollback)
            {
                Common.BackupExecutionCommand.AddDatabaseExecution(databaseScript);
            }
            Common.LogInThread("Database Action Complete");
        }
    }
}
