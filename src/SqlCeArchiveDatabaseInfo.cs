using System.Data;
using System.IO;
using TELRAVIK.VLM.DatabaseCommon;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    /// <summary>
    /// An archive read from a LinkedDatabase row: its file lies beside the primary database.
    /// </summary>
    public class SqlCeArchiveDatabaseInfo : ArchiveDatabaseInfo
    {
        /// <summary>
        /// The row holds LinkedDatabase_GUID, NewestEndDateInDatabase and Filename, in that order.
        /// </summary>
        public SqlCeArchiveDatabaseInfo(IDataRecord row, string primaryDatabasePath)
            : base(row.GetGuid(0), row.GetDateTime(1), Path.Combine(Path.GetDirectoryName(primaryDatabasePath), row.GetString(2)))
        {
        }
    }
}
