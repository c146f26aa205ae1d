/*
 * Supplies the result columns for a publication lookup link label: the name as a hyperlink first,
 * title, account and date only when the label sits on a medical insight, then the search-layout
 * columns.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.MedicalInsights;

namespace SeltaVo.View.Controls.GenericView.Lookup.Publication
{
    public class PublicationLinkLabelMVVM : TortenexLinkLabelMVVM
    {
        public PublicationLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var lookupItems = new List<LookupItem>();

            lookupItems.Add(new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v", ControlWidth = 300 });
            VMBase dataContext = GetDataContext();
            // Any other data context, including none, gets only the name column and the
            // search-layout columns.
            if (dataContext != null && dataContext is VMMedicalInsight)
            {
                lookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "title__v", ControlWidth = 300 });
                lookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "account__v", ControlWidth = 300 });
                lookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "date__v", ControlWidth = 300 });
            }

            // Search-layout columns follow the fixed columns already in the list.
            AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }
    }
}
