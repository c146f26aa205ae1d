/*
 * Supplies the result columns for a clinical-trial lookup link label: the record name as a
 * hyperlink first, three detail columns only when the label sits on a medical insight, then the
 * search-layout columns.
 */
using System.Collections.Generic;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.MedicalInsights;

namespace SeltaVo.View.Controls.GenericView.Lookup.ClinicalTrial
{
    public class ClinicalTrialLinkLabelMVVM : TortenexLinkLabelMVVM
    {
        public ClinicalTrialLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            // A fresh list on each call; the inherited columns are not used.
            var lookupItems = new List<LookupItem>();

            lookupItems.Add(new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v", ControlWidth = 300 });
            VMBase dataContext = GetDataContext();
            // The `is` test fails for every other view model and for null, so those contexts get
            // only the name column and the search-layout columns.
            if (dataContext != null && dataContext is VMMedicalInsight)
            {
                lookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "description__v", ControlWidth = 300 });
                lookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "account__v", ControlWidth = 300 });
                lookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "phase__v", ControlWidth = 300 });
            }

            // The search-layout columns are added once the fixed columns are already in the list.
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }
    }
}
