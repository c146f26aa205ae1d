/*
 * Summarises one record for display in a list: an id, a name, up to nine optional extra column
 * cells, an icon and two display flags. The id, name and cells are set only by the constructors
 * and are read-only after that. The icon and the flags can still be changed later. Instances order
 * themselves by name, so a sorted collection comes out alphabetical.
 */
using System;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.ViewModel
{
    public class GenericObjectSummary : IComparable
    {
        private string _id;
        private string _name;
        private ColumnData _column2;
        private ColumnData _column3;
        private ColumnData _column4;
        private ColumnData _column5;
        private ColumnData _column6;
        private ColumnData _column7;
        private ColumnData _column8;
        private ColumnData _column9;
        private ColumnData _column10;
        private BitmapImage _icon;
        private bool _showIdentifier;
        private bool _isPerson;

        //
        // Constructors
        //
        public GenericObjectSummary(string Id, string name)
        {
            _id = Id;
            _name = name;
        }

        /// <summary>
        /// Cells two to five must be passed but may still be null. Cells six to ten default to
        /// null, so callers can fill just the leading columns.
        /// </summary>
        public GenericObjectSummary(string Id, string name, ColumnData column2, ColumnData column3,
            ColumnData column4, ColumnData column5, ColumnData column6 = null, ColumnData column7 = null,
            ColumnData column8 = null, ColumnData column9 = null, ColumnData column10 = null)
            : this(Id, name)
        {
            _column2 = column2;
            _column3 = column3;
            _column4 = column4;
            _column5 = column5;
            _column6 = column6;
            _column7 = column7;
            _column8 = column8;
            _column9 = column9;
            _column10 = column10;
        }

        //
        // Properties
        //
        public string Id => _id;

        public string Name => _name;

        public ColumnData Column2 => _column2;

        public ColumnData Column3 => _column3;

        public ColumnData Column4 => _column4;

        public ColumnData Column5 => _column5;

        public ColumnData Column6 => _column6;

        public ColumnData Column7 => _column7;

        public ColumnData Column8 => _column8;

        public ColumnData Column9 => _column9;

        public ColumnData Column10 => _column10;

        public BitmapImage Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public bool ShowIdentifier
        {
            get { return _showIdentifier; }
            set { _showIdentifier = value; }
        }

        public bool IsPerson
        {
            get { return _isPerson; }
            set { _isPerson = value; }
        }

        /// <summary>
        /// Ordering looks only at the name, using the current culture and ignoring case, so "alpha"
        /// and "Alpha" tie. Any object that is not a summary, null included, compares as equal (0)
        /// instead of throwing.
        /// </summary>
        public int CompareTo(object obj)
        {
            GenericObjectSummary other = obj as GenericObjectSummary;
            if (other == null)
            {
                return 0;
            }

            return string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
