/*
 * Picks one of two configured GridLength values from a Boolean binding.
 */
using Microsoft.UI.Xaml;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class BooleanToConfiguredGridLengthConverter : ConfigurableBooleanToValueConverter<GridLength>
    {
    }
}
