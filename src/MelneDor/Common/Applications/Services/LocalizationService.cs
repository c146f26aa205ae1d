/*
 * Turns a message key into user-facing text by trying three sources in order: the message service
 * across a fixed, ordered list of categories, then a bundled translation file for one language,
 * then a built-in English table. The language is worked out once from the culture passed to the
 * constructor. The constructor then parses the translation file into a dictionary keyed by
 * language and message type. That load holds the write side of a reader-writer lock and each
 * lookup holds the read side, so a lookup made during the load waits and then sees the finished
 * cache. A key that none of the sources has yields null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using System.Threading;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Settings;
using SeltaVo.Localization;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Service to look up localized text
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LocalizationService : ILocalizationService
    {
        #region Member Variables

        /// <summary>
        /// Built-in English fallback used when neither the server messages nor the bundled
        /// translation file has the text. The keys are enum values, some written as RISE_OFFSET
        /// plus a number. Entries with {0} are format strings filled in by the caller.
        /// </summary>
        private static Dictionary<LocalizedMessageType, string> _DefaultCache = new Dictionary<LocalizedMessageType, string>()
        {
            { LocalizedMessageType.VERSION, "Version" },
            { LocalizedMessageType.UpdateApp, "Upgrading application..." },
            { LocalizedMessageType.CanNotStartMeeting, "Cannot start the remote meeting" },
            { LocalizedMessageType.ScreenSharingWindowTitle, "Select a window or an application that you want to share" },
            { LocalizedMessageType.ShareComputerSound, "Share computer sound" },
            { LocalizedMessageType.OptimizeForFullScreenVideoClip, "Optimize for full screen video clip" },
            { LocalizedMessageType.ShareScreen, "Share" },
            { LocalizedMessageType.PleaseLogIntoCrm, "Please log into CRM to manage your remote meetings." },
            { LocalizedMessageType.ThankyouForInstalling, "Thank you for installing CRM Desktop." },
            { LocalizedMessageType.Installed, "Installed" },
            { LocalizedMessageType.Copyright, "© {0} Tortenex Systems, Inc., all rights reserved" },
            { LocalizedMessageType.UnknownError, "An unknown error has occurred, CRM Desktop will be closed after 10 seconds. Please restart to continue."},
            { LocalizedMessageType.MeetingInProgressTitle, "Meeting In Progress"},
            { LocalizedMessageType.MeetingInProgressMessage, "Your meeting “{0}” is in-progress. To start a new meeting, please end the current meeting. "},
            { LocalizedMessageType.EndMeeting, "End Meeting"},
            { LocalizedMessageType.Cancel, "Cancel"},
            { LocalizedMessageType.NoTortenexMessagesCantOpen, "There was an error with this request. Please close the app and try to launch again." },
            { LocalizedMessageType.OpenMediaRemoteMeetingInProgress, "Your meeting {0} is in-progress. To view the Media Library, please end the current meeting."},
            { LocalizedMessageType.FetchingMediaPresentations, "Fetching Presentations..." },
            { LocalizedMessageType.Media, "Media" },
            { LocalizedMessageType.Desktop, "Desktop" },
            { LocalizedMessageType.InstallWebview2, "Installing Microsoft WebView2 Runtime" },

            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 23, "Meeting was started successfully." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 24, "Network error." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 25, "Reconnect error." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 26, "Multi-media router error." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 27, "Password is wrong." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 28, "Session error." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 29, "Meeting is over." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 30, "Meeting has not begun." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 31, "Meeting does not exist." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 32, "Meeting has reached capacity." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 33, "The client is incompatible." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 34, "The multimedia router is not found." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 35, "The meeting is locked by the Host." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 36, "Failed to join the meeting because the account is restricted." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 37, "Meeting settings do not allow you start a meeting." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 38, "Unable to send web request." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 39, "The token is expired." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 40, "Video hardware or software error." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 41, "Audio autostart error." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 42, "The number of webinar attendees registered has reached the upper limit." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 43, "Failed to join webinar as Host." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 44, "Failed to join webinar as Panelist member." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 45, "Register webinar with the denied email." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 46, "Webinar request to login." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 47, "Invalid certificate for Windows SDK." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 48, "Vanity conference ID does not exist." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 49, "Join webinar with the same email." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 50, "Meeting settings do not allow you to start a meeting." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 51, "Writing to the configure file disabled." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 52, "Forbidden to join the internal meeting." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 53, "Removed by the host." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 54, "Meeting password" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 55, "Failed to connect to the meeting server." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 56, "OK" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 57, "Windows_7_Support_Ending" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 58, "Windows_7_Support_Ended" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 59, "This program requires Windows 10 or later version of Windows." },
            { LocalizedMessageType.Warning, "Warning" },
            { LocalizedMessageType.CanNotJoinMeeting, "Cannot join the remote meeting" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 62, "Sharing is disabled" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 63, "You do not have permission to share." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 64, "Zoom SDK Initialization failed" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 65, "Zoom Authorization failed" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 66, "Sign In" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 67, "Not Now" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 68, "Add Connection" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 69, "Host" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 70, "Label" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 71, "Save" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 72, "Log Out {0}" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 73, "Update Required" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 74, "An app update is required. Please update now." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 75, "Update Now" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 76, "Update Later" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 77, "Update Available" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 78, "Would you like to upgrade Vault CRM Desktop now?" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 79, "Production" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 80, "Sandbox" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 81, "Sign In Failed" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 82, "Unable to sign in. Please try again." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 83, "Signed In With Different User" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 84, "Error" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 85, "An error occurred while saving." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 86, "Please make sure that you are signed in with the same credentials that you are using in the online browser." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 87, "Sign In Again" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 88, "Sign in to Microsoft 365" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 89, "Sign in to your Microsoft 365 account to access Microsoft features integrated in Vault CRM" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 90, "Download All Media" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 91, "Sync" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 92, "Quit Vault CRM" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 93, "New Presentation" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 94, "Standard Search" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 95, "Advanced Text Search" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 96, "File" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 97, "Application Not Ready" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 98, "The application is still performing the initial sync. Please wait." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 116, "Downloading Database" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 117, "*Data Grid Loader will open once this process is complete." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 118, "Database Download Failed" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 119, "Please contact your administrator." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 120, "The sync was unsuccessful" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 121, "Synchronizing" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 122, "Waiting..." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 123, "Yes" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 124, "No" },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 125, "Downloaded {0} records." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 126, "Sync Failed" },
            { LocalizedMessageType.DOWNLOADING_DATA, "Downloading Data..." },
            { LocalizedMessageType.REFRESHING_DB, "Refreshing Database..." },
            { (LocalizedMessageType) LocalizationUtils.RISE_OFFSET + 129, "Refresh unsuccessful." },
        };

        /// <summary>
        /// Used by GetLocalizedLanguage when no language matches a culture, and by the file loader
        /// for skipped lines and caught exceptions.
        /// </summary>
        private readonly ILogWrapper _LogWrapper;
        /// <summary>
        /// The language is chosen from this culture at construction, and GetCurrentCultureInfo
        /// hands it back unchanged.
        /// </summary>
        private readonly CultureInfo _CultureInfoWrapper;
        /// <summary>
        /// Supplies the bundled translation file as one string; it is read only while the cache is
        /// built.
        /// </summary>
        private readonly IResourceService _ResourceService;
        /// <summary>
        /// The first source consulted by every lookup, queried once per category until non-blank
        /// text comes back.
        /// </summary>
        private readonly IMessageService _MessageService;
        /// <summary>
        /// Guards _HCPCache. The write lock is held while the translation file is loaded, so
        /// readers block until the cache is built.
        /// </summary>
        private ReaderWriterLockSlim _CacheLock = new ReaderWriterLockSlim();
        /// <summary>
        /// The outer key is the language and the inner key is the message type. GetLocalizedText
        /// reads only the inner dictionary for _Language.
        /// </summary>
        private Dictionary<LocalizedLanguage, Dictionary<LocalizedMessageType, string>> _HCPCache;
        /// <summary>
        /// Chosen once in the constructor; it picks which inner dictionary of _HCPCache a lookup
        /// reads.
        /// </summary>
        private LocalizedLanguage _Language;

        #endregion
        #region Constructors

        /// <summary>
        /// The fields are assigned before the two calls at the end of the body, because
        /// GetLocalizedLanguage needs the logger and the culture, and the cache build needs the
        /// resource service and the logger.
        /// </summary>
        public LocalizationService(ILogWrapper logWrapper, CultureInfo cultureInfoWrapper, IResourceService resourceService,
            IMessageService messageService)
        {
            _LogWrapper = logWrapper.ThrowIfNull();
            _CultureInfoWrapper = cultureInfoWrapper.ThrowIfNull();
            _ResourceService = resourceService.ThrowIfNull();
            // The message service is not used during construction; GetLocalizedText is the first
            // code to need it.
            _MessageService = messageService.ThrowIfNull();
            // The language is fixed at construction time. Later culture changes are not picked up.
            _Language = GetLocalizedLanguage(_CultureInfoWrapper);
            // Not awaited. The method takes the write lock and reads the resource on the calling
            // thread, so a GetLocalizedText call that follows waits for the lock. The lock is
            // released by the same thread that acquired it, as ReaderWriterLockSlim requires.
            BuildHCPCacheAsync();
        }

        #endregion
        #region ILocalizationService

        /// <inheritDoc />
        public LocalizedLanguage GetLocalizedLanguage(CultureInfo cultureInfo)
        {
            // Overwritten on every path below.
            LocalizedLanguage retVal = LocalizationUtils.DEFAULT_LANGUAGE;

            // Enum member names cannot contain a hyphen, so hyphens in the culture name become
            // underscores before matching. Example: "zh-Hans-CN" gives "zh_Hans_CN", and its base
            // text is "zh".
            var cultureInfoText = cultureInfo.Name.Replace('-', '_');
            // Throws when the culture name is shorter than two characters, for example the
            // invariant culture, whose Name is empty.
            var cultureBaseText = cultureInfoText.Substring(0, 2);

            // Example: "fr-CA" becomes "fr_CA". If the enum has no fr_CA member, the base "fr" is
            // tried next.
            if (Enum.TryParse(cultureInfoText, true, out LocalizedLanguage localizedLanguage))
            {
                // A match on the full name, made without regard to case, wins over the two-letter
                // base.
                retVal = localizedLanguage;
            }
            else if (Enum.TryParse(cultureBaseText, true, out LocalizedLanguage localizedBaseLanguage))
            {
                // The base text is always the first two characters of the name, whatever the
                // length of its language part.
                retVal = localizedBaseLanguage;
            }
            else
            {
                // The last fallback is English (en), not DEFAULT_LANGUAGE.
                retVal = LocalizedLanguage.en;
                // The log shows the original culture name with its hyphens, not the underscored
                // text that was parsed.
                _LogWrapper.Info("Could not find LocalizedLanguage for culture " + cultureInfo.Name + ".");
            }

            // Every branch has assigned a value by this point, so DEFAULT_LANGUAGE comes back only
            // when one of the parses yields that same member.
            return retVal;
        }

        /// <inheritDoc />
        public CultureInfo GetCurrentCultureInfo()
        {
            // This is the culture captured by the constructor, not the thread's current culture at
            // the time of the call.
            return _CultureInfoWrapper;
        }

        /// <inheritDoc />
        public string GetLocalizedText(LocalizedMessageType localizedMessageType)
        {
            // Stays null if every category returns blank text and neither cache holds the key.
            string retVal = null;

            // All three sources, including the message-service calls, are read while the read lock
            // is held.
            try
            {
                // Reads wait while the translation file is still being loaded under the write
                // lock.
                _CacheLock.EnterReadLock();

                // First, look in MetaData.
                foreach (string msgCategory in _KnownMsgCategories)
                {
                    // The key is the enum value's name. For a value with no named member, ToString
                    // yields its number, and that digit string is the key sent to the service.
                    retVal = _MessageService.GetMessageText(localizedMessageType.ToString(), msgCategory);
                    // Whitespace-only text counts as missing, so the next category is tried.
                    // Example: blank text in the first category and "Annuler" in the second
                    // returns "Annuler".
                    if (!string.IsNullOrWhiteSpace(retVal))
                        break;
                }

                // If not found in MetaData, check the localized text files.
                if (string.IsNullOrWhiteSpace(retVal))
                {
                    // If the translation file failed to load, the cache is empty and the lookup
                    // falls through to the English defaults. Because the cache is created before
                    // the file is read, it is never null here.
                    if (_HCPCache.ContainsKey(_Language) && _HCPCache[_Language].ContainsKey(localizedMessageType))
                    {
                        // A translation-file entry for the current language wins over the English
                        // default but loses to any non-blank server text.
                        retVal = _HCPCache[_Language][localizedMessageType];
                    }
                    else if (_DefaultCache.ContainsKey(localizedMessageType))
                    {
                        // Reached only when the file has no entry for this type in _Language. File
                        // entries for other languages, English included, are not consulted.
                        retVal = _DefaultCache[localizedMessageType];
                    }
                }
            }
            finally
            {
                // The read lock is released on every exit from the try, including an exception
                // from the message service, so it is never left held.
                _CacheLock.ExitReadLock();
            }

            // Null when no source has the key. Blank server text is treated as not found.
            return retVal;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// The order sets precedence: the first category with non-blank text wins. As a field
        /// initializer, the list exists before the constructor body runs.
        /// </summary>
        readonly List<string> _KnownMsgCategories = new List<string> {
            MessageCatalogConstants.MSG_CAT_CLM,
            MessageCatalogConstants.MSG_CAT_COMMON,
            MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
            MessageCatalogConstants.MSG_CAT_IPAD,
            MessageCatalogConstants.MSG_CAT_CONTENT,
            MessageCatalogConstants.MSG_CAT_SYNC,
            MessageCatalogConstants.MSG_CAT_TABLET,
        };

        /// <summary>
        /// Parses lines of the form "TYPE-lang;x;text". The middle field is ignored, and the text
        /// may itself contain semicolons because the split is capped at three parts. A later line
        /// for the same type and language replaces an earlier one. Returns false if reading the
        /// resource throws; the entries added before the failure are kept.
        /// </summary>
        private async Task<bool> BuildHCPCacheAsync()
        {
            // Stays false when reading or parsing throws. It is set to true only after every line
            // has been handled.
            var retVal = false;

            try
            {
                // Taken before the cache is replaced, so no reader sees it half-built. The lock's
                // default policy forbids recursion, so this thread must not already hold it.
                _CacheLock.EnterWriteLock();
                // Replaces any earlier cache as a whole, so nothing from a previous build
                // survives.
                _HCPCache = new Dictionary<LocalizedLanguage, Dictionary<LocalizedMessageType, string>>();

                // The asynchronous resource read runs on a thread-pool thread while this thread
                // blocks for its result. This keeps the method synchronous, so the write lock is
                // entered and exited on the same thread. Lines must be separated by CRLF, and
                // blank rows are dropped before parsing.
                string[] hcpLines = Task.Run(() => _ResourceService.GetResourceContentsAsync("MelneDor.Common.Assets.HCPTranslation.csv")).GetAwaiter().GetResult()
                    .Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                // Lines are handled one at a time, and a malformed or unknown line is logged and
                // skipped without stopping the rest.
                foreach (string hcpLine in hcpLines)
                {
                    // Starts as a failure and is cleared only once both the semicolon split and
                    // the hyphen split have the expected shape.
                    bool badParse = true;
                    // Example: "Cancel-fr;Annuler" splits into only two parts, so it is logged as
                    // unparsable, while "Cancel-fr;1;Annuler" gives three parts.
                    var lineComponents = hcpLine.Split(new char[] { ';' }, 3);

                    if (lineComponents.Length == 3)
                    {
                        // Example: "Cancel-fr" gives "Cancel" and "fr". A first field without a
                        // hyphen gives one part and is logged as unparsable.
                        var msgComponents = lineComponents[0].Split('-');
                        // A message type name that contains a hyphen would give more than two
                        // parts, and that line is logged as unparsable.
                        if (msgComponents.Length == 2)
                        {
                            // From here on, an unknown language or message type is reported with
                            // its own log message instead.
                            badParse = false;
                            var msgType = msgComponents[0];
                            var langCode = msgComponents[1];
                            // The text is stored as written, with no trimming or unescaping.
                            var msgValue = lineComponents[2];

                            // A key's own spelling first: some keys differ from another only in case (CANCEL, Cancel).
                            if (Enum.TryParse(langCode, true, out LocalizedLanguage msgLang) &&
                                (Enum.TryParse(msgType, false, out LocalizedMessageType localizedMsgType) ||
                                 Enum.TryParse(msgType, true, out localizedMsgType)))
                            {
                                Dictionary<LocalizedMessageType, string> langHCPCache = null;
                                // The inner dictionary for a language is created the first time a
                                // line for that language appears.
                                if (_HCPCache.ContainsKey(msgLang))
                                {
                                    langHCPCache = _HCPCache[msgLang];
                                }
                                else
                                {
                                    langHCPCache = new Dictionary<LocalizedMessageType, string>();
                                    _HCPCache.Add(msgLang, langHCPCache);
                                }

                                // The check matters because Add would throw on a repeated key. The
                                // outer catch would then end the load, and every line after the
                                // repeat would be lost.
                                if (langHCPCache.ContainsKey(localizedMsgType))
                                {
                                    langHCPCache[localizedMsgType] = msgValue;
                                }
                                else
                                {
                                    langHCPCache.Add(localizedMsgType, msgValue);
                                }
                            }
                            else
                            {
                                // A line that parses but names an unknown language or message type
                                // is logged and skipped. It is not counted as a bad parse.
                                _LogWrapper.Info($"Unable to find translation for {langCode}-{msgType}.");
                            }
                        }
                    }

                    // Only shape failures reach this branch. Lines that parse but fail the enum
                    // lookups were already logged above.
                    if (badParse)
                    {
                        // The whole raw line is logged so that the row can be found in the file.
                        _LogWrapper.Info($"Unable to parse HCP line: {hcpLine}");
                    }
                }

                // True even when some lines were skipped, as long as no exception escaped.
                retVal = true;
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the constructor never sees it.
                // Lookups then use whatever entries were added before the failure.
                _LogWrapper.Error(e);
            }
            finally
            {
                // Runs even when loading fails, so readers are never left blocked.
                _CacheLock.ExitWriteLock();
            }

            // The constructor does not keep the returned task, so this result is visible only to a
            // caller that awaits the method directly.
            return retVal;
        }

        #endregion
    }
}
