/*
 * Opens SQLite connections to the app's database files and composes SQL text. DbFunc resolves the
 * folder and connection providers through the service locator on every access, so both must be
 * registered before first use. DBUtils formats select-list items, string literals and quoted
 * identifiers. Its nested SqlTable collects field values, checks their names against object
 * metadata, and uses those helpers to render an INSERT statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SQLite;
using SeltaVo.Localization;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.IO;

namespace SeltaVo.Database
{
    public static class DbFunc
    {        
        /// <summary>
        /// Both providers are resolved on every read rather than cached, so a missing registration
        /// fails only when a member first needs it.
        /// </summary>
        private static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>(); 
        
        private static IDbConnectionProvider DbConnectionProvider => ServiceLocator.Current.GetInstance<IDbConnectionProvider>();

        /// <summary>
        /// User data folder, where VodDB.db3 and vInsights.db3 are opened.
        /// </summary>
        public static string DataPath => CommonFolderPathProvider.UserDataFolder;

        /// <summary>
        /// Joins fileName onto DataPath. If Path.Combine throws, for example because DataPath is
        /// null, the caller gets null instead of an exception.
        /// </summary>
        public static String DataPathFileName(string fileName)
        {
            try
            {                
                return Path.Combine(DataPath, fileName);               
            }
            catch (Exception)
            {
                return null;
            }
        }        

        /// <summary>
        /// Each read constructs a new connection that this class keeps no reference to, so the
        /// caller must dispose it. With storeDateTimeAsTicks false, DateTime values are stored as
        /// text rather than ticks.
        /// </summary>
        public static SQLiteConnection NewDbConn => new(DataPathFileName("VodDB.db3"), storeDateTimeAsTicks: false);

        /// <summary>
        /// Opens the same VodDB.db3 through a SQLiteConnectionString whose second argument is also
        /// storeDateTimeAsTicks false, giving a connection that serializes access through its lock.
        /// </summary>
        public static SQLiteConnectionWithLock NewDBConnWithLock => new(new SQLiteConnectionString(DataPathFileName("VodDB.db3"), false));

        /// <summary>
        /// Opens a separate file, vInsights.db3, in the same folder, with a new connection on each
        /// read as for NewDbConn.
        /// </summary>
        public static SQLiteConnection NewAnalyticsDbConn => new(DataPathFileName("vInsights.db3"), storeDateTimeAsTicks: false);

        /// <summary>
        /// Unlike the properties above, this and NewPooledConn return whatever the provider hands
        /// out, so callers cannot assume a fresh connection per read.
        /// </summary>
        public static SQLiteConnection NewNitroDbConn => DbConnectionProvider.SqliteConnNitro;

        public static SQLiteConnectionWithLock NewPooledConn => DbConnectionProvider.GetPooledConnection(DbConnectionProvider.DbName);

        public static void FlushDbPool()
        {
           SQLiteConnectionPool.HpcrPool.ResetAll();
        }

        /// <summary>
        /// Opens VodDB.db3 under VodFolder instead of the user data folder, so this reaches a
        /// different file with the same name, using a new connection per call.
        /// </summary>
        public static SQLiteConnection NewHomeDbConn()
        {
            return new SQLiteConnection(Path.Combine(CommonFolderPathProvider.VodFolder, "VodDB.db3"), storeDateTimeAsTicks: false);
        }
    }
    public class DBUtils
    {
        /// <summary>
        /// Null or empty input is false. Otherwise the strings are compared ignoring case under the
        /// current culture, so "YES" against "Yes" is true, and a null trueValue never matches.
        /// </summary>
        public static bool VParseBool(string strBool, string trueValue)
        {
            if (string.IsNullOrEmpty(strBool))
                return false;
            else
                return strBool.Equals(trueValue, StringComparison.CurrentCultureIgnoreCase);
        }
        public static string OptionalSelectField(bool fldDefined, string field, string tableAlias)
        {
            return OptionalSelectField(fldDefined, field, tableAlias, "", "");
        }
        public static string OptionalSelectField(bool fldDefined, string field, string tableAlias, string defaultValue)
        {
            return OptionalSelectField(fldDefined, field, tableAlias, defaultValue, "");
        }
        /// <summary>
        /// Builds one select-list item with its leading comma, ready to append after earlier
        /// columns. For field Name with alias a, a defined field gives ", a.Name AS Name " and an
        /// undefined one with default x gives ", 'x' AS Name ".
        /// </summary>
        public static string OptionalSelectField(bool fldDefined, string field, string tableAlias, string defaultValue, string fieldAlias) //allows user to specify AS fieldAlias
        {
            // An empty field name yields no column at all, whatever the other arguments are.
            if(string.IsNullOrEmpty(field))
                return "";
            // Without an explicit alias the column keeps its own name, so the result set has the
            // same column name whether or not the field exists.
            if (string.IsNullOrEmpty(fieldAlias))
                fieldAlias = field;

            string retVal;
            if (fldDefined)
                retVal = $", {((string.IsNullOrEmpty(tableAlias) ? "" : tableAlias + '.') + field)} AS {fieldAlias} ";
            else
                retVal = $", {QuoteLiteral(defaultValue)} AS {fieldAlias} ";
            return retVal;
        }

        /// <summary>
        /// Wraps a value as a SQL string literal and doubles embedded quotes: O'Neil becomes
        /// 'O''Neil', and null becomes ''.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Puts an identifier in double quotes, so Name becomes "Name". Blank input gives an empty
        /// string.
        /// </summary>
        public static string Esc(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            // Don't touch raw literals
            if (name.StartsWith('\'') || name.StartsWith('"'))
            {
                return name;
            }

            return "\"" + name + "\"";
        }

        
        /// <summary>
        /// Provides services to execute INSERT statements. 
        /// The object checks fields metadata before inserting:
        /// FieldNames, types, nullable etc
        /// </summary>
        public class SqlTable
        {
            /// <summary>
            /// Metadata fields of the object named in the constructor, keyed by field name. The map
            /// is filled once and read by the checked Add methods.
            /// </summary>
            private Dictionary<string,Field> fields;
            private string name = "";
            /// <summary>
            /// Values in the order they were added. GetSqlInsert emits columns in this order, and a
            /// field added twice appears twice.
            /// </summary>
            private List<SqlField> listFieldValue = new List<SqlField>();

            private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            public SqlTable(string name)
            {
                this.name = name;
                // Metadata is looked up under the table name, so that name must match a metadata
                // object for the checked Add methods to accept any field.
                this.fields =  _metadataProvider.GetObjectFields(name).ToDictionarySafe(f=>f.Name, f=>f);
            }

            public string Name { get { return name; } }
            public Dictionary<string, Field> Fields { get { return fields; } }

            /// <summary>
            /// AddFieldValueDatetimeCurrent
            /// </summary>
            /// <param name="field"></param>
            public void AddFieldValueDatetimeCurrent(string field)
            {
                // Fields unknown to the metadata are skipped silently. The value from
                // LocalizationUtils.getDBNow() is quoted like text.
                if (fields.ContainsKey(field))
                {
                    listFieldValue.Add(new SqlField(field, LocalizationUtils.getDBNow()));
                }
            }
            
            /// <summary>
            /// AddFieldValue
            /// </summary>
            public void AddFieldValue(string field, string value)
            {
                // Same name check as above. The two-argument SqlField constructor marks the value
                // for quoting.
                if (fields.ContainsKey(field))
                {
                    listFieldValue.Add(new SqlField(field, value));
                }
            }

            /// <summary>
            /// AddFieldValue
            /// </summary>
            public void AddFieldValue(string field, string value, bool quote)
            {
                // Passing quote false inserts the value verbatim, for numbers or SQL expressions.
                if (fields.ContainsKey(field))
                {
                    listFieldValue.Add(new SqlField(field, value, quote));
                }
            }

            /// <summary>
            /// No metadata check is made, so names absent from the metadata still reach the INSERT.
            /// </summary>
            public void AddFieldValueForce(string field, string value)
            {
            //bypasses the storm of checks that AddFieldValue performs
                listFieldValue.Add(new SqlField(field, value));
            }

            public void AddFieldValueForce(string field, string value, bool quote)
            {
                //bypasses the storm of checks that AddFieldValue performs
                listFieldValue.Add(new SqlField(field, value, quote));
            }

            /// <summary>
            /// GetSqlInsert
            /// </summary>
            /// <returns></returns>
            public string GetSqlInsert()
            {
                // The separator goes before every field except the first, which is detected by
                // sbFields already holding text.
                string separator = ",";
                var sbFields = new StringBuilder();
                var sbValues = new StringBuilder();
                foreach (var sqlField in listFieldValue)
                {
                    if (sbFields.Length > 0)
                    {
                        sbFields.Append(separator);
                        sbValues.Append(separator);
                    }
                    sbFields.Append(Esc(sqlField.Name));
                    if (sqlField.Quote)
                    {
                        sbValues.Append(QuoteLiteral(sqlField.Value));
                    }
                    else
                    {
                        sbValues.Append(sqlField.Value);
                    }
                }

                // Example: Name='A' quoted and Count=3 unquoted on table T give INSERT INTO T
                // ("Name","Count") VALUES('A',3). With nothing added, both lists are empty.
                return string.Format("INSERT INTO {0} ({1}) VALUES({2})",  this.Name, sbFields.ToString(), sbValues.ToString());
            }

        }

        /// <summary>
        /// Immutable name-value pair. Quote is true unless the three-argument constructor sets it.
        /// </summary>
        public class SqlField
        {
            private string name = "";
            private string value = "";
            private bool quote = true;

            public SqlField(string name, string value)
            {
                this.name = name;
                this.value = value;
            }

            public SqlField(string name, string value, bool quote)
            {
                this.name = name;
                this.value = value;
                this.quote = quote;
            }

            public string Name { get { return name; } }
            public string Value { get { return value; } }
            public bool Quote { get { return quote; }}
        }
    }
}
