/*
 * Shows the related list passed to the constructor as a non-interactive panel. On load it builds
 * the list's full panel into LinesViewGrid, then turns off item clicks, taps and selection on the
 * list's View.
 */
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel.Common;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.AOC;
using SeltaVo.ViewModel.AOC;
using SeltaVo.Settings;


namespace SeltaVo.View.Controls.AOC
{
	sealed partial class AOCItemsEditCtrl : UserControl
	{
		
		AOCItemLine _linesRelatedList;
		public AOCItemsEditCtrl(AOCItemLine relatedList){
			this.InitializeComponent();
			_linesRelatedList  = relatedList;
		}
		
		void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			
			// The cast yields null when the built element is not a StackPanel, and in that case
			// the grid keeps whatever children it already had.
			var stackPanel = _linesRelatedList.buildFullRelatedList(true) as StackPanel;
			
            if (stackPanel != null)
            {
                // Clearing first keeps the grid to a single panel if Loaded fires again.
                LinesViewGrid.Children.Clear();
                LinesViewGrid.Children.Add(stackPanel);
            }
			
			_linesRelatedList.View.IsItemClickEnabled = false;
			_linesRelatedList.View.IsTapEnabled = false;
			_linesRelatedList.View.SelectionMode = ListViewSelectionMode.None;
				

		}
		
		
	}
}
