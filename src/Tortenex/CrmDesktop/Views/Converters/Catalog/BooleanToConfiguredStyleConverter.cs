/*
 * Picks one of two configured Style values from a Boolean binding.
 */
using Microsoft.UI.Xaml;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class BooleanToConfiguredStyleConverter : ConfigurableBooleanToValueConverter<Style>
    {
    }
}
