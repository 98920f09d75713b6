using TELRAVIK.VLM.DatabaseCommon;
using System;
using System.Data.SQLite;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    /// <summary>
    /// Abstraction over SQLiteUtils so the migration can be tested without real database files.
    /// </summary>
    public interface ISQLiteUtilsAdapter
    {
        /// <summary>
        /// Returns a new open connection for given SQLite database.
        /// </summary>
        /// <param name="filePath">Path of the destination SQLite file</param>
        /// <returns>Returns a new open connection for given SQLite database.</returns>
        SQLiteConnection GetNewConnection(string filePath);

        /// <summary>
        /// Recreates the primary database tables from SqlCeDatabaseSchema. This does not create the archive
        /// database tables.
        /// </summary>
        /// <param name="filePath">Path of the destination SQLite file</param>
        void RecreatePrimaryDatabaseTables(string filePath);

        /// <summary>
        /// Creates all the tables, constraints, and indices for the destination SQLite database that
        /// will reside at the end of the given destination path.
        /// </summary>
        /// <param name="guid">Unique identifier source SQL CE archive</param>
        /// <param name="newestEndDate">End date of the newest captured data contained in the source SQL CE archive </param>
        /// <param name="sqliteDatabasePath">Path of the destination SQLite file</param>
        ArchiveDatabaseInfo CreateEmptyArchiveDatabase(Guid guid, DateTime newestEndDate, string sqliteDatabasePath);
    }
}
