/*
 * Runs the migration tool from the command line. With no arguments it uses the default ones, then
 * hands them to the application to be checked and migrated. A bad argument or a missing file or
 * folder is printed and turns into exit code 1.
 */
using System;
using System.IO;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal class CommandLineApplicationRunner : ICommandLineApplicationRunner
    {
        private readonly IDefaultArgumentProvider defaultArgumentProvider = new DefaultArgumentProvider();

        public string[] Arguments { get; set; }

        /// <summary>
        /// With no arguments, the default arguments are used. Invalid arguments print their error
        /// and return exit code 1.
        /// </summary>
        public int Run()
        {
            string[] args = Arguments.Length == 0 ? defaultArgumentProvider.GetDefaultArguments() : Arguments;
            try
            {
                return new DatabaseMigrationToolApplication().ValidateArgumentsAndMigrate(args);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                // Only argument, missing-file and missing-folder errors are caught here; any other
                // exception leaves Run unhandled.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ResourceStrings.ResourceStrings.DatabaseMigrationToolInvalidInputPathsMessage);
                return 1;
            }
        }
    }
}
