/*
 * Picks the row template for an address list. An NAWMAddress flagged as single gets
 * SingleAddressTemplate, and anything else, including null or other item types, gets
 * MultipleAddressesTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.NAW;
namespace SeltaVo.View.Controls.NAW;

public class PAWAddressDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate MultipleAddressesTemplate { get; set; }

    public DataTemplate SingleAddressTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        if (item is NAWMAddress address && address.IsSingleAddress)
        {
            return SingleAddressTemplate;
        }
        return MultipleAddressesTemplate;
    }
}
