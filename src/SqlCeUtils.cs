/*
 * Central helpers for the SQL Server Compact side of the migration: locating the primary database
 * through registry values, opening connections whose strings carry a password and size limits,
 * creating empty primary, archive and agreement databases, and copying rows. Each create method
 * follows the same path. SqlCeEngine creates the file from the connection string, a new connection
 * opens it, the schema SQL runs inside one transaction, and a DatabaseInfo row records the
 * database type and date range before the commit. Extension methods let commands ignore chosen
 * native errors and be read as enumerations. CommonCommands prepares reusable parameterized
 * statements whose values the caller fills in before each run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using TELRAVIK.VLM.DatabaseCommon;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    public static class SqlCeUtils
    {
        private static readonly string VlmKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\National Instruments\\Volume License Manager";

        /// <summary>
        /// Read once when the type initializes. If the registry value is missing or is not a
        /// string, .dat is used.
        /// </summary>
        public static readonly string DatabaseExtension = Microsoft.Win32.Registry.GetValue(VlmKey, "DatabaseExtension", null) as string ?? ".dat";
        /// <summary>
        /// Null when the registry value is absent, which also makes PrimaryDatabaseFilePath null.
        /// </summary>
        private static readonly string DatabaseDirectory = Microsoft.Win32.Registry.GetValue(VlmKey, "CommonAppDataPath", null) as string;

        public const string DatabasePrefix = "nivlm";

        #region Custom Enums
        public enum CheckoutResult
        {
            Success = 0,
            DisconnectedVirtualization = 1
        }

        public enum CheckinSource : byte
        {
            NormalCheckin = 0,
            StaleCleanup = 1,
            ServerMigration = 2
        }

        /// <summary>
        /// Byte-based so the TinyInt Type value returned by ExecuteScalar in
        /// GetLinkedArchiveDatabases unboxes straight into it. InsertDatabaseInfoRecord writes it
        /// back as TinyInt.
        /// </summary>
        public enum DatabaseType : byte
        {
            Primary = 0,
            Archive = 1,
            Agreement = 2
        }

        /// <summary>
        /// Native error numbers compared with SqlCeException.NativeError by
        /// ExecuteNonQueryAndIgnoreExceptions. InsertDataRecord tolerates KeyDuplicate.
        /// </summary>
        public enum SqlCeNativeError
        {
            KeyDuplicate = 25016,
            DatabaseTooBig = 25104
        };
        #endregion Custom Enums

        /// <summary>
        /// False when the directory is unknown, because File.Exists returns false for a null path.
        /// </summary>
        public static bool IsPrimaryDatabaseExists { get { return File.Exists(PrimaryDatabaseFilePath); } }
        public static string PrimaryDatabaseFilePath
        {
            get
            {
                if (DatabaseDirectory != null)
                    return Path.Combine(DatabaseDirectory, DatabasePrefix + DatabaseExtension);

                return null;
            }
        }
        /// <summary>
        /// Taken from this assembly's version, so new DatabaseInfo rows record the version of the
        /// running tool.
        /// </summary>
        public static Version CurrentVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// Runs the command. If it fails with a native error listed in ignoredErrors, it returns 0
        /// as if no row were affected. Other SqlCeExceptions are rethrown with their stack intact,
        /// and with no ignoredErrors every SqlCeException is rethrown.
        /// </summary>
        public static int ExecuteNonQueryAndIgnoreExceptions(this SqlCeCommand command, params SqlCeNativeError[] ignoredErrors)
        {
            try
            {
                return command.ExecuteNonQuery();
            }
            catch (SqlCeException ex)
            {
                if (ignoredErrors.Contains((SqlCeNativeError) ex.NativeError))
                {
                    return 0;
                }

                throw;
            }
        }

        /// <summary>
        /// Deferred: the reader opens on first enumeration and closes when enumeration ends or the
        /// enumerator is disposed. Every item is the same reader positioned on the current row, so
        /// read its fields before advancing. Storing the items with ToList keeps only references to
        /// one finished reader.
        /// </summary>
        public static IEnumerable<IDataRecord> ExecuteReaderAsEnumerator(this SqlCeCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    yield return reader;
            }
        }

        /// <summary>
        /// Applies selectFunction while the reader sits on each row, so the projected results can
        /// be stored. ToList runs the query and closes the reader before the command is reused.
        /// </summary>
        public static IEnumerable<T> ExecuteReaderAsEnumerator<T>(this SqlCeCommand command, Func<IDataRecord, T> selectFunction)
        {
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    yield return selectFunction(reader);
            }
        }

        /// <summary>
        /// Treats the stored value as UTC and converts it into timeZone. A value whose Kind is
        /// Local makes ConvertTimeFromUtc throw.
        /// </summary>
        public static DateTime GetDateTime(this IDataRecord reader, int i, TimeZoneInfo timeZone)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(reader.GetDateTime(i), timeZone);
        }

        /// <summary>
        /// Invariant culture keeps numbers and dates in generated SQL the same on every system
        /// locale.
        /// </summary>
        public static string FormatString(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Creates the database file and then fills it through RecreatePrimaryDatabaseTables.
        /// filename defaults to the standard primary name, prefix plus extension.
        /// </summary>
        public static void CreateEmptyPrimaryDatabase(string filename = null)
        {
            var filePath = DatabaseDirectory + (filename ?? DatabasePrefix + DatabaseExtension);
            using (var engine = new SqlCeEngine(GetConnectionString(filePath)))
            {
                engine.CreateDatabase();
            }
            RecreatePrimaryDatabaseTables(filePath);
        }

        /// <summary>
        /// Rebuilds the primary schema inside one transaction: every existing table is dropped, the
        /// creation SQL runs, and seed rows are added. Nothing is committed unless all steps
        /// succeed.
        /// </summary>
        public static void RecreatePrimaryDatabaseTables(string filePath)
        {
            using (var connection = GetNewConnection(filePath))
            using (var transaction = connection.BeginTransaction())
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;

                // Delete all tables
                command.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES";
                // ToList reads every name and closes the reader before CommandText changes and the
                // DROP statements run on the same command.
                var tableNames = command.ExecuteReaderAsEnumerator(item => item.GetString(0)).ToList();
                foreach (var tableName in tableNames)
                {
                    // Closing brackets are doubled so a name containing ] stays one bracketed
                    // identifier.
                    command.CommandText = FormatString("DROP TABLE [{0}]", tableName.Replace("]", "]]"));
                    command.ExecuteNonQuery();
                }

                // Recreate tables
                foreach (var sql in SqlCeDatabaseSchema.GetPrimaryCreationSql())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }

                // Add the new DatabaseInfo record
                InsertDatabaseInfoRecord(command, Guid.NewGuid(), DateTime.UtcNow, null, DatabaseType.Primary);
                // InsertDatabaseInfoRecord, which here stored the current time as the oldest date
                // and no newest date, leaves its five parameters on the command. They must be
                // removed before the next statement adds its own.
                command.Parameters.Clear();

                // Recreate certain records.  The application will add the others later.
                command.CommandText = "INSERT INTO KnownValue (KnownValue_GUID) VALUES (@KnownValue_GUID)";
                // One parameter is reused to insert the two known-value rows. Only their keys are
                // written here, and UpdateKnownValue later changes existing rows such as these.
                command.Parameters.Add("@KnownValue_GUID", SqlDbType.UniqueIdentifier).Value = KnownValues.CurrentContractPeriod;
                command.ExecuteNonQuery();
                command.Parameters["@KnownValue_GUID"].Value = KnownValues.CurrentArchiveDatabase;
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                command.CommandText = "INSERT INTO FileDatastore (FileDatastore_GUID, LastModified) VALUES (@ID, @Now)";
                command.Parameters.Add("@ID", SqlDbType.UniqueIdentifier).Value = KnownValues.MainConfig;
                // All three FileDatastore rows share one LastModified timestamp and are inserted
                // without Contents.
                command.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;
                command.ExecuteNonQuery();
                command.Parameters["@ID"].Value = KnownValues.VendorDaemonConfig;
                command.ExecuteNonQuery();
                command.Parameters["@ID"].Value = KnownValues.CurrentLicenseFile;
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                transaction.Commit();
            }
        }
        /// <summary>
        /// The archive's DatabaseInfo row is keyed by its Id and uses NewestEndDate as both its
        /// oldest and newest date.
        /// </summary>
        public static void CreateEmptyArchiveDatabase(SqlCeArchiveDatabaseInfo databaseInfo)
        {
            using (var engine = new SqlCeEngine(GetConnectionString(databaseInfo.FilePath)))
            {
                engine.CreateDatabase();

                using (var connection = GetNewConnection(databaseInfo.FilePath))
                using (var transaction = connection.BeginTransaction())
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    foreach (var sql in SqlCeDatabaseSchema.GetArchiveCreationSql())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }

                    InsertDatabaseInfoRecord(command, databaseInfo.Id, databaseInfo.NewestEndDate, databaseInfo.NewestEndDate, DatabaseType.Archive);

                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// Agreement databases get a fresh GUID and no date range in DatabaseInfo.
        /// </summary>
        public static void CreateEmptyAgreementDatabase(string filePath)
        {
            using (var engine = new SqlCeEngine(GetConnectionString(filePath)))
            {
                engine.CreateDatabase();

                using (var connection = GetNewConnection(filePath))
                using (var transaction = connection.BeginTransaction())
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    foreach (var sql in SqlCeDatabaseSchema.GetAgreementCreationSql())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }

                    InsertDatabaseInfoRecord(command, Guid.NewGuid(), null, null, DatabaseType.Agreement);

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Opens and returns a connection that the caller must dispose. A null filePath selects the
        /// primary database. NoInlining keeps this method as its own stack frame, which matters to
        /// the caller check on its first line.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SqlCeConnection GetNewConnection(string filePath = null)
        {
            CallerVerification.ThrowIfCallingMethodIsNotLicensing();

            var connection = new SqlCeConnection(GetConnectionString(filePath ?? PrimaryDatabaseFilePath));
            connection.Open();
            return connection;
        }
        /// <summary>
        /// Returns archives only when the connected database's DatabaseInfo Type is Primary. Any
        /// other type yields an empty sequence.
        /// </summary>
        public static IEnumerable<SqlCeArchiveDatabaseInfo> GetLinkedArchiveDatabases(SqlCeConnection primaryConnection)
        {
            using (var command = primaryConnection.CreateCommand())
            {
                command.CommandText = "SELECT Type FROM DatabaseInfo";
                if ((DatabaseType) command.ExecuteScalar() == DatabaseType.Primary)
                {
                    command.CommandText = "SELECT LinkedDatabase_GUID, NewestEndDateInDatabase, Filename FROM LinkedDatabase";
                    // ToList runs the query while the command is still undisposed. Rows whose
                    // FilePath does not exist on disk are dropped.
                    return command.ExecuteReaderAsEnumerator(row => new SqlCeArchiveDatabaseInfo(row, primaryConnection.DataSource)).Where(archive => File.Exists(archive.FilePath)).ToList();
                }
                return Enumerable.Empty<SqlCeArchiveDatabaseInfo>();
            }
        }

        /// <summary>
        /// Adds parameters to whatever the command already holds, so callers clear them afterwards
        /// before reusing the command, as RecreatePrimaryDatabaseTables does.
        /// </summary>
        private static void InsertDatabaseInfoRecord(SqlCeCommand command, Guid databaseId, DateTime? oldestDate, DateTime? newestDate, DatabaseType type)
        {
            command.CommandText = @"INSERT INTO DatabaseInfo (DatabaseInfo_GUID, VlmVersion, OldestEndDateInDatabase, NewestEndDateInDatabase, Type)
                                    VALUES (@DatabaseInfo_GUID, @VlmVersion, @OldestEndDateInDatabase, @NewestEndDateInDatabase, @Type)";
            command.Parameters.Add("@DatabaseInfo_GUID", SqlDbType.UniqueIdentifier).Value = databaseId;
            command.Parameters.Add("@VlmVersion", SqlDbType.NVarChar, 32).Value = CurrentVersion.ToString();

            // To avoid a bug in SQL Server Compact where DateTime's Kind is set incorrectly when coming back from the database,
            // just store DateTime.Ticks.
            var oldestDb = oldestDate.AsDBNullable();
            if (oldestDb != DBNull.Value)
                oldestDb = new DateTime((long)oldestDb);
            command.Parameters.Add("@OldestEndDateInDatabase", SqlDbType.DateTime).Value = oldestDb;

            var newestDb = newestDate.AsDBNullable();
            if (newestDb != DBNull.Value)
                newestDb = new DateTime((long)newestDb);
            command.Parameters.Add("@NewestEndDateInDatabase", SqlDbType.DateTime).Value = newestDb;

            // The enum's byte value fills the TinyInt Type column.
            command.Parameters.Add("@Type", SqlDbType.TinyInt).Value = type;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Every connection and engine in this class is built from this string. It sets the
        /// password and caps both the database and its temp file at 4091 MB.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetConnectionString(string filePath)
        {
            CallerVerification.ThrowIfCallingMethodIsNotLicensing();

            return new SqlCeConnectionStringBuilder
            {
                DataSource = filePath
                , Password = "PASSWORD_PLACEHOLDER"
                , MaxDatabaseSize = 4091
                , TempFileMaxSize = 4091
                , AutoshrinkThreshold = 100
            }.ConnectionString;
        }

        /// <summary>
        /// Inserts row into tableName by column position and prepares the command only on first
        /// use. An empty CommandText triggers building one parameter per field; later calls
        /// overwrite parameter values by index. Reuse the same command only for rows of one table
        /// with the same field count. Returns the rows affected, or 0 when the key already exists.
        /// </summary>
        public static int InsertDataRecord(SqlCeCommand cmd, string tableName, IDataRecord row)
        {
            //If commandText is empty then initialize it to insert a sql command to a table.
            //Otherwise, do nothing.
            if (string.IsNullOrEmpty(cmd.CommandText))
            {
                cmd.Parameters.Clear();
                for (int i = 0; i < row.FieldCount; i++)
                {
                    cmd.Parameters.Add(new SqlCeParameter("@Param" + i, row[i]));
                }
                // E.g. table Foo with two fields gives INSERT INTO [Foo] VALUES (@Param0,
                // @Param1).
                cmd.CommandText = FormatString("INSERT INTO [{0}] VALUES ({1})", tableName.Replace("]", "]]"), string.Join(", ", cmd.Parameters.Cast<SqlCeParameter>().Select(p => p.ParameterName)));
                cmd.Prepare();
            }
            else
            {
                for (int i = 0; i < row.FieldCount; i++)
                {
                    cmd.Parameters[i].Value = row[i];
                }
            }
            
            return cmd.ExecuteNonQueryAndIgnoreExceptions(SqlCeNativeError.KeyDuplicate);
        }
        /// <summary>
        /// Reclaims unused space in the database file through the engine, using the same connection
        /// settings.
        /// </summary>
        public static void ShrinkDatabase(string databasePath)
        {
            using (var engine = new SqlCeEngine(GetConnectionString(databasePath)))
            {
                engine.Shrink();
            }
        }

        /// <summary>
        /// Each method sets the statement on the given command, appends typed parameters without
        /// values and prepares it. It returns the same command so the caller can assign values and
        /// run it repeatedly. Pass a command that has no parameters yet.
        /// </summary>
        public static class CommonCommands
        {            
            /// <summary>
            /// Copies disconnection checkouts for one package and client into CheckoutDuration.
            /// ClientName goes into Username or ComputerName according to IsUser, and the checkin
            /// time is capped at ExpirationDate: a checkin at 10:00 with expiration 09:00 records
            /// 09:00.
            /// </summary>
            public static SqlCeCommand InsertCheckoutDurationFromDisconnection(SqlCeCommand command)
            {
                command.CommandText = @"INSERT INTO CheckoutDuration (Checkout_GUID, PackageName, PackageVersion, Username, ComputerName, CheckoutTime, CheckoutResult, CheckinTime, CheckinSource)
                                        SELECT Checkout_GUID, PackageName, PackageVersion, CASE WHEN IsUser = 'TRUE' THEN ClientName ELSE '' END, CASE WHEN IsUser = 'FALSE' THEN ClientName ELSE '' END, CheckoutTime, @CheckoutResult, CASE WHEN @CheckinTime > ExpirationDate THEN ExpirationDate ELSE @CheckinTime END, @CheckinSource
                                        FROM CheckoutCurrentViaDisconnection
                                        WHERE PackageName = @PackageName AND ClientName = CASE WHEN IsUser = 'TRUE' THEN @Username ELSE @ComputerName END";
                command.Parameters.Add("@CheckoutResult", SqlDbType.Int);
                command.Parameters.Add("@CheckinTime", SqlDbType.DateTime);
                command.Parameters.Add("@CheckinSource", SqlDbType.TinyInt);
                command.Parameters.Add("@PackageName", SqlDbType.NVarChar, 64);
                command.Parameters.Add("@Username", SqlDbType.NVarChar, 64);
                command.Parameters.Add("@ComputerName", SqlDbType.NVarChar, 64);
                command.Prepare();

                return command;
            }
            /// <summary>
            /// Uses the same WHERE clause as InsertCheckoutDurationFromDisconnection, so running it
            /// afterwards with the same values removes exactly the rows that were copied.
            /// </summary>
            public static SqlCeCommand DeleteCheckoutCurrentViaDisconnection(SqlCeCommand command)
            {
                command.CommandText = @"DELETE FROM CheckoutCurrentViaDisconnection
                                        WHERE PackageName = @PackageName AND ClientName = CASE WHEN IsUser = 'TRUE' THEN @Username ELSE @ComputerName END";
                command.Parameters.Add("@PackageName", SqlDbType.NVarChar, 64);
                command.Parameters.Add("@Username", SqlDbType.NVarChar, 64);
                command.Parameters.Add("@ComputerName", SqlDbType.NVarChar, 64);
                command.Prepare();

                return command;
            }
            public static SqlCeCommand InsertCheckoutCurrentViaDisconnection(SqlCeCommand command)
            {
                command.CommandText = @"INSERT INTO CheckoutCurrentViaDisconnection (PackageName, PackageVersion, IsUser, ClientName, CheckoutTime, InitialDisconnectionTime, ExpirationDate)
                                        SELECT @PackageName, @PackageVersion, @IsUser, @ClientName, @CheckoutTime, @InitialDisconnectionTime, @ExpirationDate
                                        WHERE NOT EXISTS 
                                            (SELECT *
                                            FROM CheckoutCurrent
                                            WHERE PackageName = @PackageName AND ConfirmedCheckout = 'TRUE' AND CASE WHEN @IsUser = 'TRUE' THEN Username ELSE ComputerName END = @ClientName)";
                command.Parameters.Add("@PackageName", SqlDbType.NVarChar, 64);
                command.Parameters.Add("@PackageVersion", SqlDbType.NVarChar, 32);
                command.Parameters.Add("@IsUser", SqlDbType.Bit);
                command.Parameters.Add("@ClientName", SqlDbType.NVarChar, 64);
                command.Parameters.Add("@CheckoutTime", SqlDbType.DateTime);
                command.Parameters.Add("@InitialDisconnectionTime", SqlDbType.DateTime);
                command.Parameters.Add("@ExpirationDate", SqlDbType.DateTime);
                command.Prepare();

                return command;
            }

            /// <summary>
            /// Only updates: a key with no existing row changes nothing.
            /// </summary>
            public static SqlCeCommand UpdateKnownValue(SqlCeCommand command)
            {
                command.CommandText = @"UPDATE KnownValue
                                        SET Value = @Value
                                        WHERE KnownValue_GUID = @ID";
                command.Parameters.Add("@Value", SqlDbType.UniqueIdentifier);
                command.Parameters.Add("@ID", SqlDbType.UniqueIdentifier);
                command.Prepare();

                return command;
            }
            /// <summary>
            /// Like UpdateKnownValue, it changes only rows that already exist, such as the three
            /// FileDatastore rows seeded for the primary database.
            /// </summary>
            public static SqlCeCommand UpdateFileDatastore(SqlCeCommand command)
            {
                command.CommandText = @"UPDATE FileDatastore
                                        SET Contents = @Contents, LastModified = @LastModified
                                        WHERE FileDatastore_GUID = @ID";
                command.Parameters.Add("@Contents", SqlDbType.NText);
                command.Parameters.Add("@LastModified", SqlDbType.DateTime);
                command.Parameters.Add("@ID", SqlDbType.UniqueIdentifier);
                command.Prepare();

                return command;
            }
            public static SqlCeCommand ReadFileDatastore(SqlCeCommand command)
            {
                command.CommandText = @"SELECT Contents
                                        FROM FileDatastore
                                        WHERE FileDatastore_GUID = @ID";
                command.Parameters.Add("@ID", SqlDbType.UniqueIdentifier);
                command.Prepare();

                return command;
            }
            public static SqlCeCommand ReadCurrentlyInUseLicenses(SqlCeCommand command)
            {
                command.CommandText = @"SELECT CheckoutTime, Username, ComputerName, CAST('FALSE' AS bit)
                                        FROM CheckoutCurrent
                                        WHERE PackageName = @PackageName AND ConfirmedCheckout = 'TRUE'
                                        UNION ALL
                                        SELECT InitialDisconnectionTime, CASE WHEN IsUser = 'TRUE' THEN ClientName ELSE '' END, CASE WHEN IsUser = 'FALSE' THEN ClientName ELSE '' END, CAST('TRUE' AS bit)
                                        FROM CheckoutCurrentViaDisconnection
                                        WHERE PackageName = @PackageName";
                command.Parameters.Add("@PackageName", SqlDbType.NVarChar, 64);
                command.Prepare();
            
                return command;
            }
            
            /// <summary>
            /// Changes the Time of an existing event row. InsertEvent adds a new row with the same
            /// two values.
            /// </summary>
            public static SqlCeCommand UpdateEvent(SqlCeCommand command)
            {
                command.CommandText = @"UPDATE Event
                                        SET Time = @Time
                                        WHERE Event_GUID = @ID";
                command.Parameters.Add("@Time", SqlDbType.DateTime);
                command.Parameters.Add("@ID", SqlDbType.UniqueIdentifier);
                command.Prepare();

                return command;
            }
            public static SqlCeCommand InsertEvent(SqlCeCommand command)
            {
                command.CommandText = @"INSERT INTO Event (Event_GUID, Time)
                                        VALUES (@ID, @Time)";
                command.Parameters.Add("@ID", SqlDbType.UniqueIdentifier);
                command.Parameters.Add("@Time", SqlDbType.DateTime);
                command.Prepare();

                return command;
            }
        }
    }
}
