/*
 * Contract for the SQLite side of a table copy: clearing a table, adding rows read from a data
 * reader, attaching a linked archive database, getting a transaction and closing the connection.
 */
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal interface ISQLiteDataStore
    {
        void ClearTable(SQLiteConnection sqliteConnection, string tableName);

        void CloseConnection(SQLiteConnection sqliteConnection);

        /// <summary>
        /// Rows come from a general DbDataReader, so a reader from another provider can feed the
        /// SQLite insert command.
        /// </summary>
        void AddTableRows(DbDataReader dataReader, SQLiteCommand sqliteCommand, string tableName);

        void AddLinkedDatabase(SQLiteConnection sqliteConnection, TELRAVIK.VLM.DatabaseCommon.ArchiveDatabaseInfo databaseInfo);

        SQLiteTransaction GetTransactionFromConnection(SQLiteConnection sqliteConnection);
    }
}
