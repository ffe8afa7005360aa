using System.IO;
using FirebirdSql.Data.FirebirdClient;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using Xunit;

namespace MideVia.Tests
{
    public class DatabaseScriptTests
    {
        private static int CountTables(string connectionString)
        {
            using (FbConnection connection = new FbConnection(connectionString))
            {
                connection.Open();
                using (FbCommand command = new FbCommand("SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = 'PATCHED'", connection))
                {
                    return System.Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void FirebirdScriptAndRollbackScriptRun()
        {
            using (ProductFolder product = new ProductFolder())
            {
                string databasePath = Path.Combine(product.Root, "data", "app.fdb");
                Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
                string connectionString = new FbConnectionStringBuilder { Database = databasePath, UserID = "SYSDBA", Password = "masterkey", ServerType = FbServerType.Embedded }.ToString();
                FbConnection.CreateDatabase(connectionString);

                Common.DBScriptCommand.DBScriptPatch(new DatabaseScript
                {
                    DatabaseType = DatabaseType.Firebird,
                    DatabasePath = Path.Combine("data", "app.fdb"),
                    Script = "-- the patch's table" + System.Environment.NewLine + "CREATE TABLE PATCHED (ID INTEGER)",
                    RollbackScript = "-- and its removal\r\nDROP TABLE PATCHED",
                });
                Assert.Equal(1, CountTables(connectionString));

                product.Rollback();

                Assert.Equal(0, CountTables(connectionString));
            }
        }

        [Fact]
        public void SqlServerCompactScriptAndRollbackScriptRun()
        {
            using (ProductFolder product = new ProductFolder())
            {
                string databasePath = product.Write(product.Root, "app.sdf", string.Empty);
                DatabaseScript script = new DatabaseScript
                {
                    DatabaseType = DatabaseType.MSSQLServerCE,
                    DatabasePath = "app.sdf",
                    Script = "UPDATE Settings SET Value = 1",
                    RollbackScript = "UPDATE Settings SET Value = 0",
                };

                Common.DBScriptCommand.DBScriptPatch(script);
                Assert.Equal(new[] { script.Script }, File.ReadAllLines(databasePath));

                product.Rollback();

                Assert.Equal(new[] { script.Script, script.RollbackScript }, File.ReadAllLines(databasePath));
                script.DatabasePath = "missing.sdf";
                Assert.Throws<FileNotFoundException>(() => Common.DBScriptCommand.DBScriptPatch(script));
            }
        }
    }
}
