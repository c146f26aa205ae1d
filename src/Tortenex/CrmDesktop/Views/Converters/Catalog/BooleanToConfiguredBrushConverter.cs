/*
 * Binds a Boolean to one of two Brush values set on the converter.
 */
using Microsoft.UI.Xaml.Media;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class BooleanToConfiguredBrushConverter : ConfigurableBooleanToValueConverter<Brush>
    {
    }
}
