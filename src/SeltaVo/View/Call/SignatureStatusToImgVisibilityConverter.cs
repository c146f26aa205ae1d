using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Service;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// Converts a valid SignatureStatus to a Visibility
    /// Bind this converter to the object and pass a string of the SignatureStatus in the xaml
    /// e.g. "{Binding SignatureStatus, Converter={StaticResource SignatureStatusToImgVisibilityConverter}, ConverterParameter=Success}"
    /// </summary>
    public class SignatureStatusToImgVisibilityConverter: IValueConverter
    {
        /// <summary>
        /// The parameter is parsed into a status; if parsing fails, status holds the enum's default
        /// value, so a mistyped parameter matches that default status rather than nothing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            try
            {
                VMRemoteSignaturePage.SignatureCaptureStatus status;
                Enum.TryParse((string)parameter, out status);

                // A value of any other type, including null, yields Collapsed.
                if (value is VMRemoteSignaturePage.SignatureCaptureStatus && status == (VMRemoteSignaturePage.SignatureCaptureStatus)value)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            catch (Exception e)
            {
                // A non-string parameter throws on the cast and ends here as Collapsed.
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            string language)
        {
            // One-way only; the returned value is a placeholder.
            return Visibility.Collapsed;
        }
    }
}
