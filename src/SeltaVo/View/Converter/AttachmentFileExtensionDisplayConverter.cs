using System;
using System.IO;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The file type of an attachment as shown in lists: its file name's extension without the dot, in
    /// capitals (report.pdf gives PDF); empty when the name has none.
    /// </summary>
    public class AttachmentFileExtensionDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var fileName = value as string;
            var extension = string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetExtension(fileName);
            return string.IsNullOrEmpty(extension) ? string.Empty : extension.TrimStart('.').ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
