/*
 * A detail control that pushes half its list's width, less a margin, into its detail view model so
 * the list items can size themselves from it.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions;

public sealed partial class SuggestionDetailControl : UserControl {
	public SuggestionDetailControl() {
		InitializeComponent();
	}

	private void ListView_SizeChanged(object sender, SizeChangedEventArgs e) {
		// For a list 816 wide, (816 - 16) / 2 gives 400 per item; any other data context is left
		// untouched.
		var desiredWidth = ((sender as ListView).ActualWidth - 16) / 2;
		// > 0 needed because the width is 0 on app startup
		if (desiredWidth > 0 && this.DataContext is not null && this.DataContext is VMSuggestionsDetail) {
			(this.DataContext as VMSuggestionsDetail).StakeholderPreferencesListViewItemWidth = desiredWidth;
		}
	}
}
