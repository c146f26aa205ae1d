/*
 * Chooses the page field control for each field in a commercial insight section. When the insight
 * belongs to a call report, some fields are replaced by a hidden field and account__v by a
 * call-specific account field. All other fields use the base factory, and every non-hidden field
 * is made read-only when the insight is not editable.
 */
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.CommercialInsights
{
    internal class CommercialInsightSection : TortenexSection
    {
        public CommercialInsightSection(TortenexPage parentPage, DescribeSectionConfig descr)
         : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            VMCommercialInsight ci = ParentPage.DataContext as VMCommercialInsight;
            if (ci == null)
            {
                // Pages not backed by VMCommercialInsight get default fields with no read-only
                // adjustment.
                return base.CreateTortenexPageField(descrField);
            }

            TortenexPageField pageField = null;

            if (ci.CallReport != null)
            {
                if (MCommercialInsight.ShouldHideFieldOnCall(descrField.DescribeField.DefnField))
                {
                    // This is returned directly, so the read-only check below never applies to
                    // hidden fields.
                    return new CallCommercialInsightHiddenPageField(descrField);
                }
                else if (descrField.DescribeField.DefnField.Name == "account__v")
                {
                    pageField = new CallCommercialInsightAccountPageField(descrField);
                }
            }
            
            if (pageField == null)
            {
                pageField = base.CreateTortenexPageField(descrField);
            }

            if (!ci.IsEditable())
            {
                pageField.VMField.ReadOnly = true;
            }

            return pageField;
        }
    }
}
