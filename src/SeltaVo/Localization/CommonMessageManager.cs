/*
 * Gives the rest of the program its localized user-interface strings for the "Common" category.
 * Each public member asks MessageManager.getMessageCatalogWithDefault for a message, passing the
 * message key, the category name and an English default text. Plain strings are read-only
 * properties that run the lookup again on every read, because the class has no fields or cache.
 * Strings with placeholders are Format methods that pack a leading argument and any further params
 * arguments into one array, in placeholder order, before the same lookup. The obsolete Get methods
 * only forward to the matching property, and since the class keeps no state its members can be
 * called in any order.
 */
#pragma warning disable CA1861
using System;
using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    /// <summary>
    /// Static holder with no fields. All members pass the literal "Common" as the category, so a
    /// new entry must also use "Common" to sit beside these keys. Keys are passed exactly as
    /// written, and the class mixes upper-case keys such as "ADD" with mixed-case ones such as
    /// "Account" and "OverMax". A key must not be re-cased when copied into a new member, because
    /// the class does no normalizing of its own.
    /// </summary>
    public static class CommonMessageManager
    {
        /// <summary>
        /// Because the attribute has a message but no error flag, callers that still use this
        /// method get a compiler warning rather than a build error. The message names the property
        /// that gives the same result.
        /// </summary>
        [System.Obsolete("Use ButtonClearSignatureMessage")]
        public static string GetButtonClearSignatureMessage()
        {
            // Returns the property value, so this method and ButtonClearSignatureMessage make the
            // same catalog call with the same key and default.
            return ButtonClearSignatureMessage;
        }

        /// <summary>
        /// The obsolete attribute makes each call site warn and name CancelMessage as the member to
        /// use instead.
        /// </summary>
        [System.Obsolete("Use CancelMessage")]
        public static string GetCancelMessage()
        {
            // Forwards to the property, so the "CANCEL" lookup and its "Cancel" default are
            // defined in only one place.
            return CancelMessage;
        }

        /// <summary>
        /// Kept as an obsolete forwarder; removing it would break any caller that has not yet moved
        /// to LanguageMessage.
        /// </summary>
        [System.Obsolete("Use LanguageMessage")]
        public static string GetLanguageMessage()
        {
            // Each call goes through the property, so nothing is cached here: every call repeats
            // the "LANGUAGE" lookup.
            return LanguageMessage;
        }

        /// <summary>
        /// Obsolete forwarder. It produces exactly what NewMessage produces at the moment of the
        /// call.
        /// </summary>
        [System.Obsolete("Use NewMessage")]
        public static string GetNewMessage()
        {
            // Returns the "NEW" entry through the property rather than calling MessageManager
            // directly.
            return NewMessage;
        }

        /// <summary>
        /// The attribute warns callers to use RequiredMessage; the returned value is the same as
        /// that property's.
        /// </summary>
        [System.Obsolete("Use RequiredMessage")]
        public static string GetRequiredMessage()
        {
            // Forwards to the property, so a change to the "REQUIRED" key or its default only
            // needs to be made on the property.
            return RequiredMessage;
        }

        /// <summary>
        /// Obsolete forwarder for SaveMessage.
        /// </summary>
        [System.Obsolete("Use SaveMessage")]
        public static string GetSaveMessage()
        {
            // Same result as reading SaveMessage, because the method simply returns that property.
            return SaveMessage;
        }

        /// <summary>
        /// Obsolete forwarder. It is the last of the Get methods, and each one pairs with a
        /// property of the same name minus the Get prefix.
        /// </summary>
        [System.Obsolete("Use StartMediaMessage")]
        public static string GetStartMediaMessage()
        {
            // Returns StartMediaMessage, which asks the catalog for the "START_MEDIA" key.
            return StartMediaMessage;
        }

        /// <summary>
        /// Builds the argument array for a placeholder message, and every Format method below
        /// follows this same pattern. car supplies the value for {0} and cdr supplies the values
        /// for {1} onward. Example: FormatAccountsSelectedMessage("5") leaves cdr empty with length
        /// 0, so _allArgs becomes ["5"]; with the default text that reads "5 Accounts Selected". A
        /// caller that passes an explicit null array as cdr gets a NullReferenceException at
        /// cdr.Length.
        /// </summary>
        public static string FormatAccountsSelectedMessage(string car, params string[] cdr)
        {
            // The key, category and default are kept in locals only to make the call below easier
            // to read. They are the same three values that the one-line properties pass inline.
            var _key = "ACCOUNTS_SELECTED";
            var _category = "Common";
            var _default = "{0} Accounts Selected";
            // The array is one slot longer than cdr so that index 0 can hold car. With two extra
            // arguments, cdr.Length is 2 and _allArgs gets length 3.
            var _allArgs = new string[cdr.Length + 1];
            // car is stored unchanged, including when it is null. Index 0 lines up with the {0}
            // placeholder in the default text.
            _allArgs[0] = car;
            // Copies cdr into _allArgs starting at index 1, which shifts each extra argument up
            // one place. For cdr ["a","b"], _allArgs becomes [car,"a","b"]. When cdr is empty,
            // Array.Copy copies nothing and the array keeps only car.
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            // The combined array is passed on in a single call. Any use of the values beyond this
            // point happens inside MessageManager.
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }

        // Start of generated messages
        public static string AccountOverviewMessage => MessageManager.getMessageCatalogWithDefault("ACCOUNT_OVERVIEW", "Common", "Account Overview");
        /// <summary>
        /// Key and default text differ here ("ACCOUNT_TIMELINE" against "Timeline"). The property
        /// name follows the key, not the text.
        /// </summary>
        public static string AccountTimelineMessage => MessageManager.getMessageCatalogWithDefault("ACCOUNT_TIMELINE", "Common", "Timeline");
        /// <summary>
        /// Each read runs the lookup again. A value a caller has already saved in a variable does
        /// not change when a later read would return something else.
        /// </summary>
        public static string AccountViewMessage => MessageManager.getMessageCatalogWithDefault("ACCOUNT_VIEW", "Common", "Account View");
        /// <summary>
        /// Single-word labels like this one take the same three-argument call as the long sentences
        /// further down.
        /// </summary>
        public static string ActionMessage => MessageManager.getMessageCatalogWithDefault("ACTION", "Common", "Action");
        public static string ActivityMessage => MessageManager.getMessageCatalogWithDefault("ACTIVITY", "Common", "Activity");
        /// <summary>
        /// "ADD" is a plain label. The related FormatAddItemMessage below uses its own key,
        /// "ADD_ITEM".
        /// </summary>
        public static string AddMessage => MessageManager.getMessageCatalogWithDefault("ADD", "Common", "Add");

        /// <summary>
        /// car fills {0} in "Add {0}". For example, FormatAddItemMessage("Note") gives "Add Note"
        /// with the default text.
        /// </summary>
        public static string FormatAddItemMessage(string car, params string[] cdr)
        {
            var _key = "ADD_ITEM";
            var _category = "Common";
            var _default = "Add {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string AddLineMessage => MessageManager.getMessageCatalogWithDefault("ADD_LINE", "Common", "Add Line");
        public static string AdvancedSettingsMessage => MessageManager.getMessageCatalogWithDefault("ADVANCED_SETTINGS", "Common", "Advanced Settings");

        /// <summary>
        /// Takes the day count as a string, so a number must be converted by the caller.
        /// FormatAgeDaysAgoMessage(3.ToString()) gives "3 days ago" with the default.
        /// </summary>
        public static string FormatAgeDaysAgoMessage(string car, params string[] cdr)
        {
            var _key = "AGE_DAYS_AGO";
            var _category = "Common";
            var _default = "{0} days ago";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string AlertAppNotReadyMessage => MessageManager.getMessageCatalogWithDefault("ALERT_APP_NOT_READY", "Common", "Application Not Ready");
        /// <summary>
        /// Default texts can be full sentences. Only the key and category identify the entry, not
        /// the length or wording of the text.
        /// </summary>
        public static string AlertInitialSyncMessage => MessageManager.getMessageCatalogWithDefault("ALERT_INITIAL_SYNC", "Common", "The application is still performing the initial sync. Please wait.");
        public static string AlertInsufficientPrivilegesMessage => MessageManager.getMessageCatalogWithDefault("ALERT_INSUFFICIENT_PRIVILEGES", "Common", "Insufficient Access");

        /// <summary>
        /// Title-style message. FormatAlertLockedCallMessageMessage below is its matching body text
        /// and takes the same kind of argument.
        /// </summary>
        public static string FormatAlertLockedCallMessage(string car, params string[] cdr)
        {
            var _key = "ALERT_LOCKED_CALL";
            var _category = "Common";
            var _default = "{0} Locked";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }

        /// <summary>
        /// The default uses {0} twice, so the single value in car appears at both places.
        /// FormatAlertLockedCallMessageMessage("call") fills "The call you requested..." and "If
        /// you unlocked the call...". The doubled "MessageMessage" in the name comes from the key
        /// ending in "_MESSAGE".
        /// </summary>
        public static string FormatAlertLockedCallMessageMessage(string car, params string[] cdr)
        {
            var _key = "ALERT_LOCKED_CALL_MESSAGE";
            var _category = "Common";
            // Only {0} appears, so any extra cdr values would land at indexes that this default
            // text does not reference.
            var _default = "The {0} you requested is locked. The app is syncing with the online database to ensure you have the most recent data. If you unlocked the {0}, please try again in a few minutes.";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }

        /// <summary>
        /// Pairs with FormatAlertMissingDataMessageMessage in the same title and body way as the
        /// locked-call pair. Both expect the same noun in car.
        /// </summary>
        public static string FormatAlertMissingDataMessage(string car, params string[] cdr)
        {
            var _key = "ALERT_MISSING_DATA";
            var _category = "Common";
            var _default = "{0} Not Found";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }

        /// <summary>
        /// car fills the single {0}. For example, "account" gives "The account you requested is not
        /// available..." with the default.
        /// </summary>
        public static string FormatAlertMissingDataMessageMessage(string car, params string[] cdr)
        {
            var _key = "ALERT_MISSING_DATA_MESSAGE";
            var _category = "Common";
            var _default = "The {0} you requested is not available. The app is syncing with the online database to ensure you have the most recent data. Please try again in a few minutes.";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        /// <summary>
        /// Title for a start-new-call prompt; the next property holds the question text shown with
        /// it.
        /// </summary>
        public static string AlertStartNewCallMessage => MessageManager.getMessageCatalogWithDefault("ALERT_START_NEW_CALL", "Common", "Start New Call");
        /// <summary>
        /// Another "_MESSAGE" key, so this property name also ends in "MessageMessage".
        /// </summary>
        public static string AlertStartNewCallMessageMessage => MessageManager.getMessageCatalogWithDefault("ALERT_START_NEW_CALL_MESSAGE", "Common", "Do you want to save the current call and open a new call?");
        /// <summary>
        /// "ALL" and "BOOL_ALL" below both default to "All" but are separate keys. Each can be
        /// given its own catalog text, so one must not be swapped for the other.
        /// </summary>
        public static string AllMessage => MessageManager.getMessageCatalogWithDefault("ALL", "Common", "All");
        public static string AllLocationsMessage => MessageManager.getMessageCatalogWithDefault("ALL_LOCATIONS", "Common", "All Locations");
        public static string ApplyMessage => MessageManager.getMessageCatalogWithDefault("APPLY", "Common", "Apply");
        /// <summary>
        /// The text is "Sorted Ascending" even though the key is just "ASCENDING".
        /// DescendingMessage mirrors it.
        /// </summary>
        public static string AscendingMessage => MessageManager.getMessageCatalogWithDefault("ASCENDING", "Common", "Sorted Ascending");
        public static string AttachFileMessage => MessageManager.getMessageCatalogWithDefault("ATTACH_FILE", "Common", "Attach File");
        /// <summary>
        /// Mixed-case key "Account", passed as written. It is a separate key from the upper-case
        /// ACCOUNT_OVERVIEW, ACCOUNT_TIMELINE and ACCOUNT_VIEW keys above.
        /// </summary>
        public static string AccountMessage => MessageManager.getMessageCatalogWithDefault("Account", "Common", "Account");
        public static string AllCompanyPhraseMessage => MessageManager.getMessageCatalogWithDefault("AllCompanyPhrase", "Common", "All Company Products");
        public static string AttendeesMessage => MessageManager.getMessageCatalogWithDefault("Attendees", "Common", "Attendees");
        public static string AuthNoInternetErrorMessage => MessageManager.getMessageCatalogWithDefault("AUTH_NO_INTERNET_ERROR", "Common", "No Internet Connection");
        public static string BackMessage => MessageManager.getMessageCatalogWithDefault("BACK", "Common", "Back");
        public static string BillToNewAddrMessage => MessageManager.getMessageCatalogWithDefault("BILL_TO_NEW_ADDR", "Common", "Bill to New Address");
        /// <summary>
        /// Same default as AllMessage under a different key, so the two can end up with different
        /// catalog texts.
        /// </summary>
        public static string BoolAllMessage => MessageManager.getMessageCatalogWithDefault("BOOL_ALL", "Common", "All");
        public static string BoolNoMessage => MessageManager.getMessageCatalogWithDefault("BOOL_NO", "Common", "No");
        /// <summary>
        /// "BOOL_YES" and YesMessage's "YES" are separate keys with the same default "Yes".
        /// BoolNoMessage and NoMessage relate the same way.
        /// </summary>
        public static string BoolYesMessage => MessageManager.getMessageCatalogWithDefault("BOOL_YES", "Common", "Yes");
        public static string BusinessAccountsMessage => MessageManager.getMessageCatalogWithDefault("BUSINESS_ACCOUNTS", "Common", "Business Accounts");
        /// <summary>
        /// This is the property that the obsolete GetButtonClearSignatureMessage forwards to.
        /// </summary>
        public static string ButtonClearSignatureMessage => MessageManager.getMessageCatalogWithDefault("BUTTON_CLEAR_SIGNATURE", "Common", "Clear Signature");
        public static string CallScheduleConflictMessage => MessageManager.getMessageCatalogWithDefault("CALL_SCHEDULE_CONFLICT", "Common", "Call Schedule Conflict");
        /// <summary>
        /// Target of the obsolete GetCancelMessage.
        /// </summary>
        public static string CancelMessage => MessageManager.getMessageCatalogWithDefault("CANCEL", "Common", "Cancel");

        /// <summary>
        /// car fills {0} in "{0} has changed."; FormatChangeWarningMessage("Address") gives
        /// "Address has changed." with the default.
        /// </summary>
        public static string FormatChangeWarningMessage(string car, params string[] cdr)
        {
            var _key = "CHANGE_WARNING";
            var _category = "Common";
            var _default = "{0} has changed.";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string ChildMessage => MessageManager.getMessageCatalogWithDefault("CHILD", "Common", "Child");
        public static string CityMessage => MessageManager.getMessageCatalogWithDefault("CITY", "Common", "City");
        public static string ClearMessage => MessageManager.getMessageCatalogWithDefault("CLEAR", "Common", "Clear");
        /// <summary>
        /// The key is "CLONE" but the default text is "Copy". Callers look up by property name, so
        /// the visible wording and the key can differ.
        /// </summary>
        public static string CloneMessage => MessageManager.getMessageCatalogWithDefault("CLONE", "Common", "Copy");
        public static string CloseMessage => MessageManager.getMessageCatalogWithDefault("CLOSE", "Common", "Close");
        public static string CommentsMessage => MessageManager.getMessageCatalogWithDefault("COMMENTS", "Common", "Comments");
        public static string CommonMessage => MessageManager.getMessageCatalogWithDefault("COMMON", "Common", "Common");
        public static string CompleteMessage => MessageManager.getMessageCatalogWithDefault("COMPLETE", "Common", "Complete");
        public static string ConfirmMessage => MessageManager.getMessageCatalogWithDefault("CONFIRM", "Common", "Confirm");
        /// <summary>
        /// Confirmation texts such as this one and ConfirmDeleteMessage are ordinary lookups; the
        /// class has no knowledge of the dialogs that show them.
        /// </summary>
        public static string ConfirmCloseAppTextMessage => MessageManager.getMessageCatalogWithDefault("CONFIRM_CLOSE_APP_TEXT", "Common", "Are you sure you want to close the application?");
        public static string ConfirmDeleteMessage => MessageManager.getMessageCatalogWithDefault("CONFIRM_DELETE", "Common", "Are you sure?");
        public static string ConfirmRemoveFromRecordMessage => MessageManager.getMessageCatalogWithDefault("CONFIRM_REMOVE_FROM_RECORD", "Common", "Would you like to remove this File from the record?");
        public static string ConnectionRequiredMessage => MessageManager.getMessageCatalogWithDefault("CONNECTION_REQUIRED", "Common", "This action requires an internet connection");
        public static string ConnectionRequiredErrorMessage => MessageManager.getMessageCatalogWithDefault("CONNECTION_REQUIRED_ERROR", "Common", "Connection Required");
        public static string ContinueMessage => MessageManager.getMessageCatalogWithDefault("CONTINUE", "Common", "Continue");
        public static string CopiedToClipboardMessage => MessageManager.getMessageCatalogWithDefault("COPIED_TO_CLIPBOARD", "Common", "Text copied to clipboard");
        public static string CreateNewListMessage => MessageManager.getMessageCatalogWithDefault("CREATE_NEW_LIST", "Common", "Create New List");

        /// <summary>
        /// car fills {0} in "Create {0}". CreateMessage on the next line is a separate mixed-case
        /// key, "Create", with no placeholder.
        /// </summary>
        public static string FormatCreateRecordMessage(string car, params string[] cdr)
        {
            var _key = "CREATE_RECORD";
            var _category = "Common";
            var _default = "Create {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        /// <summary>
        /// The key "Create" is mixed case, unlike the upper-case "CREATE_RECORD" used by the method
        /// above.
        /// </summary>
        public static string CreateMessage => MessageManager.getMessageCatalogWithDefault("Create", "Common", "Create");
        public static string DeleteMessage => MessageManager.getMessageCatalogWithDefault("DELETE", "Common", "Delete");

        /// <summary>
        /// Same default text, "Delete {0}", as FormatGenericDeleteTitleMessage, but under the key
        /// "DELETE_OBJECT". The two entries can therefore be translated differently.
        /// </summary>
        public static string FormatDeleteObjectMessage(string car, params string[] cdr)
        {
            var _key = "DELETE_OBJECT";
            var _category = "Common";
            var _default = "Delete {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }

        /// <summary>
        /// Lower-case default "depends on {0}", so the result reads as a fragment.
        /// FormatDependentInfoMessage("State") gives "depends on State".
        /// </summary>
        public static string FormatDependentInfoMessage(string car, params string[] cdr)
        {
            var _key = "DEPENDENT_INFO";
            var _category = "Common";
            var _default = "depends on {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string DescendingMessage => MessageManager.getMessageCatalogWithDefault("DESCENDING", "Common", "Sorted Descending");
        public static string DescriptionMessage => MessageManager.getMessageCatalogWithDefault("DESCRIPTION", "Common", "Description");
        public static string DeselectAllMessage => MessageManager.getMessageCatalogWithDefault("DESELECT_ALL", "Common", "Deselect All");
        public static string DetailingPriorityMessage => MessageManager.getMessageCatalogWithDefault("DETAILING_PRIORITY", "Common", "Detailing Priority");
        public static string DoneMessage => MessageManager.getMessageCatalogWithDefault("DONE", "Common", "Done");
        public static string DoNotDisconnectMessage => MessageManager.getMessageCatalogWithDefault("DO_NOT_DISCONNECT", "Common", "Do Not Disconnect!");
        /// <summary>
        /// The key "Del" is mixed case and separate from the "DELETE" key above.
        /// </summary>
        public static string DelMessage => MessageManager.getMessageCatalogWithDefault("Del", "Common", "Del");
        /// <summary>
        /// Fixed validation text. The date comparison it describes is not made in this class.
        /// </summary>
        public static string EndDateValidationMessage => MessageManager.getMessageCatalogWithDefault("END_DATE_VALIDATION", "Common", "The end date must be later than the start date.");
        public static string ErrorInvalidDataMessage => MessageManager.getMessageCatalogWithDefault("ERROR_INVALID_DATA", "Common", "Error: Invalid Data.");
        public static string ErrorReviewMsgMessage => MessageManager.getMessageCatalogWithDefault("ERROR_REVIEW_MSG", "Common", "Review all error messages below to correct your data.");
        public static string ExportListMessage => MessageManager.getMessageCatalogWithDefault("EXPORT_LIST", "Common", "Export List");
        public static string EditMessage => MessageManager.getMessageCatalogWithDefault("Edit", "Common", "Edit");
        /// <summary>
        /// The key "Error" is mixed case and differs from the upper-case ERROR_* keys just above
        /// it.
        /// </summary>
        public static string ErrorMessage => MessageManager.getMessageCatalogWithDefault("Error", "Common", "Error");
        public static string FileTooLargeMessage => MessageManager.getMessageCatalogWithDefault("FILE_TOO_LARGE", "Common", "File Too Large");
        public static string FileTypeMessage => MessageManager.getMessageCatalogWithDefault("FILE_TYPE", "Common", "File Type");
        public static string FilterMessage => MessageManager.getMessageCatalogWithDefault("FILTER", "Common", "Filter");
        public static string FilterCriteriaMessage => MessageManager.getMessageCatalogWithDefault("FILTER_CRITERIA", "Common", "Filter Criteria");
        public static string ForwardMessage => MessageManager.getMessageCatalogWithDefault("FORWARD", "Common", "Forward");
        public static string FromMessage => MessageManager.getMessageCatalogWithDefault("FROM", "Common", "From");
        public static string FailureMessage => MessageManager.getMessageCatalogWithDefault("Failure", "Common", "Failure");
        /// <summary>
        /// Day names use title-case keys: "Monday" through "Sunday" are each passed exactly as
        /// written.
        /// </summary>
        public static string FridayMessage => MessageManager.getMessageCatalogWithDefault("Friday", "Common", "Friday");

        /// <summary>
        /// Body text of the generic delete prompt. car fills {0}, so "record" gives "Are you sure
        /// you want to delete this record?".
        /// </summary>
        public static string FormatGenericDeleteBodyMessage(string car, params string[] cdr)
        {
            var _key = "GENERIC_DELETE_BODY";
            var _category = "Common";
            var _default = "Are you sure you want to delete this {0}?";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }

        /// <summary>
        /// Title of the same prompt; it shares its default text with FormatDeleteObjectMessage but
        /// uses its own key, "GENERIC_DELETE_TITLE".
        /// </summary>
        public static string FormatGenericDeleteTitleMessage(string car, params string[] cdr)
        {
            var _key = "GENERIC_DELETE_TITLE";
            var _category = "Common";
            var _default = "Delete {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        /// <summary>
        /// The default for "GO" includes the exclamation mark, "Go!".
        /// </summary>
        public static string GoMessage => MessageManager.getMessageCatalogWithDefault("GO", "Common", "Go!");
        /// <summary>
        /// "GOBACK" here and "GO_BACK" on the next line are two distinct keys with the same default
        /// "Go Back". The two properties differ only in the case of the letter B.
        /// </summary>
        public static string GobackMessage => MessageManager.getMessageCatalogWithDefault("GOBACK", "Common", "Go Back");
        public static string GoBackMessage => MessageManager.getMessageCatalogWithDefault("GO_BACK", "Common", "Go Back");
        public static string GroupsMessage => MessageManager.getMessageCatalogWithDefault("GROUPS", "Common", "Groups");
        public static string HelpMessage => MessageManager.getMessageCatalogWithDefault("HELP", "Common", "Help");
        public static string HideMessage => MessageManager.getMessageCatalogWithDefault("HIDE", "Common", "Hide");
        public static string HomeMessage => MessageManager.getMessageCatalogWithDefault("HOME", "Common", "Home");
        public static string HomeObjectiveAlertsMessage => MessageManager.getMessageCatalogWithDefault("HOME_OBJECTIVE_ALERTS", "Common", "Alerts");
        public static string HomeObjectiveAllMessage => MessageManager.getMessageCatalogWithDefault("HOME_OBJECTIVE_ALL", "Common", "All Objectives");
        public static string HtmlPageErrorMessage => MessageManager.getMessageCatalogWithDefault("HTML_PAGE_ERROR", "Common", "No page found");
        /// <summary>
        /// Long default texts go through the same call. Nothing here shortens or wraps them.
        /// </summary>
        public static string InsufficientPrivilegesMessage => MessageManager.getMessageCatalogWithDefault("INSUFFICIENT_PRIVILEGES", "Common", "Insufficient Privileges: You do not have the level of access necessary to perform the operation you requested. Please contact the owner of the record or your administrator if access is necessary.");
        public static string LanguageMessage => MessageManager.getMessageCatalogWithDefault("LANGUAGE", "Common", "Language");
        public static string LastModifiedMessage => MessageManager.getMessageCatalogWithDefault("LAST_MODIFIED", "Common", "Last Modified");

        /// <summary>
        /// car is expected to be already formatted, since the method takes a string and not a date.
        /// Passing "today" gives "Last synced today" with the default.
        /// </summary>
        public static string FormatLastSyncedMessage(string car, params string[] cdr)
        {
            var _key = "LAST_SYNCED";
            var _category = "Common";
            var _default = "Last synced {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }

        /// <summary>
        /// Same pattern as FormatLastSyncedMessage but under its own key, "LAST_UPGRADED".
        /// </summary>
        public static string FormatLastUpgradedMessage(string car, params string[] cdr)
        {
            var _key = "LAST_UPGRADED";
            var _category = "Common";
            var _default = "Last upgraded {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string ListsMessage => MessageManager.getMessageCatalogWithDefault("LISTS", "Common", "Lists");
        /// <summary>
        /// SWIPE_DOWN and SWIPE_UP are separate entries. Each text names its own direction.
        /// </summary>
        public static string LoadDataSwipeDownMessage => MessageManager.getMessageCatalogWithDefault("LOAD_DATA_SWIPE_DOWN", "Common", "Swipe down to load more events.");
        public static string LoadDataSwipeUpMessage => MessageManager.getMessageCatalogWithDefault("LOAD_DATA_SWIPE_UP", "Common", "Swipe up to load more events.");
        public static string LocationMessage => MessageManager.getMessageCatalogWithDefault("LOCATION", "Common", "Location");

        /// <summary>
        /// The limit comes in as a string in car. FormatMaximumSelectedItemsMessage("5") gives "You
        /// may only select 5 items for this field." with the default.
        /// </summary>
        public static string FormatMaximumSelectedItemsMessage(string car, params string[] cdr)
        {
            var _key = "MAXIMUM_SELECTED_ITEMS";
            var _category = "Common";
            var _default = "You may only select {0} items for this field.";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        /// <summary>
        /// Title of an authentication result; MicrosoftAuthFailureMessage and
        /// MicrosoftAuthSuccessMessage below hold the body texts.
        /// </summary>
        public static string MicrosoftAuthFailedTitleMessage => MessageManager.getMessageCatalogWithDefault("MICROSOFT_AUTH_FAILED_TITLE", "Common", "Authentication Failed");
        public static string MicrosoftAuthFailureMessage => MessageManager.getMessageCatalogWithDefault("MICROSOFT_AUTH_FAILURE", "Common", "Authentication failed. Please try again.");
        public static string MicrosoftAuthSuccessMessage => MessageManager.getMessageCatalogWithDefault("MICROSOFT_AUTH_SUCCESS", "Common", "Successfully authenticated to Microsoft.");
        /// <summary>
        /// Lower-case default "more". The casing of each default is fixed per key, and the class
        /// never changes the case of a result.
        /// </summary>
        public static string MoreMessage => MessageManager.getMessageCatalogWithDefault("MORE", "Common", "more");
        public static string MyActivitiesMessage => MessageManager.getMessageCatalogWithDefault("MY_ACTIVITIES", "Common", "Show only my activities");
        public static string MondayMessage => MessageManager.getMessageCatalogWithDefault("Monday", "Common", "Monday");
        public static string NameMessage => MessageManager.getMessageCatalogWithDefault("NAME", "Common", "Name");
        public static string NewMessage => MessageManager.getMessageCatalogWithDefault("NEW", "Common", "New");
        public static string NewDataActionErrorMessage => MessageManager.getMessageCatalogWithDefault("NEW_DATA_ACTION_ERROR", "Common", "This action is no longer available because there is an update. Please refresh the page.");
        public static string NewNoteMessage => MessageManager.getMessageCatalogWithDefault("NEW_NOTE", "Common", "New Note");
        public static string NoMessage => MessageManager.getMessageCatalogWithDefault("NO", "Common", "No");
        /// <summary>
        /// The default includes leading punctuation before "--None--". NoneNoDashMessage on the
        /// next line is the entry without the dashes.
        /// </summary>
        public static string NoneMessage => MessageManager.getMessageCatalogWithDefault("NONE", "Common", "'--None--");
        public static string NoneNoDashMessage => MessageManager.getMessageCatalogWithDefault("NONE_NO_DASH", "Common", "None");
        public static string NotAllowedToDeleteMessage => MessageManager.getMessageCatalogWithDefault("NOT_ALLOWED_TO_DELETE", "Common", "You do not have permission to delete this record.");
        public static string NoAccessMessage => MessageManager.getMessageCatalogWithDefault("NO_ACCESS", "Common", "Unable to access this feature.");
        public static string NoActionsMessage => MessageManager.getMessageCatalogWithDefault("NO_ACTIONS", "Common", "No Actions Available");
        public static string NoMatchFoundMessage => MessageManager.getMessageCatalogWithDefault("NO_MATCH_FOUND", "Common", "No matches found.");
        public static string NoObjectivesMessage => MessageManager.getMessageCatalogWithDefault("NO_OBJECTIVES", "Common", "No Call Objectives");
        public static string NoPermissionMessage => MessageManager.getMessageCatalogWithDefault("NO_PERMISSION", "Common", "Your account does not have all the required permissions.");
        public static string NoRecordsMessage => MessageManager.getMessageCatalogWithDefault("NO_RECORDS", "Common", "No records to display");

        /// <summary>
        /// The backslashes only escape the quote marks in C#. The default itself is No results for
        /// "{0}", with car inside literal quotes, so "abc" gives No results for "abc".
        /// </summary>
        public static string FormatNoSearchResultsMessage(string car, params string[] cdr)
        {
            var _key = "NO_SEARCH_RESULTS";
            var _category = "Common";
            var _default = "No results for \"{0}\"";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string NoTemplatesAvailableMessage => MessageManager.getMessageCatalogWithDefault("NO_TEMPLATES_AVAILABLE", "Common", "No templates available");
        public static string OffMessage => MessageManager.getMessageCatalogWithDefault("OFF", "Common", "Off");
        public static string OKMessage => MessageManager.getMessageCatalogWithDefault("OK", "Common", "OK");
        public static string OnMessage => MessageManager.getMessageCatalogWithDefault("ON", "Common", "On");
        public static string OptionsMessage => MessageManager.getMessageCatalogWithDefault("OPTIONS", "Common", "Options");

        /// <summary>
        /// Mixed-case key "OverMax", paired with FormatUnderMinMessage's "UnderMin". car is the
        /// limit value, already formatted as a string.
        /// </summary>
        public static string FormatOverMaxMessage(string car, params string[] cdr)
        {
            var _key = "OverMax";
            var _category = "Common";
            var _default = "Limit (max): {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string OverviewSunriseBarMessage => MessageManager.getMessageCatalogWithDefault("OVERVIEW_SUNRISE_BAR", "Common", "Overview");
        /// <summary>
        /// The key is "PAGE_LAYOUT_TITLE" but the default text is "Details".
        /// </summary>
        public static string PageLayoutTitleMessage => MessageManager.getMessageCatalogWithDefault("PAGE_LAYOUT_TITLE", "Common", "Details");
        public static string ParentMessage => MessageManager.getMessageCatalogWithDefault("PARENT", "Common", "Parent");
        public static string PersonAccountsMessage => MessageManager.getMessageCatalogWithDefault("PERSON_ACCOUNTS", "Common", "Person Accounts");
        public static string PleaseSignAgainMessage => MessageManager.getMessageCatalogWithDefault("PLEASE_SIGN_AGAIN", "Common", "Oops, something is not quite right. Please sign again.");
        public static string PreviewMessage => MessageManager.getMessageCatalogWithDefault("PREVIEW", "Common", "Preview");
        public static string ProductsMessage => MessageManager.getMessageCatalogWithDefault("PRODUCTS", "Common", "Products");
        public static string ProductFilterMessage => MessageManager.getMessageCatalogWithDefault("PRODUCT_FILTER", "Common", "Product Filter");
        public static string RecentsMessage => MessageManager.getMessageCatalogWithDefault("RECENTS", "Common", "Recents");
        public static string RecordTypeLabelMessage => MessageManager.getMessageCatalogWithDefault("RECORD_TYPE_LABEL", "Common", "Record Type");
        public static string RelatedAccountsMessage => MessageManager.getMessageCatalogWithDefault("RELATED_ACCOUNTS", "Common", "Related Accounts");
        public static string RemainingMessage => MessageManager.getMessageCatalogWithDefault("REMAINING", "Common", "Remaining");
        public static string RemoveMessage => MessageManager.getMessageCatalogWithDefault("REMOVE", "Common", "Remove");
        public static string RemoveFromRecordMessage => MessageManager.getMessageCatalogWithDefault("REMOVE_FROM_RECORD", "Common", "Remove from Record");
        public static string RequiredMessage => MessageManager.getMessageCatalogWithDefault("REQUIRED", "Common", "Required");
        public static string RequiredInformationMessage => MessageManager.getMessageCatalogWithDefault("REQUIRED_INFORMATION", "Common", "Required Information");
        public static string ResetMessage => MessageManager.getMessageCatalogWithDefault("RESET", "Common", "Reset");
        public static string ResultMessage => MessageManager.getMessageCatalogWithDefault("RESULT", "Common", "Result");
        public static string RetryMessage => MessageManager.getMessageCatalogWithDefault("RETRY", "Common", "Retry");
        /// <summary>
        /// Returned text is whatever the catalog or default gives; the key and property name both
        /// differ from the default wording.
        /// </summary>
        public static string ReturnToTortenexCrmMessage => MessageManager.getMessageCatalogWithDefault("RETURN_TO_TORTENEX_CRM", "Common", "Return to Vault CRM App");
        public static string SaveMessage => MessageManager.getMessageCatalogWithDefault("SAVE", "Common", "Save");
        public static string SavedFilterMessage => MessageManager.getMessageCatalogWithDefault("SAVED_FILTER", "Common", "Saved Filter");
        public static string SaveAndStartNewMessage => MessageManager.getMessageCatalogWithDefault("SAVE_AND_START_NEW", "Common", "Save and Start New");
        public static string SaveAsMessage => MessageManager.getMessageCatalogWithDefault("SAVE_AS", "Common", "Save As");
        public static string SearchMessage => MessageManager.getMessageCatalogWithDefault("SEARCH", "Common", "Search");
        public static string SearchingMessage => MessageManager.getMessageCatalogWithDefault("SEARCHING", "Common", "Searching...");
        public static string SelectMessage => MessageManager.getMessageCatalogWithDefault("SELECT", "Common", "Select");

        /// <summary>
        /// Counterpart of FormatAccountsSelectedMessage without the noun. car "3" gives "3
        /// Selected" with the default.
        /// </summary>
        public static string FormatSelectedRowsMessage(string car, params string[] cdr)
        {
            var _key = "SELECTED_ROWS";
            var _category = "Common";
            var _default = "{0} Selected";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string SelectAccountsMessage => MessageManager.getMessageCatalogWithDefault("SELECT_ACCOUNTS", "Common", "Select Accounts");

        /// <summary>
        /// car fills {0} in "Select {0}". SelectMessage above is the entry without a placeholder.
        /// </summary>
        public static string FormatSelectFieldMessage(string car, params string[] cdr)
        {
            var _key = "SELECT_FIELD";
            var _category = "Common";
            var _default = "Select {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        /// <summary>
        /// The key is "SELECT_RECORDTYPE", written without an underscore between RECORD and TYPE.
        /// It must be copied exactly when referenced.
        /// </summary>
        public static string SelectRecordTypeMessage => MessageManager.getMessageCatalogWithDefault("SELECT_RECORDTYPE", "Common", "Select Record Type");
        public static string ShareMessage => MessageManager.getMessageCatalogWithDefault("SHARE", "Common", "Share");
        public static string ShipToNewAddMessage => MessageManager.getMessageCatalogWithDefault("SHIP_TO_NEW_ADD", "Common", "Ship to New Address");

        /// <summary>
        /// The only default with two placeholders, so callers pass one cdr value beyond car.
        /// FormatShowingXOfYMessage("3", "10") builds _allArgs ["3","10"], and "Showing {0} of {1}"
        /// reads "Showing 3 of 10". If only car is given, the array has no element at index 1.
        /// </summary>
        public static string FormatShowingXOfYMessage(string car, params string[] cdr)
        {
            var _key = "SHOWING_X_OF_Y";
            var _category = "Common";
            var _default = "Showing {0} of {1}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string ShowLessMessage => MessageManager.getMessageCatalogWithDefault("SHOW_LESS", "Common", "Show Less");

        /// <summary>
        /// car fills {0} in "Show {0} more". ShowLessMessage just above is the plain counterpart
        /// with no placeholder.
        /// </summary>
        public static string FormatShowNMoreMessage(string car, params string[] cdr)
        {
            var _key = "SHOW_N_MORE";
            var _category = "Common";
            var _default = "Show {0} more";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string ShowWeekendMessage => MessageManager.getMessageCatalogWithDefault("SHOW_WEEKEND", "Common", "Show weekend");
        public static string SignatureSetUpMessage => MessageManager.getMessageCatalogWithDefault("SIGNATURE_SET_UP", "Common", "Signature Set up");
        public static string SkipMessage => MessageManager.getMessageCatalogWithDefault("SKIP", "Common", "Skip");
        public static string SplitMessage => MessageManager.getMessageCatalogWithDefault("SPLIT", "Common", "Split");
        public static string StartMediaMessage => MessageManager.getMessageCatalogWithDefault("START_MEDIA", "Common", "Start Media");
        public static string StateProvinceMessage => MessageManager.getMessageCatalogWithDefault("STATE_PROVINCE", "Common", "State/Province");
        public static string SubmitMessage => MessageManager.getMessageCatalogWithDefault("SUBMIT", "Common", "Submit");
        public static string SuggestionsMessage => MessageManager.getMessageCatalogWithDefault("SUGGESTIONS", "Common", "Suggestions");
        /// <summary>
        /// SUGGESTION_NORMAL and SUGGESTION_URGENT are separate keys. Each supplies one label,
        /// "Normal" or "Urgent".
        /// </summary>
        public static string SuggestionNormalMessage => MessageManager.getMessageCatalogWithDefault("SUGGESTION_NORMAL", "Common", "Normal");
        public static string SuggestionUrgentMessage => MessageManager.getMessageCatalogWithDefault("SUGGESTION_URGENT", "Common", "Urgent");
        public static string SaturdayMessage => MessageManager.getMessageCatalogWithDefault("Saturday", "Common", "Saturday");
        public static string SuccessMessage => MessageManager.getMessageCatalogWithDefault("Success", "Common", "Success");
        public static string SundayMessage => MessageManager.getMessageCatalogWithDefault("Sunday", "Common", "Sunday");
        public static string TableMessage => MessageManager.getMessageCatalogWithDefault("TABLE", "Common", "Table");
        public static string TimelineFilterTipTextMessage => MessageManager.getMessageCatalogWithDefault("TIMELINE_FILTER_TIP_TEXT", "Common", "Select this to include results that have no product association.");
        public static string TimelineViewEmailMessage => MessageManager.getMessageCatalogWithDefault("TIMELINE_VIEW_EMAIL", "Common", "View Email");
        public static string TimelineViewMoreMessage => MessageManager.getMessageCatalogWithDefault("TIMELINE_VIEW_MORE", "Common", "View More");
        public static string TitleSwapImageMessage => MessageManager.getMessageCatalogWithDefault("TITLE_SWAP_IMAGE", "Common", "Swap Image");
        public static string ToMessage => MessageManager.getMessageCatalogWithDefault("TO", "Common", "To");
        /// <summary>
        /// "TODAY_LOWERCASE" with default "today" and TodayMessage's "Today" are separate keys. A
        /// lower-case form comes from its own entry, not from changing the case of another.
        /// </summary>
        public static string TodayLowercaseMessage => MessageManager.getMessageCatalogWithDefault("TODAY_LOWERCASE", "Common", "today");

        /// <summary>
        /// The limit comes in car as a string. FormatTooManyCharactersMessage("255") gives "Value
        /// cannot exceed 255 characters" with the default.
        /// </summary>
        public static string FormatTooManyCharactersMessage(string car, params string[] cdr)
        {
            var _key = "TOO_MANY_CHARACTERS";
            var _category = "Common";
            var _default = "Value cannot exceed {0} characters";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        /// <summary>
        /// Lower-case default "total", in contrast to the capitalized labels around it.
        /// </summary>
        public static string TotalMessage => MessageManager.getMessageCatalogWithDefault("TOTAL", "Common", "total");
        public static string TypeMessage => MessageManager.getMessageCatalogWithDefault("TYPE", "Common", "Type");
        public static string ThursdayMessage => MessageManager.getMessageCatalogWithDefault("Thursday", "Common", "Thursday");
        public static string TodayMessage => MessageManager.getMessageCatalogWithDefault("Today", "Common", "Today");
        public static string TuesdayMessage => MessageManager.getMessageCatalogWithDefault("Tuesday", "Common", "Tuesday");
        /// <summary>
        /// Warning text only. Whether changes are kept or dropped is decided elsewhere.
        /// </summary>
        public static string UnsavedWarningMessage => MessageManager.getMessageCatalogWithDefault("UNSAVED_WARNING", "Common", "Any changes will be lost. Are you sure you wish to continue?");
        public static string UpdateMessage => MessageManager.getMessageCatalogWithDefault("UPDATE", "Common", "Update");
        public static string UpgradeMessage => MessageManager.getMessageCatalogWithDefault("UPGRADE", "Common", "Upgrade");
        public static string UpgradeAvailableMessage => MessageManager.getMessageCatalogWithDefault("UPGRADE_AVAILABLE", "Common", "Upgrade Available");
        /// <summary>
        /// The 35 MB figure is fixed text in the default. This class checks no file size and gets
        /// the number from no setting.
        /// </summary>
        public static string UploadFileSizeErrorMessage => MessageManager.getMessageCatalogWithDefault("UPLOAD_FILE_SIZE_ERROR", "Common", "File data exceeded the maximum size limit of 35 MB.");

        /// <summary>
        /// Mixed-case key "UnderMin", the lower-bound pair of "OverMax". car "1" gives "Limit
        /// (min): 1" with the default.
        /// </summary>
        public static string FormatUnderMinMessage(string car, params string[] cdr)
        {
            var _key = "UnderMin";
            var _category = "Common";
            var _default = "Limit (min): {0}";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string UserMessage => MessageManager.getMessageCatalogWithDefault("User", "Common", "User");
        public static string ViewAccountMessage => MessageManager.getMessageCatalogWithDefault("VIEW_ACCOUNT", "Common", "View Account");
        public static string ViewCallMessage => MessageManager.getMessageCatalogWithDefault("VIEW_CALL", "Common", "View Call");

        /// <summary>
        /// car fills {0} before the word "Detail". FormatViewDetailMessage("Call") gives "Call
        /// Detail". ViewDetailsMessage below is a separate key with no placeholder.
        /// </summary>
        public static string FormatViewDetailMessage(string car, params string[] cdr)
        {
            var _key = "VIEW_DETAIL";
            var _category = "Common";
            var _default = "{0} Detail";
            var _allArgs = new string[cdr.Length + 1];
            _allArgs[0] = car;
            Array.Copy(cdr, 0, _allArgs, 1, cdr.Length);
            return MessageManager.getMessageCatalogWithDefault(_key, _category, _default, _allArgs);
        }
        public static string ViewDetailsMessage => MessageManager.getMessageCatalogWithDefault("VIEW_DETAILS", "Common", "View Details");
        public static string ViewKolSummaryMessage => MessageManager.getMessageCatalogWithDefault("VIEW_KOL_SUMMARY", "Common", "View KOL Summary");
        public static string ViewOverviewMessage => MessageManager.getMessageCatalogWithDefault("VIEW_OVERVIEW", "Common", "View Overview");
        public static string ViewPlanDetailsMessage => MessageManager.getMessageCatalogWithDefault("VIEW_PLAN_DETAILS", "Common", "View Plan Details");
        public static string ViewRelatedAccountsMessage => MessageManager.getMessageCatalogWithDefault("VIEW_RELATED_ACCOUNTS", "Common", "View Related Accounts");
        /// <summary>
        /// The key "VOD" has a default that is a name rather than an action label. It is looked up
        /// like every other entry.
        /// </summary>
        public static string VodMessage => MessageManager.getMessageCatalogWithDefault("VOD", "Common", "Tortenex Systems, Inc.");
        /// <summary>
        /// The key "View" is mixed case and differs from the upper-case VIEW_* keys above it.
        /// </summary>
        public static string ViewMessage => MessageManager.getMessageCatalogWithDefault("View", "Common", "View");
        public static string WeekendMessage => MessageManager.getMessageCatalogWithDefault("WEEKEND", "Common", "Weekend");
        /// <summary>
        /// The key "Warning" is mixed case, matching "Error", "Failure" and "Success" elsewhere in
        /// the class.
        /// </summary>
        public static string WarningMessage => MessageManager.getMessageCatalogWithDefault("Warning", "Common", "Warning");
        public static string WednesdayMessage => MessageManager.getMessageCatalogWithDefault("Wednesday", "Common", "Wednesday");
        public static string YesMessage => MessageManager.getMessageCatalogWithDefault("YES", "Common", "Yes");
        /// <summary>
        /// Lower-case counterpart of the day words, under its own key, in the same way as
        /// TodayLowercaseMessage.
        /// </summary>
        public static string YesterdayLowercaseMessage => MessageManager.getMessageCatalogWithDefault("YESTERDAY_LOWERCASE", "Common", "yesterday");
        // End of generated messages
    }
}
