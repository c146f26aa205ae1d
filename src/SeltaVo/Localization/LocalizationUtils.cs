/*
 * Holds the process-wide locale state and the date, time, calendar and currency helpers that read
 * it. A locale comes in through the Locale setter or one of the two user-info methods. Each of
 * these goes through PrepareLocale, which maps legacy codes, builds the CultureInfo, writes its
 * currency fields, sets Language and the stored locale, and rebuilds the week-order tables used by
 * the calendar helpers. Helpers such as convertDateFormatDbToUser and TimeToString read the shared
 * CultureInfo, so until a locale has been prepared they format with the invariant culture. Stored
 * values use fixed invariant layouts: yyyy-MM-dd for dates and a millisecond timestamp ending in Z
 * for date-times. The conversion helpers move values between those layouts, the user's display
 * forms and local time.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.Globalization;
using System.Linq;

using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.ViewModel.GenericFilters;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using NLog;

namespace SeltaVo.Localization
{
    /// <summary>
    /// All members are static, so the locale, culture, language and week tables are shared by the
    /// whole process. A PrepareLocale call replaces them together, and any reader between calls
    /// sees whatever was prepared last.
    /// </summary>
    public class LocalizationUtils
    {
        // C# format for converting to and from DB
        public static string DB_TIME_FORMAT = "HH:mm:ss";
        /// <summary>
        /// Date-time layout written by convertSourceDatetimeToDBString and by DatetimeToString with
        /// the invariant culture, with milliseconds and a trailing Z, e.g.
        /// 2024-03-05T14:30:00.000Z. convertDatetimeToLocal and convertDBStringToLocalDateTime
        /// parse it back.
        /// </summary>
        public static string DBDATETIMEFORMAT = @"yyyy-MM-ddTHH:mm:ss.fff%Z";
        /// <summary>
        /// Same layout without the zone suffix, used for wall-clock values such as the output of
        /// convertDatetimeToDbFormat and convertDatetimeToLocal.
        /// </summary>
        public static string TODBDATETIMEFORMAT = @"yyyy-MM-ddTHH:mm:ss.fff";
        /// <summary>
        /// Space-separated with no milliseconds or zone, e.g. 2024-03-05 14:30:00. The trigger
        /// writer below formats it in UTC, and convertTriggerStringToLocalDateTime reads it back as
        /// UTC.
        /// </summary>
        public static string TRIGGERDATETIMEFORMAT = @"yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Plain calendar date, e.g. 2024-03-05, used by addDaysToDate, DateToString, todaysDate
        /// and the DB date parsers.
        /// </summary>
        public static string DBDATEFORMAT = @"yyyy-MM-dd";
 
        /// <summary>
        /// Starts in underscore form and is replaced with the user's language code each time
        /// PrepareLocale runs.
        /// </summary>
        private static String _language="en_US";

        /// <summary>
        /// Stays invariant until initCultureInfo builds a culture. PrepareLocale then writes
        /// currency fields into the instance it creates, and ValueFormatter holds that same
        /// instance.
        /// </summary>
        private static CultureInfo _cultureInfo = CultureInfo.InvariantCulture;

        /// <summary>
        /// Set, together with overriddenLocale, only by PrepareLocale when an Arabic locale is
        /// swapped for en-GB. While it is true, NormalizedLocaleString reports the original Arabic
        /// locale, so the week tables follow that locale even though the culture is en-GB.
        /// </summary>
        private static bool localOverride = false;
        private static string overriddenLocale = "";

        /// <summary>
        /// Substituted when the value given to the Locale setter, or the user's stored locale in
        /// PrepareLocaleCultureLanguageWithUserInfo, is null or empty.
        /// </summary>
        private const string defaultLocale = "en-US";

        /// <summary>
        /// The language of <see cref="defaultLocale"/>, for text looked up by LocalizedLanguage.
        /// </summary>
        public static readonly LocalizedLanguage DEFAULT_LANGUAGE = LocalizedLanguage.en;

        /// <summary>
        /// Where the numbered messages start in LocalizedMessageType: message n is
        /// (LocalizedMessageType)(RISE_OFFSET + n), and they are numbered from its first member.
        /// </summary>
        public const int RISE_OFFSET = 0;

        /// <summary>
        /// Empty until a locale is prepared. PrepareLocaleCultureLanguageWithUserInfo uses the
        /// empty value to run only once, and LocaleResetCalendarInfo falls back to the Sunday-first
        /// tables while the value is shorter than two characters.
        /// </summary>
        private static String _locale = string.Empty;

        /// <summary>
        /// Lazy cache behind UserRegionInfo. PrepareLocale clears it so the next read rebuilds it
        /// from the new locale.
        /// </summary>
        private static RegionInfo _userRegionInfo;

        /// <summary>
        /// Resolved from the service locator on every access rather than stored, so each user-info
        /// or picklist lookup goes to whichever provider is registered at that moment.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Despite its name, this returns the culture's short time pattern as it stands, which is a
        /// 24-hour pattern in many cultures, e.g. HH:mm for de-DE.
        /// </summary>
        public static string AMPMTIMEFORMAT
        {
            get { return Culture?.DateTimeFormat.ShortTimePattern; }
        }

        /// <summary>
        /// Short date and short time patterns joined by one space, e.g. M/d/yyyy h:mm tt for en-US.
        /// </summary>
        public static string DATEFORMATWITHDAYHOURS
        {
            get { return Culture?.DateTimeFormat.ShortDatePattern + " " + Culture?.DateTimeFormat.ShortTimePattern; }
        }

        public static string DATEFORMATWITHDAY
        {
            get { return Culture?.DateTimeFormat.ShortDatePattern; }
        }

        /// <summary>
        /// Removes the weekday token and two fixed literal words from the long date pattern, then
        /// trims commas, spaces and two other separator characters from both ends. For en-US, dddd,
        /// MMMM d, yyyy first becomes , MMMM d, yyyy and then MMMM d, yyyy. Separators in the
        /// middle of the pattern are kept.
        /// </summary>
        public static string LONGDATEFORMATWITHOUTDAYOFTHEWEEK
        {
            get { return Culture?.DateTimeFormat.LongDatePattern.Replace("dddd", string.Empty).Replace("'гараг'", string.Empty).Replace("ที่", string.Empty).TrimStart(new[] { '،', ',', ' ', '፣' }).TrimEnd(new[] { '،', ',', ' ', '፣' }); }
        }

        /// <summary>
        /// The setter fetches the user info and runs the value through PrepareLocale, so setting it
        /// also rebuilds the culture, currency fields, language and week tables. A null or empty
        /// value becomes en-US first. If no user info is available, PrepareLocale returns an empty
        /// string, so the stored locale becomes empty while the culture keeps its previous value.
        /// </summary>
        public static String Locale
        {
            get
            {
                return _locale;
            }
            set
            {
                var metadata = MetadataProvider.GetUserInfo(); 
                _locale = PrepareLocale(String.IsNullOrEmpty(value) ? defaultLocale : value, metadata);
            }
        }

        /// <summary>
        /// Prepares the locale from the user's stored locale only while no locale has been prepared
        /// yet; later calls do nothing. When the user info is missing, nothing is set and a later
        /// call will try again.
        /// </summary>
        public static void PrepareLocaleCultureLanguageWithUserInfo()
        {
            if (string.IsNullOrEmpty(_locale))
            {
                var user = MetadataProvider.GetUserInfo();
                if (user != null)
                {
                     _locale = PrepareLocale(string.IsNullOrEmpty(user.userLocale) ? defaultLocale : user.userLocale, user);
                }
            }
        }

        /// <summary>
        /// Unlike the method above, this re-prepares every time, even when a locale already exists.
        /// A blank stored locale, or missing user info, leaves the current locale, culture and week
        /// tables as they are.
        /// </summary>
        public static void UpdateLocaleCultureLanguageWithUserInfo()
        {
            var user = MetadataProvider.GetUserInfo();
            if (user == null)
                return;

            if (!string.IsNullOrWhiteSpace(user.userLocale))
            {
                _locale = PrepareLocale(user.userLocale, user);
            }
        }

        /// <summary>
        /// Normalizes the locale, then rebuilds all the shared state from it and the user record.
        /// It returns the locale actually used for the culture, which can differ from the input:
        /// ar_SA for a user whose language is not ar yields en-GB. Both inputs must be present;
        /// otherwise nothing is changed and an empty string is returned.
        /// </summary>
        private static string PrepareLocale(string value, GetUserInfoResult user)
        {
            // This early return happens before any field is written, so the previous culture,
            // language and week tables stay in effect.
            if (string.IsNullOrEmpty(value) || user == null)
                return string.Empty;

            //convert from older iOS locals
            var result = value.Replace('_', '-');

            // Cleared before the locale can change so that UserRegionInfo cannot return a region
            // built from the old locale.
            ResetUserRegionInfo();

            //some locales are not supported, pick the closest one
            //turkish supported well since we pass it to the hard coded calendar
            localOverride = false;
            // Together with the line above, this clears any override left by an earlier call, so a
            // user who switches away from an Arabic locale no longer gets the old Arabic week
            // tables.
            overriddenLocale = "";

            // Maps legacy or unsupported codes to the names used for the culture and the switch in
            // LocaleResetCalendarInfo. For example, iw_IL becomes iw-IL after the underscore swap
            // and then he-IL, and sh-CS becomes sr-SP-Latn.
            if (result == "zh")
                result = "zh-Hans-CN";
            else if (result == "iw")
                result = "he";
            else if (result == "iw-IL")
                result = "he-IL";
            else if (result == "al")
                result = "sq";
            else if (result == "al-AL")
                result = "sq-AL";
            else if (result == "in")
                result = "id";
            else if (result == "sh")
                result = "sr-SP-Latn";
            else if (result == "sh-BA")
                result = "sr-SP-Latn";
            else if (result == "sh-CS")
                result = "sr-SP-Latn";
            else if (result.StartsWith("ar") && user.userLanguage != "ar")
            {
                // Any locale starting with ar is replaced only when the user's language is not
                // exactly ar. With ar-SA and language en, the culture becomes en-GB, but
                // NormalizedLocaleString still returns ar-SA, so the week starts on Saturday with
                // Thursday and Friday as the weekend.
                overriddenLocale = result;
                result = "en-GB";
                localOverride = true;
            }
               

            // Order matters here. The culture must exist before the currency fields below are
            // written to it, and the calendar reset runs after them so the default branch can read the
            // new Culture.
            initCultureInfo(result);

            // The culture's currency symbol is replaced with the user's ISO code, which
            // GetLocalCurrencyIsoCode later reads back. Pattern 2 places that symbol before the
            // number with a space, e.g. EUR 1,234.50 in an en-GB culture.
            _cultureInfo.NumberFormat.CurrencySymbol = user.LocalCurrencyIsoCode;
            _cultureInfo.NumberFormat.CurrencyPositivePattern = 2;

            // The language comes from the user record, not from the locale, so an overridden
            // Arabic locale can still carry a non-Arabic language here.
            Language = user.userLanguage;

            // Stored before the calendar reset because LocaleResetCalendarInfo reads _locale, for
            // its length check and through NormalizedLocaleString.
            _locale = result;
            LocaleResetCalendarInfo();
            // Published only after the tables are rebuilt; the value set inside initCultureInfo
            // was read from the old tables.
            RelativeDateUtils.StartOfWeek = LocaleFirstDayOfWeek();

            return result;
        }

        /// <summary>
        /// Builds the culture for a locale name and hands the same instance to ValueFormatter. When
        /// the constructor throws, the last hyphen-separated part is dropped and the call repeats.
        /// When no hyphen is left, the previous culture stays in place.
        /// </summary>
        public static void initCultureInfo(string locale)
        {
            // A null or whitespace name selects the invariant culture for both holders; the week
            // start is not touched on this path.
            if (string.IsNullOrWhiteSpace(locale))
            {
                _cultureInfo = CultureInfo.InvariantCulture;
                ValueFormatter.CultureInfo = CultureInfo.InvariantCulture;
                return;
            }

            try
            {
                _cultureInfo = new CultureInfo(locale);
                ValueFormatter.CultureInfo = _cultureInfo;
                // Reads dow as it stands at this moment. PrepareLocale sets it again once
                // LocaleResetCalendarInfo has run.
                RelativeDateUtils.StartOfWeek = LocaleFirstDayOfWeek();
            }
            catch (Exception)
            {
                // Try to backout a sub locale or region extension
                // Example EN-us-CH
                int index = locale.LastIndexOf('-');
                // Trace for xx-YY-ZZ: if that name throws, xx-YY is tried, then xx. If xx also
                // throws, the method returns without changing _cultureInfo or ValueFormatter.
                if (index != -1)
                {
                    initCultureInfo(locale.Substring(0, index));
                }
            }
        }

        /// <summary>
        /// Returns the currency symbol field, which PrepareLocale overwrites with the user's local
        /// ISO code. Before a locale is prepared, it is the invariant culture's generic symbol.
        /// </summary>
        public static string GetLocalCurrencyIsoCode()
        {
            return _cultureInfo.NumberFormat.CurrencySymbol;
        }

        /// <summary>
        /// Read from the user record on each call rather than cached; the result is empty when no
        /// user info is available.
        /// </summary>
        public static string GetCorporateCurrencyIsoCode()
        {
            var user = MetadataProvider.GetUserInfo();
            if (user != null)
            {
                return user.corpCurrencyIsoCode;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reports the original Arabic locale while an override is active, and the prepared locale
        /// otherwise. Underscores become hyphens in both cases, although PrepareLocale has already
        /// converted them in the stored locale.
        /// </summary>
        public static string NormalizedLocaleString
        {
            get
            {
                if (localOverride)
                    return overriddenLocale.Replace('_', '-');
                return _locale.Replace('_', '-');
            }
        }

        #region  Calendar utils

        /* 
         * clone of ML-CalendarUtils.js
         * 
         * SUNDAY IS THE FIRST DAY OF THE WEEK
         */
        static System.DayOfWeek[] dow = new System.DayOfWeek[]
		{
		  System.DayOfWeek.Sunday,
		  System.DayOfWeek.Monday,
		  System.DayOfWeek.Tuesday,
		  System.DayOfWeek.Wednesday,
		  System.DayOfWeek.Thursday,
		  System.DayOfWeek.Friday,
		  System.DayOfWeek.Saturday 
		};
        /// <summary>
        /// Parallel tables indexed by display column: dow holds the seven weekdays in the order a
        /// week is shown, and isWeekend flags the same positions. Position 0 is the locale's first
        /// day and position 6 its last. Every assignment below writes both arrays together so the
        /// indexes stay aligned.
        /// </summary>
        static bool[] isWeekend = new bool[]
		{
		  true,  /* sunday    */
		  false, /* monday    */
		  false, /* tuesday   */
		  false, /* wednesday */
		  false, /* thursday  */
		  false, /* friday    */
		  true  /* saturday  */
		};
        /// <summary>
        /// Fixed probe date used by LocaleGetMonthAbbreviated to test how the culture formats an
        /// abbreviated month.
        /// </summary>
        private static System.DateTime testDate = new System.DateTime(2000,1,1);

        /// <summary>
        /// Rebuilds both week tables from NormalizedLocaleString. Listed locales get a fixed order
        /// and weekend, and unlisted ones follow the current culture's first day of week, which is
        /// why PrepareLocale calls this only after initCultureInfo. The result is always one of
        /// four orders, starting on Sunday, Monday or Saturday.
        /// </summary>
        public static void LocaleResetCalendarInfo()
        {
            // Covers the state before any locale is prepared, when _locale is still empty.
            if (_locale.Length < 2)
            {
                dow = new System.DayOfWeek[] { System.DayOfWeek.Sunday, System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday, System.DayOfWeek.Saturday };
                isWeekend = new bool[] { true, false, false, false, false, false, true };
                return;
            }
            // Matching is exact and case-sensitive. A name such as de-BE, which is not listed,
            // goes to the default branch.
            switch (NormalizedLocaleString)
            {
                // Monday-first locales with Saturday and Sunday as the weekend, stored at
                // positions 5 and 6.
                case "ar-LB":
                case "ca":
                case "ca-ES":
                case "cs":
                case "cs-CZ":
                case "da":
                case "da-DK":
                case "de":
                case "de-AT":
                case "de-CH":
                case "de-DE":    
                case "de-LU":
                case "el":
                case "el-GR":
                case "en-AU":
                case "en-GB":
                case "en-IE":
                case "es":
                case "es-AR":
                case "es-BO":
                case "es-CL":
                case "es-CO":
                case "es-CR":
                case "es-DO":
                case "es-EC":
                case "es-ES":
                case "es-GT":
                case "es-HN":
                case "es-MX":
                case "es-PA":        
                case "es-PE":
                case "es-PR":
                case "es-PY":
                case "es-SVUS":
                case "es-UY":
                case "es-VE":
                case "et":
                case "et-EE":
                case "fi":
                case "fi-FI":                            
                case "fr":      
                case "fr-BE":
                case "fr-CH":
                case "fr-FR":
                case "fr-LU":
                case "fr-MC":
                case "hr-HR":
                case "hu":
                case "is-IS":
                case "it":
                case "it-CH":
                case "it-IT":
                case "lt":
                case "lt-LT":
                case "ms-MY":
                case "nl":
                case "nl-BE":
                case "nl-NL":
                case "nl-SR":
                case "no":
                case "no-NO":
                case "pl":
                case "pt":
                case "pt-AO":
                case "pt-BR":
                case "pt-PT":
                case "ro":
                case "ro-RO":
                case "ru":
                case "ru-RU":
                case "sk":
                case "sk-SK":
                case "sr":
                case "sr-BA":
                case "sr-CS":
                case "sv":
                case "sv-SE":
                case "tr":
                case "uk":
                case "uk-UA":
                    dow = new System.DayOfWeek[] { System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday, System.DayOfWeek.Saturday, System.DayOfWeek.Sunday };
                    isWeekend = new bool[] { false, false, false, false, false, true, true };
                    break;
                // Saturday-first with Thursday and Friday as the weekend, since those days sit at
                // positions 5 and 6 in this order.
                case "ar-SA":
                    dow = new System.DayOfWeek[] { System.DayOfWeek.Saturday, System.DayOfWeek.Sunday, System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday };
                    isWeekend = new bool[] { false, false, false, false, false, true, true };
                    break;
                // Saturday-first with Saturday and Friday as the weekend, at positions 0 and 6.
                case "ar-BH":
                case "ar-EG":
                case "ar-JO":
                case "ar-KW":
                    dow = new System.DayOfWeek[] { System.DayOfWeek.Saturday, System.DayOfWeek.Sunday, System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday };
                    isWeekend = new bool[] { true, false, false, false, false, false, true };
                    break;
                // Sunday-first locales with Sunday and Saturday as the weekend. This also matches
                // zh, but not zh-Hans-CN, which PrepareLocale produces from zh and which therefore
                // goes to the default branch.
                case "al":
                case "al-AL":
                case "sq":
                case "sq-AL":
                case "ba":
                case "ba-BH":  
                case "bg":
                case "bg-BG":
                case "en-BB":
                case "en-BM":
                case "en-CA":
                case "en-GH":
                case "en-ID":
                case "en-IN":
                case "en-MY":
                case "en-NG":
                case "en-NZ":
                case "en-PH":
                case "en-SG":
                case "en-US":
                case "en-ZA":
                case "fr-CA":
                case "hy-AM":
                case "in":
                case "id":
                case "ja":
                case "ja-JP":
                case "ka":
                case "ka-GE":
                case "kk-KZ":
                case "km-KH":
                case "ko":
                case "ko-KR":
                case "lv":
                case "lv-LV":
                case "sh":
                case "sh-BA":
                case "sh-CS":
                case "sr-SP-Latn":
                case "sl":
                case "sl-SI":
                case "th":
                case "th-TH":
                case "tl":
                case "tl-PH":
                case "ur-PK":
                case "vi":
                case "vi-VN":
                case "zh":
                case "zh-CN":
                case "zh-HK":
                case "zh-TW":
                    dow = new System.DayOfWeek[] { System.DayOfWeek.Sunday, System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday, System.DayOfWeek.Saturday };
                    isWeekend = new bool[] { true, false, false, false, false, false, true };
                    break;
                // Sunday-first with Friday and Saturday as the weekend, at positions 5 and 6.
                case "ar":
                case "ar-AE":
                case "iw":
                case "iw-IL":
                case "he":
                case "he-IL":
                    dow = new System.DayOfWeek[] { System.DayOfWeek.Sunday, System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday, System.DayOfWeek.Saturday };
                    isWeekend = new bool[] { false, false, false, false, false, true, true };
                    break;
                // Only Sunday versus any other first day is distinguished, so a culture whose
                // first day is Saturday still gets the Monday-first table with a Saturday and
                // Sunday weekend.
                default:
                    bool useCulture = false;
                    if (Culture != null)
                    {
                        if (Culture.DateTimeFormat.FirstDayOfWeek == System.DayOfWeek.Sunday)
                        {
                            dow = new System.DayOfWeek[] { System.DayOfWeek.Sunday, System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday, System.DayOfWeek.Saturday };
                            isWeekend = new bool[] { true, false, false, false, false, false, true };
                            useCulture = true;
                        }
                        else
                        {
                            dow = new System.DayOfWeek[] {   System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday, System.DayOfWeek.Saturday, System.DayOfWeek.Sunday };
                            isWeekend = new bool[] { false, false, false, false, false, true, true };
                            useCulture = true;
                        }
                    }
                    // Reached only when Culture is null, and it gives the same Sunday-first tables
                    // as the empty-locale case.
                    if (!useCulture)
                    {
                        dow = new System.DayOfWeek[] { System.DayOfWeek.Sunday, System.DayOfWeek.Monday, System.DayOfWeek.Tuesday, System.DayOfWeek.Wednesday, System.DayOfWeek.Thursday, System.DayOfWeek.Friday, System.DayOfWeek.Saturday };
                        isWeekend = new bool[] { true, false, false, false, false, false, true };
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the shared array itself, so a caller that writes into it changes the week order
        /// for every other helper until the next reset.
        /// </summary>
        public static System.DayOfWeek[] LocaleGetArrayDayOfWeek()
        {
            return dow;
        }

        /// <summary>
        /// Returns the shared array itself, aligned index for index with LocaleGetArrayDayOfWeek.
        /// </summary>
        public static bool[] LocaleGetArrayIsWeekend()
        {
            return isWeekend;
        }

        /// <summary>
        /// Compares only the day of week, so the result is true for any date in any week that falls
        /// on the locale's first day.
        /// </summary>
        public static bool LocaleIsFirstDayOfWeek(System.DateTime date)
        {
            return date.DayOfWeek.Equals(LocaleFirstDayOfWeek());
        }

        public static bool LocaleIsLastDayOfWeek(System.DateTime date)
        {
            return date.DayOfWeek.Equals(LocaleLastDayOfWeek());
        }

        /// <summary>
        /// The Sunday fallback is for an empty table; every table assigned in this class holds
        /// seven days.
        /// </summary>
        public static System.DayOfWeek LocaleFirstDayOfWeek()
        {
            if (dow.Length==0)
                return DayOfWeek.Sunday;

            return dow[0];
        }

        /// <summary>
        /// Reads position 6 directly, which relies on the table holding seven days as every
        /// assignment here does.
        /// </summary>
        public static System.DayOfWeek LocaleLastDayOfWeek()
        {
            if (dow.Length==0)
                return DayOfWeek.Saturday;

            return dow[6];
        }

        /// <summary>
        /// Scans in display order for the first non-weekend position. For Monday-first European
        /// tables the result is Monday; for ar-SA it is Saturday, because position 0 is not
        /// flagged.
        /// </summary>
        public static System.DayOfWeek LocaleFirstWorkDayOfWeek()
        {
            var first = System.DayOfWeek.Monday;

            for (var i = 0; i < dow.Length; i++)
            {
                if (isWeekend[i] == false)
                {
                    first = dow[i];
                    break;
                }
            }


            return first;
        }

        /// <summary>
        /// Scans backwards from position 6. For ar-SA, positions 6 and 5 are weekend, so the result
        /// is dow[4], Wednesday; for en-US it is Friday.
        /// </summary>
        public static System.DayOfWeek LocaleLastWorkDayOfWeek()
        {
            var last = System.DayOfWeek.Friday;

            for (var i = 6; i >= 0; i--)
            {
                if (isWeekend[i] == false)
                {
                    last = dow[i];
                    break;
                }
            }

            return last;
        }

        /// <summary>
        /// Advances one day at a time, so a Saturday under a Sunday/Saturday weekend becomes the
        /// following Monday. The time of day is kept.
        /// </summary>
        public static DateTime LocaleSkipWeekends(DateTime date)
        {
            while (LocaleIsWeekend(date) == true) date = date.AddDays(1);
            return date;
        }

        /// <summary>
        /// Steps back from the date with its time removed until the locale's first weekday, at most
        /// six steps. A Wednesday under a Monday-first table gives the Monday two days earlier at
        /// midnight.
        /// </summary>
        public static DateTime LocaleGetFirstDayOfWeekDate(DateTime date)
        {
            var day = LocaleFirstDayOfWeek();
            var tomorrow = date.Date;
            while (tomorrow.DayOfWeek!=day)
            {
                tomorrow=tomorrow.AddDays(-1);
            }

            return tomorrow;
        }

        public static DateTime LocaleGetFirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        /// <summary>
        /// The first day of the next month minus one day, e.g. any day in February 2024 gives
        /// 2024-02-29.
        /// </summary>
        public static DateTime LocaleGetLastDayOfMonth(DateTime date)
        {
            return LocaleGetFirstDayOfMonth(date.Date, 1).AddDays(-1);
        }

        /// <summary>
        /// Day 1 of the date's month shifted by offset months, with the time dropped. An offset of
        /// -1 from 2024-03-15 gives 2024-02-01.
        /// </summary>
        public static DateTime LocaleGetFirstDayOfMonth(DateTime date, int offset)
        {
            date = LocaleGetFirstDayOfMonth(date);
            if (offset != 0)
            {
                date = date.AddMonths(offset);
            }
            return date;
        }

        /// <summary>
        /// Counts the week rows a month calendar needs. It starts at the week-start on or before
        /// the 1st, which may fall in the previous month, and adds seven days per row while still
        /// in the month. For June 2024 with Sunday first, it starts on May 26 and passes June 2, 9,
        /// 16, 23 and 30 before July 7 stops it, giving 6.
        /// </summary>
        public static int LocaleGetNumberOfWeeksInMonth(DateTime date)
        {
            var numberOfWeeks = 0;
            var month = date.Month;
            var begin = LocaleGetFirstDayOfWeekDate(LocaleGetFirstDayOfMonth(date));
            do
            {
                numberOfWeeks++;
                begin = begin.AddDays(7);
            } while (begin.Month == month);

            return numberOfWeeks;
        }

        /// <summary>
        /// Finds the day's position in the display order and returns the weekend flag at that
        /// position; a day missing from the table counts as a weekday.
        /// </summary>
        public static bool LocaleIsWeekend(DateTime date)
        {
            bool answer = false;
            var dayOfWeek = date.DayOfWeek;
            for (int i=0; i < dow.Length; i++)
            {
                if (dow[i] == dayOfWeek)
                {
                    if (isWeekend.Length < i)  //shouldn't happen, but better safe than sorry
                        break;
                    answer = isWeekend[i];
                    break;
                }
            }

            return answer;
        }

        /// <summary>
        /// Takes a display position, not a DayOfWeek value. Out-of-range positions return false,
        /// and position 0 is the locale's first day rather than Sunday.
        /// </summary>
        public static bool LocaleIsWeekend(int ind)
        {
            return (( ind < isWeekend.Length) && (ind >= 0) && isWeekend[ind] == true);
        }

        public static bool LocaleIsWeekday(DateTime date)
        {
            return LocaleIsWeekend(date) == false;
        }

        /// <summary>
        /// Uses only the culture's day names; the week order tables play no part.
        /// </summary>
        public static string LocaleGetDowNameFull(DateTime date)
        {
            return Culture.DateTimeFormat.GetDayName(date.DayOfWeek);
        }

        public static string LocaleGetDowNameAbbreviated(DateTime date)
        {
            return Culture.DateTimeFormat.GetAbbreviatedDayName(date.DayOfWeek);
        }

        /// <summary>
        /// Maps a display position to its weekday, with Sunday for positions outside the table.
        /// </summary>
        public static DayOfWeek LocaleGetDowFromIndex(int dow_index)
        {
            var result =System.DayOfWeek.Sunday;
            if (dow_index >= 0 && dow_index < dow.Length)
            {
                result = dow[dow_index];
            }
            return result;
        }

        /// <summary>
        /// Inverse of LocaleGetDowFromIndex. It returns 0 if the day is not found, which cannot be
        /// told apart from the first position.
        /// </summary>
        public static int LocaleGetIndexFromDow(DayOfWeek dowValue)
        {
            var result = 0;
            for (var i = 0; i < dow.Length; i++)
            {
                if (dow[i]==dowValue)
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Position of the first working day in display order. For en-US (Sunday-first) this is 1,
        /// and for Monday-first tables it is 0. If every day were flagged, 0 is returned.
        /// </summary>
        public static int LocaleFirstWeekdayOffset()
        {
            int result = 0;
            for (int i = 0; i < isWeekend.Length; i++)
            {
                if (isWeekend[i] == false)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Position of the last working day. For en-US this is 5 (Friday), and for ar-SA it is 4.
        /// If every day were flagged, the last position is returned.
        /// </summary>
        public static int LocaleLastWeekdayOffset()
        {
            int result = isWeekend.Length - 1;
            for (int i = isWeekend.Length - 1; i >= 0; i--)
            {
                if (isWeekend[i] == false)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        
        /// <summary>
        /// Tests the prepared locale, not NormalizedLocaleString, so an overridden Arabic user is
        /// checked as en-GB. zh, zh-Hans-CN, ja-JP and ko-KR all match by prefix.
        /// </summary>
        public static bool IsLocaleChineseJapanseKorean
        {
            get
            {
                var result = false;
                var normalizedLocale = Locale;

                if (normalizedLocale.StartsWith("zh")
                  || normalizedLocale.StartsWith("ja")
                  || normalizedLocale.StartsWith("ko")
                  )
                {
                    result = true;
                }
                return result;
            }
        }



        #endregion

        /// <summary>
        /// this is the language of the user, can be loaded and set like the locale
        /// is set in one place but used in several
        /// </summary>
        public static String Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
            }
        }

        /// <summary>
        /// No setter exists; the culture changes only through initCultureInfo, normally as part of
        /// PrepareLocale.
        /// </summary>
        public static CultureInfo Culture
        {
            get
            {
                return _cultureInfo;
            }
        }

        /// <summary>
        /// Produces a language name for a calendar control from the culture name. A name with a
        /// second hyphen is first replaced by its parent culture's name when that parent has one.
        /// If a second hyphen remains, a leading part of the name ending before it is returned.
        /// Otherwise the name is returned when the IsSomething check accepts it, else null.
        /// </summary>
        public static string GetCalendarViewLanguage()
        {
            var name = Culture.Name;

            if (name.IndexOf('-', (name.IndexOf('-') + 1) ) > -1 && Culture.Parent != null && string.IsNullOrEmpty(Culture.Parent.Name) == false)
            {
                name = Culture.Parent.Name;
            }

            // calendar language wants the language like en-US or en-GB but not Chinese style language like en-Latn-US
            var index = name.IndexOf('-', (name.IndexOf('-') + 1));
            if (index > -1)
            {
                return name.Substring(0, index - 1);
            }
            else if (name.IsSomething(true))
            {
                return name;
            }
            return null;
        }

        /// <summary>
        /// Joins the calendar date of the first value with the hour, minute and second of the
        /// second, dropping milliseconds. For example, 2024-03-05 plus 14:30:15.500 gives
        /// 2024-03-05 14:30:15. Without a time component the result is midnight, and without a date
        /// component it is null.
        /// </summary>
        public static DateTime? GetDateTimeFromComponents(DateTime? dateComponent, DateTime? timeComponent)
        {
            if (!dateComponent.HasValue)
            {
                return null;
            }

            // Default to midnight if no time is set
            var dateTime = dateComponent.Value.Date; 

            if (timeComponent.HasValue)
            {
                var time = timeComponent.Value;
                dateTime = dateTime.Add(new TimeSpan(time.Hour, time.Minute, time.Second));
            }

            return dateTime;
        }

        // Format Conversions
        // from SFDC string UTC format to the local user format
        // this method is primarily used to display values in records
        public static string convertDatetimeToLocalUserFormat(string value)
        {
            // The input is returned unchanged when it does not match the exact layout, including
            // null. On success the parsed instant comes back as local time, so g shows the user's
            // local clock, e.g. 2024-03-05T14:30:00.000Z at UTC+1 in en-US gives 3/5/2024 3:30 PM.
            DateTime date = new DateTime();
            var result = value;

            // SFDC exchanges standard format dates/times in a string using the format below
            // Okay to do this because there SFDC requires that the time must be recorded in UTC
            if (DateTime.TryParseExact(value,
                                       "yyyy-MM-ddTHH:mm:ss.fffK",
                                       System.Globalization.CultureInfo.InvariantCulture,
                                       DateTimeStyles.AssumeUniversal,
                                       out date)) 
            {
                result = date.ToString("g", Culture);
            }
            return result;
        }

        /// <summary>
        /// Same parse as the method above, but formatted with f, the full long date plus short
        /// time, e.g. Tuesday, March 5, 2024 3:30 PM for the same input in en-US.
        /// </summary>
        public static string convertDatetimeToLongLocalUserFormat(string value)
        {
            DateTime date = new DateTime();
            var result = value;
            if (DateTime.TryParseExact(value, "yyyy-MM-ddTHH:mm:ss.fffK", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
            {
                result = date.ToString("f", Culture);
            }
            return result;
        }

        // converts a local format datetime into the format used by the assets at rest in SQLite
        public static string convertDatetimeToDbFormat(string value)
        {
            DateTime date = new DateTime();
            var result = value;

            // Parses in the user's culture and keeps the clock time without any UTC shift, so
            // 3/5/2024 2:30 PM in en-US becomes 2024-03-05T14:30:00.000. Unparseable text is
            // returned as given.
            if (DateTime.TryParse(value, Culture, DateTimeStyles.AssumeLocal, out date))
            {
                result = date.ToString(TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            }
            return result;
        }

        // convert SFDC date/time to a string and use locale format
        public static string convertDatetimeToLocal(string value)
        {
            DateTime date = new DateTime();
            var result = value;

            // With AssumeUniversal the parsed value comes back in local time, so the output is the
            // local wall-clock time without a zone suffix, e.g. 2024-03-05T14:30:00.000Z at UTC+2
            // gives 2024-03-05T16:30:00.000.
            if (DateTime.TryParseExact(value, DBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
            {
                // SFDC does not apparently retain timezone, so these are actually UTC
                result = date.ToString(TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture);

            }
            return result;
        }

        //used only to convert a DateOfBirth in child account
        public static string convertDateToDB(string value)
        {
            DateTime date = new DateTime();
            var result = value;

            // Parses with the invariant culture as local, then keeps only the parsed calendar
            // date, so the day does not shift with the time zone.
            if (DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date))
            {
                // Marking the date as UTC makes the UTC conversion in convertSourceDateToDBString
                // leave it alone, so 2024-03-05 stays 2024-03-05 in every time zone.
                date = DateTime.SpecifyKind(date.Date, DateTimeKind.Utc);

                result = convertSourceDateToDBString(date);
            }
            return result;
        }

        // format a DateTime to "date" format
        public static string convertDatetimeToDB(string value)
        {
            DateTime date = new DateTime();
            var result = value;

            if (DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date))
            {
                // The parsed local value is shifted to UTC before formatting, so 2024-03-05 14:30
                // at UTC+2 is stored as 2024-03-05T12:30:00.000Z.
                date = TimeZoneInfo.ConvertTime(date, TimeZoneInfo.Utc);

                result = convertSourceDatetimeToDBString(date);
            }
            return result;
        }

        /// <summary>
        /// Hours outside 0 to 23 return the current time unchanged. Otherwise the current time is
        /// shifted by the local UTC offset, set to the given hour with zero minutes, seconds and
        /// milliseconds, and then shifted back by the same offset.
        /// </summary>
        public static DateTime getLocalHour(int hour)
        {
            DateTime now = DateTime.Now;
            if (hour < 0 || hour > 23) return now;

            TimeZoneInfo localZone = TimeZoneInfo.Local;
            TimeSpan offset = localZone.GetUtcOffset(now);
            now = now.Add(offset);
            now = now.AddHours(hour - now.Hour);
            now = now.AddMinutes(0 - now.Minute);
            now = now.AddSeconds(0 - now.Second);
            now = now.AddMilliseconds(0 - now.Millisecond);
            offset = offset.Negate();
            now = now.Add(offset);

            return now;
        }

        /// <summary>
        /// This function adds days to a DB date (YYYY-MM-DD format)
        /// </summary>
        /// <param name="value">The DB date</param>
        /// <param name="days">The number of days to add</param>
        /// <returns>string formated as DB date</returns>
        public static string addDaysToDate(string value, int days)
        {
            string result = value;
            DateTime date = new DateTime();

            // Only exact yyyy-MM-dd input is changed; anything else is returned as given. Month
            // and year boundaries roll over, so 2024-02-28 plus 2 days gives 2024-03-01.
            if (DateTime.TryParseExact(value, DBDATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date))
            {
                result = date.AddDays(days).ToString(DBDATEFORMAT, CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// This function adds days to the current date
        /// </summary>
        /// <param name="days">The number of days to add</param>
        /// <returns>string formated as DB date</returns>
        public static string AddDaysToCurrentDate(int days)
        {
            DateTime date = DateTime.Now;
                      
            date = date.AddDays(days);
           
            // Based on the local clock, so near midnight the result differs from a UTC-based date.
            return date.ToString(DBDATEFORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// AddMonths clamps to the last valid day, so from January 31, 2024 one month ahead gives
        /// 2024-02-29.
        /// </summary>
        public static string AddMonthsToCurrentDate(int months)
        {
            DateTime date = DateTime.Now;

            date = date.AddMonths(months);

            return date.ToString(DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
        }

        // returns the system date in NB format yyyy-MM-dd
        public static string todaysDate()
        {
            return DateTime.Now.ToString(DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
        }

        // format from DB date to user format
        public static string convertDateFormatDbToUser(string value)
        {
            DateTime date = new DateTime();
            var result = value;

            if (DateTime.TryParseExact(value, DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date))
            {
                // The short date pattern of the user's culture, e.g. 2024-03-05 becomes 05.03.2024
                // for de-DE; input that does not match is returned unchanged.
                result = date.ToString("d", Culture);
            }
            return result;
        }

        // Returns the current time in the DB time format measured in UTC
        public static string getDBNow()
        {
            // Formats the UTC clock in the DB layout, e.g. 2024-03-05T14:30:00.000Z.
            return convertSourceDatetimeToDBString(DateTime.UtcNow);
        }

        /// <summary>
        /// Always the invariant yyyy-MM-dd layout, whatever the user's culture; the time and kind
        /// of the value are ignored.
        /// </summary>
        public static string DateToString(DateTime datetime)
        {
            return datetime.ToString(DBDATEFORMAT, CultureInfo.InvariantCulture);
        }

        public static string DateToString(DateTime? datetime)
        {
            if (datetime.HasValue)
            {
                return DateToString((DateTime)datetime);
            }
            return null;
        }

        /// <summary>
        /// The value is converted to UTC first; a value of unspecified kind is treated as local
        /// time. At UTC+1, 2024-03-05 15:30 local becomes 2024-03-05T14:30:00.000Z.
        /// </summary>
        public static string convertSourceDatetimeToDBString(DateTime? datetime)
        {
            if (datetime == null)
            {
                return null;
            }

            DateTime date = ((DateTime)datetime).ToUniversalTime();
            return date.ToString(DBDATETIMEFORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The UTC conversion can change the day: local 2024-03-05 00:30 at UTC+2 is written as
        /// 2024-03-04. Callers that need the calendar date kept, such as convertDateToDB, pass a
        /// UTC-kind value.
        /// </summary>
        public static string convertSourceDateToDBString(DateTime? datetime)
        {
            if (datetime == null) return null;
            DateTime date = ((DateTime)datetime).ToUniversalTime();
            return date.ToString(DBDATEFORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converted to UTC and written in the space-separated trigger layout, which
        /// convertTriggerStringToLocalDateTime reverses.
        /// </summary>
        public static string convertSourceDatetimeToSFDCTriggerDT(DateTime? datetime)
        {
            if (datetime == null) return null;
            DateTime date = ((DateTime)datetime).ToUniversalTime();
            return date.ToString(TRIGGERDATETIMEFORMAT, CultureInfo.InvariantCulture);
        }

        // convert datetime string from the db to localtime datetime
        // triggered time doesn't have the same format as server sync time
        public static DateTime? convertTriggerStringToLocalDateTime(string date)
        {
            DateTime dateTime = new DateTime();
            if (DateTime.TryParseExact(date, TRIGGERDATETIMEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                // The parsed value has unspecified kind, and ToLocalTime treats such a value as
                // UTC, so 2024-03-05 14:30:00 becomes 15:30 at UTC+1.
                return dateTime.ToLocalTime();
            }
            return null;
        }

        public static DateTime? convertDBStringToLocalDate(string date)
        {
            DateTime dateTime = new DateTime();
            if (DateTime.TryParseExact(date, DBDATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                // Returned with unspecified kind and no zone shift; null when the text is not
                // exactly yyyy-MM-dd.
                return dateTime; // DB dates are assumed to be local only
            }
            return null;
        }

        //there's a bit of string workaround below
        //so it doesn't convert the Z which is supposed to be timezone
        public static DateTime? ConvertDBStringToLocalTime(string timeString)
	    {
		    if (string.IsNullOrWhiteSpace(timeString)) 
                return null;

            DateTime dateTime;

            // Trim removes Z characters from both ends, and this overload parses with the thread's
            // current culture, not Culture. Without the Z the value keeps the stored clock digits
            // and receives no zone conversion.
            if (!DateTime.TryParse(timeString.Trim('Z'), out dateTime)) 
                return null;

		    return dateTime;
	    }

        /// <summary>
        /// Requires the exact DB layout including milliseconds and the trailing Z. The result is
        /// local time, so 2024-03-05T14:30:00.000Z at UTC+1 gives 15:30 local.
        /// </summary>
        public static DateTime? convertDBStringToLocalDateTime(string date)
        {
            DateTime dateTime = new DateTime();
            if (DateTime.TryParseExact(date, DBDATETIMEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                return dateTime.ToLocalTime();
            }
            return null;
        }

        /// <summary>
        /// Parses in the user's culture. Text carrying a zone or offset comes back converted to
        /// UTC, while text without one keeps its clock time.
        /// </summary>
        public static DateTime? getDateFromString(string date)
        {
            DateTime dateTime = new DateTime();
            if (DateTime.TryParse(date, Culture, DateTimeStyles.AdjustToUniversal, out dateTime))
            {
                return dateTime;
            }
            return null;
        }

        /// <summary>
        /// Lenient invariant-culture parse that accepts the DB layouts among others and applies no
        /// adjustment beyond what the text itself specifies.
        /// </summary>
        public static DateTime? getDateFromDB(string date)
        {
            DateTime dateTime = new DateTime();
            if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                return dateTime;
            }
            return null;
        }

        /// <summary>
        /// Tries the whole string in the user's culture first; if that fails, it tries the second
        /// space-separated token alone, e.g. the 14:30 in 2024-03-05T 14:30. The result uses the
        /// culture's short time pattern, and an empty string is returned when neither parse works.
        /// </summary>
        public static string getTimePartOfDateTime(string date)
        {
            DateTime dateTime = new DateTime();
            if (DateTime.TryParse(date, Culture, DateTimeStyles.None, out dateTime))
            {
                return dateTime.ToString("t", Culture); 
            }
            string[] splitParts = date.Split(' ');
            if ((splitParts.Length > 1) && (DateTime.TryParse(splitParts[1], Culture, DateTimeStyles.None, out dateTime)))
            {
                return dateTime.ToString("t", Culture);
            }
            return "";
        }

        /// <summary>
        /// Falls back to parsing only the first space-separated token. If that fails too, the token
        /// is returned as it stands rather than an empty string.
        /// </summary>
        public static string getDatePartOfDateTime(string date)
        {
            DateTime dateTime = new DateTime();
            if (DateTime.TryParse(date, Culture, DateTimeStyles.None, out dateTime))
            {
                return dateTime.ToString("d", Culture);
            }
            string[] splitParts = date.Split(' ');
            if (DateTime.TryParse(splitParts[0], Culture, DateTimeStyles.None, out dateTime))
            {
                return dateTime.ToString("d", Culture);
            }
            // just return the date string
            return splitParts[0];
        }

        /// <summary>
        /// Zeroes the hour and minute of the parsed value, keeps its seconds, and writes it in the
        /// UTC DB layout. At UTC+1, 3/5/2024 2:30 PM in en-US gives 2024-03-04T23:00:00.000Z.
        /// Unparseable input gets a fixed midnight suffix appended to the text as given.
        /// </summary>
        public static string getLocalMidnight(string date)
        {
            DateTime dateTime = new DateTime();
            if (DateTime.TryParse(date, Culture, DateTimeStyles.None, out dateTime))
            {
                TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(dateTime);

                dateTime = dateTime.AddHours(0 - dateTime.Hour);
                dateTime = dateTime.AddMinutes(0 - dateTime.Minute);

                return  convertSourceDatetimeToDBString(dateTime);
                
            }
            return date + "T" + "00:00:000.000Z";
        }

        /// <summary>
        /// Checks whether today's short date starts with the four-digit year: true for 2024/03/05
        /// in ja-JP, false for 3/5/2024 in en-US.
        /// </summary>
        public static bool IsLocaleYearFirst()
        {
            var testDate = DateToString(DateTime.Today, "d");
            var yearString = DateToString(DateTime.Today, "yyyy");
            return testDate.IndexOf(yearString) == 0 ? true : false;
        }
        /// <summary>
        /// Cuts the year-month pattern down to its year part. For en-US, MMMM yyyy has yyyy after
        /// M, so the part from yyyy onward is kept, giving yyyy. For a pattern like yyyy/M, the
        /// part before M is kept, giving yyyy/. A pattern without yyyy or without M falls back to
        /// yyyy.
        /// </summary>
        public static string LocaleYearFormat
        {
            get
            {
                var format = Culture.DateTimeFormat.YearMonthPattern;
                if (string.IsNullOrEmpty(format))
                    format = "yyyy";
                else
                {
                    var indexY = format.IndexOf("yyyy");
                    var indexM = format.IndexOf("M");
                    if (indexY >= 0 && indexM >= 0)
                    {
                        if (indexY < indexM)
                            format = format.Substring(0, indexM);
                        else
                            format = format.Substring(indexY);
                    }
                    else
                        format = "yyyy";
                }

                return format;
            }
        }

        /// <summary>
        /// Formats with the year pattern above, so any literal kept from the year-month pattern
        /// appears in the result.
        /// </summary>
        public static string LocaleGetYear(DateTime date)
        {
            return date.ToString(LocaleYearFormat);
        }

        /// <summary>
        /// If the culture's abbreviated month for the probe date is a single character, the full
        /// month name is used instead, so the label never shrinks to one character.
        /// </summary>
        public static string LocaleGetMonthAbbreviated(DateTime date)
        {
            if (DateToString(testDate, "MMM").Length == 1)
                return DateToString(date, "MMMM");
            return DateToString(date, "MMM");
        }

        /// <summary>
        /// Y is the culture's year-month pattern, so the order of month and year follows the user's
        /// culture, e.g. March 2024 for en-US.
        /// </summary>
        public static string getMonthYearOrYearMonth(DateTime date)
        {
            return DateToString(date, "Y");
        }

       
        /// <summary>
        /// Appends 48 half-hour entries to the existing items, starting at 7:00 AM and running
        /// through the evening and past midnight to 6:30 AM. Each time is parsed with the invariant
        /// culture and the NoCurrentDateDefault style, then shown with the user's short time
        /// pattern, e.g. 19:30 for de-DE.
        /// </summary>
        public static void addTimes(ref ComboBox callTime)
        {
            DateTime thisCallTime;
            DateTime.TryParse("07:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("07:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("08:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("08:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("09:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("09:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("10:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("10:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("11:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("11:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("12:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("12:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("01:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("01:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("02:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("02:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("03:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("03:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("04:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("04:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("05:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("05:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("06:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("06:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("07:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("07:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("08:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("08:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("09:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("09:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("10:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("10:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("11:00 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("11:30 PM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("12:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("12:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("01:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("01:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("02:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("02:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("03:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("03:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("04:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("04:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("05:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("05:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("06:00 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));

            DateTime.TryParse("06:30 AM", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out thisCallTime);
            callTime.Items.Add(thisCallTime.ToString("t", Culture));
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so usd and unknown codes fall through to the
        /// plain ToString result, which uses the thread's culture rather than Culture. The symbol
        /// is a literal in the custom format, while group and decimal separators come from Culture,
        /// e.g. 1234.5 with EUR in de-DE gives €1.234,50.
        /// </summary>
        public static string formatCurrency(string currencyIsoCode, decimal value)
        {
            string result = value.ToString();

            if (currencyIsoCode == null)
            {
                return result;
            }

            // The three dollar currencies share one symbol, so they cannot be told apart in the
            // output.
            if (currencyIsoCode.Equals("USD") || currencyIsoCode.Equals("CAD") || currencyIsoCode.Equals("AUD"))
            {
                result = value.ToString("$##,#0.00", Culture.NumberFormat);
            }
            else if (currencyIsoCode.Equals("EUR"))
            {
                result = value.ToString("€##,#0.00", Culture.NumberFormat);
            }
            else if (currencyIsoCode.Equals("JPY"))
            {
                result = value.ToString("¥##,#0", Culture.NumberFormat);
            }
            else if (currencyIsoCode.Equals("CNY"))
            {
                result = value.ToString("¥##,#0.00", Culture.NumberFormat);
            }
            else if (currencyIsoCode.Equals("GBP"))
            {
                result = value.ToString("£##,#0.00", Culture.NumberFormat);
            }
            else if (currencyIsoCode.Equals("CHF"))
            {
                result = value.ToString("S₣##,#0.00", Culture.NumberFormat);
            }
            return result;
        }

        // converts datetime to string for display
        public static string DateToString(DateTime? datetime, CultureInfo culture)
        {
            // DateTime.MinValue is treated like null and gives an empty string rather than
            // 0001-01-01.
            if (datetime == null || datetime == DateTime.MinValue)
            {
                return string.Empty;
            }

            if (culture == null || culture == CultureInfo.InvariantCulture)
            {
                return ((DateTime)datetime).ToString(DBDATEFORMAT, CultureInfo.InvariantCulture);
            }
            else
            {
                return ((DateTime)datetime).ToString("d", culture);
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, this uses the user's culture, so month and day names
        /// are localized, e.g. MMM for March gives Mär for de-DE.
        /// </summary>
        public static string DateToString(DateTime datetime, string format)
        {
            return (datetime).ToString(format, _cultureInfo);
        }

        
        /// <summary>
        /// Adds the local zone's short name after the g format only when the display setting is on,
        /// e.g. 3/5/2024 2:30 PM, followed by a comma and the abbreviation.
        /// </summary>
        public static string GetDateTimeStringWithTimeZone(DateTime? dateTime)
        {
            if (dateTime == null)
            {
                return string.Empty;
            }

            string display_date = LocalizationUtils.DateToString((DateTime)dateTime, "g");

            if (LocalizationUtils.ShouldDisplayTimeZone())
            {
                display_date = display_date + ", " + LocalizationUtils.TimeZoneShortName((DateTime)dateTime);
            }

            return display_date;
        }


        // use this version for displaying time timezone does not matter
       public static string TimeToString(DateTime dateTime, CultureInfo cultureInfo = null)
        {
            // The fallback order is the argument, then the shared culture, then the invariant
            // culture.
            if (cultureInfo == null)
            {
                cultureInfo = _cultureInfo ?? CultureInfo.InvariantCulture;
            }
            return dateTime.ToString("t", cultureInfo);
        }

        // use this version for displaying time timezone does not matter
        public static string TimeToString(object dateTimeValue, CultureInfo cultureInfo = null)
        {
            // Anything other than a boxed DateTime, null included, gives an empty string.
            if (dateTimeValue is DateTime)
            {
                var dateTime = (DateTime)dateTimeValue;
                return TimeToString(dateTime, cultureInfo);
            }

            return string.Empty;
        }

        // use this version for converting between Mobile and SFDC
        public static string ConvertTimeToDbTimeString(object dateTimeValue)
        {
            // Always 24-hour HH:mm:ss with invariant digits, e.g. 14:05:09; the date part is
            // dropped.
            if (dateTimeValue is DateTime)
            {
                return ((DateTime)dateTimeValue).ToString(DB_TIME_FORMAT, CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }

        // converts datetime to string for db
        public static string DatetimeToString(DateTime datetime, CultureInfo culture, bool UTC = false)
        {
            // The MinValue check runs before the UTC conversion, so only the exact minimum value
            // maps to an empty string. With the invariant or a null culture the DB layout is used,
            // otherwise the culture's g pattern.
            if (datetime == DateTime.MinValue)
            {
                return string.Empty;
            }
            if (UTC)
            {
                datetime = datetime.ToUniversalTime();
            }
            if (culture == null || culture == CultureInfo.InvariantCulture)
            {
                return datetime.ToString(DBDATETIMEFORMAT, CultureInfo.InvariantCulture);
            }
            else
            {
                return datetime.ToString("g", culture);
            }
        }

        /// <summary>
        /// Parses in the given culture, and with a null culture in the thread's current culture.
        /// Text without a zone is taken as local time; unparseable text gives null.
        /// </summary>
        public static DateTime? TargetStringToSourceDate(string value, CultureInfo cultureInfo)
        {
            DateTime retVal;

            if (DateTime.TryParse(value, cultureInfo, DateTimeStyles.AssumeLocal, out retVal))
            {
                return retVal;
            }

            return null;
        }
        
       
        /// <summary>
        /// Returns true if the current culture format contains an AM/PM designator, false otherwise.
        /// </summary>
        /// <returns></returns>
        public static bool UseAmPmDesignator()
        {
            bool amPmDesignatorUsed = !String.IsNullOrEmpty(Culture.DateTimeFormat.AMDesignator);

            // A culture can define an AM designator yet use a 24-hour short time pattern.
            // Formatting 1:00 AM today and looking for the designator separates the two: en-US
            // gives 1:00 AM, so true, while a pattern such as HH:mm gives 01:00, so false.
            if (amPmDesignatorUsed)
            {
                // Make sure the short time pattern contains any non-empty designator
                amPmDesignatorUsed = DateToString(DateTime.Today.AddHours(1), Culture.DateTimeFormat.ShortTimePattern).Contains(Culture.DateTimeFormat.AMDesignator);
            }

            return amPmDesignatorUsed;
        }

        /// <summary>
        /// Looks up the language picklist for the object and record type and returns the label
        /// whose entry name equals the code. An unknown code is returned unchanged, and an empty
        /// code gives an empty string without a lookup.
        /// </summary>
        public static string CultureCodeNameToLanguage (string objectName, string objectTypeId, string codeName)
        {
            if (String.IsNullOrEmpty(codeName))
                return String.Empty;

            var languages = MetadataProvider.GetPicklistEntries(objectName, "language__v", objectTypeId);
            var selectedLanguage = languages.FirstOrDefault(i => i.Name == codeName);

            return selectedLanguage?.Label ?? codeName;
        }

        /// <summary>
        /// Built from the prepared locale on first read and cached until PrepareLocale clears it.
        /// </summary>
        public static RegionInfo UserRegionInfo
        {
            get {
                if (_userRegionInfo == null)
                {
                    _userRegionInfo = new RegionInfo(Locale);
                }
                
                return _userRegionInfo;
            }
        }
        private static void ResetUserRegionInfo()
        {
            _userRegionInfo = null;
        }

        /// <summary>
        /// Replaces the cached region directly; the next PrepareLocale call clears it again.
        /// </summary>
        public static void SetRegionForUnitTest(CultureInfo testCulture)
        {
            _userRegionInfo = new RegionInfo(testCulture.Name);
        }

        /// <summary>
        /// Reads the setting on every call; only the value 1 turns the zone suffix on, and a
        /// missing setting counts as 0.
        /// </summary>
        public static bool ShouldDisplayTimeZone()
        {
            return SettingsManager.Instance.GetIntegerWithDefault("time_zone_display__v", string.Empty, string.Empty, 0, "tortenex_settings__v") == 1;
        }

        /// <summary>
        /// For the invariant culture, whose name is empty, the system's standard or daylight zone
        /// name is returned. Otherwise culture-specific abbreviations come from the TimeZoneNames
        /// library, falling back to the system names when an abbreviation is null or the lookup
        /// throws.
        /// </summary>
        public static string TimeZoneShortName(DateTime input)
        {
            var timeZone = TimeZoneInfo.Local;

            //a non-culture specific response
            if (string.IsNullOrEmpty(Culture.Name))
            {
                return timeZone.IsDaylightSavingTime(input) == false ? timeZone.StandardName : timeZone.DaylightName;
            }

            //replacement for GetAbbreviationsByCulture
            //from TimeZoneNames

            try
            {
                var nameList = TimeZoneNames.TZNames.GetAbbreviationsForTimeZone(timeZone.Id, Culture.Name);
                return timeZone.IsDaylightSavingTime(input) == false ? nameList.Standard ?? timeZone.StandardName : nameList.Daylight ?? timeZone.DaylightName;
            }
            catch
            {
                return timeZone.IsDaylightSavingTime(input) ? timeZone.DaylightName : timeZone.StandardName;
            }
        }

        /// <summary>
        /// Removes the local zone's daylight and standard names, then the trailing separator and
        /// spaces. For example, 3/5/2024 2:30 PM, Pacific Standard Time becomes 3/5/2024 2:30 PM.
        /// Only these full names are removed, not the abbreviations TimeZoneShortName can return.
        /// </summary>
        public static string RemoveTimeZoneShortName(string dateTimeWithTimezone, char separator = ',')
        {
            if (string.IsNullOrEmpty(dateTimeWithTimezone))
            {
                return string.Empty;
            }

            var timeZone = TimeZoneInfo.Local;

            return dateTimeWithTimezone.Trim().Replace(timeZone.DaylightName, string.Empty)
                                             .Trim().Replace(timeZone.StandardName, string.Empty)
                                             .Trim().TrimEnd(separator, ' ');
        }

        /// <summary>
        /// Converts a .NET short date pattern into placeholder form, one placeholder per
        /// separator-delimited part. M/d/yyyy with / gives
        /// {month.integer}/{day.integer}/{year.full}, and dd.MM.yyyy with . gives
        /// {day.integer(2)}.{month.integer(2)}.{year.full}. An unrecognized part adds nothing, but
        /// its separator is still written.
        /// </summary>
        public static string ShortDatePatterntoDatePattern(string shortDatePattern, string dateSeparator)
        {
            var dateParts = shortDatePattern.Split(dateSeparator);
            string datePattern = string.Empty;

            foreach (var datePart in dateParts)
            {
                switch (datePart.Length)
                {
                    case 1:

                        switch (datePart)
                        {
                            case "d":
                                datePattern = datePattern + "{day.integer}";
                                break;
                            case "M":
                                datePattern = datePattern + "{month.integer}";
                                break;
                        }
                   
                        break;

                    case 2:

                        switch (datePart)
                        {
                            case "dd":
                                datePattern = datePattern + "{day.integer(2)}";
                                break;
                            case "MM":
                                datePattern = datePattern + "{month.integer(2)}";
                                break;
                            case "yy":
                                datePattern = datePattern + "{year.full(2)}";
                                break;
                        }

                        break;

                    case 4:
                        
                        switch (datePart)
                        {
                            case "yyyy":
                                datePattern = datePattern + "{year.full}";
                                break;
                        }

                        break;
                }
                
                // A separator follows every part, and after the loop the final character is
                // removed, which drops the separator after the last part.
                datePattern = datePattern + dateSeparator;
            }

            //trim the last separator
            datePattern = datePattern.Substring(0, datePattern.Length - 1);

            // Empty only when no part was recognized and a single part remained, e.g. MMMM gives
            // an empty result, in which case the month/day/year default is used.
            if (datePattern != string.Empty)
            {
                return datePattern;
            }

            return "{month.integer}/{day.integer}/{year.full}";
        }

        /// <summary>
        /// Labels a moment relative to today in local time. The same day gives the short time, or
        /// the localized word for today in lower case. Within seven days either way it gives the
        /// weekday's message text. Anything further away gives the short date. Both the value and
        /// today are taken as local dates before comparing.
        /// </summary>
        public static string FormatRelativeDateTime(DateTime? dateTime, bool useRelativeDateLabels = false)
        {
            if (dateTime == null)
            {
                return string.Empty;
            }

            var timeZone = TimeZoneInfo.Local;
            DateTime localtime;

            // UTC values are converted to the local zone, and local values are used as they are.
            // Unspecified values are only relabeled as local, so their clock digits are not
            // shifted.
            if (dateTime.Value.Kind == DateTimeKind.Utc)
            {
                localtime = TimeZoneInfo.ConvertTimeFromUtc(dateTime.Value, timeZone);
            }
            else if (dateTime.Value.Kind == DateTimeKind.Local)
            {
                localtime = dateTime.Value;
            }
            else
            {
                // Unspecified, just set it to local time and move on
                localtime = DateTime.SpecifyKind(dateTime.Value, DateTimeKind.Local);
            }

            var culture = LocalizationUtils.Culture;

            var today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
            var todayDate = today.Date;

            if (localtime.Date == todayDate)
            {
                if (useRelativeDateLabels)
                {
                    return MessageManager.getMessageCatalogWithDefault("Today", MessageCatalogConstants.MSG_CAT_COMMON, "Today").ToLower();
                }

                return localtime.ToString("t", culture);
            }

            // Whole-day difference between calendar dates, so 23:59 yesterday counts as -1
            // regardless of the hour.
            var daysDifference = (localtime.Date - todayDate).TotalDays;

            // The catalog key is the English DayOfWeek name, e.g. Friday, which also serves as the
            // default text. With today Wednesday March 6, March 1 gives -5 and shows Friday, while
            // February 20 gives -15 and falls through to the short date.
            if ((daysDifference >= -7) && (daysDifference <= 7))
            {
                var day = localtime.DayOfWeek.ToString();

                return MessageManager.getMessageCatalogWithDefault(day, MessageCatalogConstants.MSG_CAT_COMMON, day);
            }
            else 
            {
                return localtime.ToString("d", culture);
            }
        }
     }
 }
