// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): commands and parameters,
// handed on to System.Data.SQLite. Compact SQL that SQLite reads otherwise is rewritten first.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SQLiteCommand inner;
        private string commandText;

        internal SqlCeCommand(SQLiteCommand inner)
        {
            this.inner = inner;
            Parameters = new SqlCeParameterCollection(inner.Parameters);
        }

        /// <summary>
        /// Reads back the compact SQL as it was set; SQLite runs the rewritten text.
        /// </summary>
        public string CommandText
        {
            get { return commandText; }
            set
            {
                commandText = value;
                // A ROWGUIDCOL column gets a new id when an insert leaves it out. The keyword itself
                // would become part of SQLite's column type and hide uniqueidentifier, which is what
                // makes those columns read back as Guid. Bit literals become SQLite's 1 and 0.
                inner.CommandText = value?.Replace("ROWGUIDCOL", "DEFAULT (randomblob(16))")
                    .Replace("INFORMATION_SCHEMA.TABLES", "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')")
                    .Replace("'TRUE'", "1").Replace("'FALSE'", "0");
            }
        }

        public SqlCeTransaction Transaction { set { inner.Transaction = value.Inner; } }

        public SqlCeParameterCollection Parameters { get; }

        /// <summary>
        /// A failed statement is reset, so the command can run again with new parameter values.
        /// </summary>
        public int ExecuteNonQuery()
        {
            try
            {
                return Translate(() => inner.ExecuteNonQuery());
            }
            catch (SqlCeException)
            {
                try
                {
                    inner.Reset();
                }
                catch (SQLiteException)
                {
                    // The reset reports the same failure once more.
                }
                throw;
            }
        }

        public DbDataReader ExecuteReader()
        {
            return Translate(() => inner.ExecuteReader());
        }

        public object ExecuteScalar()
        {
            return Translate(() => inner.ExecuteScalar());
        }

        public void Prepare()
        {
            Translate(() => inner.Prepare());
        }

        public void Dispose()
        {
            inner.Dispose();
        }

        /// <summary>
        /// Turns SQLite's failures into the compact engine's, with its native error numbers.
        /// </summary>
        internal static T Translate<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SQLiteException ex)
            {
                // 25016 is the compact engine's number for a duplicate key.
                throw new SqlCeException(ex.Message, ex.ResultCode == SQLiteErrorCode.Constraint ? 25016 : (int)ex.ResultCode, ex);
            }
        }

        internal static void Translate(Action action)
        {
            Translate(() => { action(); return 0; });
        }
    }

    public sealed class SqlCeParameter
    {
        internal readonly SQLiteParameter Inner;

        public SqlCeParameter(string parameterName, object value)
        {
            Inner = new SQLiteParameter(parameterName, value);
        }

        internal SqlCeParameter(SQLiteParameter inner)
        {
            Inner = inner;
        }

        public string ParameterName { get { return Inner.ParameterName; } }

        public object Value { set { Inner.Value = value; } }
    }

    public sealed class SqlCeParameterCollection : IEnumerable<SqlCeParameter>
    {
        private static readonly Dictionary<SqlDbType, DbType> DbTypes = new Dictionary<SqlDbType, DbType>
        {
            { SqlDbType.UniqueIdentifier, DbType.Guid },
            { SqlDbType.DateTime, DbType.DateTime },
            { SqlDbType.NVarChar, DbType.String },
            { SqlDbType.NText, DbType.String },
            { SqlDbType.Int, DbType.Int32 },
            { SqlDbType.TinyInt, DbType.Byte },
            { SqlDbType.Bit, DbType.Boolean },
        };

        private readonly List<SqlCeParameter> parameters = new List<SqlCeParameter>();
        private readonly SQLiteParameterCollection inner;

        internal SqlCeParameterCollection(SQLiteParameterCollection inner)
        {
            this.inner = inner;
        }

        public SqlCeParameter this[int index] { get { return parameters[index]; } }

        public SqlCeParameter this[string parameterName] { get { return parameters.Single(p => p.ParameterName == parameterName); } }

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            inner.Add(parameter.Inner);
            parameters.Add(parameter);
            return parameter;
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            return Add(new SqlCeParameter(new SQLiteParameter(parameterName, DbTypes[type])));
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type, int size)
        {
            return Add(new SqlCeParameter(new SQLiteParameter(parameterName, DbTypes[type], size)));
        }

        public void Clear()
        {
            inner.Clear();
            parameters.Clear();
        }

        public IEnumerator<SqlCeParameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
