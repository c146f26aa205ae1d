/*
 * Builds the column set and default sorting for a related list of child records, then tells a data
 * service which fields and parent records to query for those columns.
 * InitializeRelatedlistFromMetadata reads a layout section, gets the list's columns and saved sort
 * columns from a related-list provider, and turns each column name into a field config. It does
 * this by following dotted relationship paths through object describe results. The resulting
 * PageFields, ObjectName and Name are shared state: InitDataService and the sort setup both read
 * them. So initialization must run first, or those calls see no columns and GetSortColumn returns
 * null. The child-page subclass takes its columns from the child object's page layout instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata
{
    [System.Diagnostics.DebuggerDisplay("DescribeRelatedListConfig - {Name}")]

    public class DescribeRelatedListConfig : DescribeSectionConfigBase
    {
        #region data members

        /// <summary>
        /// Resolved once per instance through the service locator; it gives the describe result for
        /// ObjectName and for each object reached through a relationship hop.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Sort used on the full related-list page; set by InitDefaultSortColumn and handed out
        /// only as copies by GetSortColumn.
        /// </summary>
        protected RelatedlistSortCmdParam _fullListSortColumn;
        /// <summary>
        /// Sort used on the short in-page list; it can only be the saved sort column if that column
        /// is among the first four visible columns, otherwise it is the first column.
        /// </summary>
        protected RelatedlistSortCmdParam _simpleListSortColumn;

        #endregion

        #region public properties

        /// <summary>
        /// Object name for the child object
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Name of the relationship with the account object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Title of the relatedlist
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Number of columns in the data template
        /// </summary>
        public int ColumnCount { get; set; }

        /// <summary>
        /// DataTemplate for the fields on the relatedlist
        /// </summary>
        public Microsoft.UI.Xaml.DataTemplate DataTemplate { get; set; }

        /// <summary>
        /// DataTemplate for the fields on the full related list page
        /// </summary>
        public Microsoft.UI.Xaml.DataTemplate FullViewDataTemplate { get; set; }

        /// <summary>
        /// Describe section associated with the related list
        /// </summary>
        public global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutRelatedObjectSection DescrSection { get; protected set; }
        /// <summary>
        /// Visible columns in display order. ColumnCount is set from its count after
        /// initialization, and Clone gives each copy its own list holding the same field configs.
        /// </summary>
        protected internal List<DescribeFieldConfig> PageFields { get; protected set; } = new List<DescribeFieldConfig>();

        #endregion

        #region constructors and initialization

        /// <summary>
        ///  default ctor - required for serialization
        /// </summary>
        public DescribeRelatedListConfig()
        {
        }
        public DescribeRelatedListConfig(DescribePageConfigBase page) :
            base(page)
        {
        }


        /// <summary>
        /// The three identity properties are assigned before the null check, so a null section
        /// resets them to null rather than keeping old values. PageFields is appended to and never
        /// cleared, so a second call adds the same columns again.
        /// </summary>
        public virtual void InitializeRelatedlistFromMetadata(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutRelatedObjectSection section)
        {
            DescrSection = section;

            ObjectName = section?.RelatedObject;
            Name = section?.Relationship;
            Title = section?.Title;

            // With no section, the columns stay empty and no sort column is set.
            if (section == null)
                return;

            var objPageFldService = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IRelatedListMetadataProvider>();
            var relatedListData = objPageFldService.GetRelatedListData(DescrSection);
            // Without related-list data, ColumnCount keeps its previous value and both sort
            // columns remain unset.
            if (relatedListData == null)
                return;

            BuildPageFields(relatedListData);

            ColumnCount = PageFields.Count;

            // This runs after BuildPageFields because the fallback sort column is the first
            // visible column.
            InitDefaultSortColumn(relatedListData);
        }

        /// <summary>
        /// Keeps the provider's column order. Names that cannot be resolved
        /// (CreateDescribeFieldConfig returns null) are skipped, and so are fields that ToHide
        /// rejects.
        /// </summary>
        protected virtual void BuildPageFields(TortenexRelatedListData relatedListData)

        {
            foreach (var fld in relatedListData.Fields)
            {
                var dsField = CreateDescribeFieldConfig(fld.Name, fld.Label);
                if (dsField == null)
                    continue;

                if (ToHide(dsField) == false)
                    PageFields.Add(dsField);
            }
        }

        /// <summary>
        /// Builds the fallback sort from the first visible column. If there are no saved sort
        /// columns, or the data is null as in the subclass's object-name overload, both lists sort
        /// by that column. Otherwise the full list takes the first saved sort column with its
        /// direction and header label. Example: columns A,B,C,D,E with saved sort on E gives full
        /// list E and simple list A; a saved sort on C gives C for both.
        /// </summary>
        protected virtual void InitDefaultSortColumn(TortenexRelatedListData relatedListData)
        {
            var firstField = PageFields.FirstOrDefault();
            // No visible columns means no sort columns, and GetSortColumn will return null for
            // both lists.
            if (firstField == null)
                return;

            RelatedlistSortCmdParam cmdParam;
            // A dotted bind property marks a value reached through a relationship, so the path is
            // passed along as the reference field name.
            if (firstField.BindProperty?.Contains(".") == true)
                cmdParam = new RelatedlistSortCmdParam(firstField.DefnField.Name, ObjectName, Name, firstField.BindProperty);
            else
                cmdParam = new RelatedlistSortCmdParam(firstField.DefnField.Name, ObjectName, Name);

            if (relatedListData == null || relatedListData.SortedColumns.Any() == false)
            {
                _simpleListSortColumn = _fullListSortColumn = cmdParam;
            }
            else
            {
                var firstSortColumn = relatedListData.SortedColumns.First();
                // A temporary field config, used only to get the bind property and header label
                // for the sort field; it is never added to PageFields.
                var field = new DescribeFieldConfig(firstSortColumn.Field, this, ParentPage.ViewMode, firstSortColumn.ColumnFieldLabel, firstSortColumn.Field.Name);
                var describeField1 = field.DefnField;
                var hasRefField = !string.IsNullOrEmpty(field.BindProperty) && field.BindProperty.Contains(".");
                _fullListSortColumn = hasRefField ? new RelatedlistSortCmdParam(describeField1.Name, ObjectName, Name, field.BindProperty)
                                                               : new RelatedlistSortCmdParam(describeField1.Name, ObjectName, Name);
                _fullListSortColumn.Ascending = firstSortColumn.Ascending;
                _fullListSortColumn.ColumnHeaderlabel = field.GetColumnHeaderLabel();

                // The scan covers only the first four columns and compares DefnField by reference,
                // so the match depends on both configs sharing the same field object.
                for (var fldIdx = 0; fldIdx < Math.Min(4, PageFields.Count); fldIdx++)
                {
                    if (PageFields[fldIdx].DefnField == describeField1)
                    {
                        // Both lists then share one instance. GetSortColumn returns copies, so
                        // callers cannot change either stored default.
                        _simpleListSortColumn = _fullListSortColumn;
                        break;
                    }
                }

                if (_simpleListSortColumn == null)
                    _simpleListSortColumn = cmdParam;
            }
        }

        #endregion

        /// <summary>
        /// Calculated fields and fields with no bind property never become columns; both the base
        /// and the child-page initializers apply this filter.
        /// </summary>
        protected virtual bool ToHide(DescribeFieldConfig field) => field.CtrlType == global::Metadata.ControlType.Calculated || field.BindProperty == null;

        #region field init

        /// <summary>
        /// Fills childDataSvc.SelectFields and attaches parent data services for the current
        /// columns. In the normal path each dotted bind property is walked hop by hop: each hop
        /// finds the field whose RelationshipOutboundName matches and moves to its ReferenceTo
        /// object, creating or reusing a parent service. The final segment is selected on the last
        /// service. Example: "rel__vr.name__v" adds rel__vr's lookup field to the child, attaches a
        /// service keyed "&lt;key&gt;.rel__vr" and selects name__v there. Plain fields are selected
        /// on the child directly.
        /// </summary>
        internal virtual void InitDataService(IDataService childDataSvc, bool isSpecial = false)
        {
            // prepare the outer data service
            childDataSvc.ObjectName = ObjectName;
            // A fresh service can have no set; UnionWith then keeps earlier selections and ignores
            // duplicates.
            if (childDataSvc.SelectFields == null)
                childDataSvc.SelectFields = new HashSet<string>();
            // These base fields are requested on every call, whatever the columns and mode.
            childDataSvc.SelectFields.UnionWith(new HashSet<string> { "id", "name__v", "local_currency__sys", "lock__v", "signature_date__v" });
            var associatedStatusField = SObject.GetAssociatedStatusName(childDataSvc.ObjectName, false);
            if (!string.IsNullOrEmpty(associatedStatusField))
                childDataSvc.SelectFields.Add(associatedStatusField);

            // account to child_account__v
            if (ObjectName == "child_account__v")
            {
                childDataSvc.SelectFields.Add("parent_account__v");
            }

            if (isSpecial == false)
            {
                foreach (var field1 in PageFields)
                {
                    var field = field1.DefnField;

                    //
                    // not all of the requested fields are on the outer sObject
                    // so we have to configure the inner data services
                    //
                    if (!string.IsNullOrEmpty(field1.BindProperty) && field1.BindProperty.Contains("."))
                    {
                        // A missing describe for the list's object returns from the whole method,
                        // so later columns add nothing.
                        var describeObjRslt = _metadataProvider.GetDescribeObjectResult(ObjectName);
                        if (describeObjRslt == null)
                            return;

                        // Empty segments are dropped, so "a..b" splits to two parts; the length
                        // check leaves the dot-only case unhandled.
                        var fieldParts = field1.BindProperty.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                        if (fieldParts != null && fieldParts.Length > 1)
                        {
                            IDataService previousSvc = childDataSvc;

                            IDataService curSvc = null;
                            for (var i = 0; i < fieldParts.Length; i++)
                            {
                                // The last segment is a field on the last resolved object. If no
                                // hop resolved, curSvc is null and the field is not selected
                                // anywhere.
                                if (i == fieldParts.Length - 1)
                                {
                                    if (curSvc != null)
                                    {
                                        var fnames = new HashSet<string> { fieldParts[i] };
                                        if (SeltaVo.Metadata.ConstantsAPI.AdditionalSelectFieldsByObjectName.TryGetValue(curSvc.ObjectName, out var additionalSelectFieldsForCurSvc))
                                            fnames.UnionWith(additionalSelectFieldsForCurSvc);

                                        curSvc.SelectFields.UnionWith(fnames);
                                    }
                                }
                                else
                                {
                                    var relationShipName = fieldParts[i];
                                    // Unwraps the bracketed form: "References[abc]" has length 15,
                                    // so Substring(11, 3) yields "abc".
                                    if (relationShipName.StartsWith("References["))
                                        relationShipName = relationShipName.Substring("References[".Length, relationShipName.Length - 1 - "References[".Length);

                                    // describeObjRslt advances with each resolved hop, so hop i is
                                    // looked up on the object reached at hop i-1. An unresolved
                                    // hop leaves both the object and previousSvc unchanged.
                                    var relField = describeObjRslt.Fields.FirstOrDefault(x => x.RelationshipOutboundName == relationShipName);
                                    if (relField != null && !string.IsNullOrEmpty(relField.ReferenceTo))
                                    {
                                        string sobjName = null;
                                        if ("ownerid__v" == relField.Name && string.Equals(relField.ReferenceTo, "user__sys"))
                                        {
                                            sobjName = "user__sys";
                                        }
                                        else
                                            sobjName = relField.ReferenceTo;

                                        // A missing describe for the target object stops this
                                        // column's path, so its final field is not selected.
                                        describeObjRslt = _metadataProvider.GetDescribeObjectResult(sobjName);
                                        if (describeObjRslt == null)
                                            // should never happen
                                            break;

                                        // previousSvc becomes the new or reused parent, so the
                                        // next hop hangs off it and builds a chain of services.
                                        AddParentService(previousSvc, relationShipName, sobjName, relField.Name, out curSvc);
                                        previousSvc = curSvc;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // field is on the outer sObject - query it
                        childDataSvc.SelectFields.Add(field.Name);
                    }
                }
            }
            else // isSpecial
            {
                // The special mode resolves only one level. Each column's own field is selected on
                // the outer service, and each lookup column gets an inner service keyed "<outer
                // key>.<relationship>" whose select set is replaced, not merged.
                foreach (var field1 in PageFields)
                {
                    var outerField = field1.DefnField;
                    childDataSvc.SelectFields.Add(outerField.Name);
                    if (!string.IsNullOrEmpty(outerField.RelationshipOutboundName) && !string.IsNullOrEmpty(outerField.ReferenceTo))
                    {
                        var key = $"{childDataSvc.Key}.{outerField.RelationshipOutboundName}";
                        var innerSvc = DataServiceFactory.GetInstance(key);
                        innerSvc.Key = key;
                        // The inner object comes from the field config's own reference resolution,
                        // not from ReferenceTo directly.
                        innerSvc.ObjectName = field1.GetFieldCorrectReferenceTo();
                        innerSvc.SelectFields = new HashSet<string>() { "id", "name__v", "CaseNumber", "Alias" };
                        if (innerSvc.ObjectName == "user__sys")
                        {
                            innerSvc.SelectFields.Add("last_name__sys");
                            innerSvc.SelectFields.Add("first_name__sys");
                        }

                        // certain objects require more fields in the parent
                        if (ObjectName == "order_line__v" || ObjectName == "inventory_monitoring_line__v")
                        {
                            innerSvc.SelectFields.Add("sort_code__v");
                        }
                        else if (innerSvc.ObjectName == "product__v")
                        {
                            innerSvc.SelectFields.UnionWith(RepoContractProducts.QRY_FIELDS_PRODUCT);
                        }

                        childDataSvc.AddParent(outerField.RelationshipOutboundName, innerSvc);
                    }

                }
            }
        }

        /// <summary>
        /// Looks up an existing parent by relationship name so that several columns through the
        /// same relationship share one service and merge their fields. Otherwise it creates a
        /// service keyed "&lt;child key&gt;.&lt;relationship&gt;", seeds it with the base fields
        /// plus per-object extras and attaches it. The parent is returned through the out parameter
        /// in both cases.
        /// </summary>
        private void AddParentService(IDataService dataSvc, string relationShipName, string sobjName, string fieldName, out IDataService parent)
        {
            parent = dataSvc.GetParent(relationShipName);
            if (parent == null)
            {
                // this is the first time we've seen this relationship
                // create a new data svc connected to the previous one
                var key = $"{dataSvc.Key}.{relationShipName}";
                parent = DataServiceFactory.GetInstance(key);
                parent.Key = key;
                parent.ObjectName = sobjName;
                if ("user__sys" == sobjName)
                {
                    parent.SelectFields = new HashSet<string>() { "id", "name__v", "CaseNumber", "Alias", "last_name__sys", "first_name__sys" };

                }
                else
                {
                    parent.SelectFields = new HashSet<string>() { "id", "name__v", "CaseNumber", "Alias" };
                }


                // certain objects require more fields in the parent
                if ("order_line__v" == sobjName || "inventory_monitoring_line__v" == sobjName)
                {
                    parent.SelectFields.Add("sort_code__v");
                }
                else if ("product__v" == sobjName)
                {
                    parent.SelectFields.UnionWith(RepoContractProducts.QRY_FIELDS_PRODUCT);
                }

                // The lookup field itself must be selected on the child so the parent records can
                // be joined.
                dataSvc.SelectFields.UnionWith(new HashSet<string> { fieldName });
                dataSvc.AddParent(relationShipName, parent);
            }
            else
            {
                // When the parent already exists, fieldName is still kept on dataSvc's select
                // list so the lookup field stays requested on the child.
                dataSvc.SelectFields.UnionWith(new HashSet<string> { fieldName });
            }

        }

        /// <summary>
        /// Returns null when the name is null, when the list object has no describe result, or when
        /// the final field is not found. For a dotted name the label is columnLabel, or else the
        /// field's label. For a plain name columnLabel is ignored and the constructor's defaults
        /// apply.
        /// </summary>
        internal virtual DescribeFieldConfig CreateDescribeFieldConfig(string columnName, string columnLabel = null)
        {
            if (columnName == null)
                return null;

            var describeObj = _metadataProvider.GetDescribeObjectResult(ObjectName);
            if (describeObj == null)
                return null;

            var toInspect = columnName;
            if (toInspect.StartsWith("toLabel("))
            {
                // Unwraps a label-function column: "toLabel(x)" has length 10, so Substring(8, 1)
                // yields "x".
                toInspect = columnName.Substring("toLabel(".Length, columnName.Length - 1 - "toLabel(".Length);
            }

            // some field names can refer to relations, split them
            if (toInspect.Contains("."))
            {
                var fieldparts = toInspect.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                if (fieldparts != null && fieldparts.Length > 1)
                {
                    global::Metadata.SeltaVo.Metadata.VaultObject.Field fld = null;
                    string astrObjectName = null;

                    for (var i = 0; i < fieldparts.Length; i++)
                    {
                        if (i == fieldparts.Length - 1)
                        {
                            string fieldName = string.Empty;
                            if (fieldparts[i] == "NameOrAlias")
                            {
                                fieldName = "Alias";
                                // Replace rewrites every "NameOrAlias" in the path, so the bind
                                // name matches the Alias field that is actually looked up.
                                toInspect = toInspect.Replace("NameOrAlias", "Alias");
                            }
                            else
                            {
                                fieldName = fieldparts[i];
                            }

                            // The search runs on the last object reached; an unresolved middle hop
                            // leaves it on the earlier object.
                            var lastField = describeObj.Fields.FirstOrDefault(x => x.Name == fieldName);
                            if (lastField != null)
                            {
                                var bindName = toInspect;
                                var label = columnLabel ?? lastField.Label;
                                // The bind name keeps the whole dotted path; InitDataService later
                                // splits it again to build the parent services.
                                return new DescribeFieldConfig(lastField, this, ParentPage.ViewMode, label, bindName);
                            }
                        }
                        else
                        {
                            fld = describeObj.Fields.FirstOrDefault(x => x.RelationshipOutboundName == fieldparts[i]);
                            if (fld != null && !string.IsNullOrEmpty(fld.ReferenceTo))
                            {
                                if ("ownerid__v" == fld.Name && string.Equals(fld.ReferenceTo, "user__sys"))
                                {
                                    astrObjectName = "user__sys";
                                }
                                else
                                    astrObjectName = fld.ReferenceTo;

                                // A missing describe for a referenced object makes the whole
                                // column unresolvable.
                                describeObj = _metadataProvider.GetDescribeObjectResult(astrObjectName);
                                if (describeObj == null)
                                    return null;
                            }
                        }
                        
                    }
                }
            }
            else
            {
                // field is on the child object - look it up and create it
                var lastField = describeObj.Fields.FirstOrDefault(x => x.Name == toInspect);
                if (lastField != null)
                    return new DescribeFieldConfig(lastField, this, ParentPage.ViewMode);
            }

            return null;
        }


        #endregion

        #region utility methods

        /// <summary>
        /// Shallow copy. The clone gets its own PageFields list, so adding or removing columns
        /// leaves the original alone. The field configs, sort parameters, section and templates
        /// stay shared.
        /// </summary>
        public virtual DescribeRelatedListConfig Clone()
        {
            if (!(MemberwiseClone() is DescribeRelatedListConfig newConfig))
                return null;

            newConfig.PageFields = new List<DescribeFieldConfig>();

            foreach (var fld in PageFields)
                newConfig.PageFields.Add(fld);

            return newConfig;
        }

        #endregion
        /// <summary>
        /// Returns a new parameter built from the stored one, so a caller can change Ascending or
        /// the label without changing the defaults. Returns null before initialization or when
        /// there were no columns.
        /// </summary>
        public virtual RelatedlistSortCmdParam GetSortColumn(bool fullList)
        {
            RelatedlistSortCmdParam sortColumn = null;
            if (fullList)
            {
                if (_fullListSortColumn != null)
                {
                    sortColumn = new RelatedlistSortCmdParam(_fullListSortColumn.SortFieldName, _fullListSortColumn.SObjectName,
                                                             _fullListSortColumn.RLName, _fullListSortColumn.RefFieldName);
                    sortColumn.Ascending = _fullListSortColumn.Ascending;
                    sortColumn.ColumnHeaderlabel = _fullListSortColumn.ColumnHeaderlabel;
                }

            }
            else if (_simpleListSortColumn != null)
            {
                sortColumn = new RelatedlistSortCmdParam(_simpleListSortColumn.SortFieldName, _simpleListSortColumn.SObjectName,
                                                         _simpleListSortColumn.RLName, _simpleListSortColumn.RefFieldName);
                sortColumn.Ascending = _simpleListSortColumn.Ascending;
                sortColumn.ColumnHeaderlabel = _simpleListSortColumn.ColumnHeaderlabel;
            }
            return sortColumn;
        }
    }

    /// <summary>
    /// Builds the columns from the child object's page layout for ChildRecordType rather than from
    /// the provider's column list. Related-list data is still used, but only for the saved sort.
    /// </summary>
    class DescribeRelatedListConfigByChildPage : DescribeRelatedListConfig
    {
        /// <summary>
        /// A separate private field in this class, typed as the related-list provider; the base
        /// class keeps its own describe provider.
        /// </summary>
        private readonly SeltaVo.Service.IRelatedListMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IRelatedListMetadataProvider>();
        #region constructors & init

        public DescribeRelatedListConfigByChildPage()
        {
        }
        public DescribeRelatedListConfigByChildPage(DescribePageConfigBase page, string childRecordType) : base(page)
        {
            ChildRecordType = childRecordType;
        }
        internal string ChildRecordType
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Objects whose non-custom fields may also appear as columns; for any other object only
        /// custom fields are shown.
        /// </summary>
        private static List<string> objectsToShowSystem = new List<string> { "sample_inventory__v", "sample_inventory_item__v" };

        public DescribePageConfigBase DescribePage { get; protected set; }

        /// <summary>
        /// Same null handling as the base method. Then it walks every field of every layout
        /// section, keeping custom fields, or all fields when the related-list object is listed
        /// above. Lookups pointing at the parent page's object are skipped, and ToHide is applied.
        /// Each kept column is a new config owned by this list.
        /// </summary>
        public override void InitializeRelatedlistFromMetadata(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutRelatedObjectSection relatedObjectSection)
        {
            DescrSection = relatedObjectSection;

            ObjectName = relatedObjectSection?.RelatedObject;
            Name = relatedObjectSection?.Relationship;
            Title = relatedObjectSection?.Title;


            if (DescrSection == null)
                return;

            var relatedListData = _metadataProvider.GetRelatedListData(DescrSection);
            if (relatedListData == null)
                return;

            if (string.IsNullOrEmpty(ObjectName))
                return;

            DescribePage = DescribePageBuilder.CreatePageConfig(ObjectName, ChildRecordType, ParentPage.ViewMode, "", null);
            if (DescribePage == null)
                return;

            foreach (DescribeSectionConfig section in DescribePage.VSections)
            {
                foreach (DescribeFieldConfig dsField in section.PageFields.OfType<DescribeFieldConfig>())
                {
                    if (dsField.DefnField.IsCustom == false)
                    {
                        // The list check uses the object name from the related-list data, while
                        // the object-name overload checks ObjectName.
                        if (!objectsToShowSystem.Contains(relatedListData.ObjectName ?? string.Empty))
                            continue;
                    }

                    if (!string.IsNullOrEmpty(dsField.DefnField.ReferenceTo)
                        && string.Equals(dsField.DefnField.ReferenceTo, ParentPage.ObjectName))
                        continue;

                    if (!ToHide(dsField))
                        PageFields.Add(new DescribeFieldConfig(dsField.DefnField, this, ParentPage.ViewMode));
                }
            }

            ColumnCount = PageFields.Count;

            InitDefaultSortColumn(relatedListData);
        }
        
        /// <summary>
        /// Builds columns from the object's layout alone, with no section or related-list data.
        /// Name and Title are left unchanged, lookups back to a parent are not filtered, and with
        /// null data both sorts fall back to the first column.
        /// </summary>
        public virtual void InitializeRelatedlistFromMetadata(string sObjectName)
        {
            ObjectName = sObjectName;

            DescribePage = DescribePageBuilder.CreatePageConfig(sObjectName, ChildRecordType, true, "", null);
            if (DescribePage == null)
                return;

            foreach (DescribeSectionConfig section in DescribePage.VSections)
            {
                foreach (DescribeFieldConfig dsField in section.PageFields.OfType<DescribeFieldConfig>())
                {
                    //
                    // show the sections we whitelist from the layout
                    //
                    if (dsField.DefnField.IsCustom || objectsToShowSystem.Contains(ObjectName))
                    {
                        if (!ToHide(dsField))
                            PageFields.Add(new DescribeFieldConfig(dsField.DefnField, this, true));
                    }
                }
            }

            ColumnCount = PageFields.Count;

            InitDefaultSortColumn(null);
        }
    }
}
