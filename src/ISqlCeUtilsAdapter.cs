using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    /// <summary>
    /// Opens source compact databases and lists the archive databases linked to a primary.
    /// </summary>
    public interface ISqlCeUtilsAdapter
    {
        /// <summary>
        /// Returns a new SqlCeConnection with an open connection to the given path.
        /// </summary>
        /// <param name="filePath">Path of the source SQL CE file.</param>
        SqlCeConnection GetNewConnection(string filePath);

        /// <summary>
        /// Returns a list of SqlCeArchiveDatabaseInfo objects containing the path to each linked database present in an open
        /// SqlCeConnection.
        /// </summary>
        /// <param name="sqlCeConnection">Connection to the source SQL CE file.</param>
        IEnumerable<SqlCeArchiveDatabaseInfo> GetLinkedArchiveDatabases(SqlCeConnection sqlCeConnection);
    }
}
