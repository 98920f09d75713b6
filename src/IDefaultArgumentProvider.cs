/*
 * Contract for supplying a default array of arguments.
 */
namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal interface IDefaultArgumentProvider
    {
        #region Public Methods

        string[] GetDefaultArguments();

        #endregion Public Methods
    }
}
