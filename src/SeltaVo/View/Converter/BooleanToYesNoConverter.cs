/*
 * Shows a boolean as the localized Yes or No text from the common message catalog. The catalog
 * lookup falls back to the English words given here. Converting back is not supported.
 */
using System;
using Microsoft.UI.Xaml.Data;

using SeltaVo.Localization;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// This is a dangerous convert. You need to know the context you are using it in to
    /// translate the results properly.
    /// </summary>
    public class BooleanToYesNoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null and any value that is not a bool are treated as false, so they show the No
            // text.
            bool? boolRepresentation = value as bool?;
            if (!boolRepresentation.HasValue)
                boolRepresentation = false;

            // Both labels are fetched from the catalog on every call, even though only one of them
            // is returned.
            string returnStr = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, 
                                                                    MessageCatalogConstants.MSG_CAT_COMMON, 
                                                                    "Yes");
            string retunrBackupStr = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, 
                                                                        MessageCatalogConstants.MSG_CAT_COMMON, 
                                                                        "No");
            
            // True picks the Yes label. False, null and non-bool input all pick the No label.
            if (boolRepresentation.Value)
                return returnStr;
            return retunrBackupStr;
        }


        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
