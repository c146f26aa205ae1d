using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Services.AccountFiltering;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.MyAccounts
{
    /// <summary>
    /// Manages the header for the My Accounts data list. Header is configured to allow 2 levels of sorting, Zoom column , and filler column
    /// </summary>
    public class DataListViewHeader : TortenexObservableObject
    {
        /// <summary>
        /// The number of columns must match the number of columns defined in the xaml data grid.
        /// </summary>
        private const int NumHeaderColumns = 20;
        /// <summary>
        /// Total width calculated by adding all the column widths.
        /// </summary>
        private double _totalWidth;
        
        /// <summary>
        /// The primary sort column. If this is not set, then there is no sort order.
        /// </summary>
        public HeaderColumn SortColumnPrimary { get; set; }
        /// <summary>
        /// The secondary sort column if it is not null.  This could be a default sort column.
        /// </summary>
        public HeaderColumn SortColumnSecondary { get; set; }
        /// <summary>
        /// The default sort column, which is the secondary sort column.
        /// </summary>
        public HeaderColumn SortColumnDefault
        {
            get
            {
                return SortColumnSecondary;
            }
        }
        /// <summary>
        /// The sort order for the primary sort column.
        /// </summary>
        public bool SortAscendingPrimary { get; set; } = true;
        /// <summary>
        /// List of data view header columns.  There is usually a header for each column name. 
        /// Although, there is the option to show an annotation above some of the header names.
        /// </summary>
        private ObservableCollection<HeaderColumn> _dataHeader = new ObservableCollection<HeaderColumn>();
        /// <summary>
        /// Collection of headers.  There is a header for each data column.
        /// </summary>
        public ObservableCollection<HeaderColumn> DataHeader
        {
            get
            {
                return _dataHeader;
            }
            set
            {
                _dataHeader = value;
                // The collection of headers has changed.  This might now be more or less columns in the grid.
                RaisePropertyChanged("DataHeader");
            }
        }
        /// <summary>
        /// Accessor for the header column at index 0.
        /// </summary>
        public HeaderColumn Column0 { get { return GetHeaderColumnByIndex(0); } }
        /// <summary>
        /// Accessor for the header column at index 1.
        /// </summary>
        public HeaderColumn Column1 { get { return GetHeaderColumnByIndex(1); } }
        /// <summary>
        /// Accessor for the header column at index 2.
        /// </summary>
        public HeaderColumn Column2 { get { return GetHeaderColumnByIndex(2); } }
        /// <summary>
        /// Accessor for the header column at index 3.
        /// </summary>
        public HeaderColumn Column3 { get { return GetHeaderColumnByIndex(3); } }
        /// <summary>
        /// Accessor for the header column at index 4.
        /// </summary>
        public HeaderColumn Column4 { get { return GetHeaderColumnByIndex(4); } }
        /// <summary>
        /// Accessor for the header column at index 5.
        /// </summary>
        public HeaderColumn Column5 { get { return GetHeaderColumnByIndex(5); } }
        /// <summary>
        /// Accessor for the header column at index 6.
        /// </summary>
        public HeaderColumn Column6 { get { return GetHeaderColumnByIndex(6); } }
        /// <summary>
        /// Accessor for the header column at index 7.
        /// </summary>
        public HeaderColumn Column7 { get { return GetHeaderColumnByIndex(7); } }
        /// <summary>
        /// Accessor for the header column at index 8.
        /// </summary>
        public HeaderColumn Column8 { get { return GetHeaderColumnByIndex(8); } }
        /// <summary>
        /// Accessor for the header column at index 9.
        /// </summary>
        public HeaderColumn Column9 { get { return GetHeaderColumnByIndex(9); } }
        /// <summary>
        /// Accessor for the header column at index 10.
        /// </summary>
        public HeaderColumn Column10 { get { return GetHeaderColumnByIndex(10); } }
        /// <summary>
        /// Accessor for the header column at index 11.
        /// </summary>
        public HeaderColumn Column11 { get { return GetHeaderColumnByIndex(11); } }
        /// <summary>
        /// Accessor for the header column at index 12.
        /// </summary>
        public HeaderColumn Column12 { get { return GetHeaderColumnByIndex(12); } }
        /// <summary>
        /// Accessor for the header column at index 13.
        /// </summary>
        public HeaderColumn Column13 { get { return GetHeaderColumnByIndex(13); } }
        /// <summary>
        /// Accessor for the header column at index 14.
        /// </summary>
        public HeaderColumn Column14 { get { return GetHeaderColumnByIndex(14); } }
        /// <summary>
        /// Accessor for the header column at index 15.
        /// </summary>
        public HeaderColumn Column15 { get { return GetHeaderColumnByIndex(15); } }
        /// <summary>
        /// Accessor for the header column at index 16.
        /// </summary>
        public HeaderColumn Column16 { get { return GetHeaderColumnByIndex(16); } }
        /// <summary>
        /// Accessor for the header column at index 17.
        /// </summary>
        public HeaderColumn Column17 { get { return GetHeaderColumnByIndex(17); } }
        /// <summary>
        /// Accessor for the header column at index 18.
        /// </summary>
        public HeaderColumn Column18 { get { return GetHeaderColumnByIndex(18); } }
        /// <summary>
        /// Accessor for the header column at index 19.
        /// </summary>
        public HeaderColumn Column19 { get { return GetHeaderColumnByIndex(19); } }
        /// <summary>
        /// Total width of all the columns added together.
        /// </summary>
        public double TotalWidth
        {
            get
            {
                // A non-zero cached total is reused, so widths changed after the first
                // read are never picked up. A total that sums to zero is recomputed on every call.
                if (_totalWidth != 0)
                    return _totalWidth + 80;

                // Only calculate the total once since this is called many times.
                for (int i = 0; i < NumHeaderColumns; i++)
                {
                    // The sum always covers all twenty slots. Slots past the end of DataHeader
                    // resolve to the zero-width placeholder column and add nothing. For example,
                    // three columns of 100, 150 and 50 pixels give 300.
                    _totalWidth += GetHeaderColumnByIndex(i).Width.Value;
                }
                // The extra 80 is added to every result and is not stored in
                // _totalWidth. With the 300-pixel example every call returns 380.
                return _totalWidth + 80;
            }
        }
        /// <summary>
        /// An index past the end of the collection returns the shared placeholder column instead of
        /// throwing, so the fixed Column0 to Column19 bindings always get a value. A negative index
        /// is not guarded and throws.
        /// </summary>
        public HeaderColumn GetHeaderColumnByIndex(int i)
        {
            if (i >= _dataHeader.Count)
                return nullColumn;
            return _dataHeader[i];
        }
        /// <summary>
        /// This is a zero-width text column with an empty field name. It is shared by every
        /// out-of-range lookup, so changes made to it show up in all of them.
        /// </summary>
        private HeaderColumn nullColumn = new HeaderColumn(null, ColumnHeaderType.Text, null, typeof(AccountDetail), "", "", new GridLength(0, GridUnitType.Pixel), false, false);

        /// <summary>
        /// Find the header column object that is associated with the provided field name.
        /// </summary>
        /// <param name="column">Field to lookup.</param>
        /// <returns>Header column object for the field.</returns>
        public HeaderColumn FindHeaderColumn(string column)
        {
            // The search returns the first header whose Field equals the name exactly, using
            // case-sensitive ordinal equality. It returns null when nothing matches, and a header
            // with a null Field throws here.
            HeaderColumn headerColumn = null;

            foreach (HeaderColumn hdr in _dataHeader)
            {
                if (hdr.Field.Equals(column))
                {
                    headerColumn = hdr;
                    break;
                }
            }

            return headerColumn;
        }
        /// <summary>
        /// Set the default sort column.
        /// </summary>
        /// <param name="column">Field name to use as default sort column.</param>
        public void SetDefaultSortColumn(string column)
        {
            // Set the primary sort column
            SetSortColumn(column, false);
            // Mark it as the default sort column.
            SortColumnSecondary = SortColumnPrimary;
        }
        /// <summary>
        /// Set the primary sort column.
        /// </summary>
        /// <param name="column">The name of the column to sort by.</param>
        /// <param name="toggleSortOrder">if true then this is the same sort column and the sort order is switch from ascending to descending.</param>
        /// <param name="pageStateCache"></param>
        /// <returns>The HeaderColumn object for the sort column.</returns>
        public HeaderColumn SetSortColumn(string column, bool toggleSortOrder, PageStateCache pageStateCache = null)
        {
            // A null or empty name changes nothing and returns the current primary column. An
            // unknown name also leaves the sort unchanged, but it still refreshes the indicators.
            if (string.IsNullOrEmpty(column))
                return SortColumnPrimary;
            HeaderColumn sortColumn = FindHeaderColumn(column);

            if (sortColumn != null)
            {
                if (pageStateCache != null)
                {
                    // A cached page state takes precedence, so its saved order is restored instead
                    // of the toggle and new-column rules.
                    SortAscendingPrimary = pageStateCache.SortAscending;
                }
                else
                {
                    // If the existing sort column matches the new sort column, then this is a change in sort order.
                    // Otherwise, leave the sort order alone since this is a new field.
                    if (SortColumnPrimary != null)
                    {
                        // Reference equality is used here. Only the same HeaderColumn instance
                        // counts as re-selecting the current column.
                        if (SortColumnPrimary == sortColumn)
                        {
                            // The same sort column, but we can toggle the order
                            if (toggleSortOrder)
                                SortAscendingPrimary = !SortAscendingPrimary;
                        }
                        else
                        {
                            // New sort column, default to ascending.
                            SortAscendingPrimary = true;
                        }
                    }
                    else
                    {
                        // first sort column, default to ascending.
                        SortAscendingPrimary = true;
                    }
                }
                // The primary column is assigned only after the order is decided, because the
                // comparison above needs the previous primary column.
                SortColumnPrimary = sortColumn;
            }
            // For all the columns, look for the primary sort column.  Set the sort indicator
            // so that is draws it properly.
            UpdateHeaderSortIndicator();
            return SortColumnPrimary;
        }
        /// <summary>
        /// Given a list item (an account detail item), get the value in that item that is used for sorting.
        /// While the primary sort column uses the alternate name, the secondary column does not.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>The sort value.</returns>
        public object GetSortValuePrimary(object data)
        {
            // With no primary column there is no sort key. Callers then get null for every item.
            if (SortColumnPrimary == null)
                return null;
            if (SortColumnPrimary.AlternateNameSort)
                return ((AccountDetail)data).Account.AlternateSortName(true);
            return SortColumnPrimary.GetValue(data);
        }
        /// <summary>
        /// Given a list item (an account detail item), get the value in that item that is used for sorting.
        /// While the primary sort column uses the alternate name, the secondary column does not.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public object GetSortValueSecondary(object data)
        {
            if (SortColumnSecondary == null)
                return null;
            // This checks the primary column's AlternateNameSort flag, not the secondary column's.
            // If it is set, both keys come from the same alternate name.
            if (SortColumnPrimary.AlternateNameSort)
                return ((AccountDetail) data).Account.AlternateSortName(true);
            return SortColumnSecondary.GetValue(data);
        }
        /// <summary>
        /// Get the sort value as a string.  If the sort value is not a string but instead a number or a date, convert it to a string. 
        /// The converstion logic picks the column property (e.g., account type), extracts that property from the data object and then converts 
        /// the value to a string.  For example, if the underlying property is an int, then the sort value will be an int.  This method converts 
        /// the int to a string so it can be used to resort the list.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetSortValueStringPrimary(object data)
        {
            if (SortColumnPrimary == null)
                return "";
            if (SortColumnPrimary.AlternateNameSort)
                return ((AccountDetail)data).Account.AlternateSortName(true);
            return SortColumnPrimary.GetValueString(data);
        }
        /// <summary>
        /// Convert a sort value into a character for a zoomed letter.  This is used as people scroll quickly through a list to be able
        /// to tell where they are on the list.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetZoomValue(object data)
        {
            if (SortColumnPrimary == null)
                return "";
            // This check reads SortColumnDefault, which is the secondary column, and it is not
            // null-guarded even though the primary column is checked above.
            if ((SortColumnDefault.ColumnType == ColumnHeaderType.Text) && AccountUtility.IsUserJapaneseAndUndefinedFurigana)
            {
                return ""; //do not return any zoom characters with furigana undefined string
            }

            try
            {
                string val;
                if (SortColumnPrimary.AlternateNameSort)
                    val = ((AccountDetail) data).Account.AlternateSortName(true);
                else
                    val = SortColumnPrimary.GetZoomValue(data);
                if (!string.IsNullOrEmpty(val))
                    return val.Substring(0, 1);
            }
            catch (Exception){}
            return "";
        }

        /// <summary>
        /// For all the columns, look for the primary sort column.  Set the sort indicator
        /// so that is draws it properly.  Also, bolds the sort column.
        /// </summary>
        public void UpdateHeaderSortIndicator()
        {
            // With no primary column, the headers keep whatever text and indicators they already
            // have.
            if (SortColumnPrimary == null)
                return;
            bool bSortAscending = SortAscendingPrimary;
            foreach (HeaderColumn hdr in _dataHeader)
            {
                if (hdr == SortColumnPrimary)
                {
                    // The visible text is the original text; the order is shown by the sort
                    // indicator.
                    hdr.Text = hdr.TextOriginal;
                    hdr.SortIndicator = bSortAscending;
                }
                else if (hdr.SortIndicator != null || !hdr.TextOriginal.Equals(hdr.Text))
                {
                    hdr.Text = hdr.TextOriginal;
                    hdr.SortIndicator = null;
                }
            }
        }
        /// <summary>
        /// Cleanup all the resources used in this object.  Also cleanup each of the header columns.  That includes the
        /// converters and the filter objects.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            foreach(HeaderColumn hc in _dataHeader)
            {
                hc.Cleanup();
            }
            // The sort columns are normally members of DataHeader, so they can receive Cleanup a
            // second time here.
            if (SortColumnPrimary != null)
                SortColumnPrimary.Cleanup();
            if (SortColumnSecondary != null)
                SortColumnSecondary.Cleanup();
        }
    }
}
