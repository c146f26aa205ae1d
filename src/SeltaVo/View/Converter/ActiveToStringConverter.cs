using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The status text of an active flag: "Active" for true, "Inactive" for false (message catalog
    /// ACTIVE and INACTIVE of the Common category); empty for a value that is not a bool.
    /// </summary>
    public class ActiveToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not bool active)
            {
                return string.Empty;
            }

            return active
                ? MessageManager.getMessageCatalogWithDefault("ACTIVE", MessageCatalogConstants.MSG_CAT_COMMON, "Active")
                : MessageManager.getMessageCatalogWithDefault("INACTIVE", MessageCatalogConstants.MSG_CAT_COMMON, "Inactive");
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
