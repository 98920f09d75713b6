using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELRAVIK.VLM.DatabaseMigrationTool.Tests
{
    /// <summary>
    /// Builds version 3.8 databases on the SQL Server Compact stand-in, through the program's own
    /// SqlCeUtils, and runs the tool with its console output captured.
    /// </summary>
    internal static class TestDatabases
    {
        public static readonly Guid LicenseId = Guid.NewGuid();
        public static readonly Guid ArchiveId = Guid.NewGuid();
        public static readonly DateTime CheckoutTime = new DateTime(2020, 1, 2, 3, 4, 5, 678);
        public const string ArchiveFileName = "nivlm-archive-1.dat";

        private static readonly string Root = Path.Combine(Path.GetTempPath(), "DatabaseMigrationTool.Tests");

        static TestDatabases()
        {
            // What an earlier run left behind is removed.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Opens a connection the way the program does, through its adapter.
        /// </summary>
        public static SqlCeConnection Open(string path)
        {
            return new SqlCeUtilsAdapter().GetNewConnection(path);
        }

        public static void Execute(SqlCeConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.Add(new SqlCeParameter("@p" + i, values[i]));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A primary database with rows in LicenseInfo, CheckoutDuration and Event, linked to one
        /// archive that holds a CheckoutDuration row; returns the primary's path.
        /// </summary>
        public static string CreatePrimaryWithArchive(string folder)
        {
            string primaryPath = Path.Combine(folder, "nivlm.dat");
            SqlCeUtils.CreateEmptyPrimaryDatabase(primaryPath);
            using (var connection = Open(primaryPath))
            {
                Execute(connection, "INSERT INTO LicenseInfo VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", LicenseId, "PackageA", "Package A", true, false, "SN-1");
                Execute(connection, "INSERT INTO CheckoutDuration VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", Guid.NewGuid(), "PackageA", "1.0", "alice", "", CheckoutTime, 0, CheckoutTime.AddHours(1), (byte)0);
                Execute(connection, "INSERT INTO Event VALUES (@p0, @p1)", Guid.NewGuid(), CheckoutTime);
                Execute(connection, "INSERT INTO LinkedDatabase VALUES (@p0, @p1, @p2)", ArchiveId, CheckoutTime, ArchiveFileName);
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT LinkedDatabase_GUID, NewestEndDateInDatabase, Filename FROM LinkedDatabase";
                    SqlCeUtils.CreateEmptyArchiveDatabase(command.ExecuteReaderAsEnumerator(row => new SqlCeArchiveDatabaseInfo(row, primaryPath)).Single());
                }
            }
            using (var connection = Open(Path.Combine(folder, ArchiveFileName)))
            {
                Execute(connection, "INSERT INTO CheckoutDuration VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", Guid.NewGuid(), "PackageB", "2.0", "", "host1", CheckoutTime, 1, null, null);
            }
            return primaryPath;
        }

        /// <summary>
        /// Runs the program's start with the given arguments; returns its exit code and output.
        /// </summary>
        public static Tuple<int, string> Run(params string[] args)
        {
            return Capture(() => Program.Main(args));
        }

        public static Tuple<T, string> Capture<T>(Func<T> action)
        {
            var output = new StringWriter();
            TextWriter original = Console.Out;
            Console.SetOut(output);
            try
            {
                return Tuple.Create(action(), output.ToString());
            }
            finally
            {
                Console.SetOut(original);
            }
        }
    }
}
