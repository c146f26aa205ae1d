/*
 * Builds and serves a per-user, in-memory cache of localized message texts read from the local
 * SQLite message table. It then adds fixed call-channel labels and user-type and country
 * translations from an embedded CSV. BuildMessagesCache is the entry point: it calls loadMessages,
 * which queries the table in one or two label-set passes plus an English pass, merges the extra
 * sources, swaps the result into the shared static Messages dictionary and refreshes UI defaults.
 * Name-and-category lookups go through a replaceable agent object, and several lazily cached error
 * strings sit on top of those lookups. clearCache empties the dictionary and the cached strings so
 * the next BuildMessagesCache call reloads everything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CommonServiceLocator;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Utilities;

// ReSharper disable once CheckNamespace
namespace SeltaVo.Settings
{
    /// <summary>
    /// All state here is static and shared by the whole process. Messages keys join category, name
    /// and language code with hyphens, for example "TABLET-INVALID_DATE-fr" for name INVALID_DATE
    /// in category TABLET for a user whose normalized code is fr.
    /// </summary>
    public class MessageManager
    {
        /// <summary>
        /// The agent performs the actual catalog lookup for every getMessageCatalog overload. It
        /// starts as a MessageManagerAgent and is replaced only through
        /// SetAgent_OnlyUsedByUnitTestModule.
        /// </summary>
        private static IMessageManagerAgent _agent = new MessageManagerAgent();
        /// <summary>
        /// Resolved from the service locator on every access rather than once, so the currently
        /// registered provider is always the one used.
        /// </summary>
        private static IDbConnectionProvider DbConnectionProvider => ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// loadMessages replaces it as a whole, while clearCache empties it in place. Its emptiness
        /// is what lets BuildMessagesCache decide whether to load at all.
        /// </summary>
        public static Dictionary<string, TortenexMessage> Messages = new Dictionary<string, TortenexMessage>();
        /// <summary>
        /// Filled only from en_US cells of CSV data rows at index 6 and later, as pairs of the
        /// stripped key and its English text.
        /// </summary>
        static List<ValueTuple<string, string>> _countryCodePicklistTranslations = new List<ValueTuple<string, string>> { };
        /// <summary>
        /// Filled only from en_US cells of CSV data rows 2 through 5.
        /// </summary>
        static List<ValueTuple<string, string>> _userTypePicklistTranslations = new List<ValueTuple<string, string>> { };
        /// <summary>
        /// Points at the same list object as the private field. AddUserMetricsMessages refills that
        /// list with Clear and Add instead of assigning a new one, so this public field shows the
        /// current contents after each reload.
        /// </summary>
        public static List<ValueTuple<string, string>> UserTypePicklistTranslations = _userTypePicklistTranslations;

        /// <summary>
        /// Single access point for the agent, so every lookup uses whichever agent is set at the
        /// moment of the call.
        /// </summary>
        private static IMessageManagerAgent toAgent()
        {
            return _agent;
        }

        /// <summary>
        /// Replaces the agent for the whole process. Every later lookup uses it until another agent
        /// is set.
        /// </summary>
        public static void SetAgent_OnlyUsedByUnitTestModule(IMessageManagerAgent unitTestAgent)
        {
            _agent = unitTestAgent;
        }

        /// <summary>
        /// Substitutes each "${key}" token with its value, taking keys in dictionary enumeration
        /// order. For example, "Hello ${name}" with {"name": "Ann"} gives "Hello Ann". Tokens with
        /// no matching key are left unchanged, and a value that itself contains a token for a later
        /// key gets replaced as well. replacementValues must not be null, since its Keys are
        /// enumerated directly.
        /// </summary>
        public static string ReplaceVaultTokensInMessage(string stringFormat, Dictionary<string, string> replacementValues)
        {
            var sb = new StringBuilder(stringFormat);
            foreach (var key in replacementValues.Keys)
            {
                var tag = "${" + key + "}";
                sb.Replace(tag, replacementValues[key]);
            }

            return sb.ToString();
        }

        public static void BuildMessagesCache(GetUserInfoResult userInfo, SQLiteConnection conn)
        {
            // Loads only into an empty cache, so a call after a successful load does nothing; call
            // clearCache first to force a reload. A null userInfo leaves the cache as it is.
            if (Messages.Count == 0)
            {
                if (userInfo != null)
                {
                    loadMessages(userInfo, conn);
                    // Listeners are notified only when the load produced at least one entry. When
                    // the message table is missing, loadMessages returns before adding anything,
                    // so no notification is sent.
                    if (Messages.Count > 0)
                    {
                        ServiceLocator.Current.GetInstance<IMessageService>().MessagesUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// The order of steps decides which text wins for a shared key. Each insert from the
        /// database and the CSV keeps the first text seen, while the call-channel step overwrites.
        /// Nothing is published to Messages until every source has been merged.
        /// </summary>
        static void loadMessages(GetUserInfoResult userInfo, SQLiteConnection conn)
        {
            // Without the message table there is nothing to query. The existing Messages
            // dictionary, the cached None text and the UI defaults are all left untouched.
            if (!conn.DoesTableExist("message__v"))
            {
                return;
            }

            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            // Decides later whether the English pass runs; a missing provider counts as the column
            // being absent.
            var hasUserLanguageCode = metadataProvider?.DoesFieldExist("message__v", "user_language_code__v") ?? false;
            string userLanguage =  null;
            // Each user-table query is guarded by a column check, so a schema without the language
            // or label-set column simply leaves the value null.
            if (metadataProvider.DoesFieldExist(ConstantsAPI.TBL_USER, "language__sys"))
            {
                // The user id is bound as a parameter. The value read here filters rows by
                // language__v, while the key suffix comes from the normalized userInfo language,
                // so the two are obtained separately.
                userLanguage = conn.ExecuteScalar<string>("Select language__sys from user__sys WHERE id = ?", userInfo.userId);
            }

            //Get the label_set__v here for this user id
            string userLabelSet = null;

            if (metadataProvider.DoesFieldExist(ConstantsAPI.TBL_USER, ConstantsAPI.FLD_USER_LABEL_SET))
            {
                userLabelSet = conn.ExecuteScalar<string>($"Select {ConstantsAPI.FLD_USER_LABEL_SET} from {ConstantsAPI.TBL_USER} WHERE id = ?", userInfo.userId);
            }

            // Doubling single quotes keeps the value inside its SQL string literal when
            // concatenated below; a value such as it's becomes it''s. A null language becomes
            // empty and so matches only rows whose language__v is the empty string.
            var userLang = (userLanguage ?? string.Empty).Replace("'", "''");
            // Suffix for every key built from the user-language passes. It is also compared
            // against en_US to decide whether the English pass runs.
            var userCountryCode = AdjustUserLanguageCodeIfNeeded(userInfo);
            // A list holding one empty clause means one query pass with no label-set condition,
            // used when the message table has no label-set column.
            var blankFilter = new List<string> { "" };

            // Each entry is appended to the base WHERE clause and run as its own query pass, in
            // list order.
            var labelSetLabelSetFilterWhereClauses = blankFilter;
            if (metadataProvider.DoesFieldExist("message__v", ConstantsAPI.FLD_LABEL_SET))
            {
                // With a user label set, two passes run in order: first the rows for that label
                // set, then rows whose label set is empty or null. Later rows never replace an
                // existing key, so a label-set-specific text beats the generic one for the same
                // category and name.
                if (userLabelSet.IsSomething())
                {
                    labelSetLabelSetFilterWhereClauses = new List<string>
                    {
                        $" and {ConstantsAPI.FLD_LABEL_SET}='{userLabelSet.Replace("'", "''")}'",
                        $" and ({ConstantsAPI.FLD_LABEL_SET}='' OR {ConstantsAPI.FLD_LABEL_SET} is NULL)",
                    };
                }
                //Case V3 they may not have a udl_value set
                else
                {
                    labelSetLabelSetFilterWhereClauses = new List<string>
                    {
                        $" and ({ConstantsAPI.FLD_LABEL_SET}='' OR {ConstantsAPI.FLD_LABEL_SET} is NULL)",
                    };
                }
            }
            // Built separately and assigned to Messages only at the end, so readers of Messages
            // never see a half-filled dictionary.
            var newMessages = new Dictionary<string, TortenexMessage>();
            foreach (var labelSetFilterWhereClause in labelSetLabelSetFilterWhereClauses)
            {
                SQLiteCommand cmd = conn.CreateCommand();
                // For example, with language de and label set L, the first pass ends in
                // "language__v = 'de' and active__v='true'  and <label set column>='L'". The
                // second pass ends in the empty-or-null label-set condition instead.
                cmd.CommandText = "Select name__v, category__v, text__v from message__v where language__v = '" + userLang + "' and active__v='true' " + labelSetFilterWhereClause;

                // A failing pass is logged and skipped. Entries from the other passes are kept, so
                // a bad query yields a partial cache rather than an exception.
                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // Column ordinals are looked up once per result set, and each row is then
                        // read by index.
                        int nameIndex = rdr.GetOrdinal("name__v");
                        int categoryIndex = rdr.GetOrdinal("category__v");
                        int textIndex = rdr.GetOrdinal("text__v");

                        while (rdr.Read())
                        {
                            var name = rdr.ValString(nameIndex);
                            var category = rdr.ValString(categoryIndex);
                            var text = rdr.ValString(textIndex);

                            // For example, category TABLET, name INVALID_DATE and user code fr
                            // give "TABLET-INVALID_DATE-fr". The first row with a given key is
                            // kept, and duplicates from the same or later passes are dropped.
                            var messageKey = category + "-" + name + "-" + userCountryCode;
                            if (!newMessages.ContainsKey(messageKey))
                            {
                                newMessages.Add(messageKey, new TortenexMessage(category, name, text, userCountryCode));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("loadMessages", e);
                }
            }

            var enUs = "en_US";

            //If language code does not exist, will default to English in error scenario
            if (hasUserLanguageCode && userCountryCode != enUs)
            {
                // Runs only when the table has the user_language_code__v column and the user's
                // code is not already en_US. For an en_US user, the earlier passes already store
                // English texts under en_US keys.
                SQLiteCommand cmd = conn.CreateCommand();
                // This query applies no language__v or label-set condition. Several active rows
                // with the same category and name can therefore come back, and only the first one
                // read is kept.
                cmd.CommandText = "Select name__v, category__v, text__v from message__v where user_language_code__v = 'en' and active__v='true'";

                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        int nameIndex = rdr.GetOrdinal("name__v");
                        int categoryIndex = rdr.GetOrdinal("category__v");
                        int textIndex = rdr.GetOrdinal("text__v");

                        while (rdr.Read())
                        {
                            var name = rdr.ValString(nameIndex);
                            var category = rdr.ValString(categoryIndex);
                            var text = rdr.ValString(textIndex);
                            // English entries use the en_US suffix. For a user whose code differs,
                            // they sit beside the user-language entries and never replace them.
                            var messageKey = category + "-" + name + "-" + enUs;

                            if (!newMessages.ContainsKey(messageKey))
                            {
                                newMessages.Add(messageKey, new TortenexMessage(category, name, text, enUs));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("loadMessages", e);
                }
            }

            // The call-channel step overwrites the keys it sets, so its fixed texts replace any
            // database text with the same key. The CSV step adds only missing keys, so database
            // texts win there.
            AddCallChannelMessages(ref newMessages);
            AddUserMetricsMessages(ref newMessages);

            // A single reference assignment publishes the new cache.
            Messages = newMessages;

            // Refreshed right after publishing so StringNone follows the newly loaded language.
            // This path passes an empty default through getMessageCatalog, not the "None" default
            // used by the StringNone getter.
            _stringNone = getMessageCatalog(MessageCatalogConstants.MSG_COMMON_NONE, MessageCatalogConstants.MSG_CAT_COMMON);

            // Default values are refreshed through the UI-thread dispatcher helper only after
            // Messages already holds the new entries.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                ServiceLocator.Current.GetInstance<IDefaultMessageUpdater>().UpdateDefaultsAfterLoad();
            });
        }

        /// <summary>
        /// Exposes the same list object that AddUserMetricsMessages clears and refills.
        /// </summary>
        public static List<ValueTuple<string, string>> CountryCodePicklistTranslations => _countryCodePicklistTranslations;

        // Unfortunately still have to target US english via hardocde for qualitative survery question translations.
        public static void AddUserMetricsMessages(ref Dictionary<string, TortenexMessage> messages)
        {
            // The setting is read with 0 as the fallback passed in, so the CSV entries are added
            // unless the setting reads exactly 1.
            var enabled = TortenexSettings.GetIntegerWithDefault("DISABLE_USER_TYPE_COUNTRY_REQUIRED_vod__c", null, null, 0, "tortenex_settings__v") != 1;
            if(!enabled)
            {
                return;
            }

            // Cleared before reading so a reload does not append a second copy of every picklist
            // pair. Clear keeps the same list objects, so the public accessors stay valid.
            _countryCodePicklistTranslations.Clear();
            _userTypePicklistTranslations.Clear();
            
            // The resource name must match the embedded file's full manifest name. If it does not,
            // GetManifestResourceStream returns null and the StreamReader constructor throws. That
            // exception reaches the caller of loadMessages, because this call sits outside its try
            // blocks.
            using (var stream = typeof(MessageManager)
                .GetTypeInfo().Assembly
                .GetManifestResourceStream("SeltaVo.ViewModel.UserMetrics.UserTypeAndCountryTranslations.csv"))
            using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8, true))
            using (CsvReader csvReader = new CsvReader(reader, true, new[] { "," }))
            {
                // Header cells after the first are language codes. They serve both as field names
                // within each row and as the key suffix.
                var fieldHeaders = csvReader.GetFieldHeaders();
                var rowIndex = 0;
                Dictionary<string, string> fields = null;
                while (csvReader.ReadNextRecord(out fields))
                {
                    // The first field of each record is taken as the row's message key.
                    var messageKey = fields.Values.FirstOrDefault();

                    //Manually remove the _vod for getting translations because the Tortenex US English values do not have it. (We needed it for the translation look up)
                    if(rowIndex >= 6)
                    {
                        // Remove cuts from the last "_vod" to the end of the key, so "FR_vod"
                        // becomes "FR". This applies only to data rows from index 6 on.
                        var charIndexToRemoveFrom = messageKey.LastIndexOf("_vod");
                        messageKey = messageKey.Remove(charIndexToRemoveFrom);
                    }

                    // For example, row key K in column de gives "<user private category>-K-de",
                    // the same category-name-language form as database keys.
                    var catKeyBase = TortenexMessage.Cat_UserPrivate + "-" + messageKey;

                    // Starts at 1 to skip the key column. It counts the row's fields but takes
                    // each column name from fieldHeaders, so the two must line up column for
                    // column.
                    for (int i = 1; i < fields.Keys.Count; i++)
                    {
                        var langCode = fieldHeaders[i];
                        var messageCategoryKey = catKeyBase + "-" + langCode;
                        var cellValue = fields[langCode];

                        // Only missing keys are added, so texts already loaded from the database
                        // for the same key take priority over the CSV.
                        if(!messages.ContainsKey(messageCategoryKey))
                        {
                            messages.Add(messageCategoryKey, new TortenexMessage(cellValue));
                        }

                        // For en_US cells, rows 6 and later feed the country list and rows 2 to 5
                        // feed the user-type list. Rows 0 and 1 feed neither list but are still
                        // added to messages.
                        if(langCode == "en_US") // only provide US English for usermetrics picklist user & country code
                        {
                            if(rowIndex >= 6)
                            {
                                _countryCodePicklistTranslations.Add(new ValueTuple<string, string>(messageKey, cellValue));   
                            }
                            else if(rowIndex >= 2)
                            {
                                _userTypePicklistTranslations.Add(new ValueTuple<string, string>(messageKey, cellValue));  
                            }
                        }
                    }

                    // Counts the records returned by ReadNextRecord; the row thresholds above are
                    // measured against this count.
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Adds fixed call-channel texts for English and a fixed set of language codes. Nothing is
        /// added when the caller passes null or the setting reads 1; the fallback passed in is 0.
        /// </summary>
        public static void AddCallChannelMessages(ref Dictionary<string, TortenexMessage> messages)
        {
            var callChannelRequiredDisabled = TortenexSettings.GetIntegerWithDefault("DISABLE_CALL_CHANNEL_REQUIRED_vod__c", string.Empty, string.Empty, 0, "tortenex_settings__v") == 1;
            if(messages == null || callChannelRequiredDisabled)
            {
                return;
            }

            // Indexer assignment overwrites any existing entry, so these texts replace database
            // texts with the same key. English uses the en_US suffix, matching the key form of the
            // English pass.
            messages["CALL_PRIVATE-Call_Channel_Required-en_US"] = new TortenexMessage("Channel selection is required.");
            messages["CALL_PRIVATE-Call_Channel-en_US"] = new TortenexMessage("Channel");
            messages["CALL_PRIVATE-Call_Channel_In_Person-en_US"] = new TortenexMessage("In-person");
            messages["CALL_PRIVATE-Call_Channel_Video-en_US"] = new TortenexMessage("Video");
            messages["CALL_PRIVATE-Call_Channel_Email-en_US"] = new TortenexMessage("Email");
            messages["CALL_PRIVATE-Call_Channel_Phone-en_US"] = new TortenexMessage("Phone");
            messages["CALL_PRIVATE-Call_Channel_Chat-en_US"] = new TortenexMessage("Chat or Text");
            messages["CALL_PRIVATE-Call_Channel_Other-en_US"] = new TortenexMessage("Other");

            // A key is found only when the normalized user language code equals its suffix
            // exactly. That is why codes such as es and es_MX carry separate entries in every
            // group below.
            messages["CALL_PRIVATE-Call_Channel_Required-bg"] = new TortenexMessage("Трябва да изберете канал."); 
            messages["CALL_PRIVATE-Call_Channel_Required-cs"] = new TortenexMessage("Je vyžadován výběr kanálu."); 
            messages["CALL_PRIVATE-Call_Channel_Required-da"] = new TortenexMessage("Kanalvalg er påkrævet."); 
            messages["CALL_PRIVATE-Call_Channel_Required-de"] = new TortenexMessage("Kanalauswahl ist erforderlich."); 
            messages["CALL_PRIVATE-Call_Channel_Required-el"] = new TortenexMessage("Απαιτείται επιλογή καναλιού."); 
            messages["CALL_PRIVATE-Call_Channel_Required-es"] = new TortenexMessage("Es necesario elegir un canal."); 
            messages["CALL_PRIVATE-Call_Channel_Required-es_MX"] = new TortenexMessage("Es necesario elegir un canal."); 
            messages["CALL_PRIVATE-Call_Channel_Required-fi"] = new TortenexMessage("Kanavan valinta vaaditaan."); 
            messages["CALL_PRIVATE-Call_Channel_Required-fr"] = new TortenexMessage("La sélection du canal est requise."); 
            messages["CALL_PRIVATE-Call_Channel_Required-hu"] = new TortenexMessage("A csatorna kiválasztása kötelező."); 
            messages["CALL_PRIVATE-Call_Channel_Required-in"] = new TortenexMessage("Diperlukan pemilihan saluran."); 
            messages["CALL_PRIVATE-Call_Channel_Required-it"] = new TortenexMessage("È necessario selezionare un canale."); 
            messages["CALL_PRIVATE-Call_Channel_Required-iw"] = new TortenexMessage("יש לבחור ערוץ"); 
            messages["CALL_PRIVATE-Call_Channel_Required-ja"] = new TortenexMessage("チャネルの選択が必要です。");  
            messages["CALL_PRIVATE-Call_Channel_Required-ko"] = new TortenexMessage("채널을 선택해야 합니다."); 
            messages["CALL_PRIVATE-Call_Channel_Required-nl_NL"] = new TortenexMessage("Kanaalselectie is vereist."); 
            messages["CALL_PRIVATE-Call_Channel_Required-pl"] = new TortenexMessage("Wymagany jest wybór kanału."); 
            messages["CALL_PRIVATE-Call_Channel_Required-pt_BR"] = new TortenexMessage("A seleção do canal é obrigatória."); 
            messages["CALL_PRIVATE-Call_Channel_Required-ro"] = new TortenexMessage("Este necesară selectarea canalului."); 
            messages["CALL_PRIVATE-Call_Channel_Required-ru"] = new TortenexMessage("Необходимо выбрать канал."); 
            messages["CALL_PRIVATE-Call_Channel_Required-sk"] = new TortenexMessage("Vyžaduje sa výber kanála."); 
            messages["CALL_PRIVATE-Call_Channel_Required-sv"] = new TortenexMessage("Val av kanal krävs."); 
            messages["CALL_PRIVATE-Call_Channel_Required-th"] = new TortenexMessage("ต้องเลือกช่องทางการติดต่อ"); 
            messages["CALL_PRIVATE-Call_Channel_Required-tr"] = new TortenexMessage("Kanal seçimi gereklidir."); 
            messages["CALL_PRIVATE-Call_Channel_Required-uk"] = new TortenexMessage("Необхідно вибрати канал."); 
            messages["CALL_PRIVATE-Call_Channel_Required-vi"] = new TortenexMessage("Yêu cầu lựa chọn kênh.");  
            messages["CALL_PRIVATE-Call_Channel_Required-zh_CN"] = new TortenexMessage("必须选择渠道。 "); 
            messages["CALL_PRIVATE-Call_Channel_Required-zh_TW"] = new TortenexMessage("需要選擇通路。"); 

            messages["CALL_PRIVATE-Call_Channel-bg"] = new TortenexMessage("Канал"); 
            messages["CALL_PRIVATE-Call_Channel-cs"] = new TortenexMessage("Kanál"); 
            messages["CALL_PRIVATE-Call_Channel-da"] = new TortenexMessage("Kanal"); 
            messages["CALL_PRIVATE-Call_Channel-de"] = new TortenexMessage("Kanal"); 
            messages["CALL_PRIVATE-Call_Channel-el"] = new TortenexMessage("Κανάλι"); 
            messages["CALL_PRIVATE-Call_Channel-es"] = new TortenexMessage("Canal"); 
            messages["CALL_PRIVATE-Call_Channel-es_MX"] = new TortenexMessage("Canal"); 
            messages["CALL_PRIVATE-Call_Channel-fi"] = new TortenexMessage("Kanava"); 
            messages["CALL_PRIVATE-Call_Channel-fr"] = new TortenexMessage("Canal"); 
            messages["CALL_PRIVATE-Call_Channel-hu"] = new TortenexMessage("Csatorna"); 
            messages["CALL_PRIVATE-Call_Channel-in"] = new TortenexMessage("Saluran"); 
            messages["CALL_PRIVATE-Call_Channel-it"] = new TortenexMessage("Canale"); 
            messages["CALL_PRIVATE-Call_Channel-iw"] = new TortenexMessage("ערוץ"); 
            messages["CALL_PRIVATE-Call_Channel-ja"] = new TortenexMessage("チャネル");  
            messages["CALL_PRIVATE-Call_Channel-ko"] = new TortenexMessage("채널"); 
            messages["CALL_PRIVATE-Call_Channel-nl_NL"] = new TortenexMessage("Kanaal"); 
            messages["CALL_PRIVATE-Call_Channel-pl"] = new TortenexMessage("Kanał"); 
            messages["CALL_PRIVATE-Call_Channel-pt_BR"] = new TortenexMessage("Canal"); 
            messages["CALL_PRIVATE-Call_Channel-ro"] = new TortenexMessage("Canal"); 
            messages["CALL_PRIVATE-Call_Channel-ru"] = new TortenexMessage("Канал"); 
            messages["CALL_PRIVATE-Call_Channel-sk"] = new TortenexMessage("Kanál"); 
            messages["CALL_PRIVATE-Call_Channel-sv"] = new TortenexMessage("Kanal"); 
            messages["CALL_PRIVATE-Call_Channel-th"] = new TortenexMessage("แชนแนล"); 
            messages["CALL_PRIVATE-Call_Channel-tr"] = new TortenexMessage("Kanal"); 
            messages["CALL_PRIVATE-Call_Channel-uk"] = new TortenexMessage("Канал"); 
            messages["CALL_PRIVATE-Call_Channel-vi"] = new TortenexMessage("Kênh");  
            messages["CALL_PRIVATE-Call_Channel-zh_CN"] = new TortenexMessage("渠道"); 
            messages["CALL_PRIVATE-Call_Channel-zh_TW"] = new TortenexMessage("通路"); 

            messages["CALL_PRIVATE-Call_Channel_In_Person-bg"] = new TortenexMessage("Лично"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-cs"] = new TortenexMessage("Osobní"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-da"] = new TortenexMessage("Personligt"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-de"] = new TortenexMessage("Persönlich"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-el"] = new TortenexMessage("Αυτοπροσώπως"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-es"] = new TortenexMessage("En persona"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-es_MX"] = new TortenexMessage("En persona"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-fi"] = new TortenexMessage("Henkilökohtaisesti"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-fr"] = new TortenexMessage("En personne"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-hu"] = new TortenexMessage("Személyes"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-in"] = new TortenexMessage("Secara personal"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-it"] = new TortenexMessage("Di persona"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-iw"] = new TortenexMessage("באפן אישי"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-ja"] = new TortenexMessage("対面");  
            messages["CALL_PRIVATE-Call_Channel_In_Person-ko"] = new TortenexMessage("대면"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-nl_NL"] = new TortenexMessage("Persoonlijk"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-pl"] = new TortenexMessage("Osobiście"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-pt_BR"] = new TortenexMessage("Pessoalmente"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-ro"] = new TortenexMessage("În persoană"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-ru"] = new TortenexMessage("Лично"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-sk"] = new TortenexMessage("Osobne"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-sv"] = new TortenexMessage("Personligen"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-th"] = new TortenexMessage("ด้วยตนเอง"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-tr"] = new TortenexMessage("Yüz yüze"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-uk"] = new TortenexMessage("Особисто"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-vi"] = new TortenexMessage("Trực tiếp");  
            messages["CALL_PRIVATE-Call_Channel_In_Person-zh_CN"] = new TortenexMessage("面对面"); 
            messages["CALL_PRIVATE-Call_Channel_In_Person-zh_TW"] = new TortenexMessage("親自"); 

            messages["CALL_PRIVATE-Call_Channel_Video-bg"] = new TortenexMessage("Видео"); 
            messages["CALL_PRIVATE-Call_Channel_Video-cs"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-da"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-de"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-el"] = new TortenexMessage("Βίντεο"); 
            messages["CALL_PRIVATE-Call_Channel_Video-es"] = new TortenexMessage("Vídeo"); 
            messages["CALL_PRIVATE-Call_Channel_Video-es_MX"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-fi"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-fr"] = new TortenexMessage("Vidéo"); 
            messages["CALL_PRIVATE-Call_Channel_Video-hu"] = new TortenexMessage("Videó"); 
            messages["CALL_PRIVATE-Call_Channel_Video-in"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-it"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-iw"] = new TortenexMessage("וִידֵאוֹ"); 
            messages["CALL_PRIVATE-Call_Channel_Video-ja"] = new TortenexMessage("リモート");  
            messages["CALL_PRIVATE-Call_Channel_Video-ko"] = new TortenexMessage("비디오"); 
            messages["CALL_PRIVATE-Call_Channel_Video-nl_NL"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-pl"] = new TortenexMessage("Wideo"); 
            messages["CALL_PRIVATE-Call_Channel_Video-pt_BR"] = new TortenexMessage("Vídeo"); 
            messages["CALL_PRIVATE-Call_Channel_Video-ro"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-ru"] = new TortenexMessage("Видео"); 
            messages["CALL_PRIVATE-Call_Channel_Video-sk"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-sv"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-th"] = new TortenexMessage("วิดีโอ"); 
            messages["CALL_PRIVATE-Call_Channel_Video-tr"] = new TortenexMessage("Video"); 
            messages["CALL_PRIVATE-Call_Channel_Video-uk"] = new TortenexMessage("Відео"); 
            messages["CALL_PRIVATE-Call_Channel_Video-vi"] = new TortenexMessage("Video");  
            messages["CALL_PRIVATE-Call_Channel_Video-zh_CN"] = new TortenexMessage("视频"); 
            messages["CALL_PRIVATE-Call_Channel_Video-zh_TW"] = new TortenexMessage("視訊"); 

            messages["CALL_PRIVATE-Call_Channel_Email-bg"] = new TortenexMessage("Имейл"); 
            messages["CALL_PRIVATE-Call_Channel_Email-cs"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-da"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-de"] = new TortenexMessage("E-Mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-el"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-es"] = new TortenexMessage("Correo electrónico"); 
            messages["CALL_PRIVATE-Call_Channel_Email-es_MX"] = new TortenexMessage("Correo electrónico"); 
            messages["CALL_PRIVATE-Call_Channel_Email-fi"] = new TortenexMessage("Sähköposti"); 
            messages["CALL_PRIVATE-Call_Channel_Email-fr"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-hu"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-in"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-it"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-iw"] = new TortenexMessage("אימייל"); 
            messages["CALL_PRIVATE-Call_Channel_Email-ja"] = new TortenexMessage("メール");  
            messages["CALL_PRIVATE-Call_Channel_Email-ko"] = new TortenexMessage("이메일"); 
            messages["CALL_PRIVATE-Call_Channel_Email-nl_NL"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-pl"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-pt_BR"] = new TortenexMessage("Email"); 
            messages["CALL_PRIVATE-Call_Channel_Email-ro"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-ru"] = new TortenexMessage("Эл.письмо"); 
            messages["CALL_PRIVATE-Call_Channel_Email-sk"] = new TortenexMessage("E-mail"); 
            messages["CALL_PRIVATE-Call_Channel_Email-sv"] = new TortenexMessage("E-post"); 
            messages["CALL_PRIVATE-Call_Channel_Email-th"] = new TortenexMessage("อีเมล์"); 
            messages["CALL_PRIVATE-Call_Channel_Email-tr"] = new TortenexMessage("E-Posta"); 
            messages["CALL_PRIVATE-Call_Channel_Email-uk"] = new TortenexMessage("Електронна пошта");
            messages["CALL_PRIVATE-Call_Channel_Email-vi"] = new TortenexMessage("Email");  
            messages["CALL_PRIVATE-Call_Channel_Email-zh_CN"] = new TortenexMessage("电子邮件"); 
            messages["CALL_PRIVATE-Call_Channel_Email-zh_TW"] = new TortenexMessage("電子郵件"); 

            messages["CALL_PRIVATE-Call_Channel_Phone-bg"] = new TortenexMessage("Телефон"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-cs"] = new TortenexMessage("Telefon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-da"] = new TortenexMessage("Telefon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-de"] = new TortenexMessage("Telefon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-el"] = new TortenexMessage("Τηλέφωνο"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-es"] = new TortenexMessage("Teléfono"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-es_MX"] = new TortenexMessage("Teléfono"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-fi"] = new TortenexMessage("Puhelu"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-fr"] = new TortenexMessage("Téléphone"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-hu"] = new TortenexMessage("Telefon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-in"] = new TortenexMessage("Telepon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-it"] = new TortenexMessage("Telefono"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-iw"] = new TortenexMessage("טלפון"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-ja"] = new TortenexMessage("電話");  
            messages["CALL_PRIVATE-Call_Channel_Phone-ko"] = new TortenexMessage("전화"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-nl_NL"] = new TortenexMessage("Telefoon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-pl"] = new TortenexMessage("Telefon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-pt_BR"] = new TortenexMessage("Telefone"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-ro"] = new TortenexMessage("Telefon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-ru"] = new TortenexMessage("Телефон"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-sk"] = new TortenexMessage("Telefón"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-sv"] = new TortenexMessage("Telefon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-th"] = new TortenexMessage("โทรศัพท์"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-tr"] = new TortenexMessage("Telefon"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-uk"] = new TortenexMessage("Телефон"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-vi"] = new TortenexMessage("Điện thoại");  
            messages["CALL_PRIVATE-Call_Channel_Phone-zh_CN"] = new TortenexMessage("电话"); 
            messages["CALL_PRIVATE-Call_Channel_Phone-zh_TW"] = new TortenexMessage("電話"); 

            messages["CALL_PRIVATE-Call_Channel_Chat-bg"] = new TortenexMessage("Чат или SMS"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-cs"] = new TortenexMessage("Chat nebo textová zpráva"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-da"] = new TortenexMessage("Chat eller sms"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-de"] = new TortenexMessage("Chat oder Text"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-el"] = new TortenexMessage("Διαδικτυακή συνομιλία ή Γραπτό μήνυμα"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-es"] = new TortenexMessage("Chat o mensaje de texto"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-es_MX"] = new TortenexMessage("Chat o mensaje de texto"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-fi"] = new TortenexMessage("Chat tai tekstiviesti"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-fr"] = new TortenexMessage("Chat ou SMS"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-hu"] = new TortenexMessage("Csevegés vagy SMS"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-in"] = new TortenexMessage("Obrolan atau SMS"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-it"] = new TortenexMessage("Chat o Messaggistica"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-iw"] = new TortenexMessage("צ'אט או הודעת טקסט"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-ja"] = new TortenexMessage("チャット"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-ko"] = new TortenexMessage("채팅 혹은 문자");  
            messages["CALL_PRIVATE-Call_Channel_Chat-nl_NL"] = new TortenexMessage("Chat of sms"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-pl"] = new TortenexMessage("Czat lub SMS"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-pt_BR"] = new TortenexMessage("Bate-papo ou Mensagem de Texto"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-ro"] = new TortenexMessage("Chat sau Text"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-ru"] = new TortenexMessage("Чат или СМС"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-sk"] = new TortenexMessage("Chat alebo SMS"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-sv"] = new TortenexMessage("Chatt eller sms"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-th"] = new TortenexMessage("พูดคุยหรือข้อความ"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-tr"] = new TortenexMessage("Sohbet veya Mesaj"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-uk"] = new TortenexMessage("Чат або текстове повідомлення"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-vi"] = new TortenexMessage("Chat hoặc Nhắn tin"); 
            messages["CALL_PRIVATE-Call_Channel_Chat-zh_CN"] = new TortenexMessage("聊天或短信");  
            messages["CALL_PRIVATE-Call_Channel_Chat-zh_TW"] = new TortenexMessage("聊天或文字");

            // The es and es_MX entries in this group differ in text, so the exact code match
            // decides which one a user gets.
            messages["CALL_PRIVATE-Call_Channel_Other-bg"] = new TortenexMessage("Друго"); 
            messages["CALL_PRIVATE-Call_Channel_Other-cs"] = new TortenexMessage("Jiná"); 
            messages["CALL_PRIVATE-Call_Channel_Other-da"] = new TortenexMessage("Andet"); 
            messages["CALL_PRIVATE-Call_Channel_Other-de"] = new TortenexMessage("Sonstiges"); 
            messages["CALL_PRIVATE-Call_Channel_Other-el"] = new TortenexMessage("Άλλο");
            messages["CALL_PRIVATE-Call_Channel_Other-es"] = new TortenexMessage("Otros");
            messages["CALL_PRIVATE-Call_Channel_Other-es_MX"] = new TortenexMessage("Otro"); 
            messages["CALL_PRIVATE-Call_Channel_Other-fi"] = new TortenexMessage("Muu"); 
            messages["CALL_PRIVATE-Call_Channel_Other-fr"] = new TortenexMessage("Autre"); 
            messages["CALL_PRIVATE-Call_Channel_Other-hu"] = new TortenexMessage("Egyéb"); 
            messages["CALL_PRIVATE-Call_Channel_Other-in"] = new TortenexMessage("Lainnya"); 
            messages["CALL_PRIVATE-Call_Channel_Other-it"] = new TortenexMessage("Altro"); 
            messages["CALL_PRIVATE-Call_Channel_Other-iw"] = new TortenexMessage("אחר"); 
            messages["CALL_PRIVATE-Call_Channel_Other-ja"] = new TortenexMessage("その他"); 
            messages["CALL_PRIVATE-Call_Channel_Other-ko"] = new TortenexMessage("기타"); 
            messages["CALL_PRIVATE-Call_Channel_Other-nl_NL"] = new TortenexMessage("Andere"); 
            messages["CALL_PRIVATE-Call_Channel_Other-pl"] = new TortenexMessage("Inny"); 
            messages["CALL_PRIVATE-Call_Channel_Other-pt_BR"] = new TortenexMessage("Outro"); 
            messages["CALL_PRIVATE-Call_Channel_Other-ro"] = new TortenexMessage("Altele"); 
            messages["CALL_PRIVATE-Call_Channel_Other-ru"] = new TortenexMessage("Другое"); 
            messages["CALL_PRIVATE-Call_Channel_Other-sk"] = new TortenexMessage("Iné"); 
            messages["CALL_PRIVATE-Call_Channel_Other-sv"] = new TortenexMessage("Annat"); 
            messages["CALL_PRIVATE-Call_Channel_Other-th"] = new TortenexMessage("อย่างอื่น"); 
            messages["CALL_PRIVATE-Call_Channel_Other-tr"] = new TortenexMessage("Diğer"); 
            messages["CALL_PRIVATE-Call_Channel_Other-uk"] = new TortenexMessage("Інше");
            messages["CALL_PRIVATE-Call_Channel_Other-vi"] = new TortenexMessage("Khác");   
            messages["CALL_PRIVATE-Call_Channel_Other-zh_CN"] = new TortenexMessage("其他"); 
            messages["CALL_PRIVATE-Call_Channel_Other-zh_TW"] = new TortenexMessage("其他");
        }
        
        /// <summary>
        /// Every lookup overload ends here. It hands the connection, name, category, default and
        /// bind values unchanged to the current agent.
        /// </summary>
        public static string getMessageCatalogWithDefault(SQLiteConnection conn, string name, string category,
            string def, params string[] bindVals)
        {
            return toAgent().getMessageCatalogWithDefault(conn, name, category, def, bindVals);
        }

        /// <summary>
        /// Uses the provider's current SQLite connection. Unlike the defaulted overload without a
        /// connection, it does not catch exceptions from the provider or the agent.
        /// </summary>
        public static string getMessageCatalog(string name, string category, params string[] bindVals)
        {
            return getMessageCatalog(DbConnectionProvider.SqliteConn, name, category, bindVals);
        }
            
        /// <summary>
        /// Passes an empty string as the default, so the caller cannot tell a missing message from
        /// an empty one by the default.
        /// </summary>
        public static string getMessageCatalog(SQLiteConnection conn, string name, string category, params string[] bindVals)
        {
            return getMessageCatalogWithDefault(conn, name, category, "", bindVals);
        }

        /// <summary>
        /// Empties the current dictionary in place and resets every lazy string to null. The next
        /// BuildMessagesCache call then reloads, and each property fetches again. The picklist
        /// lists are left as they are until the next CSV read.
        /// </summary>
        public static void clearCache()
        {
            Messages.Clear();
            _stringNone = null;
            _errInvalidNumber = null;
            _errFieldRequired = null;
            _errInvalidDate = null;
            _errInvalidFormat = null;
            _errLargeNumber = null;
        }

        /// <summary>
        /// Matches on each entry's category and language fields against the normalized user code.
        /// English entries from the English pass, stored with language en_US, are included only
        /// when the user's own code is en_US.
        /// </summary>
        public static List<TortenexMessage> GetMessagesWithCategory(string category, GetUserInfoResult userInfo)
        {
            var userCountryCode = AdjustUserLanguageCodeIfNeeded(userInfo);
            return Messages.Values.Where(m => (m.category == category) && (m.language == userCountryCode)).ToList();
        }

        /// <summary>
        /// Any exception from resolving the connection or from the lookup returns the supplied
        /// default instead.
        /// </summary>
        public static string getMessageCatalogWithDefault(string name, string category, string def, params string[] bindVals)
        {
            try
            {
                return getMessageCatalogWithDefault(DbConnectionProvider.SqliteConn, name, category, def, bindVals);
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// The enum member's name is used as the category string.
        /// </summary>
        public static string GetMessageCatalogWithDefault(string name, MessageCategory category, string defaultMessage, params string[] bindVals)
        {
            return getMessageCatalogWithDefault(name, category.ToString(), defaultMessage, bindVals);
        }

        /// <summary>
        /// A null userInfo or null language is normalized from an empty string, so callers always
        /// pass a non-null value to the mapper.
        /// </summary>
        public static string AdjustUserLanguageCodeIfNeeded(GetUserInfoResult userInfo)
        {
            return LanguageMapper.NormalizeSysLanguage(userInfo?.userLanguage ?? string.Empty);
        }

        /// <summary>
        /// Null means not fetched yet. The getter sets it on first use, and loadMessages also sets
        /// it after each load.
        /// </summary>
        private static string _stringNone;
        public static string StringNone
        {
            get
            {
                // Any non-null result, including an empty string, is kept until clearCache or the
                // next load resets it.
                if(_stringNone == null)
                {
                    _stringNone = getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NONE, MessageCatalogConstants.MSG_CAT_COMMON, "None"); 
                }
                
                return _stringNone;
            }
        }

        /// <summary>
        /// Cached the same way as StringNone, but loadMessages does not reset it. After a reload it
        /// keeps the earlier text until clearCache runs.
        /// </summary>
        private static string _errLargeNumber;
        public static string ErrLargeNumber
        {
            get
            {
                if(_errLargeNumber == null)
                {
                    _errLargeNumber = getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NUMBER_TOO_LARGE, MessageCatalogConstants.MSG_CAT_TABLET, "Number is too large.");
                }
                
                return _errLargeNumber;
            }
        }

        /// <summary>
        /// Reset only by clearCache. The lookup uses the invalid-number message name from the
        /// tablet category, despite the property's format-related name.
        /// </summary>
        private static string _errInvalidFormat;
        public static string ErrInvalidFormat
        {
            get
            {
                if(_errInvalidFormat == null)
                {
                    _errInvalidFormat = getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_NUMBER, MessageCatalogConstants.MSG_CAT_TABLET, "Invalid number format."); 
                }
                
                return _errInvalidFormat;
            }
        }

        /// <summary>
        /// The message name is the literal "INVALID_DATE" rather than a named constant, so it must
        /// match the stored name exactly.
        /// </summary>
        private static string _errInvalidDate;
        public static string ErrInvalidDate
        {
            get
            {
                if(_errInvalidDate == null)
                {
                    _errInvalidDate = getMessageCatalogWithDefault("INVALID_DATE", MessageCatalogConstants.MSG_CAT_TABLET, "Invalid Date."); 
                }
                
                return _errInvalidDate;
            }
        }

        /// <summary>
        /// Reset only by clearCache, so a language change takes effect here only after the cache is
        /// cleared.
        /// </summary>
        private static string _errFieldRequired;
        public static string ErrFieldRequired
        {
            get
            {
                if(_errFieldRequired == null)
                {
                    _errFieldRequired = getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET, "Error: field is required"); 
                }
                
                return _errFieldRequired;
            }
        }

        /// <summary>
        /// Taken from the ratings category, unlike the other error texts here, which come from the
        /// tablet category.
        /// </summary>
        private static string _errInvalidNumber;
        public static string ErrInvalidNumber
        {
            get
            {
                if(_errInvalidNumber == null)
                {
                    _errInvalidNumber = getMessageCatalogWithDefault(MessageCatalogConstants.MSG_RATINGS_INVALIDNUM_WORD, MessageCatalogConstants.MSG_CAT_RATINGS, "Please enter a valid number"); 
                }
                
                return _errInvalidNumber;
            }
        }
    }

}
