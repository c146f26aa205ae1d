/*
 * Chooses between two item templates by whether the lookup finds a ComboBoxItem above the
 * container; an unset template property yields null.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Tortenex.CrmDesktop.Views.Features;

namespace Tortenex.CrmDesktop.Views.Selectors;

public class ComboBoxItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate? SelectedTemplate { get; set; }
    public DataTemplate? DropDownTemplate { get; set; }

    protected override DataTemplate? SelectTemplateCore(object item, DependencyObject container)
    {
        var template = DropDownTemplate;
        // If no ComboBoxItem ancestor is found, SelectedTemplate replaces the DropDownTemplate
        // default.
        if (container.GetFirstAncestorOfType<ComboBoxItem>() is null)
        {
            template = SelectedTemplate;
        }
        return template;
    }
}
