/*
 * Runs the SQL text stored in a CustomEnumeration's Expression against the Gardabex database and
 * returns its first result set. Up to two parameters are bound. Each name set in the enumeration
 * takes its value from the matching Param1 or Param2 of the CaseFieldType. That text is converted
 * to the enumeration's declared .NET type name, which also picks the DbType.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Gardabex.Datatypes;
using System.Data.Common;

namespace Gardabex.DataAccess
{
    public class DynamicDataAccess
    {
        public DataTable ListCustomEnumeration(CaseFieldType @field, CustomEnumeration enumeration)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            DbCommand dbCommand = CreateCommandParameters(db, field, enumeration);
            
            DataSet ds = db.ExecuteDataSet(dbCommand);
            return ds.Tables[0];
        }

        private DbCommand CreateCommandParameters(Database db, CaseFieldType @field, CustomEnumeration enumeration)
        {
            DbCommand res = db.GetSqlStringCommand(enumeration.Expression);
            // A parameter is added only when its name is non-empty, so with neither name the
            // Expression runs without parameters; the outer test only repeats the two inner ones.
            if ((enumeration.ParameterName1 != null && enumeration.ParameterName1.Length > 0)
                || (enumeration.ParameterName2 != null && enumeration.ParameterName2.Length > 0))
            {
                if (enumeration.ParameterName1 != null && enumeration.ParameterName1.Length > 0)
                {
                    // Arguments are evaluated left to right, so an unsupported type name throws
                    // from GetDbType before GetValue runs.
                    db.AddInParameter(res, enumeration.ParameterName1, GetDbType(enumeration.ParameterType1),
                        GetValue(field.Param1, enumeration.ParameterType1));
                }
                if (enumeration.ParameterName2 != null && enumeration.ParameterName2.Length > 0)
                {
                    db.AddInParameter(res, enumeration.ParameterName2, GetDbType(enumeration.ParameterType2),
                        GetValue(field.Param2, enumeration.ParameterType2));
                }
            }
            return res;
        }



        private Object GetValue(String text, String nettype)
        {
            // The type is resolved, ignoring case and throwing if unknown, before the null check,
            // so a bad type name fails even when text is null.
            Type t = Type.GetType(nettype, true, true);
            if (text == null)
            {
                return DBNull.Value;
            }
            // Convert.ChangeType parses with the current culture; for example "42" with
            // System.Int32 gives the int 42.
            return Convert.ChangeType(text, t);
        }

        private DbType GetDbType(String nettype)
        {

            // Matching is exact and case-sensitive, unlike the lookup in GetValue;
            // "System.Datetime" is accepted as a second spelling of DateTime.
            switch (nettype)
            {
                case "System.Double":
                    return DbType.Double;
                case "System.DateTime":
                case "System.Datetime":
                    return DbType.DateTime;
                case "System.Int32":
                    return DbType.Int32;
                case "System.String":
                    return DbType.String;
            }
            throw new ArgumentException("Type not supported, in GetDbType, type is: " + nettype);
        }

         
    }
}
