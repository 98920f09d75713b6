using System.IO;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal class DefaultArgumentProvider : IDefaultArgumentProvider
    {
        /// <summary>
        /// The primary database configured in the registry, migrated into the current folder; no
        /// arguments when none is configured.
        /// </summary>
        public string[] GetDefaultArguments()
        {
            if (SqlCeUtils.IsPrimaryDatabaseExists)
            {
                return new[] { SqlCeUtils.PrimaryDatabaseFilePath, Directory.GetCurrentDirectory() };
            }
            return new string[0];
        }
    }
}
