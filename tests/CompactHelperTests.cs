/*
 * Tests SqlCeUtils helpers on new compact databases served by the SQLite-backed SqlServerCe
 * classes. It covers copying rows into an agreement database and shrinking it, and skipping a
 * duplicate key on insert. It also covers the prepared commands that store disconnected checkouts,
 * turn them into finished durations and list the licenses in use. Each test builds its own primary
 * database with NewPrimary or TestDatabases and fills it with direct inserts or with the helpers
 * under test. It then checks row counts or the tuples it reads back. Every timestamp comes from
 * the fixed Now, so expected values compare exactly.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Xunit;

namespace TELRAVIK.VLM.DatabaseMigrationTool.Tests
{
    public class CompactHelperTests
    {
        private static readonly DateTime Now = new DateTime(2021, 5, 6, 7, 0, 0);

        private static SqlCeConnection NewPrimary()
        {
            string path = Path.Combine(TestDatabases.NewFolder(), "nivlm.dat");
            SqlCeUtils.CreateEmptyPrimaryDatabase(path);
            return TestDatabases.Open(path);
        }

        /// <summary>
        /// Fills every named parameter of the prepared disconnection insert and returns the number
        /// of rows it affected. In these tests that is 0 or 1, which shows whether the row was
        /// refused.
        /// </summary>
        private static int InsertViaDisconnection(SqlCeConnection connection, bool isUser, string clientName, DateTime expirationDate)
        {
            using (var command = SqlCeUtils.CommonCommands.InsertCheckoutCurrentViaDisconnection(connection.CreateCommand()))
            {
                command.Parameters["@PackageName"].Value = "P";
                command.Parameters["@PackageVersion"].Value = "1.0";
                command.Parameters["@IsUser"].Value = isUser;
                command.Parameters["@ClientName"].Value = clientName;
                command.Parameters["@CheckoutTime"].Value = Now;
                command.Parameters["@InitialDisconnectionTime"].Value = Now;
                command.Parameters["@ExpirationDate"].Value = expirationDate;
                return command.ExecuteNonQuery();
            }
        }

        private static void InsertCheckoutCurrent(SqlCeConnection connection, string username, string computerName, bool confirmed)
        {
            // This is a positional insert, so the nine values must follow the table's column
            // order. The computer name fills two of them.
            TestDatabases.Execute(connection, "INSERT INTO CheckoutCurrent VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", Guid.NewGuid(), "P", "1.0", username, computerName, computerName, Now, confirmed, Guid.NewGuid());
        }

        [Fact]
        public void AgreementDatabaseTakesCopiedRowsAndStaysReadableWhenShrunk()
        {
            string folder = TestDatabases.NewFolder(), agreement = Path.Combine(folder, "agreement.dat");
            string primary = TestDatabases.CreatePrimaryWithArchive(folder);
            SqlCeUtils.CreateEmptyAgreementDatabase(agreement);

            using (var source = TestDatabases.Open(primary))
            using (var target = TestDatabases.Open(agreement))
            using (var read = source.CreateCommand())
            using (var insert = target.CreateCommand())
            {
                read.CommandText = "SELECT * FROM LicenseInfo";
                // InsertDataRecord returns the rows it inserted for each record, so the sum counts
                // the copied rows. The primary holds one LicenseInfo row, so the sum is 1.
                Assert.Equal(1, read.ExecuteReaderAsEnumerator().Sum(row => SqlCeUtils.InsertDataRecord(insert, "LicenseInfo", row)));
            }
            SqlCeUtils.ShrinkDatabase(agreement);

            using (var target = TestDatabases.Open(agreement))
            using (var command = target.CreateCommand())
            {
                Assert.Equal(SqlCeUtils.DatabaseType.Agreement, new SqlCeDataStore().GetDatabaseType(target));
                command.CommandText = "SELECT LicenseInfo_GUID, PackageName FROM LicenseInfo";
                var row = command.ExecuteReaderAsEnumerator(r => Tuple.Create(r.GetGuid(0), r.GetString(1))).Single();
                Assert.Equal(Tuple.Create(TestDatabases.LicenseId, "PackageA"), row);
                // No rows are copied into AdminInfo, so finding it shows that the empty agreement
                // schema is still there after the shrink.
                Assert.Contains("AdminInfo", new SqlCeDataStore().GetTableNames(target));
            }
        }

        [Fact]
        public void InsertDataRecordSkipsADuplicateKey()
        {
            var rows = new DataTable();
            rows.Columns.Add("Event_GUID", typeof(Guid));
            rows.Columns.Add("Time", typeof(DateTime));
            Guid duplicate = Guid.NewGuid();
            rows.Rows.Add(duplicate, Now);
            rows.Rows.Add(duplicate, Now);
            rows.Rows.Add(Guid.NewGuid(), Now);

            using (var connection = NewPrimary())
            using (var command = connection.CreateCommand())
            using (var reader = rows.CreateDataReader())
            {
                // ToList runs the reads in order, one for each row; -1 would mark a row the reader
                // did not have. The second record repeats the first key, so it yields 0 instead of
                // throwing.
                var results = new[] { 0, 1, 2 }.Select(i => reader.Read() ? SqlCeUtils.InsertDataRecord(command, "Event", reader) : -1).ToList();

                Assert.Equal(new[] { 1, 0, 1 }, results);
            }
        }

        [Fact]
        public void DisconnectedCheckoutIsNotStoredBesideAConfirmedOne()
        {
            using (var connection = NewPrimary())
            {
                InsertCheckoutCurrent(connection, "alice", "pc1", true);

                // A user checkout for alice is refused next to her confirmed row. The same name
                // sent as a computer client is stored, so the clash depends on the kind of client
                // and not on the name alone.
                Assert.Equal(0, InsertViaDisconnection(connection, true, "alice", Now.AddHours(1)));
                Assert.Equal(1, InsertViaDisconnection(connection, false, "alice", Now.AddHours(1)));
            }
        }

        [Fact]
        public void CheckoutDurationFromDisconnectionCapsCheckinAndSplitsClientName()
        {
            using (var connection = NewPrimary())
            using (var command = SqlCeUtils.CommonCommands.InsertCheckoutDurationFromDisconnection(connection.CreateCommand()))
            using (var read = connection.CreateCommand())
            {
                InsertViaDisconnection(connection, true, "alice", Now.AddHours(1));
                InsertViaDisconnection(connection, false, "pc2", Now.AddHours(10));
                command.Parameters["@CheckoutResult"].Value = SqlCeUtils.CheckoutResult.DisconnectedVirtualization;
                command.Parameters["@CheckinTime"].Value = Now.AddHours(5);
                command.Parameters["@CheckinSource"].Value = SqlCeUtils.CheckinSource.StaleCleanup;
                command.Parameters["@PackageName"].Value = "P";
                command.Parameters["@Username"].Value = "alice";
                command.Parameters["@ComputerName"].Value = "pc2";

                Assert.Equal(2, command.ExecuteNonQuery());

                read.CommandText = "SELECT Username, ComputerName, CheckinTime FROM CheckoutDuration ORDER BY CheckinTime";
                // Both disconnected rows are moved. Checkin is the earlier of the expiration and
                // the given time. Alice expires at Now+1h, which is before Now+5h, so her row
                // keeps +1h. Pc2 expires at Now+10h, so its row is cut to +5h. A user client fills
                // Username and leaves ComputerName empty, and a computer client does the reverse.
                Assert.Equal(new[] { Tuple.Create("alice", "", Now.AddHours(1)), Tuple.Create("", "pc2", Now.AddHours(5)) },
                    read.ExecuteReaderAsEnumerator(r => Tuple.Create(r.GetString(0), r.GetString(1), r.GetDateTime(2))).ToArray());
            }
        }

        [Fact]
        public void CurrentlyInUseLicensesHoldBothKindsOfCheckout()
        {
            using (var connection = NewPrimary())
            using (var command = SqlCeUtils.CommonCommands.ReadCurrentlyInUseLicenses(connection.CreateCommand()))
            {
                InsertCheckoutCurrent(connection, "alice", "pc1", true);
                InsertCheckoutCurrent(connection, "bob", "pc3", false);
                InsertViaDisconnection(connection, false, "pc2", Now.AddHours(1));
                command.Parameters["@PackageName"].Value = "P";

                // The unconfirmed checkout of bob is left out. The third column read is true only
                // for the row that came from a disconnection.
                Assert.Equal(new[] { Tuple.Create("alice", "pc1", false), Tuple.Create("", "pc2", true) },
                    command.ExecuteReaderAsEnumerator(r => Tuple.Create(r.GetString(1), r.GetString(2), r.GetBoolean(3))).ToArray());
            }
        }
    }
}
