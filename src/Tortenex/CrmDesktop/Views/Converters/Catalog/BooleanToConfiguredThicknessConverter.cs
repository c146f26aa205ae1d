/*
 * Picks one of two configured Thickness values from a Boolean binding.
 */
using Microsoft.UI.Xaml;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class BooleanToConfiguredThicknessConverter : ConfigurableBooleanToValueConverter<Thickness>
    {
    }
}
