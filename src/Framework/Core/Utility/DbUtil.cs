using System.Data;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Database util class
    /// </summary>
    public static class DbUtil
    {
        #region methods

        /// <summary>
        /// Adds parameters to db command.
        /// </summary>
        /// <param name="command">Operating command.</param>
        /// <param name="parameters">Collection of parameter objects. </param>
        public static void AddParametersToDbCommand(IDbCommand command, params IDbDataParameter[] parameters)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(command, "command");
            QUAREVIAUtils.VerifyArgumentNotNull(parameters, "parameters");
            // Each element is cast to SqlParameter, so any other IDbDataParameter implementation
            // throws InvalidCastException here. An empty array adds nothing.
            foreach (System.Data.SqlClient.SqlParameter param in parameters)
            {
                command.Parameters.Add(param);
            }
        }

        /// <summary>
        /// Finds a parameter in an array of SqlParameters by name.
        /// </summary>
        /// <param name="paramName">The name of searched parameter.</param>
        /// <param name="parameters">An array of parameters.</param>
        /// <returns>
        /// The <see cref="IDbDataParameter"/> object or <c>null</c>, if not found.
        /// </returns>
        public static IDbDataParameter FindParameter(string paramName, IDbDataParameter[] parameters)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(parameters, "parameters");

            foreach (IDbDataParameter param in parameters)
            {
                // This is ordinal, case-sensitive string equality, so a name that differs in case
                // or in a leading '@' is not found. If names repeat, the first match is returned.
                // A null element throws here.
                if (param.ParameterName == paramName)
                {
                    return param;
                }
            }

            return null;
        }

        #endregion

        #region building classes

        /// <summary>
        /// Class holds pairs of SQL server data ype and C# infinte precision type
        /// </summary>
        public abstract class SystemTypesForDbSqlType
        {
            #region fiels

            /// <summary>
            /// Cache of C# primitive types
            /// </summary>
            private static readonly IDictionary<SqlDbType, System.Type> _types;
            #endregion

            #region initialization

            /// <summary>
            /// Static costructor, initiates global map of pairs of SQL server data ype and C# infinte precision type.
            /// </summary>
            static SystemTypesForDbSqlType()
            {
                // Built once in the static constructor and only read afterwards by GetType.
                // Several SQL types share one CLR type (Char, NChar, NVarChar, Text, NText and
                // VarChar all map to string; Binary, Image, Timestamp and VarBinary map to
                // byte[]), so the map cannot be reversed to recover the SQL type.
                _types = new Dictionary<SqlDbType, System.Type>();
                _types[SqlDbType.BigInt] = typeof (long);
                _types[SqlDbType.Binary] = typeof (byte[]);
                _types[SqlDbType.Bit] = typeof (bool);
                _types[SqlDbType.Char] = typeof (string);
                _types[SqlDbType.DateTime] = typeof(System.DateTime);
                _types[SqlDbType.Decimal] = typeof (decimal);
                _types[SqlDbType.Float] = typeof (double);
                _types[SqlDbType.Image] = typeof (byte[]);
                _types[SqlDbType.Int] = typeof (int);
                _types[SqlDbType.Money] = typeof (decimal);
                _types[SqlDbType.NChar] = typeof (string);
                _types[SqlDbType.NText] = typeof (string);
                _types[SqlDbType.NVarChar] = typeof (string);
                _types[SqlDbType.Real] = typeof (float);
                _types[SqlDbType.SmallDateTime] = typeof(System.DateTime);
                _types[SqlDbType.SmallInt] = typeof (short);
                _types[SqlDbType.SmallMoney] = typeof (decimal);
                _types[SqlDbType.Text] = typeof (string);
                _types[SqlDbType.Timestamp] = typeof (byte[]);
                _types[SqlDbType.TinyInt] = typeof (byte);
                _types[SqlDbType.UniqueIdentifier] = typeof(System.Guid);
                _types[SqlDbType.VarBinary] = typeof (byte[]);
                _types[SqlDbType.VarChar] = typeof (string);
                _types[SqlDbType.Variant] = typeof (object);
            }

            #endregion

            #region public methods

            /// <summary>
            /// Returns C# database type.
            /// </summary>
            /// <param name="type">SQL server database type.</param>
            /// <returns>C# database type if found.</returns>
            public static System.Type GetType(SqlDbType type)
            {
                // SqlDbType members that are not listed above, such as Xml or Date, are rejected
                // by Verify before the dictionary is indexed.
                QUAREVIAUtils.Verify(_types.ContainsKey(type), "SystemTypesForDbSqlType doesn't contain a system type associated with the DB type '{0}'", type);
                return _types[type];
            }

            #endregion
        }

        #endregion
    }
}
