/*
 * Checks the command-line arguments (source database file, output directory, optional progress
 * flag), hands them to a migrator and turns the outcome into an exit code. ValidateInputs must run
 * before the migrate call, because it sets _showProgressBar from the third argument. The file
 * system and the migrator are settable properties with concrete defaults.
 */
using System;
using System.IO;
using TELRAVIK.VLM.DatabaseMigrationTool.ResourceStrings;
using TELRAVIK.VLM.DatabaseCommon;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    public class DatabaseMigrationToolApplication

    {
        /// <summary>
        /// Set only by ValidateInputs from the optional third argument. It stays false when only
        /// two arguments are given and is never reset, so it keeps the value from an earlier call
        /// on the same instance.
        /// </summary>
        private bool _showProgressBar;
        internal IFileSystemAdapter FileSystemAdapter { get; set; } = new FileSystemAdapter();
        
        internal IDatabaseMigrator DatabaseMigrator { get; set; } = new SqlCeToSqliteMigrator();
        public bool ShowMigrationProgress { get; set; }

        public int ValidateArgumentsAndMigrate(string[] args)
        {
            // This throws on bad input instead of returning an error code. A refused migration,
            // and IO and invalid-operation failures during it, are turned into exit code 1.
            ValidateInputs(args);

            string sourceDatabaseFile = args[0];
            string outputDirectory = args[1];

            try
            {
                // A false return counts as failure, and nothing is printed for it here.
                if (!DatabaseMigrator.Migrate(sourceDatabaseFile, outputDirectory, _showProgressBar))
                {
                    return 1;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                // Exceptions of any other type pass through to the caller.
                Console.WriteLine(String.Format(ResourceStrings.ResourceStrings.DatabaseMigrationFailureMessage, ex.Message));
                return 1;
            }

            return 0;
        }

        internal void ValidateInputs(string[] args)
        {
            // Only two or three arguments are accepted. The help text is printed before the
            // exception is thrown.
            if (args.Length > 3 || args.Length < 2)
            {
                Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolHelpMessage);
                throw new ArgumentException(String.Format(ResourceStrings.ResourceStrings.DatabaseMigrationToolInvalidArgumentLengthMessage, args.Length));
            }

            string sourceDatabaseFile = args[0];
            if (!FileSystemAdapter.FileExists(sourceDatabaseFile))
            {
                throw new FileNotFoundException(String.Format(ResourceStrings.ResourceStrings.DatabaseMigrationToolDatabaseFileNotPresentMessage, sourceDatabaseFile));
            }

            string outputDirectory = args[1];
            if (!FileSystemAdapter.DirectoryExists(outputDirectory))
            {
                throw new DirectoryNotFoundException(String.Format(ResourceStrings.ResourceStrings.DatabaseMigrationToolOutputDirectoryNotPresentMessage, outputDirectory));
            }

            if (args.Length == 3)
            {
                try
                {
                    // bool.Parse accepts "true" or "false" in any letter case and ignores
                    // surrounding whitespace. Any other text becomes the ArgumentException below.
                    _showProgressBar = bool.Parse(args[2]);
                }
                catch (FormatException)
                {
                    throw new ArgumentException("Invalid third argument. Expected boolean.");
                }
            }
        }
    }
}
