/*
 * Page config for session attendees. It adds one rule to the base layout rules: its predicate
 * accepts every record and it shows ctrl_event__v read-only.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;


namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventSessionAttendeePage : DescribePageConfigBase
	{
		private static readonly DescribeLayoutRule _ctrlEventReadOnlyRule = new DescribeLayoutRule
		{
			Status = "active__v",
			Predicate = _ => true,
			DisplayedAsReadOnlyFields = ["ctrl_event__v"],
		};

		public DescribeEMEventSessionAttendeePage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
		{
		}

		/// <summary>
		/// A new array is built on each read, so the base rules are not modified.
		/// </summary>
		public override DescribeLayoutRule[] LayoutRules =>
			[
				.. base.LayoutRules,
				_ctrlEventReadOnlyRule,
			];
	}
}
