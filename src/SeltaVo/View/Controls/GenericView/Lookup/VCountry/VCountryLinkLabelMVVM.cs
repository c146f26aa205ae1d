using System.Collections.Generic;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.VCountry;

/// <summary>
///     Base class for a Lookup field backed by a reference id field.
///     It expects <see cref="VMField.m_DescribeControl" /> to be a Reference id (*__c)
///     for the corresponding "name__v" field.
/// </summary>
public class VCountryLinkLabelMVVM : TortenexLinkLabelMVVM
{
    public VCountryLinkLabelMVVM(DescribeFieldConfig descr)
        : base(descr)
    {
    }

    /// <summary>
    /// country_name__v is requested as an extra field, so the FullName property shown in the list
    /// has data to build from.
    /// </summary>
    protected override VMLookup GetVMLookup(string sobjName, string initialFilter)
    {
        return GetVMLookup(sobjName, new List<string> { "country_name__v" }, initialFilter);
    }

    /// <summary>
    /// Shows a single FullName column, with name__v as the label.
    /// </summary>
    protected override List<LookupItem> GetLookupItems()
    {
        return new List<LookupItem>
        {
            new PropertyLookupItem { LookupItemType = LookupItemType.HyperLink, PropertyName = "FullName", AlternativeFieldForLabel = "name__v" }
        };
    }
}
