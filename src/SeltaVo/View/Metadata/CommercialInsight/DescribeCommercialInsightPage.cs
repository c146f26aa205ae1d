/*
 * Page configuration for commercial insights that renders as a VCommercialInsightPage and builds
 * each layout section as a DescribeCommercialInsightSection.
 */
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.CommercialInsights;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.CommercialInsight;


public class DescribeCommercialInsightPage(string objectName, string objectType, DescribeLayout layout, bool viewMode): DescribePageConfigBase(objectName, objectType, layout, viewMode)
{
    protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
    {
        return new DescribeCommercialInsightSection(this, section);
    }
    
    public override TortenexPage CreateTortenexPage(VMBase? vm = null)
    {
        return new VCommercialInsightPage(this);
    }

    protected override void InitLegacyDetailButtons()
    {
        base.InitLegacyDetailButtons();
        if (!ViewMode)
        {
            // In edit mode, a submit__v action missing from the button list is copied from the
            // layout's own actions if the layout defines one; the All check keeps it from being
            // added twice.
            if (DescribeLayoutActions.All(i => i.Name != "submit__v"))
            {
                var submitAction = Layout.Actions.FirstOrDefault(i => i.Name == "submit__v");
                if (submitAction != null)
                {
                    DescribeLayoutActions.Add(submitAction);
                }
            }
        }
    }
}
