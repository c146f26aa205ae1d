/*
 * Binds a Boolean to one of two configured double values.
 */
namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class BooleanToConfiguredDoubleConverter : ConfigurableBooleanToValueConverter<double>
    {
    }
}
