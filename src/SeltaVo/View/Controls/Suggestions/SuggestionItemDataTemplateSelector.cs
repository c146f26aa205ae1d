/*
 * Chooses the list item template by suggestion kind: grouped suggestions get the group template,
 * single ones the single template, and anything else falls back to the base selector.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions;

public class SuggestionItemDataTemplateSelector : DataTemplateSelector {
	public DataTemplate? SingleSuggestionTemplate { get; set; }
	public DataTemplate? GroupedSuggestionsTemplate { get; set; }

	protected override DataTemplate? SelectTemplateCore(
		object item,
		DependencyObject container
	) {
		if (item != null && item is VMSuggestionItem) {
			if ((item as VMSuggestionItem)!.IsGrouped) {
				return GroupedSuggestionsTemplate;
			}

			return SingleSuggestionTemplate;
		}

		// Null items and items that are not suggestion items reach this fallback.
		return base.SelectTemplateCore(item, container);
	}
}
