// Stand-in for SQL Server Compact's SqlCeCommand (System.Data.SqlServerCe): executing a statement keeps
// it, one a line, in the connection's database file.
namespace System.Data.SqlServerCe
{
    using System.IO;

    public class SqlCeCommand : IDisposable
    {
        private readonly SqlCeConnection connection;

        internal SqlCeCommand(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public int ExecuteNonQuery()
        {
            File.AppendAllText(connection.DataSource, CommandText + Environment.NewLine);
            return 1;
        }

        public void Dispose()
        {
        }
    }
}
