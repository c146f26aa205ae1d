/*
 * A control that groups suggestions in a list, and once loaded turns on vertical scroll snap
 * points for that list through a shared view helper.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions;
public sealed partial class SuggestionBlockGroup : UserControl {
	public SuggestionBlockGroup() {
		InitializeComponent();
	}
	private void UserControl_Loaded(object sender, RoutedEventArgs e) {
		ViewUtils.EnableScrollViewerVerticalSnapPoints(listView);
	}
}
