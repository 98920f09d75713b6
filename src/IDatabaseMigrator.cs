/*
 * Contract for migrating a source database file into an output directory, returning success as a
 * bool.
 */
namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    public interface IDatabaseMigrator
    {
        bool Migrate(string sourceDatabasePath, string outputDirectoryPath, bool showProgressBar = false);
    }
}
