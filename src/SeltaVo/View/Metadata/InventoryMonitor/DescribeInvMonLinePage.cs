/*
 * Page configuration for an inventory monitoring line: it builds DescribeInvMonLineSection
 * sections, creates no related lists and sets up no legacy detail buttons of its own.
 */
namespace SeltaVo.View.Metadata.InventoryMonitor
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    
    internal class DescribeInvMonLinePage : DescribePageConfigBase
    {
        
        public DescribeInvMonLinePage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : 
                base(objectName, objectType, layout, viewMode)
        {
        }
        
        internal override DescribeRelatedListConfig CreateRelatedListConfig(DescribeLayoutRelatedObjectSection relatedList)
        {
            // Every related object section yields null here, whatever its RelatedObject is.
            return null;
        }
        
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeInvMonLineSection(this, section);
        }
        
        /// <summary>
        /// Left empty and without a call to the base, so the base's legacy detail buttons are not
        /// set up for this page.
        /// </summary>
        protected override void InitLegacyDetailButtons()
        {
        }
    }
}
