/*
 * Chooses a template by testing only the container's own type, not its ancestors.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Tortenex.CrmDesktop.Views.Selectors;

public class ComboBoxPopupItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate? ComboBoxDataTemplate { get; set; }
    public DataTemplate? ComboBoxPopupDataTemplate { get; set; }

    protected override DataTemplate? SelectTemplateCore(object obj, DependencyObject container)
    {
        // A ComboBoxItem container gets ComboBoxPopupDataTemplate; any other container, even one
        // nested inside a ComboBoxItem, gets ComboBoxDataTemplate.
        if (container as ComboBoxItem is null)
        {
            return ComboBoxDataTemplate;
        }
        return ComboBoxPopupDataTemplate;
    }
}
