/*
 * Opens a SQL Server CE database file at fullDBPath, with no password in the connection string,
 * and runs the script as one non-query command. DBScriptPatch copies the engine's native files
 * beside the executable before calling this, and the connection is closed in finally with any
 * error passed to the caller.
 */
using System;
using MideVia.Classes.Objects;
using System.Data.SqlServerCe;

namespace MideVia.Classes.Core
{
    public class MSSQLServerCECommand
    {
        public static void RunScript(string fullDBPath, DatabaseScript databaseScript)
        {
            string connStr = string.Format("Data Source={0};Persist Security Info=False;", fullDBPath);
            using (SqlCeConnection conn = new SqlCeConnection(connStr))
            {
                try
                {
                    conn.Open();
                    using (SqlCeCommand cmd = conn.CreateCommand())
                    {
                        // Windows line breaks become "\n" before the whole script is sent as one
                        // command text.
                        cmd.CommandText = databaseScript.Script.Replace(Environment.NewLine, "\n");
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}
