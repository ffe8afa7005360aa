/*
 * Runs a database script against an embedded Firebird database file at fullDBPath. It builds the
 * connection string with pooling on, opens the connection, executes the whole script with
 * ExecuteNonQuery and closes the connection in finally. Any error reaches the caller.
 */
using System;
using FirebirdSql.Data.FirebirdClient;
using MideVia.Classes.Objects;

namespace MideVia.Classes.Core
{
    public class FirebirdScriptCommand
    {
        public static void RunScript(string fullDBPath, DatabaseScript databaseScript)
        {
            FbConnectionStringBuilder connectionStringBuilder = new FbConnectionStringBuilder();
            connectionStringBuilder.Database = fullDBPath;
            connectionStringBuilder.UserID = "SYSDBA";
            connectionStringBuilder.Password = "masterkey";
            connectionStringBuilder.Pooling = true;
            connectionStringBuilder.ServerType = FbServerType.Embedded;

            string connStr = connectionStringBuilder.ToString();
            using (FbConnection conn = new FbConnection(connStr))
            {
                try
                {
                    conn.Open();
                    using (FbCommand cmd = conn.CreateCommand())
                    {
                        // Windows line breaks are turned into bare "\n", and the entire script
                        // goes to the engine as one command text.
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
                    // With pooling on, closing hands the connection back to the pool rather than
                    // ending it.
                    conn.Close();
                }
            }
        }
    }
}
