/*
 * Wraps a prepared SQLite statement and a row enumerator supplied through Data so callers can read
 * query results by column index, in the style of an ODBC reader. Prepare caches each column's
 * name, its upper-cased form and its source table from the statement. Read advances the
 * enumerator, and the accessors read the current row through Row, returning a fallback instead of
 * throwing for an out-of-range index. Close and Dispose release the enumerator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Localization;

using SQLitePCL;

namespace SQLite
{
    public class SQLiteDataReader : IDisposable
    {
        readonly List<string>                        _colNames      = new List<string>();
        /// <summary>
        /// Upper-cased copies of the column names, kept so GetOrdinal can match case-insensitively
        /// without converting each name on every lookup.
        /// </summary>
        readonly List<string>                        _colNamesUpper = new List<string>();
        readonly List<string>                        _colTableName  = new List<string>();
        private  sqlite3_stmt                        _stmt;
        private  int                                 _numColumns;
        private  IEnumerator<List<object>>           _colValues;

        public sqlite3_stmt                          stmt        => _stmt;

        public int NumColumns => _numColumns;

        public IEnumerator<List<object>> Data
        {
            get => _colValues;
            set => _colValues = value;
        }

        public void Prepare( sqlite3_stmt stmt )
        {
            _stmt = stmt;
            _numColumns = SQLite3.ColumnCount( _stmt );

            _colNames.Capacity = _numColumns;
            _colNamesUpper.Capacity = _numColumns;

            for ( int i = 0; i < _numColumns; i++ )
            {
                string colName = SQLite3.ColumnName16( _stmt, i );
                _colNames.Add( colName );
                _colNamesUpper.Add( colName.ToUpper() );

                string tableName = SQLite3.ColumnTable( _stmt, i );

                _colTableName.Add( tableName );
            }
        }

        public void Close()
        {
            if (_colValues != null)
            {
                _colValues.Dispose();
                _colValues = null;
            }
        }

        public void Dispose() { Close(); }

        /// <summary>
        /// Read() data from the SQLite DB
        /// </summary>

		public bool Read()
        {
            // With no enumerator set, or after Close, Read reports no rows instead of throwing.
            if (_colValues == null)
            {
                return false;
            }

            return _colValues.MoveNext();
        }

		#region Accessors

		public List<object> Row => _colValues?.Current;

		private bool IsIndexValid(int i)
		{
			return (i >= 0 && i < _numColumns);
		}

        public bool IsDBNull(int i)
        {
			// An out-of-range index counts as null, so callers can test any index before reading
			// it.
			return ( !IsIndexValid( i ) || Row[ i ] == null );
		}

		public object Val(int i)
		{
			if(IsIndexValid(i))
				return Row[i];

			return null;			
		}

		public string ValString(int i)
		{
			// An invalid index gives null while a SQL NULL value gives an empty string, so callers
			// can tell the two apart.
			if(IsIndexValid(i))
			{
				if (Row[i] == null)
					return "";

				return Row[i].ToString();
			}

			return null;
		}

		public bool? ValStringAsBool(int i)
		{
			var boolStr = ValString(i);

			// The match against "true" is case-sensitive, unlike VParseBool, which ignores case.
			return boolStr.IsNothing(true) ? null : boolStr.Equals("true");
		}

		/// <summary>
		/// Gets the ordinal.
		/// </summary>
		/// <returns>The ordinal.</returns>
		/// <param name="fieldName">Field name.</param>
		public int GetOrdinal(string fieldName)
		{
			int ordinal = -1;
			// Only the argument is trimmed; the stored names are upper-cased but not trimmed. For
			// example, "phone " matches a column named Phone.
			fieldName = fieldName.ToUpper().Trim();

			for(int i=0; i < _colNames.Count; i++)
			{
                // The first match wins, so duplicate column names resolve to the lowest index, and
                // -1 is returned when nothing matches.
                if (fieldName.Equals(_colNamesUpper[i]))
                {
                    ordinal = i;
                    break;
                }
            }

            return ordinal;
        }

        /// <summary>
		/// Gets the name of the table. This is useful when we know the name of the indexed field but not the 
		/// table associated with that name.  Classic example: PHONE (which is a field on CONTACT and ACCOUNT)
        /// </summary>
        /// <returns>The table name.</returns>
        /// <param name="i">The index.</param>
        public string GetTableName(int i)
		{
			if(IsIndexValid(i))
				return _colTableName[i];

			return string.Empty;
		}

		/// <summary>
		/// returns the column name as defined by the select query
		/// </summary>
		/// <param name="i">index of the column</param>
		public string GetName(int i)
        {
			if(IsIndexValid(i))
				return _colNames[i];

			return "";
		}

		//
		// Mimic the calls to the OdbcDataReader for read access to a table row
		#region V Get's

		public string VGetString(int i)
		{
			return ValString(i);
		}

		public string VGetString(int i, string defValue)
		{
			// Unlike the one-argument overload, this returns defValue both for an invalid index
			// and for a null value.
			if (!IsIndexValid(i) || Row[i] == null)
				return defValue;

			return Row[i].ToString();
		}

		public int? VGetInt32(int i)
		{
			// The value's text form is parsed with the invariant culture, so the result does not
			// depend on the user's locale.
			return ValueFormatter.ValueToInt(ValString(i), CultureInfo.InvariantCulture);
		}

		public long? VGetInt64(int i)
		{
			return ValueFormatter.ValueToInt64(ValString(i), CultureInfo.InvariantCulture);
		}

		public Decimal? VGetDecimal(int i, int scale)
		{
			return ValueFormatter.ValueToDecimal(ValString(i), CultureInfo.InvariantCulture, scale);
		}

		public bool VGetStringAsBool(int i, string trueValue)
		{
			return VParseBool(VGetString(i), trueValue);
		}

		public bool VGetStringAsBool(int i)
		{
			return VParseBool(VGetString(i), "true");
		}

		private static bool VParseBool(string strBool, string trueValue)
		{
			// A null or empty value counts as false, so these overloads never return null, unlike
			// ValStringAsBool.
			if (string.IsNullOrEmpty(strBool))
				return false;

			// The comparison ignores case: "TRUE" with trueValue "true" gives true.
			return strBool.Equals(trueValue, StringComparison.CurrentCultureIgnoreCase);
		}

		public DateTime? VGetDateTime(int i)
		{
			// The stored text is converted to local time, so the result depends on the machine's
			// time zone.
			DateTime? dt = LocalizationHelper.convertDBStringToLocalDateTime(ValString(i));

			return(dt);
		}

		public DateTime? VGetDate(int i)
		{
			DateTime? dt = LocalizationHelper.convertDBStringToLocalDate(ValString(i));

			return (dt);
		}

		public DateTime? VGetTime(int i)
		{
			DateTime? dt = LocalizationHelper.ConvertDBStringToLocalTime(ValString(i));

			return (dt);
		}
		#endregion

		#endregion
	}
}
