/*
 * Page config for event sessions. Outside view mode it appends a save-and-create action after the
 * inherited detail buttons.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Localization;

namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventSessionPage : DescribePageConfigBase
	{
		public DescribeEMEventSessionPage(
			string objectName,
			string objectType,
			DescribeLayout layout,
			bool viewMode) : base(objectName, objectType, layout, viewMode)
		{
		}

		protected override void InitLegacyDetailButtons()
		{
			base.InitLegacyDetailButtons();
			if (!ViewMode)
			{
				DescribeLayoutActions.Add(new DescribeLayoutAction("save_and_create__v", VaultCrmCommonMessageManager.SaveAndCreateMessage, true));
			}
		}
	}
}
