// Stand-in for SQL Server Compact's SqlCeConnection (System.Data.SqlServerCe), an embedded engine that
// no package registry serves. It is no database: Open fails, as the engine does, when the file named by
// "Data Source" is missing, and each statement executed on the connection is kept in that file.
namespace System.Data.SqlServerCe
{
    using System.IO;
    using System.Linq;

    public class SqlCeConnection : IDisposable
    {
        public SqlCeConnection(string connectionString)
        {
            DataSource = connectionString.Split(';')
                .Select(part => part.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair[1].Trim())
                .FirstOrDefault();
        }

        internal string DataSource { get; private set; }

        public void Open()
        {
            if (string.IsNullOrEmpty(DataSource) || !File.Exists(DataSource))
            {
                throw new FileNotFoundException(string.Format("The database file cannot be found. Check the path to the database. [ Data Source = {0} ]", DataSource), DataSource);
            }
        }

        public void Close()
        {
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(this);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
