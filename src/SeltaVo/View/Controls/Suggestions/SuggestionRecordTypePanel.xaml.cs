/*
 * A page that wraps a named graph element and forwards its own top-border visibility to that
 * graph.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Common;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions;
public sealed partial class SuggestionRecordTypePanel : Page {
	public SuggestionRecordTypePanel() {
	   InitializeComponent();
	}
	/// <summary>
	/// Holds no state; both accessors go through the graph element.
	/// </summary>
	public Visibility TopBorderVisibility {
		get => graph.TopBorderVisibility;
		set => graph.TopBorderVisibility = value;
	}
}
