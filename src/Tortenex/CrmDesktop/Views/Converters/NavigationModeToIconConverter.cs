/*
 * Maps a NavigationPaneViewModes value to an icon from the application resources. Only
 * EmailHistory has an icon; every other mode or input gives null.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Features.Overview;

namespace Tortenex.CrmDesktop.Views.Converters;

public class NavigationModeToIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is NavigationPaneViewModes)
        {
            NavigationPaneViewModes mode = (NavigationPaneViewModes)value;
            ImageSource imageSource = null;

            switch (mode)
            {
                case NavigationPaneViewModes.EmailHistory:
                    // The explicit cast throws if the resource under this key is not an
                    // SvgImageSource, and nothing here catches it.
                    imageSource = (SvgImageSource)Application.Current.Resources["AiStarBlackSrc"];
                    break;

                default:
                    return null;
            }

            if (imageSource != null)
            {
                return imageSource;
            }
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // An icon cannot be mapped back to a mode.
        throw new NotImplementedException();
    }
}
