using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Settings;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;

namespace SeltaVo.ViewModel;

/// <summary>
/// One sidebar filter: table, field, operator and compared value, plus picklist and MCCP state
/// derived from metadata.
/// </summary>
[DebuggerDisplay("SidebarFilterItem: {TableName} - {PropertyName} - {Oper} - {ComparedValue}")]
public class SidebarFilterItem : TortenexObservableObject
{
    private readonly static IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    //  Pointer char in "Account→Name" was changed from "." to "→" to avoid conflicting
    //  with Save As Field Name "." in Engage APP
    private const string POINTER_SYMBOL = "\u2192";

    private bool _isEnabled = true;

    public string TableName
    {
        get;
        private set;
    }


    public string PropertyName
    {
        get;
        private set;
    }

    public FieldType CtrlType
    {
        get;
        private set;
    }


    /// <summary>
    /// Holds the display form of the value: Yes/No for checkboxes and labels for picklists, not
    /// stored values.
    /// </summary>
    public string ComparedValue
    {
        get;
        private set;
    }

    public string Oper
    {
        get;
        private set;
    }

    public bool IsMccpItem
    {
        get; set;
    } = false;


    /// <summary>
    /// Position in the field's active picklist, or -1 when the value did not come from a picklist.
    /// </summary>
    public int PickListSelectedIndex
    {
        get; set;
    }

    public List<PicklistEntry> PickList
    {
        get;
        private set;
    }

    public MySchedule.SchedulerSidebar.MccpConfiguration MCCP
    {
        get; private set;
    } = new MySchedule.SchedulerSidebar.MccpConfiguration("", "", "");


    /// <summary>
    /// The field that is shown on the UI as the header name of this filter.
    /// If the label is empty, the display label will be in the form of
    /// Business Object Label → Field Label
    /// For example, Account → Name
    /// </summary>
    public String FilterItemLabel
    {
        get; private set;
    }

    private string _groupAndDisplayLabel = string.Empty;
    public String GroupAndDisplayLabel
    {
        get
        {
            return _groupAndDisplayLabel;
        }
        set
        {
            SetProperty(ref _groupAndDisplayLabel, value);
        }
    }

    public String DisplayLabel
    {
        get
        {
            string tableLabel = SidebarFilterConstants.GetLocalizedTableName(TableName);
            return $"{tableLabel} {POINTER_SYMBOL} {PropertyNameLabel}";
        }
    }

    public string TableAndProperty
    {
        get { return $"{TableName}{POINTER_SYMBOL}{PropertyName}"; }
    }

    public string TablePropertyOperData
    {
        get
        {
            // Empty for incomplete items; ParseFilterCriteria uses this text to drop duplicates.
            if (AreValidParams)
            {
                return Oper + " " + ComparedValue;
            }
            return string.Empty;
        }
    }

    public string ToXml
    {
        get
        {
            // Incomplete items produce no element so they never reach the saved XML.
            if (!AreValidParams)
            {
                return (string.Empty);
            }

            // Values are inserted as they are, without escaping.
            string xmlChild =
                string.Format(
                    "<table>{0}</table><property>{1}</property><operator>{2}</operator><data>{3}</data>",
                    [TableName, PropertyName, Oper, ComparedValue]);
            return (string.Format("<item>{0}</item>", xmlChild));
        }
    }


    /// <summary>
    /// Shows the display label on the header of the filter.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return DisplayLabel;
    }

    /// <summary>
    /// Determines whether or not the object sobj complying
    /// with this sidebar filter item
    /// </summary>
    /// <param name="sobj"></param>
    /// <returns>If sobj matches filter item data</returns>
    public bool Filter(SObject sobj)
    {
        // A null record never matches.
        if (sobj == null)
        {
            return false;
        }

        SidebarFilterBaseType sidebarFilterType = SidebarFilterConstants.GetSidebarFilterType(CtrlType, TableName, PropertyName);
        if (sidebarFilterType == null)
        {
            //  unsupported properties are treated as an unfiltered result
            //  proceed to the next property
            return true;
        }

        return sidebarFilterType.CompareSObjProperty(
            sobj,
            this.ComparedValue,
            this.Oper,
            this);
    }

    public bool HasValidMccpTableName
    {
        get
        {
            return SidebarFilterConstants.IsValidMccpTableName(TableName);
        }
    }

    public bool AreValidParams
    {
        get
        {
            // A value of only spaces counts as missing, and the MCCP flag must agree with whether
            // MCCP data exists.
            return !(string.IsNullOrEmpty(TableName) ||
                        string.IsNullOrEmpty(PropertyName) ||
                        string.IsNullOrEmpty(Oper) ||
                        CtrlType == FieldType.Unknown ||
                        string.IsNullOrWhiteSpace(ComparedValue) ||
                        IsMccpItem != MCCP.HasData);
        }
    }


    public bool IsGroupHeader
    {
        get; set;
    } = false;

    /// <summary>
    /// the label of the field shown on the UI. Since a dynamic filter will 
    /// check the field and add to the filter.
    /// </summary>
    public string PropertyNameLabel
    {
        get; private set;
    } = string.Empty;


    public bool IsEnabled
    {
        get
        {
            return _isEnabled;
        }
        set
        {
            SetProperty(ref _isEnabled, value);
        }
    }

    /// <summary>
    /// Initialize SidebarFilterItem from a XML element in the Filter string from Darwin server
    /// For cases saving a bookmark in BDFW_ObjectBookmark_v and other requests like getting a list of bookmarks
    /// Data format we follow:
    /// 
    /// BDFW_ObjectBookmark_v contains an xml in Filter (not existing anymore), one sidebar filter item will have following lines
    /// <filter>&lt;item&gt;
    /// &lt;table&gt;Account&lt;/table&gt;&lt;property&gt;Country&lt;/property&gt;&lt;operator&gt;=&lt;/operator&gt;&lt;data&gt;CN&lt;/data&gt;
    /// &lt;/item&gt;&lt;item&gt;&lt;table&gt;Account&lt;/table&gt;&lt;property&gt;Country&lt;/property&gt;&lt;operator&gt;=&lt;/operator&gt;&lt;data&gt;
    /// AD&lt;/data&gt;&lt;/item&gt;</filter>
    /// </summary>
    /// <param name="xml"></param>
    public SidebarFilterItem(string xml)
    {
        // An empty input leaves every property at its default, so the item fails AreValidParams.
        if (string.IsNullOrWhiteSpace(xml))
        {
            return;
        }

        string tableName = DataBetweenTag(xml, "table");
        string propertyName = DataBetweenTag(xml, "property");
        string comparedValue = DataBetweenTag(xml, "data");
        string oper = DataBetweenTag(xml, "operator");

        UpdateData(tableName, propertyName, comparedValue, oper);
    }

    /// <summary>
    /// Initialize the filter item from a filter item model on UI
    /// </summary>
    /// <param name="item"></param>
    public SidebarFilterItem(MySchedule.SchedulerSidebar.VMSchedulerConfigureDisplayItem item)
    {
        // UpdateData runs first because it resets the derived metadata fields; MCCP and the label
        // are then set on top.
        UpdateData(item.ObjectApiName, item.FieldApiName, "", "");
        MCCP.CopyFrom(item.MCCPConfiguration);
        FilterItemLabel = item.Label;

        IsMccpItem = MCCP.HasData;
    }

    /// <summary>
    /// Copy data from an existed filter item
    /// </summary>
    /// <param name="item"></param>
    public SidebarFilterItem(SidebarFilterItem item)
    {
        UpdateData(item, true);
    }


    public SidebarFilterItem(MySchedule.SchedulerSidebar.SerializableFilterItem item)
    {
        UpdateData(
            item.ObjectName,
            item.FieldName,
            item.FieldValue,
            item.OP_Convert(),
            picklistSelectedIndex: item.PickListSelectedIndex);

        MCCP.CopyFrom(item.MCCP);

        FilterItemLabel = "";
        IsMccpItem = MCCP.HasData;
    }

    public SidebarFilterItem(string tableName,
        string propertyName,
        string data,
        string oper,
        int picklistSelectedIndex = -1
        )
    {
        UpdateData(tableName, propertyName, data, oper, picklistSelectedIndex);
        // Runs after UpdateData so DisplayLabel can use the PropertyNameLabel read from metadata.
        FilterItemLabel = ToString();
    }

    public static SidebarFilterItem CreateHeaderItem(string tableName, string headerLabel)
    {
        return new SidebarFilterItem(tableName, "", "", "")
        {
            IsGroupHeader = true,
            PropertyNameLabel = headerLabel,
            GroupAndDisplayLabel = headerLabel
        };
    }

    public void UpdateData(SidebarFilterItem item, bool updateMccp = true)
    {
        // A null source clears this item instead of throwing.
        if (item == null)
        {
            item = new SidebarFilterItem("", "", "", "");
        }
        UpdateData(item.TableName, item.PropertyName, item.ComparedValue, item.Oper, item.PickListSelectedIndex);

        if (updateMccp)
        {
            MCCP.CopyFrom(item.MCCP);
        }

        FilterItemLabel = item.FilterItemLabel;
        PropertyNameLabel = item.PropertyNameLabel;
        // An item stays MCCP if the source was flagged MCCP, even when no MCCP data was copied.
        IsMccpItem = item.IsMccpItem || MCCP.HasData;
    }

    public void UpdateData(string tableName,
        string propertyName,
        string data,
        string oper,
        int picklistSelectedIndex = -1)
    {
        // UpdateData always re-reads metadata, so CtrlType, PropertyNameLabel and PickList follow
        // the new table and field.
        PickList = null;

        PickListSelectedIndex = picklistSelectedIndex;

        TableName = tableName;
        PropertyName = propertyName;
        // Null is stored as an empty string so the string checks below never see null.
        ComparedValue = (data == null) ? String.Empty : data;
        Oper = oper;

        GetDataFromField(PropertyName, TableName);
    }

    public void ClearData(bool clearMccp)
    {
        UpdateData("", "", "", "");

        if (clearMccp)
        {
            MCCP.Clear();
        }


        FilterItemLabel = string.Empty;
        PropertyNameLabel = string.Empty;
    }

    public SidebarFilterBaseType GetFilterType()
    {
        return SidebarFilterConstants.GetSidebarFilterType(CtrlType,
            TableName,
            PropertyName);
    }

    private void GetDataFromField(string property, string tableName)
    {
        // Reset first so that a missing field, or a type not in SupportedFieldTypes, leaves the
        // item as Unknown.
        CtrlType = FieldType.Unknown;
        PropertyNameLabel = "";

        PickList = [];
        {
            Field f = _metadataProvider.GetObjectField(property, tableName, true);
            if (f != null)
            {
                CtrlType = SidebarFilterConstants.SupportedFieldTypes.Contains(f.Type) ? f.Type : FieldType.Unknown;

                // Assumes ActivePicklistValues is non-null here, unlike the bookmark helpers,
                // which check it.
                if (f.ActivePicklistValues.Any())
                {
                    PickList = [];
                    PickList.AddRange(f.ActivePicklistValues);
                }

                PropertyNameLabel = f.Label;
            }
        }
    }


    /// <summary>
    /// Compared value should be formatted for back-end query
    /// So a text field's value, which was translated into text 0 and 1 in observable collection in terms of
    /// target account's boolean corresponding value,
    /// should be restored in case of string comparator (≀= and ≟)
    /// </summary>
    /// <returns>Raw value</returns>
    private string GetConvertComparedValue()
    {
        return GetComparedDataFromCtrlLabelForBookmark(TableName, PropertyName, ComparedValue, out _);
    }

    public SerializableFilterItem GetFilterItemToSerialize2()
    {
        return new SerializableFilterItem(this);
    }

    /// <summary>
    /// Builds one vault clause, e.g. table Account, field Name, operator "=" and value CN give
    /// "Account.Name=CN", with the operator converted and the value turned back into its stored
    /// form.
    /// </summary>
    public static string SerializeToVaultFormat(SidebarFilterItem f)
    {
        if (f == null)
        {
            return string.Empty;
        }

        //  Get vault operator from friendly operator
        string vaultOperator = SidebarFilterConstants.ConvertToBMOperator(f.Oper);

        //  Get vault format compared data from picture control
        //  Effect on Checkbox type - Yes will be converted to 1 and No to be 0
        //  Effect on picklist type - Text label will be converted to actual v_calls value
        //  Effect on Date and DateTime type - Zero indicates blank value
        string vaultComparedData = f.GetConvertComparedValue();

        return $"{f.TableName}.{f.PropertyName}{vaultOperator}{vaultComparedData}";
    }

    public static List<SidebarFilterItem> GetFilterItemsFromString(string savedFilterItems)
    {
        // Text beginning with "[" is read as JSON; anything else, including empty text, is read as
        // the ";;" format.
        if (!string.IsNullOrWhiteSpace(savedFilterItems) && savedFilterItems.StartsWith("["))
        {
            return DeserializeFromJson(savedFilterItems);
        }
        else
        {
            return ParseFilterCriteria(savedFilterItems);
        }
    }

    public static List<SidebarFilterItem> DeserializeFromJson(string jasonFilterItems)
    {
        List<SidebarFilterItem> sidebarFilters = [];

        List<SerializableFilterItem> serializableFilterItems = SidebarFilterSerialiation.FromWireJson(jasonFilterItems);

        if (serializableFilterItems != null)
        {
            foreach (var serializableFilterItem in serializableFilterItems)
            {
                // Items whose table or field is no longer in metadata are dropped.
                Field fieldInfo = _metadataProvider.GetObjectField(serializableFilterItem.FieldName, serializableFilterItem.ObjectName, true);
                if (fieldInfo != null)
                {
                    sidebarFilters.Add(serializableFilterItem.SidebarFilterItem);
                }
            }
        }

        return sidebarFilters;
    }


    /// <summary>
    /// The method parses information from BDFW_ObjectBookmark_v's Filter_DOC_Value column.
    /// The format looks like this:
    /// Account.Name>=value;;CALLS.Call_Start_Date_vod=>last_7_years;;CALLS.Status_vod=≟Saved
    /// </summary>
    /// <param name="filter_criteria__v"></param>
    /// <returns></returns>
    public static List<SidebarFilterItem> ParseFilterCriteria(string filter_criteria__v)
    {
        List<SidebarFilterItem> sidebarFilters = [];

        if (!string.IsNullOrEmpty(filter_criteria__v))
        {
            string expressionSplit = ";;";

            // Empty segments from doubled or trailing separators are skipped.
            string[] filters = filter_criteria__v.Split(new string[] { expressionSplit }, StringSplitOptions.RemoveEmptyEntries);
            if (filters != null && filters.Length > 0)
            {
                foreach (string filter in filters)
                {
                    // Splits on every known operator symbol; a clause must yield exactly two
                    // parts, so values containing an operator are dropped.
                    string[] propertyAndValue = filter.Split(SidebarFilterConstants.BMOperatorSymbolToFilterDisplayOperator.Keys.ToArray(), StringSplitOptions.None);

                    if (propertyAndValue != null && propertyAndValue.Length == 2)
                    {
                        //  e.g. Account.Name
                        string objNameAndProperty = propertyAndValue[0];

                        //  Limited to first dot, should exclude dot in region name
                        int indexOfDot = objNameAndProperty.IndexOf(".");

                        string bmOperator = SidebarFilterConstants.GetBMOperator(filter);
                        string displayOperator = SidebarFilterConstants.ConvertBMOperatorToDisplayOperator(bmOperator);

                        // Needs at least one character both before and after the first dot and a
                        // known operator; the field part may itself contain dots.
                        if (indexOfDot > 0 && indexOfDot < objNameAndProperty.Length - 1 && !string.IsNullOrEmpty(displayOperator))
                        {
                            string objName = objNameAndProperty.Substring(0, indexOfDot);
                            string property = objNameAndProperty.Substring(indexOfDot + 1);

                            if (_metadataProvider.DoesFieldExist(objName, property))
                            {
                                int pickListIndex = -1;
                                string comparedDataForFilter = GetComparedDataFromCtrlForBookmark(objName, property, propertyAndValue[1], out pickListIndex);

                                SidebarFilterItem item = new SidebarFilterItem(objName,
                                    property,
                                    comparedDataForFilter,
                                    //  Convert oper from back-end format to display format
                                    displayOperator,
                                    picklistSelectedIndex: pickListIndex);


                                // Duplicates are judged by table, field, operator and value.
                                if (!sidebarFilters.Any(x => x.EqualsTableAndProperty(item) && x.TablePropertyOperData == item.TablePropertyOperData))
                                {
                                    //  Filter controls only display for supported field types
                                    //  All base (CALLS, Account etc) objects are included if metadata from front end can be found
                                    sidebarFilters.Add(item);

                                }
                            }
                        }
                    }
                }
            }
        }


        return sidebarFilters;
    }

    /// <param name="tableName"></param>
    /// <param name="propertyName"></param>
    /// <param name="value"></param>
    /// <returns>Pick List Index in v_calls metadata. Shall be -1 when it's not a picklist field</returns>
    private static string GetComparedDataFromCtrlForBookmark(string tableName, string propertyName, string value, out int pickListIndex)
    {

        pickListIndex = -1;
        List<PicklistEntry> pickList = [];
        FieldType ctrlType = FieldType.Unknown;
        Field f = _metadataProvider.GetObjectField(propertyName, tableName, true);
        if (f != null)
        {
            ctrlType = SidebarFilterConstants.SupportedFieldTypes.Contains(f.Type) ? f.Type : FieldType.Unknown;

            if (f.ActivePicklistValues != null && f.ActivePicklistValues.Any())
            {
                pickList.AddRange(f.ActivePicklistValues);
            }
        }

        SidebarFilterBaseType sidebarFilterType = SidebarFilterConstants.GetSidebarFilterType(ctrlType, tableName, propertyName);

        List<string> pickListValueLabels = [];

        string result = string.Empty;
        if (sidebarFilterType is SidebarCheckBoxType)
        {
            string yesLabel = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_YES,
                "Common",
                "Yes");

            string noLabel = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_NO,
                "Common",
                "No");

            List<string> pickListOnlyForCheckpoint = [];

            pickListOnlyForCheckpoint.Add(yesLabel);
            pickListOnlyForCheckpoint.Add(noLabel);

            // Any stored value other than "0", including empty, reads as Yes.
            result = value != "0" ? yesLabel : noLabel;
        }
        else if (sidebarFilterType is SidebarDateOnlyType || sidebarFilterType is SidebarDateTimeType)
        {
            result = value;
        }
        else if (sidebarFilterType is SidebarPickListType || sidebarFilterType is SidebarPickListMultiSelectionsType)
        {

            // A stored value missing from the active picklist gives index -1 and an empty result.
            pickListIndex = pickList.FindIndex(x => x.Name == value);
            if (pickListIndex >= 0)
            {
                result = pickList[pickListIndex].Label;
            }
        }
        else
        {
            result = value;
        }

        return result;
    }


    /// <param name="tableName"></param>
    /// <param name="propertyName"></param>
    /// <param name="label"></param>
    /// <returns>Pick List Index in v_calls metadata. Shall be -1 when it's not a picklist field</returns>
    private static string GetComparedDataFromCtrlLabelForBookmark(string tableName, string propertyName, string label, out int pickListIndex)
    {
        pickListIndex = -1;
        List<PicklistEntry> pickList = [];
        FieldType ctrlType = FieldType.Unknown;
        Field f = _metadataProvider.GetObjectField(propertyName, tableName, true);
        if (f != null)
        {
            ctrlType = SidebarFilterConstants.SupportedFieldTypes.Contains(f.Type) ? f.Type : FieldType.Unknown;

            if (f.ActivePicklistValues != null && f.ActivePicklistValues.Any())
            {
                pickList.AddRange(f.ActivePicklistValues.ToList());
            }
        }

        SidebarFilterBaseType sidebarFilterType = SidebarFilterConstants.GetSidebarFilterType(ctrlType, tableName, propertyName);

        List<string> pickListValueLabels = [];

        string result = string.Empty;
        if (sidebarFilterType is SidebarCheckBoxType)
        {
            string yesLabel = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_YES,
                "Common",
                "Yes");

            // Only the localized Yes label gives "1"; any other text, including an English "Yes"
            // under another language, gives "0".
            result = label == yesLabel ? "1" : "0";
        }
        else if (sidebarFilterType is SidebarDateOnlyType || sidebarFilterType is SidebarDateTimeType)
        {
            result = label;
        }
        else if (sidebarFilterType is SidebarPickListType || sidebarFilterType is SidebarPickListMultiSelectionsType)
        {
            // Matched by label, so two entries with the same label always resolve to the first
            // one.
            pickListIndex = pickList.FindIndex(x => x.Label == label);
            if (pickListIndex >= 0)
            {
                result = pickList[pickListIndex].Name;
            }
        }
        else
        {
            result = label;
        }

        return result;
    }


    private string DataBetweenTag(string input, string tag)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return null;
        }

        // Non-greedy match without single-line mode: the first occurrence is used, and a value
        // spanning a line break is not found.
        string pattern = $"<{tag}>(.*?)</{tag}>";
        var matches = Regex.Matches(input, pattern);
        if (matches.Count == 0)
            return null;
        return matches[0]
            .ToString()
            .Replace($"<{tag}>", string.Empty)
            .Replace($"</{tag}>", string.Empty)
            .Trim();
    }

    public bool EqualsTableAndProperty(SidebarFilterItem item)
    {
        if (item == null)
        {
            return false;
        }

        return TableAndProperty == item.TableAndProperty;
    }

    public bool EqualsTableAndPropertyAndOpAndVal(SidebarFilterItem other)
    {
        return EqualsTableAndProperty(other) &&
            Oper == other.Oper &&
            ComparedValue == other.ComparedValue;
    }
}
