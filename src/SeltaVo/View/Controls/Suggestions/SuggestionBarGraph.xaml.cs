/*
 * A user control that lets a parent show or hide its top border by passing a visibility value
 * through to its named border element.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Common;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions;
public sealed partial class SuggestionBarGraph : UserControl {
	public SuggestionBarGraph() {
		InitializeComponent();
	}

	/// <summary>
	/// Stores no value of its own; each get and set goes straight to the border.
	/// </summary>
	public Visibility TopBorderVisibility {
		get => border.Visibility;
		set => border.Visibility = value;
	}
}
