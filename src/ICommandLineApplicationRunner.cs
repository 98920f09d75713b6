/*
 * Contract for a runner that holds an array of command-line arguments and runs with them,
 * returning an integer result.
 */
namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal interface ICommandLineApplicationRunner
    {
        #region Public Properties and Indexers

        string[] Arguments { get; set; }

        #endregion Public Properties and Indexers

        #region Public Methods

        int Run();

        #endregion Public Methods
    }
}
