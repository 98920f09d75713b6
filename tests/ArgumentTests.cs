/*
 * Runs the program's entry point with bad command lines and reads the captured console text. Each
 * bad command line must exit with 1 and print its own error line and the shared invalid-arguments
 * line. The usage text must appear only for a wrong argument count or an empty command line.
 */
using System.IO;
using Xunit;

namespace TELRAVIK.VLM.DatabaseMigrationTool.Tests
{
    public class ArgumentTests
    {
        private const string InvalidInputPaths = "DatabaseMigrationTool: Error: Command-line arguments are invalid.";

        [Theory]
        [InlineData("count", "Exactly two valid input arguments are required")]
        [InlineData("source", "No primary database found at the provided source path.")]
        [InlineData("output", "Output directory not present at the provided output directory path.")]
        [InlineData("flag", "Invalid third argument. Expected boolean.")]
        public void BadArgumentsPrintTheirErrorAndExitWithOne(string bad, string error)
        {
            string folder = TestDatabases.NewFolder(), source = Path.Combine(folder, "nivlm.dat");
            File.WriteAllText(source, "");
            // Each case breaks one thing: a single argument, a missing source file next to a real
            // folder, a missing output folder, or a third argument of 1 where a boolean is
            // expected.
            string[] args =
                bad == "count" ? new[] { source } :
                bad == "source" ? new[] { Path.Combine(folder, "missing.dat"), folder } :
                bad == "output" ? new[] { source, Path.Combine(folder, "missing") } :
                new[] { source, folder, "1" };

            var result = TestDatabases.Run(args);

            Assert.Equal(1, result.Item1);
            Assert.Contains(error, result.Item2);
            Assert.Contains(InvalidInputPaths, result.Item2);
            // The usage text must appear in the count case and must be absent in the other three.
            Assert.Equal(bad == "count", result.Item2.Contains("DatabaseMigrationTool basic usage:"));
        }

        [Fact]
        public void NoArgumentsWithNoConfiguredDatabaseUseNoDefaults()
        {
            var result = TestDatabases.Run();

            Assert.Equal(1, result.Item1);
            Assert.Contains("DatabaseMigrationTool basic usage:", result.Item2);
            Assert.Contains("No default arguments were used.", result.Item2);
            Assert.Contains(InvalidInputPaths, result.Item2);
        }
    }
}
