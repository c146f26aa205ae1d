/*
 * Gives a fixed English label for a MediaType. It can be used as a WPF System.Windows.Data
 * converter or called from code through the static Convert helper. The helper routes through one
 * shared instance built by the static constructor and passes string as the target type along with
 * the current culture.
 */
using System;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Converters;

public class PresentationMediaTypeDisplayConverter : System.Windows.Data.IValueConverter
{
    private static PresentationMediaTypeDisplayConverter Instance { get; }

    static PresentationMediaTypeDisplayConverter()
    {
        Instance = new PresentationMediaTypeDisplayConverter();
    }

    public static string Convert(MediaType mediaType)
    {
        // The as-cast yields null whenever the instance returns no label.
        return Instance.Convert(mediaType, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as String;
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        string stringVal = null;

        // Labels are not localized; values not listed below, and input that is not a MediaType,
        // return null.
        if (value is MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.Web:
                    stringVal = "Web";
                    break;
                case MediaType.EPresentation:
                // Both presentation kinds share one label.
                case MediaType.CPresentation:
                    stringVal = "Presentation";
                    break;
                case MediaType.PDF:
                    stringVal = "PDF";
                    break;
                case MediaType.PPT:
                    stringVal = "PPT";
                    break;
                case MediaType.AV:
                    stringVal = "Video";
                    break;
                case MediaType.Document:
                    stringVal = "Document";
                    break;
            }
        }

        return stringVal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A label is not turned back into a media type.
        return null;
    }
}
