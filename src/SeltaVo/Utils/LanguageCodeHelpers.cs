/*
 * Turns language code names into display languages and compares language picklist values with the
 * user's language. CodeNameToLanguage can replace an empty lookup with a localized Undefined
 * label. The picklist check strips a __v or __c suffix before comparing.
 */
using SeltaVo.Settings;
using System;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Utils
{
    public class LanguageCodeHelpers
    {
        public static string CodeNameToLanguage(string sObjectName, string recordType, string codeName, bool asUndefinded = false)
        {
            string result = LocalizationUtils.CultureCodeNameToLanguage(sObjectName, recordType, codeName);
            if (string.IsNullOrEmpty(result) && asUndefinded)
            {
                return UndefinedLanguageText;
            }
            return result;
        }

        public static string UndefinedLanguageText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNDEFINIED,
                    MessageCatalogConstants.MSG_CAT_TABLET,
                    "Undefined");
            }
        }

        public static bool DoesLanguagePicklistValueMatchUserLanguage(string picklistValue, string userLanguage)
        {
            var languagesAreEmpty = string.IsNullOrEmpty(picklistValue) || string.IsNullOrEmpty(userLanguage);
            // A missing value on either side counts as a match, so an empty picklist value always
            // passes.
            if (languagesAreEmpty)
            {
                return true;
            }
            var normalizedUserLanguage = LanguageMapper.NormalizeSysLanguage(userLanguage);

            // Example: en__v is compared as en unchanged. A __c value is stripped and then
            // normalized the same way as the user language. Values with neither suffix are
            // compared as given.
            if (picklistValue.EndsWith("__v"))
            {
                picklistValue = picklistValue.Substring(0, picklistValue.Length - "__v".Length);
            }
            else if (picklistValue.EndsWith("__c"))
            {
                // remove __c
                picklistValue = picklistValue.Substring(0, picklistValue.Length - "__c".Length);

                picklistValue = LanguageMapper.NormalizeSysLanguage(picklistValue);
            }
            return picklistValue.IsSameAs(normalizedUserLanguage);
        }
    }
}
