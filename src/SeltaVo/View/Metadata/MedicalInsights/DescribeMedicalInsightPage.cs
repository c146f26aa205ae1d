/*
 * Page configuration for medical insight layouts. It renders as a VMedicalInsightPage with
 * DescribeMedicalInsightSection sections. In edit mode, after the base class sets up the detail
 * buttons, it ensures a submit__v action is among them, copying it from the layout's actions when
 * it is absent.
 */
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.MedicalInsights
{
    class DescribeMedicalInsightPage : DescribePageConfigBase
    {
        public DescribeMedicalInsightPage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode)
        { }

        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            return new View.MedicalInsights.VMedicalInsightPage(this);
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new View.MedicalInsights.DescribeMedicalInsightSection(this, section);
        }

        protected override void InitLegacyDetailButtons()
        {
            base.InitLegacyDetailButtons();
            // In view mode the button list is left exactly as the base built it.
            if(ViewMode == false)
            {   // if none of the detail buttons is submit - explicitly add submit
                if(DescribeLayoutActions.All(i => i.Name != "submit__v"))
                {   // add the submit action from the layout actions
                    // If the layout itself has no submit__v action, nothing is added.
                    var actionSubmit = Layout.Actions.FirstOrDefault(i => i.Name == "submit__v");
                    if (actionSubmit != null)
                    {
                        // The All check above guarantees the action is added at most once.
                        DescribeLayoutActions.Add(actionSubmit);
                    }
                }
            }
            
        }
    }
}
