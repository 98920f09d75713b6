// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe), which no registry serves.
// Each compact database is one SQLite file, and the work is handed on to System.Data.SQLite.
// Only the members DatabaseMigrationTool calls are here. The password is not rebuilt: the files
// are not encrypted, and the size settings of the connection string are not enforced.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource { get { object value; return TryGetValue("Data Source", out value) ? value as string : null; } set { this["Data Source"] = value; } }

        public string Password { set { this["Password"] = value; } }

        public int MaxDatabaseSize { set { this["Max Database Size"] = value; } }

        public int TempFileMaxSize { set { this["Temp File Max Size"] = value; } }

        public int AutoshrinkThreshold { set { this["Autoshrink Threshold"] = value; } }
    }

    /// <summary>
    /// Creates and compacts database files.
    /// </summary>
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Like the engine it stands in for, refuses to overwrite an existing file.
        /// </summary>
        public void CreateDatabase()
        {
            string dataSource = new SqlCeConnectionStringBuilder { ConnectionString = connectionString }.DataSource;
            if (IO.File.Exists(dataSource))
                throw new SqlCeException("The database file already exists: " + dataSource, 25114);
            SQLiteConnection.CreateFile(dataSource);
        }

        public void Shrink()
        {
            using (var connection = new SqlCeConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "VACUUM";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SQLiteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            DataSource = new SqlCeConnectionStringBuilder { ConnectionString = connectionString }.DataSource;
            // BinaryGUID keeps uniqueidentifier values as 16-byte blobs, which read back as Guid.
            Inner = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = DataSource, FailIfMissing = true, BinaryGUID = true }.ConnectionString);
        }

        public string DataSource { get; }

        public void Open()
        {
            SqlCeCommand.Translate(() => Inner.Open());
        }

        public void Close()
        {
            Inner.Close();
        }

        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(Inner.BeginTransaction());
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(Inner.CreateCommand());
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class SqlCeTransaction : IDisposable
    {
        internal readonly SQLiteTransaction Inner;

        internal SqlCeTransaction(SQLiteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            SqlCeCommand.Translate(() => Inner.Commit());
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message, int nativeError, Exception innerException = null) : base(message, innerException)
        {
            NativeError = nativeError;
        }

        /// <summary>
        /// The compact engine's error number, such as 25016 for a duplicate key.
        /// </summary>
        public int NativeError { get; }
    }
}
