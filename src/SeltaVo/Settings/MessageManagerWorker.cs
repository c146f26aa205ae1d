/*
 * Looks up a localized message in a cache keyed by category, name and language, then fills its
 * numbered placeholders with the given values. The lookup tries the user's language first, then
 * en_US, then the supplied default. If the cache or the connection is missing, only the default is
 * bound.
 */
using SeltaVo.Metadata;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Settings
{
    public class MessageManagerWorker
    {
        public static string getMessageCatalogWithDefault(SQLite.SQLiteConnection conn, string name, string category, string def, params string[] bindVals)
        {
            if (MessageManager.Messages == null || null == conn)
            {
                return BindValuesToMessage(def, bindVals);
            }

        
            // The cache is rebuilt from the user info before each lookup.
            GetUserInfoResult userInfo = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetUserInfo();
            MessageManager.BuildMessagesCache(userInfo, conn);

            string defaultLanguageCode = "en_US";
            string userLanguageCode = MessageManager.AdjustUserLanguageCodeIfNeeded(userInfo);

            if (string.IsNullOrEmpty(userLanguageCode))
            {
                userLanguageCode = defaultLanguageCode;
            }

            string message = def;

            if (MessageManager.Messages.Count > 0)
            {
                // For example, category "Err", name "Save" and language "fr_FR" give the key
                // "Err-Save-fr_FR".
                string key = category + "-" + name + "-" + userLanguageCode;
                if (MessageManager.Messages.ContainsKey(key))
                {
                    message = MessageManager.Messages[key].message;
                }
                else
                {
                    key = category + "-" + name + "-" + defaultLanguageCode;
                    if (MessageManager.Messages.ContainsKey(key))
                    {
                        message = MessageManager.Messages[key].message;
                    }
                }
            }

            return BindValuesToMessage(message, bindVals);
        }
        
        private static string BindValuesToMessage(string message, params string[] bindVals)
        {
            // A null message or an empty value list returns the message unchanged.
            if(message != null && null != bindVals && bindVals.Length > 0) 
            {
                int count = 0;
                foreach(var val in bindVals)
                {
                    // Values replace placeholders by position: the first replaces every "{0}", the
                    // second every "{1}", and so on.
                    message = message.Replace("{" + count++ + "}", val);
                }
            }
            
            return message;
        }

    }
}
