/*
 * Entry point: passes the command-line arguments to a runner and returns its exit code as the
 * process's.
 */
using System;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal static class Program
    {
        [STAThread]
        internal static int Main(string[] args)
        {
            ICommandLineApplicationRunner runner = new CommandLineApplicationRunner { Arguments = args };
            return runner.Run();
        }
    }
}
