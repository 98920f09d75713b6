/*
 * Contract for the SQL CE source side: listing its table names, opening a reader for one table,
 * classifying the database type and closing the connection.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal interface ISqlCeDataStore
    {
        void CloseConnection(SqlCeConnection sqlCeConnection);

        SqlCeUtils.DatabaseType GetDatabaseType(SqlCeConnection sqlCeConnection);

        DbDataReader GetDataReader(SqlCeConnection sqlCeConnection, string tableName);

        List<string> GetTableNames(SqlCeConnection sqlCeConnection);
    }
}
