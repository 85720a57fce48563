using System;
using System.Data;
using Dapper;




namespace IxdaFen.ParcelManagement.DataAccess.Handlers
{
    /// <summary>
    /// store guid format in db
    /// </summary>
    internal class GuidTypeHandler : SqlMapper.TypeHandler<Guid>
    {
        /// <summary>
        /// set value from clr to db
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        public override void SetValue(IDbDataParameter parameter, Guid value)
        {
            // Written in lower case, whereas the nullable handler writes upper case; SQLite
            // compares text case-sensitively by default, so the two forms of one id differ in an
            // equality test.
            parameter.Value = value.ToString();
        }

        /// <summary>
        /// records from db to record
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override Guid Parse(object value)
        {
            // Throws FormatException for text not in a GUID format; letter case is ignored when
            // reading.
            return new Guid(value.ToString());
        }
    }
}
