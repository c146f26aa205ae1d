/*
 * Page configuration for the child account TSF page; it changes only section creation, so each
 * layout section becomes a DescribeChildTSFSection and everything else follows the base page.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;

namespace SeltaVo.View.Metadata.ChildAccount;
// metadata for child tsf page

internal class DescribeChildAccountTSFPage : DescribePageConfigBase
{
    public DescribeChildAccountTSFPage(string objectName, string objectType,
        DescribeLayout layout, bool viewMode) 
        : base(objectName, objectType, layout, viewMode)
    {
    }
    
    protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
    {
        return new DescribeChildTSFSection(this, section);
    }
}
