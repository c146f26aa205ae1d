/*
 * View-model entry for one sort column of a related list. It holds the sorted field name, the sort
 * direction, an optional field definition and an optional header label, and each setter raises a
 * change notification. ColumnFieldLabel derives the header text shown to the user from these
 * values.
 */
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel
{
    public class RelatedSortColumn : TortenexObservableObject
    {
        public string SortedFieldName
        {
            get { return _sortedFieldName; }
            set { _sortedFieldName = value; RaisePropertyChanged(nameof(SortedFieldName)); }
        }
        public bool Ascending
        {
            get { return _ascending; }
            set { _ascending = value; RaisePropertyChanged(nameof(Ascending)); }
        }

        public Field? Field
        {
            get { return _field; }
            set { _field = value; RaisePropertyChanged(nameof(Field)); }
        }

        /// <summary>
        /// Resolves the header text by falling back in order: an explicit label wins, then the
        /// field definition's label, then the raw field name. Null and empty both count as unset,
        /// so an empty label with Field.Label "Name" gives "Name".
        /// </summary>
        public string ColumnFieldLabel
        {
            get
            {
                if(!string.IsNullOrEmpty(_columnFieldLabel))
                {
                    return _columnFieldLabel;
                }
                
                if(!string.IsNullOrEmpty(Field?.Label))
                {
                    return Field.Label;
                }

                return SortedFieldName;
            }
            set { _columnFieldLabel = value; RaisePropertyChanged(nameof(ColumnFieldLabel)); }
        }

        private string _sortedFieldName;
        private bool _ascending;
        private Field? _field;
        private string _columnFieldLabel;

        public RelatedSortColumn(string sortedFieldName, bool ascending, Field? field, string columnFieldLabel)
        {
            _sortedFieldName = sortedFieldName;
            _ascending = ascending;
            _field = field;
            _columnFieldLabel = columnFieldLabel;
        }

        /// <summary>
        /// Short form with no field definition and an empty label, so ColumnFieldLabel falls
        /// through to the sorted field name.
        /// </summary>
        public RelatedSortColumn(string sortedFieldName, bool ascending)
            : this(sortedFieldName, ascending, null, string.Empty)
        {
        }
    }



}
