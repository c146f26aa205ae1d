using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using System.Collections.Generic;

namespace SeltaVo.View.Controls.GenericView.Lookup.CallObjective
{
    /// <summary>
    /// This is a lookup control for the Tortenex call_objective__v object
    /// </summary>
    public class CallObjectiveLinkLabelMVVM : TortenexLinkLabelMVVM
    {
        public CallObjectiveLinkLabelMVVM(DescribeFieldConfig descr) : base(descr)
        {
        }

        /// <summary>
        /// When a template-exclusion predicate exists it is combined with the base filter.
        /// </summary>
        protected override string WhereClause()
        {
            string templateWherePred = SeltaVo.Metadata.TemplateExclusionQuery.NotTemplatePredicate("call_objective__v");

            if (templateWherePred.Length > 0)
            {
                string baseWherePred = base.WhereClause();
                return string.IsNullOrEmpty(baseWherePred) ? templateWherePred : "(" + baseWherePred + ") AND (" + templateWherePred + ")";
            }

            return base.WhereClause();
        }

        protected override List<LookupItem> GetLookupItems()
        {
            // Write custom code to return a list of lookup items (DataGrid columns)
            var lookupItems = new List<LookupItem>()
            {
                new LookupItem()
                {
                    LookupItemType = LookupItemType.HyperLink,
                    FieldName = "name__v",
                    ControlWidth = 300
                },
                new LookupItem()
                {
                    LookupItemType = LookupItemType.Field,
                    FieldName = "Name_vod__c",
                    ControlWidth = 300
                }
            };

            AddSearchLayoutLookupItems(lookupItems);
            // A single column after the search layout is added gets the combined 600 width of the
            // two default columns.
            if (lookupItems.Count == 1)
            {
                lookupItems[0].ControlWidth = 600;
            }

            return lookupItems;
        }
    }
}
