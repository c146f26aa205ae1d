/*
 * Lookup control for a survey reference. It limits candidates to records whose channels__v
 * contains CRM_vod and shows name, date and product columns ahead of any extra search-layout
 * columns.
 */
using System.Collections.Generic;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Controls.GenericView.Lookup.Survey;

public class SurveyLinkLabelMVVM : TortenexLinkLabelMVVM
{
    public SurveyLinkLabelMVVM(DescribeFieldConfig descr)
        : base(descr)
    {
    }

    protected override string WhereClause()
    {
        // The % wildcards on both sides make this a contains match on channels__v.
        return "channels__v LIKE '%CRM_vod%'";
    }

    protected override List<LookupItem> GetLookupItems()
    {
        var results = new List<LookupItem>
        {
            new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v", ControlWidth = 300.0 },
            new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "start_date__v", ControlWidth = 300.0 },
            new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "end_date__v", ControlWidth = 300.0 },
            new LookupItem { LookupItemType = LookupItemType.IdRefFieldLookUp, FieldName = "product__v", OtherSObjName = "product__v", RefFieldName = "name__v", ControlWidth = 300.0 }
        };
        // Layout fields already listed above are skipped, so the four fixed columns keep their
        // place and settings.
        AddSearchLayoutLookupItems(results);
        return results;
    }
}
