/*
 * Forwards each ISQLiteUtilsAdapter call to the matching static SQLiteUtils method, so callers
 * work through an interface instance instead of the static class.
 */
using TELRAVIK.VLM.DatabaseCommon;
using System;
using System.Data.SQLite;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal class SQLiteUtilsAdapter : ISQLiteUtilsAdapter
    {
        /// <summary>
        /// Builds the info object from the arguments, has SQLiteUtils create the empty archive from
        /// it, and returns that same object to describe the new file.
        /// </summary>
        public ArchiveDatabaseInfo CreateEmptyArchiveDatabase(Guid guid, DateTime newestEndDate, string sqliteDatabasePath)
        {
            ArchiveDatabaseInfo archiveDatabaseInfo = new ArchiveDatabaseInfo(guid, newestEndDate, sqliteDatabasePath);
            SQLiteUtils.CreateEmptyArchiveDatabase(archiveDatabaseInfo);
            return archiveDatabaseInfo;
        }

        public SQLiteConnection GetNewConnection(string filePath)
        {
            return SQLiteUtils.GetNewConnection(filePath);
        }

        public void RecreatePrimaryDatabaseTables(string filePath)
        {
            SQLiteUtils.RecreatePrimaryDatabaseTables(filePath);
        }
    }
}
