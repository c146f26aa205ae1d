/*
 * Page config for event material records. Its only change to the base page is that each layout
 * section is built as a DescribeEMEventMaterialSection.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;


namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventMaterialPage : DescribePageConfigBase
	{
		public DescribeEMEventMaterialPage(
			string objectName,
			string objectType,
			DescribeLayout layout,
			bool viewMode): base(objectName, objectType, layout, viewMode)
		{
		}

		protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
		{
			return new DescribeEMEventMaterialSection(this, section);
		}
	}
}
