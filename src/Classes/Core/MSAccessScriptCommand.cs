/*
 * Opens an Access database file at fullDBPath through the Jet 4.0 OLE DB provider as user admin
 * with an empty password. It runs the whole script as one non-query command and closes the
 * connection in finally, passing any error on to the caller.
 */
using MideVia.Classes.Objects;
using System;
using System.Data.OleDb;

namespace MideVia.Classes.Core
{
    public class MSAccessScriptCommand
    {
        public static void RunScript(string fullDBPath, DatabaseScript databaseScript)
        {
            string connStr = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id=admin;Password=;", fullDBPath);
            using (OleDbConnection conn = new OleDbConnection(connStr))
            {
                try
                {
                    conn.Open();
                    using (OleDbCommand cmd = conn.CreateCommand())
                    {
                        // Line breaks become spaces, so the script is joined into one line: for
                        // example, "UPDATE T\r\nSET A=1" becomes "UPDATE T SET A=1".
                        cmd.CommandText = databaseScript.Script.Replace(Environment.NewLine, " ");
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
