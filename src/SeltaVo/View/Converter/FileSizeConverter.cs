/*
 * Formats a file size as kilobytes below 1 MiB and as megabytes at or above it. The size is read
 * as an int from a field of an SObject, named by the converter parameter either directly or as a
 * two-part dotted path. The number is formatted with "f" in the application culture, which uses
 * that culture's default number of decimals.
 */
using System;
using Microsoft.UI.Xaml.Data;

using SeltaVo.Settings;
using SeltaVo.Model;
using SeltaVo.Localization;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Convert fle size value to friendly UI format
    /// Pre-requisite: converter parameter is the file size column
    /// </summary>
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            int MB_SIZE = 1024*1024;

            int fileSize = 0;
            // When no int can be read, the size stays 0 and is shown as zero kilobytes.
            int? fileSizeValue = GetDataFromSObj(value, parameter);
            if (fileSizeValue != null) {
                fileSize = (int)fileSizeValue;
            }

            // For example, 1536 bytes gives 1.5 KB, and 3,145,728 bytes gives exactly 3 MB;
            // 1,048,576 itself already switches to MB.
            if (fileSize < MB_SIZE)
            {
                double kb = (double)fileSize / 1024;
                return $"{kb.ToString("f", LocalizationUtils.Culture)} KB";
            }
            else
            {
                double mb = (double)fileSize / (double)MB_SIZE;
                return $"{mb.ToString("f", LocalizationUtils.Culture)} MB";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new System.NotImplementedException();
        }

        private int? GetDataFromSObj(object sObj, object parameter)
        {
            // Non-SObject values and non-string parameters yield null, which Convert treats as
            // size zero.
            if (!(sObj is SObject) || !(parameter is string))
            {
                return null;
            }

            SObject obj = sObj as SObject;
            string path = parameter as string;
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            // For a path with exactly one dot, such as "a.b", the part after the dot is looked up
            // first; paths with no dot or with several dots skip this step.
            string[] split = path.Split('.');
            if (split != null && split.Length == 2)
            {
                // try to find the value from the related object field
                object value = obj.GetValue(split[1]);
                if (value is int)
                {
                    return (int)value;
                }
            }

            // If that lookup gave no int, the whole path string is looked up on the same object.
            object objProp = obj.GetValue(path);
            if (objProp is int)
            {
                return (int)objProp;
            }

            return null;
        }
    }
}
