/*
 * Data objects behind the account and call-cycle lookup popup, each raising property-change
 * notifications through TortenexObservableObject so XAML bindings can follow them. LookupMainData
 * reads the plural labels for the lookup types from the metadata provider when it is constructed.
 * MainData groups a GenHeaderData with two collections of GenLookupData rows. Rows and header are
 * each built with five slots addressed by index 0 to 4, so a column index means the same position
 * in GenHeaderData.DataHeader and in GenLookupData.Values. GenHeaderData.SetSortColumn marks one
 * column as the sort column, clears the rest and tracks the direction, and rows supply per-column
 * sort keys through GetSortData.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// Labels for the lookup type choices, filled once from metadata in the constructor. The
    /// service locator must be set up before an instance is created, because the provider is
    /// resolved in a field initializer.
    /// </summary>
    public class LookupMainData: TortenexObservableObject
    {
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        string labelAccount = "";
        public string LabelAccount
        {
            get { return labelAccount; }
            set
            {
                labelAccount = value;
                RaisePropertyChanged("LabelAccount");
            }
        }

        string labelCallCycle = "";
        public string LabelCallCycle
        {
            get { return labelCallCycle; }
            set
            {
                labelCallCycle = value;
                RaisePropertyChanged("LabelCallCycle");
            }
        }

        string labelAccountLocation = "";
        public string LabelAccountLocation
        {
            get { return labelAccountLocation; }
            set
            {
                labelAccountLocation = value;
                RaisePropertyChanged("LabelAccountLocation");
            }
        }


        /// <summary>
        /// Account falls back to "Accounts" when no describe result exists, while call cycle falls
        /// back to an empty string. The account location label is looked up only when child
        /// accounts are enabled, from the active picklist entry named account_location__v on the
        /// source__v field of view__v; if the field or entry is missing it stays empty. The first
        /// two labels are written to backing fields directly, so no change notification is raised
        /// for them.
        /// </summary>
        public LookupMainData()
        {
            DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("account__v");
            labelAccount = result == null ? "Accounts" : result.LabelPlural;

            result = _metadataProvider.GetDescribeObjectResult("call_cycle_entry__v");
            labelCallCycle = result == null ? "" : result.LabelPlural;

            if (TortenexSettings.EnableChildAccount)
            {
                var child_source__v = _metadataProvider.GetObjectField<Tortenex.CrmDesktop.Common.Models.Database.view__v>("source__v", true);

                if (child_source__v != null)
                {
                    PicklistEntry source = child_source__v.ActivePicklistValues.FirstOrDefault(x => x.Name == "account_location__v");
                    if (source != null)
                    {
                        LabelAccountLocation = source.Label;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Replacing DataLookup or FilteredResult through its setter raises a notification for the
    /// whole collection; adding or removing rows inside a collection is reported by
    /// ObservableCollection itself.
    /// </summary>
    public class MainData: TortenexObservableObject
    {
        GenHeaderData _headerData = new GenHeaderData();
        ObservableCollection<GenLookupData> _filteredResult = new ObservableCollection<GenLookupData>();
        ObservableCollection<GenLookupData> _dataLookup = new ObservableCollection<GenLookupData>();

        public MainData() 
        {
        }

        public GenHeaderData HeaderData
        {
            get { return _headerData; }
            set
            {
                _headerData = value;
                RaisePropertyChanged("HeaderData");
            }
        }

        public ObservableCollection<GenLookupData> FilteredResult
        {
            get { return _filteredResult; }
            set
            {
                _filteredResult = value;
                RaisePropertyChanged("FilteredResult");
            }
        }

        public ObservableCollection<GenLookupData> DataLookup
        {
            get { return _dataLookup; }
            set
            {
                _dataLookup = value;
                RaisePropertyChanged("DataLookup");
            }
        }
    }

    /// <summary>
    /// One cell of a lookup row. Data and AlternateSortData raise no change notification, so
    /// bindings on them do not update when they change after the row is bound.
    /// </summary>
    public class GenLookupDataValue: TortenexObservableObject
    {
        string _data = "";
        string _alternateSortData = "";

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }
        public string AlternateSortData
        {
            get { return _alternateSortData; }
            set { _alternateSortData = value; }
        }
        public GenLookupDataValue(string data)
        {
            this.Data = data;
        }

        public GenLookupDataValue(string data, string alternateSort)
        {
            this.Data = data;
            this.AlternateSortData = alternateSort;
        }

        /// <summary>
        /// AlternateSortData is used when it is non-empty, otherwise Data. Example: Data "Smith, J"
        /// with AlternateSortData "" gives "Smith, J"; with AlternateSortData "smith" it gives
        /// "smith".
        /// </summary>
        public string SortData
        {
            get
            {
                if (String.IsNullOrEmpty(this.AlternateSortData))
                {
                    return this.Data;
                }
                else
                    return this.AlternateSortData;
            }
        }

        public Microsoft.UI.Xaml.Media.Brush ForegroundColor { get; set; }

    }



    /// <summary>
    /// One row in a lookup list, with five display cells plus references to whichever source
    /// records were set when the row was built.
    /// </summary>
    public class GenLookupData: TortenexObservableObject
    {
        /// <summary>
        /// Marker strings compared against SampleStatus to choose its colour.
        /// </summary>
        internal static readonly String ShapeCircle = "\uE0A8";
        internal static readonly String ShapeCross = "\uE10A";
        internal static readonly String ShapeTriangle = "▼";

        public List<GenLookupDataValue> Values;
        public CycleData Cycle { get; set; }
        public MAccount Account { get; set; }
        public MAddress Address { get; set; }
        public String Location { get; set; }
        public MChildAccount ChildAccount { get; set; }

        public String SampleStatus { get; set; }
        /// <summary>
        /// Circle maps to green, cross to red, and triangle, any other value or null to yellow.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Brush SampleStatusColor
        {
            get
            {
                if (SampleStatus == ShapeCircle) return TortenexPageField.BrushGreen;
                if (SampleStatus == ShapeCross) return TortenexPageField.BrushRed;
                if (SampleStatus == ShapeTriangle) return TortenexPageField.BrushYellow;
                return TortenexPageField.BrushYellow;
            }
        }

        /// <summary>
        /// Values gets five empty cells here, so Value0 to Value4 and GetSortData can index it
        /// without a check as long as the list is not replaced by a shorter one.
        /// </summary>
        public GenLookupData()
        {
            InitListValues();

        }

        public GenLookupDataValue Value0
        {
            get { return Values[0]; }
            set { Values[0] = value; }
        }

        public GenLookupDataValue Value1
        {
            get { return Values[1]; }
            set { Values[1] = value; }
        }

        public GenLookupDataValue Value2
        {
            get { return Values[2]; }
            set { Values[2] = value; }
        }

        public GenLookupDataValue Value3
        {
            get { return Values[3]; }
            set { Values[3] = value; }
        }

        public GenLookupDataValue Value4
        {
            get { return Values[4]; }
            set { Values[4] = value; }
        }

        /// <summary>
        /// Sort key of the cell at column ind, matching the column indexes of GenHeaderData; any
        /// index outside 0 to 4 returns an empty string instead of throwing.
        /// </summary>
        public string GetSortData(int ind)
        {
            if (ind == 0)
                return Value0.SortData;
            if (ind == 1)
                return Value1.SortData;
            if (ind == 2)
                return Value2.SortData;
            if (ind == 3)
                return Value3.SortData;
            if (ind == 4)
                return Value4.SortData;
            else
                return "";
        }

        /// <summary>
        /// Returns the first cell's sort key regardless of which column is being sorted.
        /// </summary>
        public string GetSecondarySortData()
        {
            return Value0.SortData;
        }

        private void InitListValues()
        {
            Values = new List<GenLookupDataValue>();
            for (int i = 0; i < 5; i++)
            {
                Values.Add(new GenLookupDataValue(""));
            }
        }

    }

    /// <summary>
    /// Header state for one lookup column. A column with an empty or null label counts as hidden
    /// and reports zero width, so the grid collapses it; the stored width, one star by default, is
    /// used once a label is set.
    /// </summary>
    public class GenHeaderColumnInfo: TortenexObservableObject
    {
        String _colLabel = "";
        static GridLength zeroWidth = new GridLength(0, GridUnitType.Pixel);
        GridLength _width = new GridLength(1, GridUnitType.Star);
        bool _isSortColumn;
        bool _isSortAscending;
        bool _isSortDecending;

        Microsoft.UI.Xaml.HorizontalAlignment _alignment;
        bool _enabled;
        /// <summary>
        /// Setting the label also notifies IsVisible and Width, because both are worked out from
        /// the label.
        /// </summary>
        public string ColLabel
        {
            get { return _colLabel; }
            set
            {
                _colLabel = value;
                RaisePropertyChanged("ColLabel");
                RaisePropertyChanged("IsVisible");
                RaisePropertyChanged("Width");
            }
        }

        public bool IsVisible
        {
            get { return !String.IsNullOrEmpty(_colLabel); }
        }

        /// <summary>
        /// Clearing the sort column also clears both direction flags; setting it to true leaves the
        /// direction flags as they are, so the direction is set separately afterwards.
        /// </summary>
        public bool IsSortColumn
        {
            get { return _isSortColumn; }
            set {
                _isSortColumn = value;
                if (!_isSortColumn)
                {
                    IsSortAscending = false;
                    IsSortDecending = false;
                }
                RaisePropertyChanged("IsSortColumn");
            }
        }

        public bool IsSortAscending
        {
            get { return _isSortAscending; }
            set
            {
                _isSortAscending = value;
                RaisePropertyChanged("IsSortAscending");
            }
        }

        public bool IsSortDecending
        {
            get { return _isSortDecending; }
            set
            {
                _isSortDecending = value;
                RaisePropertyChanged("IsSortDecending");
            }
        }

        public Microsoft.UI.Xaml.HorizontalAlignment Alignment
        {
            get { return _alignment; }
            set
            {
                _alignment = value;
                RaisePropertyChanged("Alignment");
            }
        }

        /// <summary>
        /// Reading gives zero pixels while IsVisible is false, whatever value was last assigned;
        /// the assigned value is kept and returned once a label exists.
        /// </summary>
        public GridLength Width
        {
            get
            {
                if (IsVisible)
                    return _width;
                else
                    return zeroWidth;
            }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }


        public GenHeaderColumnInfo()
        {
        }
    }



    /// <summary>
    /// Header for the five lookup columns, created in the constructor so Column0 to Column4 can
    /// index DataHeader directly.
    /// </summary>
    public class GenHeaderData: TortenexObservableObject
    {
        List<GenHeaderColumnInfo> _dataHeader = new List<GenHeaderColumnInfo>();
        int _defaultSortColumn;

        public List<GenHeaderColumnInfo> DataHeader
        {
            get { return _dataHeader; }
            set
            {
                _dataHeader = value;
                RaisePropertyChanged("DataHeader");
            }
        }

        public GenHeaderColumnInfo Column0
        {
            get { return DataHeader[0]; }
        }

        public GenHeaderColumnInfo Column1
        {
            get { return DataHeader[1]; }
        }

        public GenHeaderColumnInfo Column2
        {
            get { return DataHeader[2]; }
        }

        public GenHeaderColumnInfo Column3
        {
            get { return DataHeader[3]; }
        }

        public GenHeaderColumnInfo Column4
        {
            get { return DataHeader[4]; }
        }

        /// <summary>
        /// Plain stored index; setting it raises no change notification and does not change which
        /// column is currently the sort column.
        /// </summary>
        public int DefaultSortColumn
        {
            get 
            {
                return _defaultSortColumn; 
            }
            set { _defaultSortColumn = value; }
        }

        public GenHeaderData()
        {
            _dataHeader.Clear();
            _dataHeader.Add(new GenHeaderColumnInfo());
            _dataHeader.Add(new GenHeaderColumnInfo());
            _dataHeader.Add(new GenHeaderColumnInfo());
            _dataHeader.Add(new GenHeaderColumnInfo());
            _dataHeader.Add(new GenHeaderColumnInfo());
        }

        /// <summary>
        /// Index of the first column flagged as the sort column, or -1 when none is.
        /// </summary>
        public int SortColumnIndex
        {
            get
            {
                int ret = -1;
                for (int i = 0; i < DataHeader.Count; ++i)
                {
                    if (DataHeader[i].IsSortColumn)
                    {
                        ret = i;
                        break;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Choosing a different column makes it the sort column in ascending order and unmarks
        /// every other column, which also clears their direction flags. Choosing the current column
        /// flips both direction flags, and only when toggleSortOrder is true. Example: column 2
        /// sorted ascending (true, false); SetSortColumn(2, true) gives (false, true), and
        /// SetSortColumn(3, false) makes column 3 ascending and clears column 2. An index outside 0
        /// to 4 that differs from the current one unmarks every column, so SortColumnIndex becomes
        /// -1.
        /// </summary>
        public void SetSortColumn(int colInd, bool toggleSortOrder)
        {
            int currentSortInd = SortColumnIndex;
            if (colInd != currentSortInd)
            {
                for (int i = 0; i < DataHeader.Count; ++i)
                {
                    if (colInd == i)
                    {
                        DataHeader[i].IsSortColumn = true;
                        DataHeader[i].IsSortAscending = true;
                    }
                    else
                    {
                        DataHeader[i].IsSortColumn = false;
                    }
                }
            }
            else
            {
                if (toggleSortOrder)
                {
                    DataHeader[colInd].IsSortAscending = !DataHeader[colInd].IsSortAscending;
                    DataHeader[colInd].IsSortDecending = !DataHeader[colInd].IsSortDecending;
                }
            }
        }
    }
}
