/*
 * Page configuration for the MCCP object. It swaps in DescribeMCCPTargetsRelatedListControl for
 * the cycle plan target related list and leaves every other related list and page behavior to the
 * base class.
 */
namespace SeltaVo.View.Metadata.MCCP
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    
    internal class DescribeMCCPPage : DescribePageConfigBase
    {
        
        public DescribeMCCPPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : 
                base(objectName, objectType, layout, viewMode)
        {
        }
        
        internal override DescribeRelatedListConfig CreateRelatedListConfig(DescribeLayoutRelatedObjectSection section)
        {
            if ((section.RelatedObject == "mc_cycle_plan_target__v"))
            {
                DescribeMCCPTargetsRelatedListControl mccpRelatedList = new DescribeMCCPTargetsRelatedListControl(this);
                // The control is initialised from the layout section's metadata before it is
                // returned.
                mccpRelatedList.InitializeRelatedlistFromMetadata(section);
                return mccpRelatedList;
            }
            return base.CreateRelatedListConfig(section);
        }
    }
}
