/*
 * Maps an email alert level to its icon, sharing one error image and one warning image across all
 * bindings. Other levels and non-level values give no image. Converting back hands the value back
 * unchanged.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;

using SeltaVo.View.Controls.Email;
using SeltaVo.View.Converter;

using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    public class EmailPageAlertImageConverter : IValueConverter
    {
        /// <summary>
        /// These static images are created once, when the class is first used. Every converter
        /// instance returns the same two objects.
        /// </summary>
        private static SvgImageSource _warnImage = new Microsoft.UI.Xaml.Media.Imaging.SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/SVG_OM_GenericWarning.svg"));
        private static SvgImageSource _errImage = new Microsoft.UI.Xaml.Media.Imaging.SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/SVG_Error_Icon.svg"));
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is EmailAlertLevel)
            {
                EmailAlertLevel alertLevel = (EmailAlertLevel)value;
                if (alertLevel == EmailAlertLevel.Error)
                {
                    return _errImage; 
                }
                else if (alertLevel == EmailAlertLevel.Warning)
                {
                    return _warnImage; 
                }

            }

            // A null result leaves the image empty, for example for a level that is neither Error
            // nor Warning.
            return null;

        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
        #endregion
    }
}
