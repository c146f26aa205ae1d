using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// Converts a valid SignatureCaptureMethod to a Visibility
    /// Bind this converter to the object and pass a string of the SignatureCaptureMethod in the xaml
    /// e.g. "{Binding SignatureCaptureMethod, Converter={StaticResource SignatureCaptureMethodToImgVisibilityConverter}, ConverterParameter=Remote}"
    /// </summary>
    public class SignatureCaptureMethodToImgVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The parameter is parsed into a method; if parsing fails, method keeps the enum's default
        /// value, so a mistyped parameter matches that default method.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            try
            {
                VMRemoteSignaturePage.SignatureCaptureMethod method;
                Enum.TryParse((string)parameter, out method);

                // Visible only when the bound value is this enum type and equals the parsed
                // method; null or another type gives Collapsed.
                if (value is VMRemoteSignaturePage.SignatureCaptureMethod && method == (VMRemoteSignaturePage.SignatureCaptureMethod)value)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            catch (Exception e)
            {
                // A non-string parameter fails the cast and is reported as Collapsed.
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            string language)
        {
            return Visibility.Collapsed;
        }
    }
}
