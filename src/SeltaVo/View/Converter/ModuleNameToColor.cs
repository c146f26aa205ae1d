/*
 * Maps a module name to a SolidColorBrush stored in the application resources under
 * "Module_Color_" followed by the name, and falls back to the "Module_Color_Unknown" brush.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace SeltaVo.View.Converter
{
    public class ModuleNameToColor : IValueConverter
    {
        public const string MODULE_COLOR = "Module_Color_";

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var emptyColor = "Module_Color_Unknown";
            // The fallback brush is looked up first on every call, even when the module-specific
            // brush ends up being returned.
            var defaultBrush = Application.Current.Resources[emptyColor] as SolidColorBrush;
            if (value == null)
            {
                return defaultBrush;
            }

            string moduleName = value as string;
            // A non-string value becomes null through the as cast and, like a blank or
            // whitespace-only name, gets the fallback.
            if (string.IsNullOrWhiteSpace(moduleName))
            {
                return defaultBrush;
            }

            var key = MODULE_COLOR + moduleName;
            // A module with no matching key, such as "X" when "Module_Color_X" is not defined,
            // gets the fallback brush.
            if (!Application.Current.Resources.ContainsKey(key))
            {
                return defaultBrush;
            }

            // A resource under the key that is not a SolidColorBrush comes back as null, not as
            // the fallback.
            return Application.Current.Resources[key] as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
