/*
 * Backs a lookup picker: it turns column definitions (LookupItem) and records into header cells,
 * row cells and a filtered, sorted display list. Either Initialize overload checks the columns
 * against metadata, then builds the headers and rows, then assigns SearchText, which fills
 * DisplayItems through RunFilter, and then sorts by the first header. One overload queries the
 * records itself using a where clause built from the caller's clause, the criteria predicate and
 * the controlling-field predicate. The other narrows a supplied list by the ids that match those
 * predicates. _fldList is filled by ValidateLookupItems and read by the header and row builders,
 * so validation must run first, and the header SortIndicator values carry the current sort from
 * Sort into later RunFilter calls.
 */
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.ViewModel.GenericCynoTec;
using SQLite;
using CommunityToolkit.WinUI.Helpers;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using System.Reflection;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.Appointments;
using System.Security.Policy;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.LookupCriteriaFilter;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Service.OperationQueue;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using static SeltaVo.ViewModel.GenericVM.Lookup.VMLookup;

namespace SeltaVo.ViewModel.GenericVM.Lookup
{
    public class VMLookup : TortenexObservableObject
    {
        /// <summary>
        /// The criteria predicate is built once from the parent record, field and target object. A
        /// clause that excludes the parent itself is added when needed. Assigning SObjectName here
        /// already uses _metadataProvider, which works because field initializers run before the
        /// constructor body.
        /// </summary>
        public VMLookup(string SObjectName, SeltaVo.Model.SObject ParentSobj, string FieldName, string controllingFieldPredicate)
        {
            this.SObjectName = SObjectName;
            _filterItems = new RelayCommand<string>(RunFilterSync);
            _sortItems = new RelayCommand<object>(Sort);
            _parent = ParentSobj;
            _fldName = FieldName;
            var criteriaFilter = new SeltaVo.LookupCriteriaFilter.LookupCriteriaFilter(_parent, _fldName, SObjectName, true);
            var criteriaPredicate = criteriaFilter.GetCriteriaPredicate();
            CriteriaFilterPredicate = AddPreventSelfReferencingPredicateIfNeeded(criteriaPredicate, _parent, _fldName, SObjectName);
            _controllingFieldPredicate = controllingFieldPredicate;
        }
        public string ControllingFieldPredicate { get { return _controllingFieldPredicate; } }
        public List<string> ExtraFieldNames
        {
            get { return _extraFieldNames; }
        }

        /// <summary>
        /// Sum of all column widths, for example two columns at the default 325 give 650.
        /// </summary>
        public double CalcHeaderWidth
        {
            get
            {
                double calculatedWidth = 0;
                foreach (var headerItem in _headerItems)
                {
                    calculatedWidth += headerItem.ControlWidth;
                }
                return calculatedWidth;
            }
        }

        /// <summary>
        /// Query-based path: validates the columns, builds headers, fetches the records through the
        /// data service, builds rows, then sets SearchText so RunFilter fills DisplayItems. A null
        /// or empty column list returns early and leaves earlier state untouched.
        /// </summary>
        public virtual void Initialize(IEnumerable<LookupItem> items, string WhereClause, string Filter = null)
        {
            if (items == null)
                return;
            List<LookupItem> flds = items.ToList();
            if (flds.Count == 0)
                return;
            // The select set combines the field names of the valid columns with ExtraFieldNames;
            // the HashSet removes duplicates.
            HashSet<string> Fields = new HashSet<string>();

            List<LookupItem> validFields = ValidateLookupItems(flds);
            foreach (LookupItem li in validFields)
                Fields.Add(li.FieldName);
            foreach (string ss in ExtraFieldNames)
                Fields.Add(ss);

            BuildHeaderItems(validFields);

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = _SobjectName;
            ds.SelectFields = Fields;
            // The caller's clause, the lookup criteria and the controlling-field predicate are
            // combined into one where clause.
            ds.WhereClause = CombineSqlQueryPredicate.CombinePredicates(WhereClause, CriteriaFilterPredicate, _controllingFieldPredicate);
            _fromOptimizedSource = true;
            ds.Execute(true);
            List<SeltaVo.Model.SObject> dto = ds.GetSObjects().ToList();
            BuildRawItems(validFields, dto);
            SearchText = Filter;

            // Sort toggles the indicator of the matching header, so this first call on a fresh
            // header leaves the first column sorted ascending.
            if (HeaderItems.Count > 0)
                SortItems.Execute(HeaderItems[0].Value);
        }

        /// <summary>
        /// Supplied-list path: the caller's records are used, narrowed by the criteria and
        /// controlling predicates when either is present. A null list is treated as empty.
        /// </summary>
        public virtual void Initialize(IEnumerable<LookupItem> items, IEnumerable<SeltaVo.Model.SObject> Sobjs, string Filter = null)
        {
            if (items == null)
                return;
            List<LookupItem> flds = items.ToList();
            if (flds.Count == 0)
                return;

            List<SeltaVo.Model.SObject> Sobjects = Sobjs != null ? Sobjs.ToList() : null;

            if (Sobjects == null)
                Sobjects = new List<SeltaVo.Model.SObject>();

            List<SeltaVo.Model.SObject> sobjectsToUse = Sobjects;

            // Only when there is a predicate, an object name and at least one record is a query
            // run. It fetches just the ids matching the combined predicates, and the supplied
            // records are kept only if their id is among them.
            if ((_controllingFieldPredicate.IsSomething() || CriteriaFilterPredicate.IsSomething()) && SObjectName.IsSomething() && sobjectsToUse.Any())
            {
                var filteredSobjects = DataServiceUtils.GetObjectsByQuery(SObjectName, new HashSet<string>() { "id" }, CombineSqlQueryPredicate.CombinePredicates(CriteriaFilterPredicate, _controllingFieldPredicate));
                var filteredIds = filteredSobjects.Select(x => x.id).ToList();
                sobjectsToUse = sobjectsToUse.Where(x => filteredIds.Contains(x.id)).ToList();
            }

            _fromOptimizedSource = false;

            List<LookupItem> validFields = ValidateLookupItems(flds);

            BuildHeaderItems(validFields);

            BuildRawItems(validFields, sobjectsToUse);

            SearchText = Filter;

            if (HeaderItems.Count > 0)
                SortItems.Execute(HeaderItems[0].Value);
        }

        /// <summary>
        /// Keeps only the columns that can be shown and caches the metadata each one needs in
        /// _fldList, which is cleared first so stale entries from a previous Initialize don't
        /// survive. Image columns are kept only if ImageLookup is already assigned, so it must be
        /// set before Initialize.
        /// </summary>
        protected List<LookupItem> ValidateLookupItems(List<LookupItem> flds)
        {
            _fldList.Clear();
            List<LookupItem> validLookupItems = new List<LookupItem>();
            foreach (var item in flds)
            {
                if (item.LookupItemType == LookupItemType.Image)
                {
                    if (ImageLookup != null)
                    {
                        if (!string.IsNullOrEmpty(item.ImageLookupName))
                        {
                            // An image column with ImageLookupName survives only if the name is a
                            // metadata field or a property of the model type; a whitespace-only
                            // name is dropped.
                            var field = _metadataProvider.GetFieldDefn(_SobjectName, item.ImageLookupName);
                            
                            var modelType = SObjectBuilder.GetModelType(_SobjectName);
                            if (string.IsNullOrWhiteSpace(item.ImageLookupName))
                            {
                                continue;
                            }
                            var modelPropertyInfo = modelType.GetRuntimeProperty(item.ImageLookupName);
                            if (field == null && modelPropertyInfo == null)
                            {
                                continue;
                            }
                        }
                        validLookupItems.Add(item);
                    }
                }
                else if (item is PropertyLookupItem)
                {
                    // A property column needs a real runtime property on the model type. Its
                    // optional label field is cached only if metadata knows it, and a missing
                    // label field doesn't drop the column.
                    var propItem = item as PropertyLookupItem;
                    var modelType = SObjectBuilder.GetModelType(_SobjectName);
                    if (!string.IsNullOrWhiteSpace(propItem.PropertyName))
                    {
                        if (modelType.GetRuntimeProperty(propItem.PropertyName) != null)
                        {
                            validLookupItems.Add(item);
                            if (!string.IsNullOrWhiteSpace(propItem.AlternativeFieldForLabel))
                            {
                                var field = _metadataProvider.GetFieldDefn(_SobjectName, propItem.AlternativeFieldForLabel);
                                if(field != null)
                                _fldList[propItem.AlternativeFieldForLabel] = field;

                            }
                        }

                    }
                }
                else if (!string.IsNullOrEmpty(item.FieldName))
                {
                    // A plain field column is dropped when metadata doesn't know the field, which
                    // guarantees the _fldList[item.FieldName] lookups in the builders succeed.
                    var fld = _metadataProvider.GetFieldDefn(_SobjectName, item.FieldName);

                    if (fld != null)
                    {
                        // An id-reference column also needs the referenced object and field. Their
                        // metadata is stored under "Object_Field", the same key that SortString
                        // and BuildRawItems use.
                        if (item.LookupItemType == LookupItemType.IdRefFieldLookUp)
                        {
                            if (string.IsNullOrEmpty(item.OtherSObjName) || string.IsNullOrEmpty(item.RefFieldName))
                                continue;
                            var refFld = _metadataProvider.GetFieldDefn(item.OtherSObjName, item.RefFieldName);

                            if (refFld == null)
                                continue;
                            _fldList[item.OtherSObjName + "_" + item.RefFieldName] = refFld;
                        }
                        _fldList[item.FieldName] = fld;
                        validLookupItems.Add(item);
                    }
                }
            }
            return validLookupItems;
        }


        /// <summary>
        /// Creates one header per valid column, in order, so header positions line up with the
        /// cells in each row.
        /// </summary>
        protected void BuildHeaderItems(List<LookupItem> validLookupItems)
        {
            _headerItems.Clear();
            foreach (var item in validLookupItems)
            {
                if (item.LookupItemType == LookupItemType.Image)
                {
                    // Image columns get a header with only a width: no label and no sort value.
                    _headerItems.Add(new VMLookupHeader() { ControlWidth = item.ControlWidth });
                    continue;
                }

                // Label precedence: FieldLabelOverride, then the cached label of a property
                // column's AlternativeFieldForLabel, then the metadata label of the field.
                string label = string.Empty;
                if (item.FieldLabelOverride != null)
                    label = item.FieldLabelOverride;
                else if (item is PropertyLookupItem)
                {
                    var propItem = item as PropertyLookupItem;
                    // If AlternativeFieldForLabel is null or has no cached metadata, the label
                    // is left empty.
                    if (propItem.AlternativeFieldForLabel != null && _fldList.ContainsKey(propItem.AlternativeFieldForLabel))
                        label = _fldList[propItem.AlternativeFieldForLabel].Label;
                    else
                        label = string.Empty;
                }
                else
                    label = _fldList[item.FieldName].Label;


                _headerItems.Add(
                            new VMLookupHeader()
                            {
                                ControlWidth = item.ControlWidth,
                                Label = label,
                                Value = item.SortString
                            }
                );
            }
            // Only the first header is flagged IsFirstItem.
            var first = HeaderItems.FirstOrDefault();
            if (first != null)
                first.IsFirstItem = true;
        }

        /// <summary>
        /// Turns each record into a line item whose id and name come from the IdField and
        /// SearchTextField values ("id" and "Name" by default). It then adds one or more cells per
        /// column, in column order, depending on the column type.
        /// </summary>
        protected void BuildRawItems(List<LookupItem> validLookupItems, IEnumerable<SeltaVo.Model.SObject> Sobjs)
        {
            _rawItems.Clear();
            foreach (var sobj in Sobjs)
            {
                var lookupText = sobj.GetValue(SearchTextField) as string;
                VMLookupLineItem newLineItem = new VMLookupLineItem(sobj.GetValue(IdField) as string, lookupText, sobj);
                foreach (var lookupItem in validLookupItems)
                {
                    switch (lookupItem.LookupItemType)
                    {
                        // Combined column: an optional image followed by a hyperlink. The
                        // hyperlink's width is the column width minus the image width, so both fit
                        // in the column; with the default 325 and an image 40 wide, the link gets
                        // 285.
                        case LookupItemType.ComboImageHyperLink:
                            VMLookupImage image = null;
                            if (ImageLookup != null)
                            {
                                // A fixed ImageLookUpId wins. Otherwise the image key is read from
                                // the record's ImageLookupName value, or ImageLookUpId is passed
                                // as it stands when no name is set.
                                if (String.IsNullOrEmpty(lookupItem.ImageLookUpId))
                                {
                                    if (String.IsNullOrEmpty(lookupItem.ImageLookupName))
                                        image = new VMLookupImage { Image = ImageLookup(lookupItem.ImageLookUpId) };
                                    else
                                        image = new VMLookupImage { Image = ImageLookup(sobj.GetValue(lookupItem.ImageLookupName)?.ToString()) };
                                }
                                else
                                    image = new VMLookupImage { Image = ImageLookup(lookupItem.ImageLookUpId) };
                                newLineItem.Fields.Add(image);
                            }

                            if (lookupItem is PropertyLookupItem)
                            {
                                var pli = (PropertyLookupItem)lookupItem;
                                var prop = new VMLookupPropertyHyperLink(sobj, pli.PropertyName);
                                if (!String.IsNullOrEmpty(lookupItem.AlternateSortSource))
                                    prop.AlternateSortName = lookupItem.AlternateSortSource;
                                prop.ControlWidth = lookupItem.ControlWidth - (image == null ? 0 : image.ControlWidth);
                                newLineItem.Fields.Add(prop);
                            }
                            else
                            {
                                var fld = new VMLookupFieldHyperLink(sobj, _fldList[lookupItem.FieldName]);
                                fld.ControlWidth = lookupItem.ControlWidth - (image == null ? 0 : image.ControlWidth);
                                if (!String.IsNullOrEmpty(lookupItem.AlternateSortSource))
                                    fld.AlternateSortName = lookupItem.AlternateSortSource;
                                newLineItem.Fields.Add(fld);
                            }
                            break;
                        // Id-reference column: the record's id value is used to load the
                        // referenced record, one query per row. If the id is null or nothing is
                        // found, the cell falls back to showing the raw field from this record.
                        case LookupItemType.IdRefFieldLookUp:
                            var id = sobj.GetValue(lookupItem.FieldName);
                            SeltaVo.Model.SObject o = null;
                            if (id != null)
                            {
                                o = DataServiceUtils.GetObjectFromId(lookupItem.OtherSObjName, id.ToString(), new HashSet<string>() { lookupItem.RefFieldName });
                            }
                            VMLookupField fldval = null;
                            if (o == null)
                                fldval = new VMLookupField(sobj, _fldList[lookupItem.FieldName]);
                            else
                                fldval = new VMLookupField(o, _fldList[lookupItem.OtherSObjName + "_" + lookupItem.RefFieldName]);
                            // The sort name is the composite "Object_Field" so that SortRoutine
                            // can match it against the header value produced by SortString.
                            if (!string.IsNullOrEmpty(lookupItem.OtherSObjName))
                                fldval.SortFieldName = lookupItem.OtherSObjName + "_" + lookupItem.RefFieldName;
                            fldval.ControlWidth = lookupItem.ControlWidth;
                            if (!String.IsNullOrEmpty(lookupItem.AlternateSortSource))
                                fldval.AlternateSortName = lookupItem.AlternateSortSource;
                            newLineItem.Fields.Add(fldval);
                            break;
                        case LookupItemType.Field:
                            if (lookupItem is PropertyLookupItem)
                            {
                                var pli = (PropertyLookupItem)lookupItem;
                                var prop = new VMLookupProperty(sobj, pli.PropertyName);
                                prop.ControlWidth = lookupItem.ControlWidth;
                                if (!String.IsNullOrEmpty(lookupItem.AlternateSortSource))
                                    prop.AlternateSortName = lookupItem.AlternateSortSource;
                                newLineItem.Fields.Add(prop);
                            }
                            else
                            {
                                var fld = new VMLookupField(sobj, _fldList[lookupItem.FieldName]);
                                fld.ControlWidth = lookupItem.ControlWidth;
                                if (!String.IsNullOrEmpty(lookupItem.AlternateSortSource))
                                    fld.AlternateSortName = lookupItem.AlternateSortSource;
                                newLineItem.Fields.Add(fld);
                            }
                            break;
                        case LookupItemType.HyperLink:
                            if (lookupItem is PropertyLookupItem)
                            {
                                var pli = (PropertyLookupItem)lookupItem;
                                var prop = new VMLookupPropertyHyperLink(sobj, pli.PropertyName);
                                prop.ControlWidth = lookupItem.ControlWidth;
                                if (!String.IsNullOrEmpty(lookupItem.AlternateSortSource))
                                    prop.AlternateSortName = lookupItem.AlternateSortSource;
                                newLineItem.Fields.Add(prop);
                            }
                            else
                            {
                                var fld = new VMLookupFieldHyperLink(sobj, _fldList[lookupItem.FieldName]);
                                fld.ControlWidth = lookupItem.ControlWidth;
                                if (!String.IsNullOrEmpty(lookupItem.AlternateSortSource))
                                    fld.AlternateSortName = lookupItem.AlternateSortSource;
                                newLineItem.Fields.Add(fld);
                            }
                            break;
                        // Plain image column. ImageLookup is called without a null check, relying
                        // on ValidateLookupItems having kept image columns only when the delegate
                        // was set.
                        case LookupItemType.Image:
                            if (String.IsNullOrEmpty(lookupItem.ImageLookUpId))
                            {
                                if (String.IsNullOrEmpty(lookupItem.ImageLookupName))
                                    image = new VMLookupImage { Image = ImageLookup(lookupItem.ImageLookUpId) };
                                else
                                    image = new VMLookupImage { Image = ImageLookup(sobj.GetValue(lookupItem.ImageLookupName)?.ToString()) };
                            }
                            else
                                image = new VMLookupImage { Image = ImageLookup(lookupItem.ImageLookUpId) };
                            newLineItem.Fields.Add(image);
                            break;
                    }
                }
                // Only the first cell of each row is flagged IsFirstItem.
                var first = newLineItem.Fields.FirstOrDefault();
                if (first != null)
                    first.IsFirstItem = true;
                _rawItems.Add(newLineItem);
            }
        }

        private bool _fromOptimizedSource;

        /// <summary>
        /// Setting this, to either value, clears SearchText, which re-runs the filter and shows
        /// every raw item again.
        /// </summary>
        public bool ClearClicked
        {
            get { return _clearClicked; }
            set
            {
                _clearClicked = value;
                SearchText = String.Empty;
            }
        }

        private bool _clearClicked;

        private string _searchText;

        /// <summary>
        /// The setter raises NoResults as well, because its message depends on the search text. It
        /// then starts RunFilter without awaiting it, so the display list may update after the
        /// setter returns.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                RaisePropertyChanged("SearchText");
                RaisePropertyChanged("NoResults");
                RunFilter(_searchText);
            }
        }

        public string SearchTextField { get { return _searchTextField; } set { _searchTextField = value; } }

        public string IdField { get { return _idField; } set { _idField = value; } }

        public string FieldName { get { return _fldName; } }

        public SeltaVo.Model.SObject Parent { get { return _parent; } }

        public bool FromOptimizedSource { get { return _fromOptimizedSource; } set { _fromOptimizedSource = value; } }

        /// <summary>
        /// Target of the FilterItems command, which can't await; it starts the filter and returns.
        /// </summary>
        public void RunFilterSync(string filterString)
        {
            // Don't await this list. We want the populating of the filtered list to run async. The task will still run but not wait.
            RunFilter(filterString);
        }

        /// <summary>
        /// Rebuilds DisplayItems from RawItems under _asyncLock, so overlapping runs don't
        /// interleave their Clear and Add calls. An empty filter shows all raw items in their raw
        /// order without re-sorting.
        /// </summary>
        public async Task RunFilter(string filterString)
        {
            using (await _asyncLock.LockAsync())
            {
                if (string.IsNullOrEmpty(filterString))
                {
                    _displayItems.Clear();
                    foreach (var item in RawItems)
                        _displayItems.Add(item);
                }
                else
                {
                    List<VMLookupLineItem> items = new List<VMLookupLineItem>();

                    _fts = _fts ?? ServiceLocator.Current.GetInstance<IFullTextSearch>();
                    // For account__v, with advanced search enabled and the full-text index ready,
                    // a row matches when either id in a returned pair equals the row's id.
                    if (SObjectName == "account__v" && TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)
                    {
                        var matching = await _fts.FindMatchingAccountsAsync(filterString, true);

                        foreach (var item in RawItems)
                        {
                            if (matching.Any(x => x.Item1 == item.Id || x.Item2 == item.Id))
                            {
                                items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in RawItems)
                        {
                            // Fallback match: a case-insensitive substring test against the string
                            // form of any non-null cell value in the row.
                            bool found = item.Fields.Any(x => x.Value != null && x.Value.ToString().IndexOf(filterString, StringComparison.CurrentCultureIgnoreCase) >= 0);
                            if (found)
                                items.Add(item);
                        }
                    }

                    // Get Sorting in place if needed
                    string sortString = string.Empty;
                    bool sortIndicator = false;
                    // The current sort is the header whose SortIndicator has a value; if more than
                    // one has one, the last wins. Filtered results are re-sorted with it.
                    foreach (var header in _headerItems)
                    {
                        if (header.SortIndicator.HasValue)
                        {
                            sortString = header.Value.ToString();
                            sortIndicator = header.SortIndicator.Value;
                        }
                    }
                    if (!string.IsNullOrEmpty(sortString))
                    {
                        items = SortRoutine(items, sortString, sortIndicator);
                    }

                    _displayItems.Clear();
                    foreach (var item in items)
                    {
                        _displayItems.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the SortItems command, taking a header Value string. Clicking the same
        /// column again flips the direction, starting with ascending on the first click, while all
        /// other headers reset to unsorted. Then the current DisplayItems are re-ordered.
        /// </summary>
        protected virtual void Sort(object obj)
        {
            if (!(obj is string)) return;
            string header = (string)obj;
            VMLookupHeader hdr = null;
            foreach (var header2 in _headerItems)
            {
                if (header2.Value.ToString() == header)
                {
                    if (header2.SortIndicator != null)
                    {
                        header2.SortIndicator = !(bool)header2.SortIndicator;
                    }
                    else
                    {
                        header2.SortIndicator = true;
                    }
                    hdr = header2;
                }
                else
                    header2.SortIndicator = null;
            }

            var items = _displayItems.ToList();
            var sortedItems = SortRoutine(items, hdr.Value.ToString(), (bool)hdr.SortIndicator);
            _displayItems.Clear();
            foreach (var item in sortedItems)
            {
                _displayItems.Add(item);
            }
        }

        /// <summary>
        /// Finds the sort column by the index of the cell in the first raw row whose SortFieldName
        /// matches. This assumes every row has the same cell layout, and returns the list unchanged
        /// when the name is empty, there are no raw rows or no cell matches.
        /// </summary>
        protected virtual List<VMLookupLineItem> SortRoutine(List<VMLookupLineItem> items, string sortFieldName, bool asc)
        {
            if (string.IsNullOrEmpty(sortFieldName))
                return items;
            if (_rawItems.Count == 0)
                return items;
            int idx = -1;
            for (int ii = 0; ii < _rawItems[0].Fields.Count; ii++)
            {
                if (_rawItems[0].Fields[ii].SortFieldName == sortFieldName)
                {
                    idx = ii;
                    break;
                }
            }
            if (idx < 0)
                return items;

            // Empty or null sort values always go last in either direction, because ordering by
            // false puts them after the rest; for example the values "B", "", "A" ascending become
            // "A", "B", "".
            if (!asc)
                return items.OrderBy(x => string.IsNullOrEmpty(x.Fields[idx].SortValue)).ThenByDescending(x => x.Fields[idx].SortValue).ToList();
            else
                return items.OrderBy(x => string.IsNullOrEmpty(x.Fields[idx].SortValue)).ThenBy(x => x.Fields[idx].SortValue).ToList();
        }

        /// <summary>
        /// When the lookup targets the same object type as the parent record, the parent's own id
        /// is excluded so a record can't be picked for itself. Single quotes are doubled, for
        /// example O'1 becomes id != 'O''1'.
        /// </summary>
        protected string AddPreventSelfReferencingPredicateIfNeeded(string predicate,
               SeltaVo.Model.SObject parentObject, string fieldName, string referencingTable)
        {
            if (fieldName.IsSomething() && referencingTable.IsSomething() &&
                parentObject?.SObjName == referencingTable)
            {
                return CombineSqlQueryPredicate.CombinePredicates(predicate, "id != '" + parentObject.id?.Replace("'", "''") + "'");
            }

            return predicate;
        }
        public override void Cleanup()
        {
            base.Cleanup();
            // Drops the image delegate so this view model no longer holds a reference to whatever
            // supplied it.
            ImageLookup = null;
        }
        public bool ShowClear
        {
            get
            {
                return _showClear;
            }
            set
            {
                if (_showClear != value)
                {
                    _showClear = value;
                    RaisePropertyChanged("ShowClear");
                }
            }
        }

        public Func<string, BitmapImage> ImageLookup { get; set; }

        public RelayCommand<string> FilterItems
        {
            get
            {
                return _filterItems;
            }
        }

        public RelayCommand<object> SortItems
        {
            get { return _sortItems; }
        }

        public ObservableCollection<VMLookupHeader> HeaderItems
        {
            get
            {
                return _headerItems;
            }
        }

        public List<VMLookupLineItem> FilteredItems
        {
            get
            {
                return _filteredItems;
            }
        }

        public List<VMLookupLineItem> RawItems
        {
            get
            {
                return _rawItems;
            }
        }

        public ObservableCollection<VMLookupLineItem> DisplayItems
        {
            get
            {
                return _displayItems;
            }
        }

        /// <summary>
        /// Assigning a non-null item, even the one already selected, copies its Name into
        /// SearchText, which re-filters the list down to rows matching that name.
        /// </summary>
        public VMLookupLineItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
                if (_selectedItem != null)
                    SearchText = _selectedItem.Name;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Changing the object name also sets Title to the object's plural label when metadata
        /// describes it, and otherwise leaves Title as it was.
        /// </summary>
        public string SObjectName
        {
            get
            {
                return _SobjectName;
            }
            set
            {
                if (_SobjectName != value)
                {
                    _SobjectName = value;
                    var descrObj = _metadataProvider.GetDescribeObjectResult(_SobjectName);
                    if (descrObj != null)
                        Title = descrObj.LabelPlural;
                    RaisePropertyChanged("SObjectName");
                }
            }
        }

        public string SearchLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH,
                                   MessageCatalogConstants.MSG_CAT_COMMON, "Search");
            }
        }

        /// <summary>
        /// With no search text this is the generic "no records" message; otherwise the search text
        /// is inserted into the "no results" message.
        /// </summary>
        public string NoResults
        {
            get
            {
                if (String.IsNullOrEmpty(SearchText))
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_RECORDS,
                                   MessageCatalogConstants.MSG_CAT_TABLET, "No records to display");
                else
                    return string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_SEARCH_RESULTS,
                                   MessageCatalogConstants.MSG_CAT_COMMON, "No results for \"{0}\""), SearchText);
            }
        }

        public string CancelLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                                   MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public string ClearLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLEAR,
                                   MessageCatalogConstants.MSG_CAT_COMMON, "Clear");
            }
        }

        /// <summary>
        /// Metadata cache keyed by field name, or by "Object_Field" for referenced fields. It is
        /// filled by ValidateLookupItems and read by the header and row builders.
        /// </summary>
        private Dictionary<string, Field> _fldList = new Dictionary<string, Field>();
        protected string CriteriaFilterPredicate = string.Empty;
        private SeltaVo.Model.SObject _parent;
        private string _fldName;
        private List<string> _extraFieldNames = new List<string>();
        private string _searchTextField = "Name";
        private string _idField = "id";
        /// <summary>
        /// Serializes RunFilter calls that arrive from SearchText changes and the FilterItems
        /// command.
        /// </summary>
        private AsyncLock _asyncLock = new AsyncLock();
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly string _controllingFieldPredicate;
        private bool _showClear = true;
        private IFullTextSearch _fts;
        private RelayCommand<string> _filterItems;
        private RelayCommand<object> _sortItems;
        private ObservableCollection<VMLookupHeader> _headerItems = new ObservableCollection<VMLookupHeader>();
        private List<VMLookupLineItem> _filteredItems = new List<VMLookupLineItem>();
        private List<VMLookupLineItem> _rawItems = new List<VMLookupLineItem>();
        private ObservableCollection<VMLookupLineItem> _displayItems = new ObservableCollection<VMLookupLineItem>();
        private VMLookupLineItem _selectedItem;
        private string _title;
        private string _SobjectName;
    }

    public class LookupItem
    {
        public LookupItemType LookupItemType { get; set; }
        /// <summary>
        /// This is FieldName Used by the main LookUp Object
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// Thisis the field used to look up the image (Context Setting Assessment called SortByType)
        /// </summary>
        public string ImageLookupName { get; set; }
        /// <summary>
        /// This is the Direct Image Lookup ID
        /// </summary>
        public string ImageLookUpId { get; set; }
        /// <summary>
        /// Used when Getting Information from an Id Reference 
        /// </summary>
        public string OtherSObjName { get; set; }
        /// <summary>
        /// Used when Getting Information from an Id Reference 
        /// </summary>
        public string RefFieldName { get; set; }

        public LookupItem()
        {
        }

        /// <summary>
        /// Every column is 325 wide unless set otherwise.
        /// </summary>
        private double _controlWidth = 325;

        public double ControlWidth
        {
            get
            {
                return _controlWidth;
            }
            set
            {
                _controlWidth = value;
            }
        }

        public string FieldLabelOverride { get; set; }

        /// <summary>
        /// Value that ties a header to its sort column. For id-reference columns it is
        /// "Object_Field", matching the cell SortFieldName set in BuildRawItems; otherwise it is
        /// the field name.
        /// </summary>
        public virtual string SortString
        {
            get
            {
                if (!string.IsNullOrEmpty(OtherSObjName) && !string.IsNullOrEmpty(RefFieldName))
                    return OtherSObjName + "_" + RefFieldName;
                else
                    return FieldName;
            }
        }

        public virtual string AlternateSortSource { get; set; }
    }


    public class PropertyLookupItem : LookupItem
    {
        public string PropertyName { get; set; }

        public PropertyLookupItem() : base() { }

        public string AlternativeFieldForLabel { get; set; }

        /// <summary>
        /// Property columns sort by their property name instead of FieldName.
        /// </summary>
        public override string SortString => PropertyName;
    }
}
