/*
 * Picks one of two configured strings from a Boolean binding value.
 */
namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class BooleanToConfiguredStringConverter : ConfigurableBooleanToValueConverter<string>
    {
    }
}
