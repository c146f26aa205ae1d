namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The opacity converter of the shared views, under the name the resource dictionaries use.
    /// </summary>
    public class BooleanToOpacityConverter : Tortenex.CrmDesktop.Views.Converters.BooleanToOpacityConverter
    {
    }
}
