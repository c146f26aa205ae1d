/*
 * A suggestion row control that caps its name text width once it has loaded, plus a one-way
 * converter that turns a boolean flag into a text trimming mode.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions;
public sealed partial class SuggestionBlock : UserControl {
	public SuggestionBlock() {
		InitializeComponent();
	}

	private void UserControl_Loaded(object sender, RoutedEventArgs e) {
		// Runs once on load, so later column resizes leave the cap unchanged; a first column 300
		// wide gives the name a MaxWidth of 250.
		txtSuggestionName.MaxWidth = col1.ActualWidth - 50;
	}
}

public sealed class IsOnSuggestionDetailToTextTrimmingConverter : Microsoft.UI.Xaml.Data.IValueConverter {
	public object Convert(object value, Type targetType, object parameter, string language) {
		// True shows the full text; false, null or any non-bool value trims with an ellipsis.
		return (value is bool && (bool)value ? Microsoft.UI.Xaml.TextTrimming.None : Microsoft.UI.Xaml.TextTrimming.CharacterEllipsis);
	}
	/// <summary>
	/// Only one-way bindings work, because converting back throws.
	/// </summary>
	public object ConvertBack(object value, Type targetType, object parameter, string language) {
		throw new NotImplementedException();
	}
}
