/*
 * Checks that the migrator refuses four cases. The cases are an archive given as the source, an
 * archive file already at the destination, an existing primary file at the destination, and a full
 * disk simulated by a data store subclass. Each refusal must return false, print its message and
 * never print the success line. Two tests also check that the output folder is left as it was.
 */
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace TELRAVIK.VLM.DatabaseMigrationTool.Tests
{
    public class RefusalTests
    {
        /// <summary>
        /// Fails as SQLite does when the disk is full, at the first table copied.
        /// </summary>
        private class FullDiskDataStore : SQLiteDataStore
        {
            public override SQLiteTransaction GetTransactionFromConnection(SQLiteConnection sqliteConnection)
            {
                throw new SQLiteException(SQLiteErrorCode.Full, "database or disk is full");
            }
        }

        private static void AssertRefused(SqlCeToSqliteMigrator migrator, string source, string output, string message)
        {
            // Capture redirects Console.Out while Migrate runs, so its bool result and its printed
            // text come back together.
            var result = TestDatabases.Capture(() => migrator.Migrate(source, output));

            Assert.False(result.Item1);
            Assert.Contains(message, result.Item2);
            Assert.DoesNotContain("migration successful", result.Item2);
        }

        [Fact]
        public void ArchiveAsSourceIsNotAPrimaryDatabase()
        {
            string source = TestDatabases.NewFolder(), output = TestDatabases.NewFolder();
            TestDatabases.CreatePrimaryWithArchive(source);

            AssertRefused(new SqlCeToSqliteMigrator(), Path.Combine(source, TestDatabases.ArchiveFileName), output, "The path provided is not a primary database.");
            Assert.Empty(Directory.GetFiles(output));
        }

        [Fact]
        public void ExistingArchiveDestinationIsLeftUntouched()
        {
            string source = TestDatabases.NewFolder(), output = TestDatabases.NewFolder();
            string primary = TestDatabases.CreatePrimaryWithArchive(source);
            string existing = Path.Combine(output, TestDatabases.ArchiveFileName);
            File.WriteAllText(existing, "keep");

            AssertRefused(new SqlCeToSqliteMigrator(), primary, output, "A database at the provided file path already exists.");
            Assert.Equal("keep", File.ReadAllText(existing));
            // Only the archive name clashes, yet no primary file is left in the output folder
            // either.
            Assert.False(File.Exists(Path.Combine(output, "nivlm.dat")));
        }

        [Fact]
        public void RefusedMigrationExitsWithOne()
        {
            string source = TestDatabases.NewFolder(), output = TestDatabases.NewFolder();
            string primary = TestDatabases.CreatePrimaryWithArchive(source);
            // Run through the entry point, the refusal caused by an existing primary file becomes
            // exit code 1.
            File.WriteAllText(Path.Combine(output, "nivlm.dat"), "keep");

            var result = TestDatabases.Run(primary, output);

            Assert.Equal(1, result.Item1);
            Assert.Contains("A database at the provided file path already exists.", result.Item2);
        }

        [Fact]
        public void FullDiskIsReported()
        {
            string source = TestDatabases.NewFolder(), output = TestDatabases.NewFolder();
            string primary = TestDatabases.CreatePrimaryWithArchive(source);

            // The SQLiteDataStore property takes the failing subclass, and the SQLite Full error
            // is reported as a disk-space message.
            AssertRefused(new SqlCeToSqliteMigrator { SQLiteDataStore = new FullDiskDataStore() }, primary, output, "There are not enough disk space resources");
        }
    }
}
