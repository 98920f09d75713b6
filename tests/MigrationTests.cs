/*
 * Runs the whole migration of a primary database and its linked archive through the program's
 * entry point. It then opens the SQLite files produced with SQLiteUtils and checks the exact
 * progress lines and sample values in both files.
 */
using System;
using System.Data.SQLite;
using System.IO;
using TELRAVIK.VLM.DatabaseCommon;
using Xunit;

namespace TELRAVIK.VLM.DatabaseMigrationTool.Tests
{
    public class MigrationTests
    {
        /// <summary>
        /// Opens a separate connection for each query, so each check reads the file as the
        /// migration left it.
        /// </summary>
        private static object Scalar(string path, string sql)
        {
            using (var connection = SQLiteUtils.GetNewConnection(path))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void MigratesPrimaryAndArchiveIntoSQLite()
        {
            string source = TestDatabases.NewFolder(), output = TestDatabases.NewFolder();
            string primary = TestDatabases.CreatePrimaryWithArchive(source);

            var result = TestDatabases.Run(primary, output);

            Assert.Equal(0, result.Item1);
            // The lines are compared in full and in order. The last line has no tool prefix.
            Assert.Equal(new[]
            {
                "DatabaseMigrationTool: Primary and archive database migration started.",
                "DatabaseMigrationTool: Primary database migration started.",
                "DatabaseMigrationTool: Primary database migration complete.",
                "DatabaseMigrationTool: Archive database migration started.",
                "DatabaseMigrationTool: Archive database migration complete.",
                "Primary and archive database migration successful.",
            }, result.Item2.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            string migrated = Path.Combine(output, "nivlm.dat"), archive = Path.Combine(output, TestDatabases.ArchiveFileName);
            // The GUID casts to the same text as Guid.ToString, and CheckoutTime casts to its tick
            // count. The source connection, by contrast, keeps GUIDs as 16-byte blobs.
            Assert.Equal(TestDatabases.LicenseId.ToString(), Scalar(migrated, "SELECT CAST(LicenseInfo_GUID AS TEXT) FROM LicenseInfo WHERE PackageName = 'PackageA'"));
            Assert.Equal(TestDatabases.CheckoutTime.Ticks, Scalar(migrated, "SELECT CAST(CheckoutTime AS INTEGER) FROM CheckoutDuration"));
            Assert.Equal(1L, Scalar(migrated, "SELECT COUNT(*) FROM Event"));
            Assert.Equal(SQLiteUtils.CurrentVersion.ToString(), Scalar(migrated, "SELECT VlmVersion FROM DatabaseInfo"));
            // The link row keeps its GUID, its newest end date as ticks and the same file name.
            // The archive is written under that name inside the output folder.
            Assert.Equal(TestDatabases.ArchiveFileName, Scalar(migrated, "SELECT Filename FROM LinkedDatabase WHERE LinkedDatabase_GUID = '" + TestDatabases.ArchiveId + "' AND NewestEndDateInDatabase = " + TestDatabases.CheckoutTime.Ticks));
            Assert.Equal("host1", Scalar(archive, "SELECT ComputerName FROM CheckoutDuration"));
            Assert.Equal((byte)SqlCeUtils.DatabaseType.Archive, Scalar(archive, "SELECT Type FROM DatabaseInfo"));
        }
    }
}
