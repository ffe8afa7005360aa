/*
 * Connects to a SQL Server instance using the server, database, username and password carried in
 * the DatabaseScript, then runs the script as one non-query command. Unlike the file-based
 * engines, it takes no database path, and any error is passed on to the caller.
 */
using System;
using MideVia.Classes.Objects;
using System.Data.SqlClient;

namespace MideVia.Classes.Core
{
    public class MSSQLScriptCommand
    {
        public static void RunScript(DatabaseScript databaseScript)
        {
            // The fields are inserted as they are: for example, Server "db1" and Database "Shop"
            // give "Server=db1;Database=Shop;User Id=…;Password=…;".
            string connStr = string.Format("Server={0};Database={1};User Id={2};Password={3};", databaseScript.Server, databaseScript.Database, databaseScript.Username, databaseScript.Password);
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // Windows line breaks become "\n", and the whole script is sent to the
                        // server as a single batch.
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
