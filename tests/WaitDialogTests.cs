/*
 * Runs a migration with the wait dialog turned on, on a background task. Its data store pauses at
 * the first table copy until a visible MigrationWaitDialogDesigner form appears. The test then
 * checks that the dialog showed the expected caption and label, that the migration succeeded, and
 * that no such form stays open.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace TELRAVIK.VLM.DatabaseMigrationTool.Tests
{
    public class WaitDialogTests
    {
        /// <summary>
        /// Holds the first table copy until the wait dialog is shown, and notes its caption and text.
        /// </summary>
        private class DialogWatchingDataStore : SQLiteDataStore
        {
            public string Shown;
            private int pollsLeft = 100;

            public override SQLiteTransaction GetTransactionFromConnection(SQLiteConnection sqliteConnection)
            {
                // Polls up to 100 times, 50 ms apart, about five seconds in all. If no dialog
                // appears, Shown stays null and the copy goes on, so the caption check fails
                // instead of the test hanging.
                while (Shown == null && pollsLeft-- > 0)
                {
                    Form dialog = Application.OpenForms.OfType<MigrationWaitDialogDesigner>().FirstOrDefault(form => form.Visible);
                    if (dialog != null)
                        Shown = dialog.Text + "|" + dialog.Controls.OfType<Label>().Single().Text;
                    else
                        Thread.Sleep(50);
                }
                return base.GetTransactionFromConnection(sqliteConnection);
            }
        }

        [Fact]
        public async Task WaitDialogShowsWhileMigratingAndClosesItself()
        {
            string source = TestDatabases.NewFolder(), output = TestDatabases.NewFolder();
            string primary = TestDatabases.CreatePrimaryWithArchive(source);
            var dataStore = new DialogWatchingDataStore();

            var migration = Task.Run(() => TestDatabases.Capture(() => new SqlCeToSqliteMigrator { SQLiteDataStore = dataStore }.Migrate(primary, output, true)));

            // The 60-second race keeps a dialog that never closes from blocking the test run.
            Assert.True(migration == await Task.WhenAny(migration, Task.Delay(TimeSpan.FromSeconds(60))), "The wait dialog did not close.");
            Assert.True((await migration).Item1);
            Assert.Equal("Database Migration|Please wait while your database is being migrated", dataStore.Shown);
            Assert.Empty(Application.OpenForms.OfType<MigrationWaitDialogDesigner>());
        }
    }
}
