/*
 * Page config for event records. It renders through VEMEventPage and swaps in event-specific
 * sections, related lists and the attachment list.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.EM;
using SeltaVo.ViewModel;


namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventPage : DescribePageConfigBase
	{
		public DescribeEMEventPage(
			string objectName,
			string objectType,
			DescribeLayout layout,
			bool viewMode): base(objectName, objectType, layout, viewMode)
		{
		}

		public override TortenexPage CreateTortenexPage(VMBase vm)
		{
			return new VEMEventPage(this);
		}

		protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
		{
			return new DescribeEMEventSection(this, section);
		}

		internal override DescribeRelatedListConfig? CreateRelatedListConfig(DescribeLayoutRelatedObjectSection section)
		{
			// Related lists are built only in view mode and only for sections that name a related
			// object. Otherwise null is returned and no list config is made for that section.
			if (!ViewMode || string.IsNullOrEmpty(section.RelatedObject))
			{
				return null;
			}
			var relatedList = new DescribeEMEventRelatedListConfig(this);
			relatedList.InitializeRelatedlistFromMetadata(section);
			return relatedList;
		}

		/// <summary>
		/// Attachments get the fixed-column list instead of one built from layout metadata.
		/// </summary>
		protected override DescribeRelatedListConfig CreateAttachmentRelatedListConfig()
		{
			return new DescribeEMEventAttachmentRelatedListConfig(this);
		}
	}
}
