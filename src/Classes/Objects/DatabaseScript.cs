/*
 * Holds the settings for one database script task: connection details for either a server database
 * or a file database, plus the script and its rollback script. It also builds a short display
 * label whose form depends on the database type.
 */
using System;
using System.Text;
using MideVia.Classes.Objects;

namespace MideVia.Classes.Objects
{
    public class DatabaseScript : Task
    {
        public DatabaseType DatabaseType { get; set; }
        public string DatabasePath { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Script { get; set; }
        public string RollbackScript { get; set; }

        /// <summary>
        /// Shallow copy via MemberwiseClone: every field is copied as-is, so any reference-type
        /// members are shared with the original.
        /// </summary>
        public DatabaseScript Duplicate()
        {
            return (DatabaseScript)this.MemberwiseClone();
        }

        public override string ToString()
        {
            switch (DatabaseType)
            {
                case DatabaseType.MSSQLServer:
                    string dbName = Database;

                    // A token name has its '#' characters stripped and is then looked up as a
                    // localization key instead of being shown raw.
                    if (Constants.IsTokenString(Database))
                    {
                        dbName = Localization.Localizer.GetString(Database.Replace("#", string.Empty));
                    }

                    return string.Format(Localization.Localizer.GetString("FrameworkDatabaseScriptDisplay"), Server, dbName);
                case DatabaseType.MSAccess:
                case DatabaseType.Firebird:
                case DatabaseType.MSSQLServerCE:
                default:
                    // File-based types show only the file name of DatabasePath, so
                    // "C:\data\app.mdb" displays as "app.mdb".
                    return System.IO.Path.GetFileName(DatabasePath);
            }
        }
    }
}
