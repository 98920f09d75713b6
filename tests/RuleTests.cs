/*
 * Checks three rules. AddTableRows drops rows the Event table rejects and keeps the rest. Linked
 * archives are listed only while their file exists next to the primary.
 * SqlCeUtils.GetNewConnection throws SecurityException when this test assembly calls it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using TELRAVIK.VLM.DatabaseCommon;
using Xunit;

namespace TELRAVIK.VLM.DatabaseMigrationTool.Tests
{
    public class RuleTests
    {
        [Fact]
        public void AddTableRowsSkipsRowsThatBreakAConstraint()
        {
            string path = Path.Combine(TestDatabases.NewFolder(), "nivlm.dat");
            SQLiteUtils.RecreatePrimaryDatabaseTables(path);
            var rows = new DataTable();
            rows.Columns.Add("Event_GUID", typeof(Guid));
            rows.Columns.Add("Time", typeof(DateTime));
            Guid duplicate = Guid.NewGuid();
            rows.Rows.Add(duplicate, DateTime.Now);
            rows.Rows.Add(duplicate, DateTime.Now);
            rows.Rows.Add(Guid.NewGuid(), DBNull.Value);

            using (var connection = SQLiteUtils.GetNewConnection(path))
            using (var command = connection.CreateCommand())
            {
                // The rows are written inside an open transaction. The count runs on the same
                // connection before any commit, so it sees those rows.
                command.Transaction = connection.BeginTransaction();
                new SQLiteDataStore().AddTableRows(rows.CreateDataReader(), command, "Event");
                command.CommandText = "SELECT COUNT(*) FROM Event";
                // Three rows go in and two are counted, so exactly one row was skipped and
                // AddTableRows did not throw.
                Assert.Equal(2L, command.ExecuteScalar());
            }
        }

        [Fact]
        public void LinkedArchivesWhoseFileIsGoneAreLeftOut()
        {
            string folder = TestDatabases.NewFolder();
            string primary = TestDatabases.CreatePrimaryWithArchive(folder);

            using (var connection = TestDatabases.Open(primary))
            {
                // The listed path joins the primary's folder with the stored file name.
                Assert.Equal(Path.Combine(folder, TestDatabases.ArchiveFileName), SqlCeUtils.GetLinkedArchiveDatabases(connection).Single().FilePath);
                File.Delete(Path.Combine(folder, TestDatabases.ArchiveFileName));
                Assert.Empty(SqlCeUtils.GetLinkedArchiveDatabases(connection));
            }
        }

        [Fact]
        public void ConnectionsAreRefusedToCallersOutsideTheProgram()
        {
            string primary = TestDatabases.CreatePrimaryWithArchive(TestDatabases.NewFolder());

            // TestDatabases.Open goes through SqlCeUtilsAdapter instead.
            Assert.Throws<SecurityException>(() => SqlCeUtils.GetNewConnection(primary));
        }
    }
}
