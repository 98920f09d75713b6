/*
 * Moves a compact primary database and its linked archives into SQLite files in an output folder,
 * optionally while a wait dialog runs on a second thread. MigrateDatabases first checks that the
 * source is a primary and that no destination file exists. It then rebuilds the primary's SQLite
 * tables and copies every table. Each archive is then created empty, filled from its source and
 * registered in the primary's LinkedDatabase table. A disk-full SQLite error is printed and
 * returns false; other exceptions reach the caller once connections are closed.
 */
using System;
using System.Data.SqlServerCe;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    /// <summary>
    /// Moves a compact primary database and its linked archives into SQLite databases of the same
    /// file names in the output folder.
    /// </summary>
    internal class SqlCeToSqliteMigrator : IDatabaseMigrator
    {
        /// <summary>
        /// Settable, so another implementation can replace this default before Migrate runs; the
        /// same holds for the three members below.
        /// </summary>
        internal ISqlCeUtilsAdapter SqlCeUtilsAdapter { get; set; } = new SqlCeUtilsAdapter();

        internal ISqlCeDataStore SqlCeDataStore { get; set; } = new SqlCeDataStore();

        internal ISQLiteUtilsAdapter SQLiteUtilsAdapter { get; set; } = new SQLiteUtilsAdapter();

        internal ISQLiteDataStore SQLiteDataStore { get; set; } = new SQLiteDataStore();

        /// <summary>
        /// With showProgressBar, the wait dialog runs on its own UI thread while the migration runs
        /// here; it closes itself once the migration has ended, and is gone before this returns.
        /// </summary>
        public bool Migrate(string sourceDatabasePath, string outputDirectoryPath, bool showProgressBar = false)
        {
            if (!showProgressBar)
            {
                return MigrateDatabases(sourceDatabasePath, outputDirectoryPath);
            }

            // This is the shared flag that the dialog polls through its delegate; the Volatile
            // reads and writes make the final write here visible on the dialog thread.
            bool migrationEnded = false;
            var dialogThread = new Thread(() => Application.Run(new MigrationWaitDialogDesigner(
                ResourceStrings.ResourceStrings.DatabaseMigrationWaitDialogMessage,
                ResourceStrings.ResourceStrings.DatabaseMigrationWaitDialogCaption,
                () => Volatile.Read(ref migrationEnded))));
            // A Windows Forms message loop needs a single-threaded apartment; as a background
            // thread it does not hold the process open.
            dialogThread.SetApartmentState(ApartmentState.STA);
            dialogThread.IsBackground = true;
            dialogThread.Start();
            try
            {
                return MigrateDatabases(sourceDatabasePath, outputDirectoryPath);
            }
            finally
            {
                // Set in finally so the dialog sees the end even when the migration throws; Join
                // then waits for the dialog thread to finish.
                Volatile.Write(ref migrationEnded, true);
                dialogThread.Join();
            }
        }

        private bool MigrateDatabases(string sourceDatabasePath, string outputDirectoryPath)
        {
            Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolMigrationStartedMessage);

            // Opened before the try, so a failed open leaves nothing for the finally to close.
            SqlCeConnection sourceConnection = SqlCeUtilsAdapter.GetNewConnection(sourceDatabasePath);
            try
            {
                // A non-primary source returns false before any output file is touched.
                if (SqlCeDataStore.GetDatabaseType(sourceConnection) != SqlCeUtils.DatabaseType.Primary)
                {
                    Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolNonPrimaryDatabaseMessage);
                    return false;
                }

                // Every destination is checked before anything is written.
                var archives = SqlCeUtilsAdapter.GetLinkedArchiveDatabases(sourceConnection).ToList();
                string primaryDestination = GetDestinationPath(outputDirectoryPath, sourceDatabasePath);
                // Archive paths come from the source's LinkedDatabase rows, so every file this run
                // will write is checked.
                if (File.Exists(primaryDestination) || archives.Any(archive => File.Exists(GetDestinationPath(outputDirectoryPath, archive.FilePath))))
                {
                    Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolFileDuplicateMessage);
                    return false;
                }

                Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolPrimaryMigrationStartedMessage);
                // CopyTables writes into tables named after the source's, so the destination
                // schema is built before any copy.
                SQLiteUtilsAdapter.RecreatePrimaryDatabaseTables(primaryDestination);
                SQLiteConnection primaryConnection = SQLiteUtilsAdapter.GetNewConnection(primaryDestination);
                try
                {
                    // This also copies the source's LinkedDatabase rows, which point at the
                    // compact archives.
                    CopyTables(sourceConnection, primaryConnection);
                    // Each migrated archive is registered again below.
                    SQLiteDataStore.ClearTable(primaryConnection, "LinkedDatabase");
                    Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolPrimaryMigrationCompletedMessage);

                    foreach (var archive in archives)
                    {
                        Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolArchiveMigrationStartedMessage);
                        string archiveDestination = GetDestinationPath(outputDirectoryPath, archive.FilePath);
                        // Keeps the source archive's id and newest end date, so the migrated file
                        // and its LinkedDatabase entry match the original.
                        var archiveInfo = SQLiteUtilsAdapter.CreateEmptyArchiveDatabase(archive.Id, archive.NewestEndDate, archiveDestination);

                        // Each archive gets its own pair of connections, closed in the finally
                        // before the next archive starts.
                        SqlCeConnection archiveSourceConnection = SqlCeUtilsAdapter.GetNewConnection(archive.FilePath);
                        SQLiteConnection archiveConnection = SQLiteUtilsAdapter.GetNewConnection(archiveDestination);
                        try
                        {
                            CopyTables(archiveSourceConnection, archiveConnection);
                        }
                        finally
                        {
                            SqlCeDataStore.CloseConnection(archiveSourceConnection);
                            SQLiteDataStore.CloseConnection(archiveConnection);
                        }

                        // Registered only after its tables were copied; an archive whose copy
                        // throws is never added to LinkedDatabase.
                        SQLiteDataStore.AddLinkedDatabase(primaryConnection, archiveInfo);
                        Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolArchiveMigrationCompletedMessage);
                    }
                }
                finally
                {
                    SQLiteDataStore.CloseConnection(primaryConnection);
                }
            }
            catch (SQLiteException ex) when (ex.ResultCode == SQLiteErrorCode.Full)
            {
                // Output written so far stays on disk; the run reports false instead of throwing.
                Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolOutOfDiskSpaceMessage);
                return false;
            }
            finally
            {
                SqlCeDataStore.CloseConnection(sourceConnection);
            }

            // Reached only when both checks passed and no exception escaped.
            Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolMigrationCompletedMessage);
            return true;
        }

        /// <summary>
        /// Each database keeps its file name in the output folder.
        /// </summary>
        private static string GetDestinationPath(string outputDirectoryPath, string sourcePath)
        {
            // Only the file name of the source is kept, e.g. out plus data/archive1.sdf gives
            // out/archive1.sdf, extension included.
            return Path.Combine(outputDirectoryPath, Path.GetFileName(sourcePath));
        }

        /// <summary>
        /// Replaces the rows of each destination table with those of the source table of the same
        /// name.
        /// </summary>
        private void CopyTables(SqlCeConnection source, SQLiteConnection destination)
        {
            // Tables are taken from the source, so a table that only the destination holds is not
            // touched.
            foreach (string tableName in SqlCeDataStore.GetTableNames(source))
            {
                SQLiteDataStore.ClearTable(destination, tableName);
                // Reader, command and transaction belong to one table and are disposed before the
                // next table starts.
                using (var reader = SqlCeDataStore.GetDataReader(source, tableName))
                using (var command = destination.CreateCommand())
                using (command.Transaction = SQLiteDataStore.GetTransactionFromConnection(destination))
                {
                    SQLiteDataStore.AddTableRows(reader, command, tableName);
                }
            }
        }
    }
}
