using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using TELRAVIK.VLM.DatabaseMigrationTool;

namespace TELRAVIK.VLM.DatabaseCommon
{
    /// <summary>
    /// Static helpers for the SQLite side of the migration, the twins of the SqlCeUtils helpers.
    /// The tables come from SqlCeDatabaseSchema's creation SQL, which SQLite accepts unchanged; ids
    /// are stored as text and dates as ticks.
    /// </summary>
    public static class SQLiteUtils
    {
        /// <summary>
        /// Values are compared with SQLiteException.ResultCode, so they must match SQLite's result
        /// codes.
        /// </summary>
        public enum SqliteNativeError
        {
            ConstraintFailure = 19
        }

        public static Version CurrentVersion
        {
            get { return SqlCeUtils.CurrentVersion; }
        }

        public static string FormatString(string format, params object[] args)
        {
            return SqlCeUtils.FormatString(format, args);
        }

        /// <summary>
        /// Returns 0 instead of throwing when the result code is one of ignoredErrors; any other
        /// SQLiteException is rethrown unchanged. An ignored failure resets the command, so it can
        /// run again with new parameter values.
        /// </summary>
        public static int ExecuteNonQueryAndIgnoreExceptions(this SQLiteCommand command, params SqliteNativeError[] ignoredErrors)
        {
            try
            {
                return command.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                if (ignoredErrors.Contains((SqliteNativeError) ex.ResultCode))
                {
                    ResetAfterFailure(command);
                    return 0;
                }

                throw;
            }
        }

        /// <summary>
        /// A statement that failed must be reset before it is bound again. The reset reports the
        /// same failure once more, which is already handled.
        /// </summary>
        private static void ResetAfterFailure(SQLiteCommand command)
        {
            try
            {
                command.Reset();
            }
            catch (SQLiteException)
            {
            }
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it. A missing file is
        /// created.
        /// </summary>
        public static SQLiteConnection GetNewConnection(string filePath)
        {
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = filePath }.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Drops every table and rebuilds the primary schema and seed rows in a single transaction.
        /// </summary>
        public static void RecreatePrimaryDatabaseTables(string filePath)
        {
            using (var connection = GetNewConnection(filePath))
            using (var transaction = connection.BeginTransaction())
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;

                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                var tableNames = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        tableNames.Add(reader.GetString(0));
                }
                foreach (var tableName in tableNames)
                {
                    command.CommandText = FormatString("DROP TABLE \"{0}\"", tableName.Replace("\"", "\"\""));
                    command.ExecuteNonQuery();
                }

                ExecuteAll(command, SqlCeDatabaseSchema.GetPrimaryCreationSql());
                InsertDatabaseInfoRecord(command, Guid.NewGuid(), DateTime.UtcNow, null, SqlCeUtils.DatabaseType.Primary);

                command.CommandText = "INSERT INTO KnownValue (KnownValue_GUID) VALUES (@KnownValue_GUID)";
                foreach (var id in new[] { KnownValues.CurrentContractPeriod, KnownValues.CurrentArchiveDatabase })
                {
                    command.Parameters.AddWithValue("@KnownValue_GUID", id.ToString());
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }

                command.CommandText = "INSERT INTO FileDatastore (FileDatastore_GUID, LastModified) VALUES (@ID, @Now)";
                foreach (var id in new[] { KnownValues.MainConfig, KnownValues.VendorDaemonConfig, KnownValues.CurrentLicenseFile })
                {
                    command.Parameters.AddWithValue("@ID", id.ToString());
                    command.Parameters.AddWithValue("@Now", DateTime.UtcNow.Ticks);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Creates the file, the archive schema and its DatabaseInfo row; NewestEndDate is used for
        /// both the oldest and newest end dates.
        /// </summary>
        public static void CreateEmptyArchiveDatabase(ArchiveDatabaseInfo databaseInfo)
        {
            using (var connection = GetNewConnection(databaseInfo.FilePath))
            using (var transaction = connection.BeginTransaction())
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                ExecuteAll(command, SqlCeDatabaseSchema.GetArchiveCreationSql());
                InsertDatabaseInfoRecord(command, databaseInfo.Id, databaseInfo.NewestEndDate, databaseInfo.NewestEndDate, SqlCeUtils.DatabaseType.Archive);
                transaction.Commit();
            }
        }

        private static void ExecuteAll(SQLiteCommand command, IEnumerable<string> statements)
        {
            foreach (var sql in statements)
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Leaves the command's parameter list empty again.
        /// </summary>
        private static void InsertDatabaseInfoRecord(SQLiteCommand command, Guid databaseId, DateTime? oldestDate, DateTime? newestDate, SqlCeUtils.DatabaseType type)
        {
            command.CommandText = @"INSERT INTO DatabaseInfo (DatabaseInfo_GUID, VlmVersion, OldestEndDateInDatabase, NewestEndDateInDatabase, Type)
                                    VALUES (@DatabaseInfo_GUID, @VlmVersion, @OldestEndDateInDatabase, @NewestEndDateInDatabase, @Type)";
            command.Parameters.AddWithValue("@DatabaseInfo_GUID", databaseId.ToString());
            command.Parameters.AddWithValue("@VlmVersion", CurrentVersion.ToString());
            command.Parameters.AddWithValue("@OldestEndDateInDatabase", oldestDate.AsDBNullable());
            command.Parameters.AddWithValue("@NewestEndDateInDatabase", newestDate.AsDBNullable());
            command.Parameters.AddWithValue("@Type", (byte)type);
            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }
    }
}
