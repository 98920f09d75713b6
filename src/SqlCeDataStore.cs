/*
 * Small query helpers over an open compact-engine connection: the database's type, its table names
 * and a reader over a whole table. Each creates its own command, and only the reader's command
 * outlives the call.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal class SqlCeDataStore : ISqlCeDataStore
    {
        public void CloseConnection(SqlCeConnection sqlCeConnection)
        {
            sqlCeConnection.Close();
        }

        public SqlCeUtils.DatabaseType GetDatabaseType(SqlCeConnection sqlCeConnection)
        {
            using (var command = sqlCeConnection.CreateCommand())
            {
                command.CommandText = "SELECT Type FROM DatabaseInfo";
                // ExecuteScalar takes the first column of the first row, so only one DatabaseInfo
                // row counts; with no row the null result makes the enum cast throw.
                return (SqlCeUtils.DatabaseType) command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Reads every row of the table, columns in the table's own order. The caller disposes the
        /// reader.
        /// </summary>
        public DbDataReader GetDataReader(SqlCeConnection sqlCeConnection, string tableName)
        {
            var command = sqlCeConnection.CreateCommand();
            // Closing brackets in the name are doubled so it stays inside the bracket quoting,
            // e.g. a]b becomes [a]]b].
            command.CommandText = SqlCeUtils.FormatString("SELECT * FROM [{0}]", tableName.Replace("]", "]]"));
            return command.ExecuteReader();
        }

        public List<string> GetTableNames(SqlCeConnection sqlCeConnection)
        {
            using (var command = sqlCeConnection.CreateCommand())
            {
                command.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES";
                return command.ExecuteReaderAsEnumerator(row => row.GetString(0)).ToList();
            }
        }
    }
}
