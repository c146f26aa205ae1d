/*
 * Shows a list of row objects under a clickable header grid, with sort state kept in an
 * LvMainData. Each LvHeaderColumn reads its cell value by walking a dotted property path through
 * reflection steps, where a step can also be a named custom field on an SObject. It then turns the
 * raw value into display text by resolving references, mapping picklists to labels and formatting
 * numbers and dates. On load the control takes its rows from the inherited DataContext, sorts
 * them, makes itself the DataContext and restores a saved scroll offset. Header labels bind
 * through MainData[index] to each column's sort flags; a header click updates those flags and
 * re-sorts by replacing Data with a new collection. GenLvItemConverter builds each row's visual
 * Grid through the ConverterListItem delegate of the bound LvMainData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.Localization;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Localization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls
{
    public sealed partial class GenListView : UserControl
    {
        /// <summary>
        /// Holds the rows, columns and sort settings that loading, sorting and the header bindings
        /// all read; the setter swaps the whole object and raises no change notification.
        /// </summary>
        public LvMainData MainData
        {
            get { return _mainData; }
            set { _mainData = value; }
        }

        /// <summary>
        /// Reads the offset from the ScrollViewer inside itemListView, or 0.0 when none is found;
        /// the setter passes null horizontal offset and zoom to ChangeView so only the vertical
        /// position moves.
        /// </summary>
        public double VerticalScrollPosition
        {
            get
            {
                ScrollViewer scrollViewer = ViewUtils.GetScrollViewer(itemListView);
                if (scrollViewer != null)
                    return scrollViewer.VerticalOffset;
                return 0.0;
            }
            set
            {
                ScrollViewer scrollViewer = GetScrollViewer;
                if (scrollViewer != null)
                    scrollViewer.ChangeView(null, value, null);
            }
        }

        /// <summary>
        /// Read-only counterpart for the horizontal offset, again 0.0 when itemListView holds no
        /// ScrollViewer.
        /// </summary>
        public double GetHorizontalScrollPosition
        {
            get
            {
                ScrollViewer scrollViewer = ViewUtils.GetScrollViewer(itemListView);
                if (scrollViewer != null)
                    return scrollViewer.HorizontalOffset;
                return 0.0;
            }
        }

        /// <summary>
        /// Looks the ScrollViewer up again on every read instead of caching it, so callers must
        /// handle null.
        /// </summary>
        public ScrollViewer GetScrollViewer
        {
            get
            {
                return ViewUtils.GetScrollViewer(itemListView);
            }
        }

        public GenListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters here: rows must be read from DataContext before DataContext is replaced
        /// with the control, because afterwards DataContext no longer carries the rows.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The check skips a repeated Loaded, when DataContext is already the control; an
            // incoming DataContext that is not an ObservableCollection<object> gives null Data,
            // and SortData then returns without sorting.
            if (DataContext != this)
                MainData.Data = DataContext as ObservableCollection<object>;
            MainData.SortData();
            // From here on, bindings such as the header paths MainData[i].ShowSortAsc resolve
            // against this control.
            DataContext = this;
            // Only a positive saved offset is restored; the default of 0.0 leaves the list at the
            // top.
            if (MainData.LastVerticalScrollPosition > 0.0)
            {
                ScrollViewer scrollViewer = ViewUtils.GetScrollViewer(itemListView);
                if (scrollViewer != null)
                    scrollViewer.ChangeView(null, MainData.LastVerticalScrollPosition, null);
            }
        }

        /// <summary>
        /// One step of a column's value path: either a CLR property read through reflection, or a
        /// custom field looked up by name in an SObject's CustomFields.
        /// </summary>
        public class LvPropertyReflection
        {
            public Type FieldType { get; set; }
            public PropertyInfo FieldProperty { get; set; }
            public bool IsCustomField { get; set; }
            public string CustomFieldName { get; set; }

            public LvPropertyReflection(Type type, PropertyInfo pInfo)
            {
                FieldType = type;
                FieldProperty = pInfo;
                IsCustomField = false;
            }

            /// <summary>
            /// Leaves FieldProperty null; IsCustomField selects the lookup, so FieldProperty is
            /// never read for this kind of step.
            /// </summary>
            public LvPropertyReflection(Type type, string customFieldName)
            {
                FieldType = type;
                IsCustomField = true;
                CustomFieldName = customFieldName;
            }

            /// <summary>
            /// Returns null for null input, which lets a null anywhere in a path chain flow through
            /// to the end; a property step needs data of a type that declares FieldProperty,
            /// otherwise reflection throws.
            /// </summary>
            public object GetPropertyValue(object data)
            {
                if (data == null || FieldType == null) return null;
                if (IsCustomField)
                {
                    if (!string.IsNullOrEmpty(CustomFieldName))
                    {
                        SObject sObject = data as SObject;
                        if (sObject != null)
                        {
                            // A custom field resolves only when data is an SObject with a
                            // non-empty CustomFields; any other object gives null.
                            if (sObject.CustomFields.Count > 0)
                            {
                                return sObject.CustomFields[CustomFieldName];
                            }
                        }
                    }
                }
                else
                {
                    return FieldProperty.GetValue(data);
                }
                return null;
            }
        }

        /// <summary>
        /// The full value path of a column, built once from a base type and a dotted property name,
        /// then replayed against each row.
        /// </summary>
        public class LvHeaderPropertyReflection
        {
            /// <summary>
            /// Ordered steps; every step except possibly the last is a reflected property, and a
            /// custom-field step always ends the chain.
            /// </summary>
            List<LvPropertyReflection> listHeaderColumnProperty = new List<LvPropertyReflection>();
            /// <summary>
            /// False when the first path segment did not resolve, in which case every value read
            /// gives null.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return listHeaderColumnProperty.Count > 0;
                }
            }

            /// <summary>
            /// Walks segments while moving baseType to each property's type. For path "Owner.Title"
            /// on a row type with an Owner property, Owner is read from the row type and Title from
            /// Owner's type. An unresolved first segment stops with no steps. A later unresolved
            /// segment becomes a custom-field step, and any segments after it are ignored.
            /// </summary>
            public LvHeaderPropertyReflection(Type baseType, string propertyName)
            {
                foreach (string prop in propertyName.Split('.'))
                {
                    // Empty segments, as from "A..B" or an empty path, are skipped; an empty path
                    // therefore never touches baseType, so a null base type is accepted there.
                    if (string.IsNullOrEmpty(prop)) continue;
                    PropertyInfo propInfo = baseType.GetRuntimeProperty(prop);
                    if (propInfo == null)
                    {
                        if (listHeaderColumnProperty.Count == 0)
                            // Must have at least one valid property
                            break;
                        // The custom step keeps the type that was current at that point, and it
                        // must be non-null for the step to return a value.
                        listHeaderColumnProperty.Add(new LvPropertyReflection(baseType, prop));
                        return;
                    }
                    listHeaderColumnProperty.Add(new LvPropertyReflection(baseType, propInfo));
                    baseType = propInfo.PropertyType;
                }
            }

            /// <summary>
            /// Feeds each step the previous step's output, so for "Owner.Title" the row yields its
            /// Owner and the Owner yields its Title.
            /// </summary>
            public object GetPropertyValue(object data)
            {
                if (listHeaderColumnProperty.Count == 0) return null;
                foreach (LvPropertyReflection prop in listHeaderColumnProperty)
                {
                    data = prop.GetPropertyValue(data);
                }
                return data;
            }

            /// <summary>
            /// Uses only the first step's value, which must be an SObject; its parent under the
            /// given relationship name supplies name__v, and every missing link gives "".
            /// </summary>
            public string GetReferenceValue(object data, string relationshipName)
            {
                if (listHeaderColumnProperty.Count == 0) return "";

                SObject sObject = listHeaderColumnProperty[0].GetPropertyValue(data) as SObject;
                if (sObject == null) return "";
                SObject parent = sObject.GetParent(relationshipName);
                if (parent == null) return "";

                if (!string.IsNullOrEmpty(parent.name__v))
                {
                    return parent.name__v;
                }
                return "";
            }
        }

        public enum LvColumnHeaderType
        {
            Name,
            Text,
            Link,
            Icon
        }

        /// <summary>
        /// Column definition holding header text, value path, width, field metadata and the sort
        /// flags that drive the header arrows; setters raise change notifications so bound header
        /// controls refresh.
        /// </summary>
        public class LvHeaderColumn : TortenexObservableObject
        {
            public LvHeaderPropertyReflection FieldMetadata { get; set; }

            LvColumnHeaderType _columnType = LvColumnHeaderType.Text;
            public LvColumnHeaderType ColumnType
            {
                get { return _columnType; }
                set { _columnType = value; }
            }

            /// <summary>
            /// The constructor always assigns FieldMetadata, so this reports whether the path's
            /// first segment resolved.
            /// </summary>
            public bool IsMetadataValid
            {
                get
                {
                    return FieldMetadata.IsValid;
                }
            }

            /// <summary>
            /// Header labels bind to this value, yet it raises no change notification, so a later
            /// change does not reach an existing label; Text does notify.
            /// </summary>
            string _textOriginal;
            public string TextOriginal
            {
                get { return _textOriginal; }
                set { _textOriginal = value; }
            }

            string _text;
            public string Text
            {
                get { return _text; }
                set
                {
                    _text = value;
                    RaisePropertyChanged("Text");
                }
            }

            /// <summary>
            /// The indicator, visibility and arrow properties are computed from this flag, so each
            /// is raised too; nothing is raised when the value is unchanged.
            /// </summary>
            bool _isSortColumn = false;
            public bool IsSortColumn
            {
                get { return _isSortColumn; }
                set
                {
                    if (_isSortColumn != value)
                    {
                        _isSortColumn = value;
                        RaisePropertyChanged("IsSortColumn");
                        RaisePropertyChanged("SortIndicator");
                        RaisePropertyChanged("SortIndicatorVisibility");
                        RaisePropertyChanged("ShowSortAsc");
                        RaisePropertyChanged("ShowSortDesc");
                    }
                }
            }

            /// <summary>
            /// SortIndicatorVisibility depends only on IsSortColumn, so it is not raised here.
            /// </summary>
            bool _isSortAscending = true;
            public bool IsSortAscending
            {
                get { return _isSortAscending; }
                set
                {
                    if (_isSortAscending != value)
                    {
                        _isSortAscending = value;
                        RaisePropertyChanged("IsSortAscending");
                        RaisePropertyChanged("SortIndicator");
                        RaisePropertyChanged("ShowSortAsc");
                        RaisePropertyChanged("ShowSortDesc");
                    }
                }
            }

            public Visibility SortIndicatorVisibility
            {
                get
                {
                    if (IsSortColumn)
                        return Visibility.Visible;
                    return Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Empty when the column is not sorted, otherwise an up or down triangle for ascending
            /// or descending.
            /// </summary>
            public string SortIndicator
            {
                get
                {
                    if (IsSortColumn == false)
                        return "";
                    if (IsSortAscending)
                        return "▲";
                    return "▼";
                }
            }

            /// <summary>
            /// Both arrow flags are false on unsorted columns, so at most one of the two is true
            /// for any column.
            /// </summary>
            public bool ShowSortAsc
            {
                get
                {
                    return IsSortAscending && IsSortColumn;
                }
            }
            public bool ShowSortDesc
            {
                get
                {
                    return IsSortAscending == false && IsSortColumn;
                }
            }

            string _field;
            public string Field
            {
                get { return _field; }
                set
                {
                    _field = value;
                    RaisePropertyChanged("Field");
                }
            }

            GridLength _width;
            public GridLength Width
            {
                get { return _width; }
                set
                {
                    _width = value;
                    RaisePropertyChanged("Width");
                }
            }

            /// <summary>
            /// Type, picklist, relationship and number metadata used for display; when it is null,
            /// raw values are returned without reference lookup or formatting.
            /// </summary>
            Field _fieldInfo;
            public Field FieldInfo
            {
                get { return _fieldInfo; }
                set
                {
                    _fieldInfo = value;
                }
            }

            /// <summary>
            /// The base type and dotted property name become the reflection chain; Field keeps the
            /// raw path text and Text starts equal to TextOriginal.
            /// </summary>
            public LvHeaderColumn(Field fldInfo, LvColumnHeaderType colType, Type baseType, string headerText, string propertyName, GridLength width)
            {
                FieldInfo = fldInfo;
                FieldMetadata = new LvHeaderPropertyReflection(baseType, propertyName);
                TextOriginal = headerText;
                Text = headerText;
                Field = propertyName;
                Width = width;
                ColumnType = colType;
            }

            public object GetValue(object data)
            {
                return GetValue(data, true);
            }

            /// <summary>
            /// Reads the raw value and then picks one of two paths. With getReference on and an
            /// outbound relationship set, it swaps in the parent's name when that name is
            /// non-empty, and picklist mapping does not run. Otherwise picklist codes become
            /// labels, through the multi-value mapping when Multivalue is set.
            /// </summary>
            public object GetValue(object data, bool getReference)
            {
                if (FieldMetadata == null) return null;
                object retval = FieldMetadata.GetPropertyValue(data);
                // A null raw value skips all lookup and mapping, so an empty reference field is
                // not resolved even if a parent exists.
                if (retval != null && FieldInfo != null)
                {
                    if (getReference && !string.IsNullOrEmpty(FieldInfo.RelationshipOutboundName))
                    {
                        string refValue = FieldMetadata.GetReferenceValue(data, FieldInfo.RelationshipOutboundName);
                        if (!string.IsNullOrEmpty(refValue))
                        {
                            retval = refValue;
                        }
                    }
                    else
                    {
                        if (FieldInfo.Type == FieldType.Picklist)
                        {
                            if (FieldInfo.Multivalue)
                            {
                                retval = ValueFormatter.MultiPicklistSelectedStringToLabel(retval as string, FieldInfo);
                            }
                            else
                            {
                                retval = ValueFormatter.ValueToPicklistLabel(retval as string, FieldInfo);
                            }
                        }
                    }
                }
                return retval;
            }

            /// <summary>
            /// Skips reference resolution, so a reference column yields its stored key rather than
            /// the parent's name; null gives "".
            /// </summary>
            public string GetKeyId(object data)
            {
                object key = GetValue(data, false);
                if (key == null) return "";
                return key.ToString();
            }

            /// <summary>
            /// Formats the resolved value by field type; types other than Number, Date and DateTime
            /// keep value.ToString().
            /// </summary>
            public string GetValueString(object data)
            {
                object value = GetValue(data);
                if (value == null) return "";
                string retval = value.ToString();
                if (FieldInfo == null) return retval;
                switch (FieldInfo.Type)
                {
                    case FieldType.Number:
                    {
                        // The number kind is chosen in priority order, so a field flagged both
                        // IsPercent and IsCurrency is formatted as Percent; Scale sets the
                        // decimals.
                        retval = NumberUtils.formatValue(retval, (FieldInfo.IsPercent) ? NumberTypes.Percent : (FieldInfo.IsCurrency) ? NumberTypes.Currency : (FieldInfo.IsIntegralType) ? NumberTypes.Integer : NumberTypes.Normal, FieldInfo.Scale, false);
                        break;
                    }
                    case FieldType.Date:
                    {
                        // A boxed DateTime? arrives as a plain DateTime, which this test accepts;
                        // other value types on a Date field keep their ToString() text.
                        if (value is DateTime?)
                        {
                            retval = LocalizationUtils.DateToString(((DateTime?)value).Value, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern);
                        }
                        else if (value is DateTime)
                        {
                            retval = LocalizationUtils.DateToString((DateTime)value, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern);
                        }
                        break;
                    }
                    case FieldType.DateTime:
                    {
                        if (value is DateTime?)
                        {
                            // Date and time each use the short pattern of
                            // LocalizationUtils.Culture, joined by one space.
                            retval = LocalizationUtils.DateToString(((DateTime?)value).Value, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern) + " " + LocalizationUtils.DateToString(((DateTime?)value).Value, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                        }
                        else if (value is DateTime)
                        {
                            retval = LocalizationUtils.DateToString((DateTime)value, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern) + " " + LocalizationUtils.DateToString((DateTime)value, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                        }
                        break;
                    }
                }
                return retval;
            }

            /// <summary>
            /// ToUpper() follows the current culture's casing rules.
            /// </summary>
            public string GetValueStringUpper(object data)
            {
                return GetValueString(data).ToString().ToUpper();
            }

            public string GetZoomValue(object data)
            {
                return GetValueStringUpper(data);
            }
        }

        /// <summary>
        /// Builds the visual Grid for one row; it receives the LvMainData so it can read the
        /// columns and their widths.
        /// </summary>
        public delegate Grid ListItemContentGenerator(object rowData, LvMainData mainData);

        /// <summary>
        /// Shared list state: the rows, the column list, primary and secondary sort settings, the
        /// empty-state label and the scroll offset restored on load.
        /// </summary>
        public class LvMainData : TortenexObservableObject
        {
            public ListItemContentGenerator ConverterListItem { get; set; }

            /// <summary>
            /// Column index into DataHeader; both sort indices start at 0, so the secondary key
            /// matches the primary one until it is set.
            /// </summary>
            int _sortColumnSecondary = 0;
            public int SortColumnSecondary
            {
                get { return _sortColumnSecondary; }
                set { _sortColumnSecondary = value; }
            }

            bool _sortSecondaryAscend = true;
            public bool SortSecondaryAscend
            {
                get { return _sortSecondaryAscend; }
                set { _sortSecondaryAscend = value; }
            }

            int _sortColumnPrimary = 0;
            public int SortColumnPrimary
            {
                get { return _sortColumnPrimary; }
                set { _sortColumnPrimary = value; }
            }

            bool _sortPrimaryAscend = true;
            public bool SortPrimaryAscend
            {
                get { return _sortPrimaryAscend; }
                set
                {
                    _sortPrimaryAscend = value;
                }
            }

            /// <summary>
            /// Read on Loaded to restore the list's vertical position.
            /// </summary>
            double _lastVerticalScrollPosition = 0.0;
            public double LastVerticalScrollPosition
            {
                get { return _lastVerticalScrollPosition; }
                set { _lastVerticalScrollPosition = value; }
            }

            string _labelEmptyData = "";
            public string LabelEmptyData
            {
                get { return _labelEmptyData; }
                set
                {
                    _labelEmptyData = value;
                    RaisePropertyChanged("LabelEmptyData");
                    RaisePropertyChanged("IsDataEmptyMode");  //because value mightbe change
                }
            }

            public bool IsDataEmptyMode
            {
                get
                {
                    //Only put empty if empty mode data has value otherwise we depend on another mode which can get true value
                    return  !(string.IsNullOrEmpty(LabelEmptyData)) && ((Data == null) || (Data.Count < 1));
                }
            }

            //use this to forece raise event
            public void RaisePropertyIsDataEmptyMode()
            {
                // Callers that add or remove items in the existing Data collection must call this,
                // since only replacing Data or LabelEmptyData raises the change.
                RaisePropertyChanged("IsDataEmptyMode");
            }
      
            /// <summary>
            /// Starts as an empty collection rather than null.
            /// </summary>
            ObservableCollection<object> _data = new ObservableCollection<object>();
            public ObservableCollection<object> Data
            {
                get { return _data; }
                set
                {
                    // SortData assigns a new collection here, so code holding the old collection
                    // reference does not see the sorted order.
                    _data = value;
                    RaisePropertyChanged("Data");
                    RaisePropertyChanged("IsDataEmptyMode"); //since data.count is changed therefore put empty should also changed
                }
            }

            /// <summary>
            /// A zero-width column with no field metadata; its empty path resolves no steps, so it
            /// is not valid and every value it reads is null.
            /// </summary>
            LvHeaderColumn nullColumn = new LvHeaderColumn(null, LvColumnHeaderType.Text, null, "", "", new GridLength(0, GridUnitType.Pixel));
            ObservableCollection<LvHeaderColumn> _dataHeader = new ObservableCollection<LvHeaderColumn>();
            public ObservableCollection<LvHeaderColumn> DataHeader
            {
                get { return _dataHeader; }
                set
                {
                    _dataHeader = value;
                    RaisePropertyChanged("DataHeader");
                }
            }

            /// <summary>
            /// Header bindings use paths like MainData[2].ShowSortAsc, which reach columns through
            /// this indexer.
            /// </summary>
            public LvHeaderColumn this[int index]
            {
                get
                {
                    // An index past the end gives null instead of throwing.
                    if (_dataHeader.Count > index)
                        return _dataHeader[index];
                    return null;
                }
                set
                {
                    // Pads with nulls up to the index. Setting [2] on an empty list gives null,
                    // null, column; every slot must be filled before UpdateSortIndicators or
                    // GetGrid run, since they dereference each entry.
                    while (_dataHeader.Count <= index)
                        _dataHeader.Add(null);
                    _dataHeader[index] = value;
                }
            }

            /// <summary>
            /// A new column starts ascending; the same column toggles direction or resets to
            /// ascending. With column 2 ascending, SetSort(2, true) makes it descending and
            /// SetSort(3, true) gives column 3 ascending. The rows are not reordered; SortData must
            /// be called after.
            /// </summary>
            public void SetSort(int colInd, bool toggleSortOrder)
            {
                if(colInd != SortColumnPrimary)
                {
                    SortColumnPrimary = colInd;
                    SortPrimaryAscend = true;
                }
                else 
                {
                    if (toggleSortOrder)
                    {
                        SortPrimaryAscend = !SortPrimaryAscend;
                    }
                    else
                    {
                        SortPrimaryAscend = true;
                    }
                }
                UpdateSortIndicators();
            }

            /// <summary>
            /// Neither of these setters refreshes the header indicators.
            /// </summary>
            public void SetPrimarySort(int colInd, bool sortAscend)
            {
                SortColumnPrimary = colInd;
                SortPrimaryAscend = sortAscend;
            }

            public void SetSecondarySort(int colInd, bool sortAscend)
            {
                SortColumnSecondary = colInd;
                SortSecondaryAscend = sortAscend;
            }

            /// <summary>
            /// Only the primary column shows an arrow; all others are reset to ascending, and the
            /// secondary sort never shows one.
            /// </summary>
            public void UpdateSortIndicators()
            {
                for (int index = 0; index < DataHeader.Count; ++index)
                {
                    if (index == SortColumnPrimary)
                    {
                        DataHeader[index].IsSortColumn = true;
                        DataHeader[index].IsSortAscending = SortPrimaryAscend;
                    }
                    else
                    {
                        DataHeader[index].IsSortColumn = false;
                        DataHeader[index].IsSortAscending = true;
                    }
                }
            }

            /// <summary>
            /// Sorts on raw values from GetValue(x, false), so reference columns order by stored
            /// key and picklists by label. Values are compared with the default comparer, so they
            /// must be mutually comparable and nulls come first ascending. The result replaces
            /// Data.
            /// </summary>
            public void SortData()
            {
                if (Data == null) return;
                // Both indices must point at existing, filled columns whenever Data has rows; when
                // Data is empty the query is enumerated with no rows, so a null column is never
                // used.
                LvHeaderColumn prop1 = DataHeader[SortColumnPrimary];
                LvHeaderColumn prop2 = DataHeader[SortColumnSecondary];

                if (SortPrimaryAscend)
                {
                    if (SortSecondaryAscend)
                    {
                        var orderedData = from x in Data
                                          orderby prop1.GetValue(x, false), prop2.GetValue(x, false)
                                          select x;
                        // The query runs only here, while the new collection is filled; OrderBy
                        // keeps the original order of rows with equal keys.
                        Data = new ObservableCollection<object>(orderedData);
                    }
                    else
                    {
                        var orderedData = from x in Data
                                          orderby prop1.GetValue(x, false) ascending, prop2.GetValue(x, false) descending
                                          select x;
                        Data = new ObservableCollection<object>(orderedData);
                    }
                }
                else
                {
                    if (SortSecondaryAscend)
                    {
                        var orderedData = from x in Data
                                          orderby prop1.GetValue(x, false) descending, prop2.GetValue(x, false)
                                          select x;
                        Data = new ObservableCollection<object>(orderedData);
                    }
                    else
                    {
                        var orderedData = from x in Data
                                          orderby prop1.GetValue(x, false) descending, prop2.GetValue(x, false) descending
                                          select x;
                        Data = new ObservableCollection<object>(orderedData);
                    }
                }
            }

            /// <summary>
            /// The column index comes from the Grid.Column value GetGridHeader set on each header,
            /// so it equals the DataHeader index; clicking the sorted column again flips its
            /// direction.
            /// </summary>
            private void ColumnHeader_Click(object sender, RoutedEventArgs e)
            {
                TortenexSunriseHeader header = (sender as Button).Parent as TortenexSunriseHeader;
                if (header != null)
                {
                    int columnIndex = Grid.GetColumn(header);
                    SetSort(columnIndex, true);
                    SortData();
                }
            }

            //Content header
            public Grid ContentHeader
            {
                get
                {
                    return GetGridHeader();
                }
            }

            /// <summary>
            /// Holds one column definition per DataHeader entry, using each column's Width, and has
            /// no children.
            /// </summary>
            public Grid GetGrid()
            {
                Grid grid = new Grid();
                foreach (var col in DataHeader)
                {
                    ColumnDefinition colDef = new ColumnDefinition();
                    colDef.Width = col.Width;
                    grid.ColumnDefinitions.Add(colDef);
                }
                return grid;
            }

            public Grid GetGridHeader()
            {
                Grid grid = GetGrid();
                grid.Margin = new Thickness(0, 0, 0, 0);
    
                var colFld = Application.Current.Resources["ColumnHeaderFill"];
                FontFamily ftFamily = new FontFamily("Calibri");
                double ftSz = (double)Application.Current.Resources["ThirteenPT"];
                var scrFld = Application.Current.Resources["ScrollIndicator"];

                
                Brush arrowColor = new SolidColorBrush(Microsoft.UI.Colors.Black);

                for (int index = 0; index < grid.ColumnDefinitions.Count; index++)
                {
                    LvHeaderColumn prop = DataHeader[index];
                    TortenexSunriseHeader label = new TortenexSunriseHeader();
                    
                    label.Wrap = false;
                    label.ShowHeader = true;

                    // These paths resolve only when the header's DataContext is the GenListView,
                    // as set on Loaded. The ascending flag drives the down arrow and the
                    // descending flag drives the up arrow.
                    label.SetBinding(TortenexSunriseHeader.HeaderProperty, new Binding() { Path = new PropertyPath("MainData[" + index.ToString() + "].TextOriginal") });
                    label.SetBinding(TortenexSunriseHeader.ShowSortDownProperty, new Binding() { Path = new PropertyPath("MainData[" + index.ToString() + "].ShowSortAsc") });
                    label.SetBinding(TortenexSunriseHeader.ShowSortUpProperty, new Binding() { Path = new PropertyPath("MainData[" + index.ToString() + "].ShowSortDesc") });
                    label.HeaderClick = ColumnHeader_Click;
                    Grid.SetColumn(label, index);
                    grid.Children.Add(label);
                }
                // Sets the column sort flags so the bound arrows match the current primary sort
                // once the bindings resolve.
                UpdateSortIndicators();


                return grid;
            }
            
            
        }

        /// <summary>
        /// Each control starts with its own empty LvMainData until MainData is assigned.
        /// </summary>
        LvMainData _mainData = new LvMainData();
    }

    /// <summary>
    /// Value converter that turns a row object into its visual Grid; it derives from
    /// DependencyObject so CurrentMainData can be supplied by a binding.
    /// </summary>
    public class GenLvItemConverter : DependencyObject, Microsoft.UI.Xaml.Data.IValueConverter
    {
        //Data Binding for current main data
        public static readonly DependencyProperty CurrentMainDataProperty = DependencyProperty.Register("CurrentMainData",
                                                    typeof(GenListView.LvMainData), typeof(GenLvItemConverter), new PropertyMetadata(null));

        public GenListView.LvMainData CurrentMainData
        {
            get { return (GenListView.LvMainData)GetValue(CurrentMainDataProperty); }
            set { SetValue(CurrentMainDataProperty, value); }
        }

        /// <summary>
        /// Returns null when no main data or generator is set or when the generator returns null;
        /// targetType, parameter and language are ignored.
        /// </summary>
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            GenListView.LvMainData data = CurrentMainData;
            if (data != null)
            {
                if (data.ConverterListItem != null)
                {
                    Grid grid = data.ConverterListItem(obj, data);
                    if (grid != null)
                    {
                        return grid;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the value back unchanged.
        /// </summary>
        public object ConvertBack(Object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
