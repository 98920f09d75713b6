/*
 * Writes migrated data into a SQLite database through a SQLiteConnection the caller opens and
 * later closes through CloseConnection. AddLinkedDatabase and ClearTable each run one statement in
 * their own transaction and commit it. AddTableRows instead commits whatever transaction is
 * already set on the command it is given, so a transaction, such as one from
 * GetTransactionFromConnection, must be set before that call. Source values are converted to
 * SQLite-friendly forms as they are copied.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.IO;
using TELRAVIK.VLM.DatabaseCommon;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    class SQLiteDataStore : ISQLiteDataStore
    {
        public void AddLinkedDatabase(SQLiteConnection sqliteConnection,  ArchiveDatabaseInfo databaseInfo)
        {
            using (var command = sqliteConnection.CreateCommand())
            using (command.Transaction = sqliteConnection.BeginTransaction())
            {
                //Primary dataBase is still the dataBase that must be opened by VLM.exe.
                //Update records in the LinkedDatabase table in the primary database for the archiveDatabaseInfo
                //so the VLM can find newer archived data.
                command.CommandText =   @"INSERT INTO LinkedDatabase (LinkedDatabase_GUID, NewestEndDateInDatabase, Filename)
                        VALUES (@ID, @NewestEndDateInDatabase, @Filename)";
                // The GUID is stored as text and the date as its tick count, the same conversions
                // AddTableRows applies to these types.
                command.Parameters.Add("@ID", DbType.String).Value = databaseInfo.Id.ToString();
                command.Parameters.Add("@NewestEndDateInDatabase", DbType.Int64).Value = databaseInfo.NewestEndDate.Ticks;
                // Only the file name is kept and the directory part of FilePath is dropped, e.g.
                // dir\arch1.dat becomes arch1.dat.
                command.Parameters.Add("@Filename", DbType.String, 256).Value = Path.GetFileName(databaseInfo.FilePath);

                command.ExecuteNonQuery();
                command.Transaction.Commit();
            }
        }

        /// <summary>
        /// Copies every remaining row of dataReader into tableName by column position, one INSERT
        /// per row, so the target table must have the same column count and order as the reader.
        /// </summary>
        public void AddTableRows(DbDataReader dataReader, SQLiteCommand sqliteCommand, string tableName)
        {
            while (dataReader.Read())
            {
                sqliteCommand.Parameters.Clear();
                for (int i = 0; i < dataReader.FieldCount; i++)
                {
                    object val = dataReader[i];
                    // A Guid becomes its string and a DateTime its Ticks. A VlmVersion column that
                    // is neither of these types gets the current tool version instead of the
                    // source value.
                    if (val is Guid)
                        val = val.ToString();
                    else if (val is DateTime dateTime)
                        val = dateTime.Ticks;
                    else if (dataReader.GetName(i) == "VlmVersion")
                        val = SQLiteUtils.CurrentVersion.ToString();

                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Param" + i, val));
                }
                // The statement is rebuilt and prepared for each row from the parameter names,
                // e.g. three fields give VALUES (@Param0, @Param1, @Param2). Doubling embedded
                // quotes keeps the table name a single quoted identifier.
                sqliteCommand.CommandText = SQLiteUtils.FormatString("INSERT INTO \"{0}\" VALUES ({1})", tableName.Replace("\"", "\"\""), string.Join(", ", sqliteCommand.Parameters.Cast<SQLiteParameter>().Select(p => p.ParameterName)));
                sqliteCommand.Prepare();

                // Constraint failures, such as a row whose key already exists, are skipped so the
                // copy goes on. Any other error propagates before the commit.
                sqliteCommand.ExecuteNonQueryAndIgnoreExceptions(SQLiteUtils.SqliteNativeError.ConstraintFailure);
            }
            // Commits the transaction the caller set on sqliteCommand. Without one, Transaction is
            // null and this line throws.
            sqliteCommand.Transaction.Commit();
        }

        public void ClearTable(SQLiteConnection sqliteConnection, string tableName)
        {
            using (var command = sqliteConnection.CreateCommand())
            using (command.Transaction = sqliteConnection.BeginTransaction())
            {
                // Embedded double quotes are doubled, so a name a"b is sent as "a""b".
                command.CommandText = "DELETE FROM \"" + tableName.Replace("\"", "\"\"") + "\"";
                command.ExecuteNonQuery();
                command.Transaction.Commit();
            }
        }

        public void CloseConnection(SQLiteConnection sqliteConnection)
        {
            sqliteConnection.Close();
        }

        /// <summary>
        /// Virtual so a derived class can supply its own transaction. The caller owns the returned
        /// transaction and must commit or dispose it.
        /// </summary>
        public virtual SQLiteTransaction GetTransactionFromConnection(SQLiteConnection sqliteConnection)
        {
            return sqliteConnection.BeginTransaction();
        }
    }
}
