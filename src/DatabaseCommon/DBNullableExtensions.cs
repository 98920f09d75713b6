using System;

namespace TELRAVIK.VLM.DatabaseCommon
{
    public static class DBNullableExtensions
    {
        /// <summary>
        /// Dates are stored as ticks; a missing date becomes DBNull.
        /// </summary>
        public static object AsDBNullable(this DateTime? value)
        {
            return value.HasValue ? (object)value.Value.Ticks : DBNull.Value;
        }
    }
}
