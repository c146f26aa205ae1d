using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup;

/// <summary>
///     Base class for a Lookup field backed by a reference id field.
///     It expects cref="VMField.m_DescribeControl" to be a Reference id (*__c)
///     for the corresponding "name__v" field.
/// </summary>
public class TortenexLinkLabelSearchLayout : TortenexLinkLabelMVVM
{
    public TortenexLinkLabelSearchLayout(DescribeFieldConfig descr)
        : base(descr)
    {
    }

    /// <summary>
    /// Name comes first at width 300. If the search layout adds nothing, it widens to 600 to fill
    /// the row.
    /// </summary>
    protected override List<LookupItem> GetLookupItems()
    {
        var results = new List<LookupItem>
        {
            new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v", ControlWidth = 300.0 }
        };
        AddSearchLayoutLookupItems(results);
        if (results.Count == 1)
        {
            results[0].ControlWidth = 600;
        }

        return results;
    }
}
