using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converts a boolean to either one icon type or another
    /// </summary>
    public class BoolToDSIconTypeConverter : GenericBooleanToValueConverter<DSIconType>
    {
    }
}
