/*
 * Renders a string, such as a URL, as a QR code bitmap with QRCoder for display in an image
 * element.
 */
using System;
using System.IO;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;

namespace Tortenex.CrmDesktop.Views.Converters;

public class QRCodeURL2ImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        try
        {
            string urlStr = value as string;

            if (urlStr != null)
            {
                // Uses the highest error-correction level, H, and 20 pixels per module. The using
                // blocks dispose the QR data, renderer, bitmap and stream once the image is
                // returned.
                using (QRCodeData qrCodeData = QRCodeGenerator.GenerateQrCode(urlStr, QRCodeGenerator.ECCLevel.H))
                using (var qrCode = new QRCode(qrCodeData))
                using (var bmp = qrCode.GetGraphic(20))
                using (var s = new System.IO.MemoryStream())
                {
                    var image = new BitmapImage();
                    bmp.Save(s, System.Drawing.Imaging.ImageFormat.Png);
                    // Rewinds the stream after the PNG is written so that SetSource reads from the
                    // start.
                    s.Position = 0;
                    image.SetSource(s.AsRandomAccessStream());
                    return image;
                }
            }
        }
        catch { }

        // Non-string input and any failure while generating or loading give null, so the bound
        // image shows nothing.
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return null;
    }
}
