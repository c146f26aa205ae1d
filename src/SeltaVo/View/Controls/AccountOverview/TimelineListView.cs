/*
 * List view that lifts each container holding a VMTimelineLoadAdditionalDates item to a Z-index of
 * 99, so that row draws above its neighbouring rows.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Account.Overview;

namespace SeltaVo.View.Controls.AccountOverview
{
	public class TimelineListView : ListView 
	{
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			ListViewItem container = element as ListViewItem;

			if (container != null && item is VMTimelineLoadAdditionalDates irm)
			{
				container.SetValue(Canvas.ZIndexProperty, 99);
			}

		}
	}
}
