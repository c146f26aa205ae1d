using Microsoft.UI.Xaml.Data;
using System;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Converters
{
    /// <summary>
    /// Background behind a presentation's thumbnail in the media library's tile view, by its media
    /// type: the PowerPoint and website media fill colours for those kinds, the card background for
    /// any other kind or value.
    /// </summary>
    public class TileViewThumbBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return ResourceLookup.GetThemeBrush(value switch
            {
                MediaType.pptx => ColorThemeResourceKey.TortenexMediaFillColorPowerPointBrush,
                MediaType.WebsitePresentation => ColorThemeResourceKey.TortenexMediaFillColorWebsiteBrush,
                _ => ColorThemeResourceKey.CardBackgroundFillColorDefaultBrush
            });
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
