using System;
using System.Data;
using System.Globalization;
using Dapper;




namespace IxdaFen.ParcelManagement.DataAccess.Handlers
{
    /// <summary>
    /// store date format in db
    /// </summary>
    internal class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        /// <summary>
        /// set value from clr to db
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        public override void SetValue(IDbDataParameter parameter, DateTime value)
        {
            // Stored as seconds since 1970-01-01 as a double, with no conversion between local and
            // universal time, so 1970-01-02 00:00 becomes 86400.
            parameter.Value = (value - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// records from db to record
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override DateTime Parse(object value)
        {
            // Numeric text is read as invariant-culture seconds, so "86400" gives 1970-01-02
            // 00:00; any other text goes to DateTime.Parse in the current culture.
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds)
                ? new DateTime(1970, 1, 1).AddSeconds(seconds)
                : DateTime.Parse(value.ToString());
        }
    }
}
