/*
 * Instance wrapper that forwards the two SqlCeUtils calls through ISqlCeUtilsAdapter, so callers
 * can depend on the interface instead of the static class.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal class SqlCeUtilsAdapter : ISqlCeUtilsAdapter
    {
        public IEnumerable<SqlCeArchiveDatabaseInfo> GetLinkedArchiveDatabases(SqlCeConnection sqlCeConnection)
        {
            return SqlCeUtils.GetLinkedArchiveDatabases(sqlCeConnection);
        }

        public SqlCeConnection GetNewConnection(string filePath)
        {
            return SqlCeUtils.GetNewConnection(filePath);
        }
    }
}
