/*
 * Defines the SQL CE schema as DDL strings held in private static properties. Each property is
 * tagged with a CreationSql attribute that names its element kind and the set of database kinds
 * (main, archive, agreement) that contain it. The public getters choose one database kind and
 * reflect over the class to gather the matching statements, so a new table needs only a new tagged
 * property and no other registration. Upgrade statements work the same way through private static
 * methods tagged with UpdateSql. These are called with the version being upgraded from, and any
 * blank result is dropped. Both lists are sorted by element kind, so table creation comes ahead of
 * property updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal static class SqlCeDatabaseSchema
    {
        /// <summary>
        /// Its only location flag is Agreement, so the main and archive creation lists skip it.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Agreement)]
        private static string AdminInfo
            => @"CREATE TABLE AdminInfo (
                            AdminInfo_GUID                      uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            Name                                nvarchar(256),
                            Email                               nvarchar(256),
                            Phone                               nvarchar(256),
                            Url                                 nvarchar(256)
                        )";

        /// <summary>
        /// Tagged for all three database kinds, so it appears in every creation list. ROWGUIDCOL
        /// marks the key as the table's row GUID column, and only one column per table may carry
        /// it.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string CheckoutComponent
            => @"CREATE TABLE CheckoutComponent (
                            CheckoutComponent_GUID              uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            Checkout_GUID                       uniqueidentifier,
                            ComponentName                       nvarchar(64),
                            ComponentVersionRequested           nvarchar(32),
                            UNIQUE (Checkout_GUID, ComponentName, ComponentVersionRequested) --This ensures we don't get duplicate data from heartbeat checkouts
                        )";

        /// <summary>
        /// Present in main and agreement databases but not in archives. Main|Agreement is 0x05, and
        /// HasFlag(Archive) tests bit 0x02, which is clear in that mask. The UNIQUE clause allows
        /// at most one row per (Username, FlexComputerName, PackageName), so a second insert for
        /// the same three values fails.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Agreement)]
        private static string CheckoutCurrent
            => @"CREATE TABLE CheckoutCurrent (
                            Checkout_GUID                       uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            PackageVersion                      nvarchar(32),
                            Username                            nvarchar(64),
                            FlexComputerName                    nvarchar(64),
                            ComputerName                        nvarchar(64),
                            CheckoutTime                        datetime,
                            ConfirmedCheckout                   bit DEFAULT 0,
                            ServerSession_GUID                  uniqueidentifier,
                            UNIQUE (Username, FlexComputerName, PackageName)
                        )";

        /// <summary>
        /// At most one row per (ClientName, PackageName, IsUser). The same client name may appear
        /// twice for one package only if IsUser differs.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Agreement)]
        private static string CheckoutCurrentViaDisconnection
            => @"CREATE TABLE CheckoutCurrentViaDisconnection (
                            Checkout_GUID                       uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            PackageVersion                      nvarchar(32),
                            ClientName                          nvarchar(64),
                            IsUser                              bit,
                            CheckoutTime                        datetime,
                            InitialDisconnectionTime            datetime,
                            ExpirationDate                      datetime NULL,
                            UNIQUE (ClientName, PackageName, IsUser)
                        )";

        /// <summary>
        /// Keyed by Checkout_GUID, with no ROWGUIDCOL and no UNIQUE clause, so the key is the only
        /// limit on duplicate rows. CheckinTime and CheckinSource are declared NULL, so a row can
        /// be written before those values exist.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string CheckoutDuration
            => @"CREATE TABLE CheckoutDuration (
                            Checkout_GUID                       uniqueidentifier PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            PackageVersion                      nvarchar(32),
                            Username                            nvarchar(64),
                            ComputerName                        nvarchar(64),
                            CheckoutTime                        datetime,
                            CheckoutResult                      int,
                            CheckinTime                         datetime NULL,
                            CheckinSource                       tinyint NULL
                        )";

        /// <summary>
        /// Agreement-only, like AdminInfo.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Agreement)]
        private static string Client
            => @"CREATE TABLE Client (
                            Client_GUID                         uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            ClientName                          nvarchar(64),
                            IsUser                              bit,
                            ComputerId                          nvarchar(32) NULL
                        )";

        /// <summary>
        /// Present in main and agreement databases. The UNIQUE pair means one ContractId can hold
        /// several rows only if each has a different ContractExpiration.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Agreement)]
        private static string ContractPeriod
            => @"CREATE TABLE ContractPeriod (
                            ContractPeriod_GUID                 uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            ContractId                          nvarchar(64),
                            ContractExpiration                  datetime NULL,
                            InstallNewLicenseFileEvent_GUID     uniqueidentifier,
                            UNIQUE (ContractExpiration, ContractId)
                        )";

        /// <summary>
        /// Main-only. Its key has no ROWGUIDCOL, and the same holds for the other main-only tables
        /// in this class.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main)]
        private static string CurrentArchivalState
            => @"CREATE TABLE CurrentArchivalState (
                            CurrentArchivalState_GUID           uniqueidentifier PRIMARY KEY,
                            BeginDateTime                       datetime,
                            EndDateTime                         datetime,
                            LastFinishedStage                   tinyint
                        )";

        /// <summary>
        /// Agreement-only. Id is a plain int column with no uniqueness rule of its own.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Agreement)]
        private static string CustomField
            => @"CREATE TABLE CustomField (
                            CustomField_GUID                    uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            Id                                  int,
                            FieldName                           nvarchar(256),
                            SpecialCustomField                  tinyint
                        )";

        /// <summary>
        /// At most one value per (Client_GUID, CustomField_GUID) pair.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Agreement)]
        private static string CustomFieldData
            => @"CREATE TABLE CustomFieldData (
                            CustomFieldData_GUID                uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            Client_GUID                         uniqueidentifier,
                            CustomField_GUID                    uniqueidentifier,
                            Value                               nvarchar(256),
                            UNIQUE (Client_GUID, CustomField_GUID)
                        )";

        /// <summary>
        /// Created in all three database kinds. It is also the table rewritten by
        /// UpgradeDatabaseInfoVlmVersion, whose UPDATE has no WHERE clause and so sets VlmVersion
        /// in every row.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement )]
        private static string DatabaseInfo
            => @"CREATE TABLE DatabaseInfo (
                            DatabaseInfo_GUID                   uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            VlmVersion                          nvarchar(32),
                            OldestEndDateInDatabase             datetime,
                            NewestEndDateInDatabase             datetime NULL,
                            Type                                tinyint
                        )";

        /// <summary>
        /// The UNIQUE clause spans four columns, including IsHomeLicense. The same client and
        /// package may therefore hold two rows when IsHomeLicense differs.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Agreement)]
        private static string DetachedPackageCurrent
            => @"CREATE TABLE DetachedPackageCurrent (
                            DetachedPackage_GUID                uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            PackageVersion                      nvarchar(32),
                            ClientName                          nvarchar(64),
                            IsUser                              bit,
                            ExpirationDate                      datetime NULL,
                            IsHomeLicense                       bit,
                            HostIdLockedTo                      nvarchar(64),
                            StartTime                           datetime,
                            StartSource                         tinyint,
                            UNIQUE (ClientName, PackageName, IsUser, IsHomeLicense)
                        )";

        /// <summary>
        /// Has the columns of DetachedPackageCurrent plus EndTime and EndSource, but no UNIQUE
        /// clause, so only the primary key restricts rows. Unlike DetachedPackageCurrent it is also
        /// created in archives.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string DetachedPackageDuration
            => @"CREATE TABLE DetachedPackageDuration (
                            DetachedPackage_GUID                uniqueidentifier PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            PackageVersion                      nvarchar(32),
                            ClientName                          nvarchar(64),
                            IsUser                              bit,
                            ExpirationDate                      datetime NULL,
                            IsHomeLicense                       bit,
                            HostIdLockedTo                      nvarchar(64),
                            StartTime                           datetime,
                            StartSource                         tinyint,
                            EndTime                             datetime,
                            EndSource                           tinyint
                        )";

        /// <summary>
        /// Created in all three database kinds. ErrorDump uses ntext for long text, and OriginHash
        /// is a plain int.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string ErrorEvent
            => @"CREATE TABLE ErrorEvent (
                            ErrorEvent_GUID                     uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            EventTime                           datetime,
                            ErrorDump                           ntext,
                            OriginHash                          int
                        )";

        /// <summary>
        /// Main-only. An insert that omits Contents gets the declared default value instead of
        /// NULL.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main)]
        private static string FileDatastore
            => @"CREATE TABLE FileDatastore (
                            FileDatastore_GUID                  uniqueidentifier PRIMARY KEY,
                            Contents                            ntext DEFAULT '',
                            LastModified                        datetime
                        )";

        /// <summary>
        /// Both value columns are nullable. GlobalOverdraftPercentage is a tinyint, so it holds 0
        /// to 255.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string GlobalOverdraftChangedEvent
            => @"CREATE TABLE GlobalOverdraftChangedEvent (
                            GlobalOverdraftChangedEvent_GUID    uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            EventTime                           datetime,
                            GlobalOverdraftPercentage           tinyint NULL,
                            IsPayAsYouGo                        bit NULL
                        )";

        /// <summary>
        /// Created in all three database kinds, with the license file text held in an ntext column.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string InstallNewLicenseFileEvent
            => @"CREATE TABLE InstallNewLicenseFileEvent (
                            InstallNewLicenseFileEvent_GUID     uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            EventTime                           datetime,
                            LicenseFileContents                 ntext
                        )";

        /// <summary>
        /// Main-only, a plain key/value pair of uniqueidentifiers.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main)]
        private static string KnownValue
            => @"CREATE TABLE KnownValue (
                            KnownValue_GUID                     uniqueidentifier PRIMARY KEY,
                            Value                               uniqueidentifier
                        )";

        /// <summary>
        /// EndTime is nullable, so a row can be written before its end time exists.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string LicenseCount
            => @"CREATE TABLE LicenseCount (
                            LicenseCount_GUID                   uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            AgreementCount                      int,
                            StartTime                           datetime,
                            EndTime                             datetime NULL
                        )";

        /// <summary>
        /// UNIQUE (PackageName) allows only one row per package name in each database.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string LicenseInfo
            => @"CREATE TABLE LicenseInfo (
                            LicenseInfo_GUID                    uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            DisplayName                         nvarchar(256),
                            IsUser                              bit NULL,
                            IsConcurrent                        bit,
                            SerialNumber                        nvarchar(64),
                            UNIQUE (PackageName)
                        )";

        /// <summary>
        /// Main-only. Filename is limited to 256 characters.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main)]
        private static string LinkedDatabase
           => @"CREATE TABLE LinkedDatabase (
                            LinkedDatabase_GUID                 uniqueidentifier PRIMARY KEY,
                            NewestEndDateInDatabase             datetime,
                            Filename                            nvarchar(256)
                        )";

        /// <summary>
        /// Main-only. Time is declared NULL.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main)]
        private static string Event
            => @"CREATE TABLE Event (
                            Event_GUID                          uniqueidentifier PRIMARY KEY,
                            Time                                datetime NULL
                        )";

        /// <summary>
        /// IsOverdraftSeat defaults to 0 when omitted. At most one row per (ClientName,
        /// PackageName, IsUser).
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Agreement)]
        private static string PermissionCurrent
            => @"CREATE TABLE PermissionCurrent (
                            Permission_GUID                     uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            PackageVersion                      nvarchar(32),
                            ClientName                          nvarchar(64),
                            IsUser                              bit,
                            GrantTime                           datetime,
                            GrantSource                         tinyint,
                            IsOverdraftSeat                     bit DEFAULT 0,
                            UNIQUE (ClientName, PackageName, IsUser)
                        )";

        /// <summary>
        /// Unlike PermissionCurrent, it has no DEFAULT on IsOverdraftSeat and no UNIQUE clause, and
        /// it is also created in archives.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string PermissionDuration
            => @"CREATE TABLE PermissionDuration (
                            Permission_GUID                     uniqueidentifier PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            PackageVersion                      nvarchar(32),
                            ClientName                          nvarchar(64),
                            IsUser                              bit,
                            GrantTime                           datetime,
                            GrantSource                         tinyint,
                            IsOverdraftSeat                     bit,
                            RemovalTime                         datetime,
                            RemovalSource                       tinyint
                        )";

        /// <summary>
        /// Created in all three database kinds and holds only the event time.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string RestoredFromBackupEvent
            => @"CREATE TABLE RestoredFromBackupEvent (
                            RestoredFromBackupEvent_GUID        uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            EventTime                           datetime
                        )";

        /// <summary>
        /// AgreementSeatDifferential is a signed int, and EndTime is nullable.
        /// </summary>
        [CreationSql(DatabaseElement.Table, Locations.Main | Locations.Archive | Locations.Agreement)]
        private static string SeatAssignmentCount
            => @"CREATE TABLE SeatAssignmentCount (
                            SeatAssignmentCount_GUID            uniqueidentifier ROWGUIDCOL PRIMARY KEY,
                            PackageName                         nvarchar(64),
                            AgreementSeatDifferential           int,
                            StartTime                           datetime,
                            EndTime                             datetime NULL
                        )";

        /// <summary>
        /// Each public getter passes exactly one Locations flag, which is the form IsInLocation
        /// tests. The result is lazy, so the reflection runs again every time the sequence is
        /// enumerated.
        /// </summary>
        public static IEnumerable<string> GetPrimaryCreationSql()
        {
            return GetCreationSql(Locations.Main);
        }

        public static IEnumerable<string> GetArchiveCreationSql()
        {
            return GetCreationSql(Locations.Archive);
        }

        public static IEnumerable<string> GetAgreementCreationSql()
        {
            return GetCreationSql(Locations.Agreement);
        }

        /// <summary>
        /// updateFrom is passed unchanged to every tagged method that matches the location.
        /// </summary>
        public static IEnumerable<string> GetPrimaryUpgradeSql(Version updateFrom)
        {
            return GetUpdateSql(Locations.Main, updateFrom);
        }

        public static IEnumerable<string> GetArchiveUpgradeSql(Version updateFrom)
        {
            return GetUpdateSql(Locations.Archive, updateFrom);
        }
        /// <summary>
        /// Walks the non-public static properties. The SelectMany result selector pairs each
        /// property with each of its CreationSql attributes, so untagged properties yield nothing
        /// and their getters are never called.
        /// </summary>
        private static IEnumerable<string> GetCreationSql(Locations singleLocation)
        {
            // OrderBy sorts on the enum's numeric value and is stable. Entries of the same kind
            // keep the order GetProperties returns, which the runtime does not promise to match
            // source order. No table here declares a foreign key, so table order does not affect
            // creation. GetValue(null, null) reads the static getter with no instance and no
            // index.
            return typeof(SqlCeDatabaseSchema)
                            .GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                            .SelectMany(property =>
                                    property.GetCustomAttributes(typeof(CreationSqlAttribute), false).Cast<CreationSqlAttribute>(),
                                    (property, attribute) => new { property, attribute })
                            .Where(e => e.attribute.IsInLocation(singleLocation))
                            .OrderBy(e => e.attribute.Element)
                            .Select(e => e.property.GetValue(null, null) as String);
        }

        /// <summary>
        /// Uses the same pairing as GetCreationSql, but over methods. Each matching method is
        /// invoked with updateFrom, once per enumeration of the result. A null, empty or whitespace
        /// return adds no statement, so a method can return nothing for versions that need no
        /// change. A non-string return also becomes null through the as cast and is dropped.
        /// </summary>
        private static IEnumerable<string> GetUpdateSql(Locations singleLocation, Version updateFrom)
        {
            return typeof(SqlCeDatabaseSchema)
                            .GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                            .SelectMany(method =>
                                    method.GetCustomAttributes(typeof(UpdateSqlAttribute), false).Cast<UpdateSqlAttribute>(),
                                    (method, attribute) => new { method, attribute })
                            .Where(e => e.attribute.IsInLocation(singleLocation))
                            .OrderBy(e => e.attribute.Element)
                            .Select(e => new {e, sqlStatement = e.method.Invoke(null, new object[] { updateFrom }) as String})
                            .Where(e => !string.IsNullOrWhiteSpace(e.sqlStatement))
                            .Select(e => e.sqlStatement);
        }

        /// <summary>
        /// Tagged for main and archive only, so agreement databases get no statement from it.
        /// Because its element kind is Property, it sorts after any Table or Index entries.
        /// </summary>
        [UpdateSql(DatabaseElement.Property, Locations.Main | Locations.Archive)]
        private static string UpgradeDatabaseInfoVlmVersion(Version upgradeFrom)
        {
            // Embeds the current version text between single quotes, giving UPDATE DatabaseInfo
            // SET VlmVersion = '<version>'. The upgradeFrom argument does not affect the result.
            return SqlCeUtils.FormatString("UPDATE DatabaseInfo SET VlmVersion = '{0}'", SqlCeUtils.CurrentVersion.ToString());
        }
        /// <summary>
        /// Serves as the sort key for both lists. Declaration order gives Table = 0, Index = 1 and
        /// Property = 2.
        /// </summary>
        private enum DatabaseElement
        {
            Table,
            Index,
            Property
        }
        /// <summary>
        /// Bit flags let one attribute list several databases. For example, Main|Archive|Agreement
        /// is 0x07.
        /// </summary>
        [Flags]
        private enum Locations
        {
            Main = 0x01,
            Archive = 0x02,
            Agreement = 0x04
        }

        /// <summary>
        /// Shared base for both attribute kinds. It stores the element kind and the location mask,
        /// which the reflection queries read.
        /// </summary>
        private abstract class SqlAttribute : Attribute
        {
            private readonly Locations locations;
            protected SqlAttribute(DatabaseElement databaseElement, Locations locations)
            {
                this.locations = locations;
                Element = databaseElement;
            }

            public DatabaseElement Element { get; private set; }

            public bool IsInLocation(Locations singleLocation)
            {
                // HasFlag(x) is true when every bit of x is set in the mask. With a single flag
                // this is a membership test: mask 0x05 with Archive (0x02) gives false. A combined
                // argument would require all of its bits.
                return locations.HasFlag(singleLocation);
            }
        }
        /// <summary>
        /// Limited to properties, which is where GetCreationSql looks. AllowMultiple is left at its
        /// default of false, so each property carries at most one.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        private sealed class CreationSqlAttribute : SqlAttribute
        {
            public CreationSqlAttribute(DatabaseElement databaseElement, Locations locations) : base(databaseElement, locations)
            {
            }
        }
        /// <summary>
        /// Limited to methods. Invoke passes exactly one argument, so a tagged method must take a
        /// single Version and return a string. A different parameter count throws
        /// TargetParameterCountException during enumeration.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        private sealed class UpdateSqlAttribute : SqlAttribute
        {
            public UpdateSqlAttribute(DatabaseElement databaseElement, Locations locations) : base(databaseElement, locations)
            {
            }
        }
    }
}
