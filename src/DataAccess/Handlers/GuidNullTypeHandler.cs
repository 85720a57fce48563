using System;
using System.Data;
using Dapper;




namespace IxdaFen.ParcelManagement.DataAccess.Handlers
{
    /// <summary>
    /// store null guid format in db
    /// </summary>
    public class GuidNullTypeHandler : SqlMapper.TypeHandler<Guid?>
    {
        /// <summary>
        /// records from db to record
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override Guid? Parse(object value)
        {
            // The value must be a string, since any other type makes the cast throw; empty or
            // unparseable text gives null.
            bool result = Guid.TryParse((string)value, out Guid guidValue);

            return result ? guidValue : null;
        }

        /// <summary>
        /// set value from clr to db
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        public override void SetValue(IDbDataParameter parameter, Guid? value)
        {
            // Null is written as an empty string rather than a database null, and Parse turns that
            // back into null; other values are written in upper case.
            parameter.Value = value.HasValue ? value.ToString().ToUpper() : "";
        }
    }
}
