/*
 * Gives tablet screens their user-interface text by looking it up in a message catalog. Every
 * public member ends in one call to MessageManager.getMessageCatalogWithDefault with a fixed key,
 * the category TABLET and an English text written right here. Plain texts are expression-bodied
 * properties, so each read makes a fresh call and this static class keeps no state of its own.
 * Texts with placeholders are Format methods: they join a required first value and any further
 * values into one array through Prepend before the call, so the first value always sits at index
 * 0. The obsolete Get methods only forward to the matching properties.
 */
using System;
using SeltaVo.Localization;
using SeltaVo.Settings;
namespace SeltaVo.Localization
{
    /// <summary>
    /// The class has no fields, so there is no setup step and no order of calls to keep; any member
    /// can be read at any time. No member takes a culture or locale argument, so any choice of
    /// language happens outside this class.
    /// </summary>
    public static class TabletMessageManager
    {
        /// <summary>
        /// Builds the argument array that every Format method passes on, with car as element 0 and
        /// the cdr values after it. The required car parameter makes every Format method take at
        /// least one value, and params lets callers add more without building an array themselves.
        /// </summary>
        private static string[] Prepend(string car, string[] cdr)
        {
            // The new array is always exactly one longer than cdr. If a caller passes null
            // explicitly for the params array, cdr.Length throws a NullReferenceException here,
            // before any catalog lookup happens, so cdr must not be null.
            string[] args = new string[1 + cdr.Length];
            // car is stored as given, null included; nothing here checks or converts it.
            args[0] = car;
            // Copies the whole of cdr shifted one slot right, so cdr[i] lands at args[i + 1]. For
            // example, car "a" with cdr ["b", "c"] gives ["a", "b", "c"]; car "5" with an empty
            // cdr copies nothing and gives ["5"].
            Array.Copy(cdr, 0, args, 1, cdr.Length);
            // Returns a new array and only reads from cdr, so the caller's array is left
            // unchanged. Because car is always at index 0, it fills {0} and cdr[0] fills {1} in
            // composite-format numbering.
            return args;
        }

        /// <summary>
        /// Each of the Obsolete Get methods below returns the property named in its attribute, so
        /// it reads the same key and gives the same result. The attribute has no error flag, so
        /// callers only get a compiler warning and still build. Switching a caller to the property
        /// does not change its behavior.
        /// </summary>
        [Obsolete("Use AcceptMessage")]
        public static string GetAcceptMessage() => AcceptMessage;

        [Obsolete("Use ClearMessage")]
        public static string GetClearMessage() => ClearMessage;

        [Obsolete("Use ClearSignatureMessage")]
        public static string GetClearSignatureMessage() => ClearSignatureMessage;

        /// <summary>
        /// Forwards to the day-view conflict-status column header, so both spellings read the
        /// DAY_VIEW_COL_HEADER_CONFLICT_STATUS key.
        /// </summary>
        [Obsolete("Use DayViewColHeaderConflictStatusMessage")]
        public static string GetDayViewColHeaderConflictStatusMessage() => DayViewColHeaderConflictStatusMessage;

        [Obsolete("Use DistributedByMessage")]
        public static string GetDistributedByMessage() => DistributedByMessage;

        [Obsolete("Use ErrorsMessage")]
        public static string GetErrorsMessage() => ErrorsMessage;

        [Obsolete("Use FilterMessage")]
        public static string GetFilterMessage() => FilterMessage;

        [Obsolete("Use RequestReceiptMessage")]
        public static string GetRequestReceiptMessage() => RequestReceiptMessage;

        /// <summary>
        /// This is the last of the forwarding methods; everything after it goes straight to the
        /// catalog.
        /// </summary>
        [Obsolete("Use SignMessage")]
        public static string GetSignMessage() => SignMessage;

        /// <summary>
        /// The first of the Format methods. With one value, ("X") becomes the array ["X"], and
        /// filled into the literal text it reads "About X". Extra cdr values go into the array too,
        /// but this text has only {0}; in composite formatting, unused arguments are ignored.
        /// </summary>
        public static string FormatAboutVMobileMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("ABOUT_VMOBILE", "TABLET", "About {0}", Prepend(car, cdr));

        /// <summary>
        /// The first of the plain properties. Because the property is expression-bodied, every read
        /// runs the catalog call again and returns that call's result. A loop that reads the same
        /// text many times can store it in a local variable first.
        /// </summary>
        public static string AcceptMessage => MessageManager.getMessageCatalogWithDefault("ACCEPT", "TABLET", "Accept");

        public static string AccountRequiredInfoMessage => MessageManager.getMessageCatalogWithDefault("ACCOUNT_REQUIRED_INFO", "TABLET", "Account Required Information");

        public static string AccountSummaryMessage => MessageManager.getMessageCatalogWithDefault("ACCOUNT_SUMMARY", "TABLET", "Account Summary");

        public static string ActionsMessage => MessageManager.getMessageCatalogWithDefault("ACTIONS", "TABLET", "Actions");

        public static string ActivationDateMessage => MessageManager.getMessageCatalogWithDefault("ACTIVATION_DATE", "TABLET", "Activation Date");

        /// <summary>
        /// Meant for counts other than one; OneActivityMessage further down has a fixed text for a
        /// single activity, and the caller chooses between them. Filled into the literal text,
        /// ("3") reads "(3 Activities)", with the parentheses coming from the text itself.
        /// </summary>
        public static string FormatActivitiesMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("ACTIVITIES", "TABLET", "({0} Activities)", Prepend(car, cdr));

        public static string ActivityLogMessage => MessageManager.getMessageCatalogWithDefault("ACTIVITY_LOG", "TABLET", "Activity Log");

        /// <summary>
        /// A separate key from ActivityLogMessage: only the literal text differs, by its trailing
        /// dots. Each key can therefore be translated on its own.
        /// </summary>
        public static string ActivityLogEllipsisMessage => MessageManager.getMessageCatalogWithDefault("ACTIVITY_LOG_ELLIPSIS", "TABLET", "Activity Log...");

        public static string AddingDataPleaseWaitMessage => MessageManager.getMessageCatalogWithDefault("ADDING_DATA_PLEASE_WAIT", "TABLET", "Adding data.  Please wait...");

        public static string AddressMessage => MessageManager.getMessageCatalogWithDefault("ADDRESS", "TABLET", "Address");

        public static string AddressRequiredInfoMessage => MessageManager.getMessageCatalogWithDefault("ADDRESS_REQUIRED_INFO", "TABLET", "Address Required Information");

        /// <summary>
        /// The angle brackets are plain characters in the text, not markup or placeholders; only
        /// braces mark placeholders in these texts. AllMessage below is built the same way.
        /// </summary>
        public static string AddAddressMessage => MessageManager.getMessageCatalogWithDefault("ADD_ADDRESS", "TABLET", "<Add New Address>");

        public static string AddFilterMessage => MessageManager.getMessageCatalogWithDefault("ADD_FILTER", "TABLET", "Add Filter");

        public static string AddLabelMessage => MessageManager.getMessageCatalogWithDefault("ADD_LABEL", "TABLET", "Add label");

        public static string AddToMessage => MessageManager.getMessageCatalogWithDefault("ADD_TO", "TABLET", "Add to");

        public static string AddToWeekMessage => MessageManager.getMessageCatalogWithDefault("ADD_TO_WEEK", "TABLET", "Add to Week");

        public static string AdvancedMessage => MessageManager.getMessageCatalogWithDefault("ADVANCED", "TABLET", "Advanced");

        /// <summary>
        /// Like AddAddressMessage, the brackets are part of the returned string. Code that compares
        /// a selection against this value must compare against what the property returns, not a
        /// hard-coded "&lt;All&gt;".
        /// </summary>
        public static string AllMessage => MessageManager.getMessageCatalogWithDefault("ALL", "TABLET", "<All>");

        public static string AllDayMessage => MessageManager.getMessageCatalogWithDefault("ALL_DAY", "TABLET", "All Day");

        public static string AllDayEventMessage => MessageManager.getMessageCatalogWithDefault("ALL_DAY_EVENT", "TABLET", "All Day Event");

        public static string AllRightsReservedMessage => MessageManager.getMessageCatalogWithDefault("ALL_RIGHTS_RESERVED", "TABLET", "All rights reserved.");

        public static string AnalyticsDownloadCompleteMessage => MessageManager.getMessageCatalogWithDefault("ANALYTICS_DOWNLOAD_COMPLETE", "TABLET", "VInsights Data download complete");

        /// <summary>
        /// The literal text here is a number written as a string. The property still returns a
        /// string, so any caller that needs a number must parse it and handle text that is not a
        /// number.
        /// </summary>
        public static string AnalyticAccountCapMessage => MessageManager.getMessageCatalogWithDefault("ANALYTIC_ACCOUNT_CAP", "TABLET", "50000");

        public static string ApplicationExitedMessage => MessageManager.getMessageCatalogWithDefault("APPLICATION_EXITED", "TABLET", "Application exited.");

        public static string ApplicationExitedErrorMessage => MessageManager.getMessageCatalogWithDefault("APPLICATION_EXITED_ERROR", "TABLET", "Application exited due to error.");

        /// <summary>
        /// Filled into the literal text, ("2.1") reads "Application started. Version: 2.1". The
        /// version is passed already formatted as a string, so this method does no numeric
        /// formatting.
        /// </summary>
        public static string FormatApplicationStartedMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("APPLICATION_STARTED", "TABLET", "Application started. Version: {0}", Prepend(car, cdr));

        public static string ApplyFiltersMessage => MessageManager.getMessageCatalogWithDefault("APPLY_FILTERS", "TABLET", "Apply Filters");

        /// <summary>
        /// AUTHENTICATION_FAILED and AUTH_FAILURE are different keys with different texts. Swapping
        /// one property for the other changes the key that is read, not just the wording.
        /// </summary>
        public static string AuthenticationFailedMessage => MessageManager.getMessageCatalogWithDefault("AUTHENTICATION_FAILED", "TABLET", "Authentication failed.");

        public static string AuthFailureMessage => MessageManager.getMessageCatalogWithDefault("AUTH_FAILURE", "TABLET", "Authentication failed. Please contact your system administrator.");

        /// <summary>
        /// The value goes in the middle of the text. Filled in, ("Account") reads "Available
        /// Account Record Types". Word order can differ in a translated catalog entry, and the
        /// placeholder number is what ties the value to its place.
        /// </summary>
        public static string FormatAvailRecordTypesMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("AVAIL_RECORD_TYPES", "TABLET", "Available {0} Record Types", Prepend(car, cdr));

        /// <summary>
        /// Pairs in shape with FormatForwardToMessage further down: one value fills {0} after a
        /// fixed leading word. ("Calendar") gives "Back to Calendar" when filled into the literal
        /// text.
        /// </summary>
        public static string FormatBackToMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("BACK_TO", "TABLET", "Back to {0}", Prepend(car, cdr));

        public static string BeginningAnalyticsDownloadMessage => MessageManager.getMessageCatalogWithDefault("BEGINNING_ANALYTICS_DOWNLOAD", "TABLET", "Beginning VInsights Data download");

        public static string BeginningRefreshMessage => MessageManager.getMessageCatalogWithDefault("BEGINNING_REFRESH", "TABLET", "Beginning Refresh");

        public static string BeginningSendReceiveMessage => MessageManager.getMessageCatalogWithDefault("BEGINNING_SEND_RECEIVE", "TABLET", "Beginning Send / Receive");

        public static string CalendarMessage => MessageManager.getMessageCatalogWithDefault("CALENDAR", "TABLET", "Calendar");

        public static string CalendarCycleTitleMessage => MessageManager.getMessageCatalogWithDefault("CALENDAR_CYCLE_TITLE", "TABLET", "Cycle Title");

        public static string CalendarEventMessage => MessageManager.getMessageCatalogWithDefault("CALENDAR_EVENT", "TABLET", "Calendar Event");

        public static string CalendarMapNoAddressFoundMessage => MessageManager.getMessageCatalogWithDefault("CALENDAR_MAP_NO_ADDRESS_FOUND", "TABLET", "No address found to map.");

        /// <summary>
        /// The limit is passed in as text and fills {0}. For example, ("25") gives "Only the first
        /// 25 addresses will be shown." This method only words the message; it does not apply any
        /// limit.
        /// </summary>
        public static string FormatCalendarMapOverLimitWarningMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("CALENDAR_MAP_OVER_LIMIT_WARNING", "TABLET", "Only the first {0} addresses will be shown.", Prepend(car, cdr));

        public static string CalendarSearchTextAddAsIndividualMessage => MessageManager.getMessageCatalogWithDefault("CALENDAR_SEARCH_TEXT_ADD_AS_INDIVIDUAL", "TABLET", "Add as individuals");

        /// <summary>
        /// One of the longest texts; it is returned whole, with no placeholders to fill.
        /// </summary>
        public static string CalendarSearchTooltipAddAsIndividualMessage => MessageManager.getMessageCatalogWithDefault("CALENDAR_SEARCH_TOOLTIP_ADD_AS_INDIVIDUAL", "TABLET", "Create a planned call with each affiliated member of an account instead of with the account itself.");

        public static string CallMessage => MessageManager.getMessageCatalogWithDefault("CALL", "TABLET", "Call");

        public static string CallsPerDayMessage => MessageManager.getMessageCatalogWithDefault("CALLS_PER_DAY", "TABLET", "Calls per day:");

        /// <summary>
        /// Each plain property is a single call with no branches, so the same key always gives
        /// whatever the catalog returns for it at the moment of the read.
        /// </summary>
        public static string CallDataMayBeLostMessage => MessageManager.getMessageCatalogWithDefault("CALL_DATA_MAY_BE_LOST", "TABLET", "Call data may be lost if you delete this saved call. Click OK to delete.");

        public static string CallNotesMessage => MessageManager.getMessageCatalogWithDefault("CALL_NOTES", "TABLET", "Call Notes");

        public static string CallReportMessage => MessageManager.getMessageCatalogWithDefault("CALL_REPORT", "TABLET", "Call Report");

        /// <summary>
        /// The CANCELED_CALL_* properties from here on are separate keys, one for each way a call
        /// report can be left. Keeping them separate lets the catalog word each case on its own.
        /// </summary>
        public static string CanceledCallCancelMessage => MessageManager.getMessageCatalogWithDefault("CANCELED_CALL_CANCEL", "TABLET", "Canceled Call by clicking Cancel button.");

        public static string CanceledCallLinkMessage => MessageManager.getMessageCatalogWithDefault("CANCELED_CALL_LINK", "TABLET", "Call may have been modified but not saved, as it was in edit mode when the user clicked a link.");

        public static string CanceledCallRefreshMessage => MessageManager.getMessageCatalogWithDefault("CANCELED_CALL_REFRESH", "TABLET", "Canceled Call by starting Refresh without saving.");

        public static string CanceledCallSendMessage => MessageManager.getMessageCatalogWithDefault("CANCELED_CALL_SEND", "TABLET", "Canceled Call by doing Send / Receive without saving.");

        public static string CanceledCallTabMessage => MessageManager.getMessageCatalogWithDefault("CANCELED_CALL_TAB", "TABLET", "Call may have been modified but not saved, as it was in edit mode when the user clicked a tab.");

        public static string CanceledSignatureCaptureMessage => MessageManager.getMessageCatalogWithDefault("CANCELED_SIGNATURE_CAPTURE", "TABLET", "Canceled Signature Capture.");

        /// <summary>
        /// The text is returned as is. Deciding whether a filter already exists happens in the
        /// caller, not here.
        /// </summary>
        public static string CannotAddFilterMessage => MessageManager.getMessageCatalogWithDefault("CANNOT_ADD_FILTER", "TABLET", "The selected filter already exists");

        public static string CapturedSignatureMessage => MessageManager.getMessageCatalogWithDefault("CAPTURED_SIGNATURE", "TABLET", "Captured Signature");

        public static string ChangeUserMessage => MessageManager.getMessageCatalogWithDefault("CHANGE_USER", "TABLET", "Change User");

        /// <summary>
        /// Returns only the question. Acting on the user's answer, and any refresh that follows, is
        /// up to the caller.
        /// </summary>
        public static string ChangeUserPromptMessage => MessageManager.getMessageCatalogWithDefault("CHANGE_USER_PROMPT", "TABLET", "Changing your user name will cause a database refresh and you will lose any un-synced changes. Are you sure?");

        public static string CheckingNewMessage => MessageManager.getMessageCatalogWithDefault("CHECKING_NEW", "TABLET", "Checking for new data...");

        /// <summary>
        /// ClearMessage, ClearSignatureMessage and ConfirmClearMessage are three separate keys with
        /// different texts. GetClearMessage and GetClearSignatureMessage above forward to the first
        /// two.
        /// </summary>
        public static string ClearMessage => MessageManager.getMessageCatalogWithDefault("CLEAR", "TABLET", "Clear");

        public static string ClearedSignatureMessage => MessageManager.getMessageCatalogWithDefault("CLEARED_SIGNATURE", "TABLET", "Cleared Signature");

        public static string ClearSignatureMessage => MessageManager.getMessageCatalogWithDefault("CLEAR_SIGNATURE", "TABLET", "Are you sure you wish to clear the signature?");

        /// <summary>
        /// The count arrives as a string, so a caller with an int converts it first, for example
        /// count.ToString(). The literal text always uses the plural, so ("1") reads "Click OK to
        /// delete 1 cycle entries."
        /// </summary>
        public static string FormatClickOKToDelete0CycleMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("CLICK_OK_TO_DELETE_0_CYCLE", "TABLET", "Click OK to delete {0} cycle entries.", Prepend(car, cdr));

        /// <summary>
        /// Same shape as the cycle-entry version above, but with its own key. ("4") gives "Click OK
        /// to delete 4 planned calls." when filled into the literal text.
        /// </summary>
        public static string FormatClickOKToDelete0PlannedCallsMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("CLICK_OK_TO_DELETE_0_PLANNED_CALLS", "TABLET", "Click OK to delete {0} planned calls.", Prepend(car, cdr));

        public static string ClickOKToDeleteCalendarAppointmentMessage => MessageManager.getMessageCatalogWithDefault("CLICK_OK_TO_DELETE_CALENDAR_APPOINTMENT", "TABLET", "Click OK to delete this calendar appointment.");

        public static string ColorMessage => MessageManager.getMessageCatalogWithDefault("COLOR", "TABLET", "Color");

        public static string ConfirmMessage => MessageManager.getMessageCatalogWithDefault("CONFIRM", "TABLET", "Confirm");

        public static string ConfirmClearMessage => MessageManager.getMessageCatalogWithDefault("CONFIRM_CLEAR", "TABLET", "Confirm Clear?");

        /// <summary>
        /// The connection and progress texts from here on only supply wording. Nothing in this
        /// class tracks the state of a sync or connection.
        /// </summary>
        public static string ConnectedMessage => MessageManager.getMessageCatalogWithDefault("CONNECTED", "TABLET", "Connected. Preparing data to send...");

        public static string ConnectingMessage => MessageManager.getMessageCatalogWithDefault("CONNECTING", "TABLET", "Connecting...");

        public static string ContentViewMessage => MessageManager.getMessageCatalogWithDefault("CONTENT_VIEW", "TABLET", "Content");

        public static string ContinueMessage => MessageManager.getMessageCatalogWithDefault("CONTINUE", "TABLET", "Continue");

        public static string CycleMessage => MessageManager.getMessageCatalogWithDefault("CYCLE", "TABLET", "Cycle");

        public static string CycleCalendarMessage => MessageManager.getMessageCatalogWithDefault("CYCLE_CALENDAR", "TABLET", "Cycle Calendar");

        /// <summary>
        /// The key itself ends in _MESSAGE, and the property name keeps that as MessageMessage. The
        /// name follows the key, and the key is what gets read.
        /// </summary>
        public static string CyclePlanNoDataMessageMessage => MessageManager.getMessageCatalogWithDefault("CYCLE_PLAN_NO_DATA_MESSAGE", "TABLET", "No active cycle plan");

        public static string DataSentMessage => MessageManager.getMessageCatalogWithDefault("DATA_SENT", "TABLET", "Data sent, waiting for response...");

        /// <summary>
        /// The DAY_VIEW_COL_HEADER_* keys are each read on their own. Several share their literal
        /// text with other properties, such as "Account" and "Address", but a catalog can translate
        /// them differently.
        /// </summary>
        public static string DayViewColHeaderAccountMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_ACCOUNT", "TABLET", "Account");

        public static string DayViewColHeaderAccountAddressMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_ACCOUNT_ADDRESS", "TABLET", "Account/Address");

        public static string DayViewColHeaderActionMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_ACTION", "TABLET", "Action");

        /// <summary>
        /// Same literal text as AddressMessage but a different key, DAY_VIEW_COL_HEADER_ADDRESS.
        /// Replacing one property with the other would change which catalog entry is used.
        /// </summary>
        public static string DayViewColHeaderAddressMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_ADDRESS", "TABLET", "Address");

        public static string DayViewColHeaderConflictStatusMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_CONFLICT_STATUS", "TABLET", "Conflict Status");

        public static string DayViewColHeaderPresentationsMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_PRESENTATIONS", "TABLET", "Presentations");

        public static string DayViewColHeaderPreCallNotesMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_PRE_CALL_NOTES", "TABLET", "Pre-Call Notes");

        public static string DayViewColHeaderSegmentsMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_SEGMENTS", "TABLET", "Segments");

        public static string DayViewColHeaderTimeMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_COL_HEADER_TIME", "TABLET", "Time");

        public static string DayViewLinkPresentationsAddEditMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_LINK_PRESENTATIONS_ADD_EDIT", "TABLET", "Add/Edit");

        public static string DayViewLinkPresentationsPreviewMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_LINK_PRESENTATIONS_PREVIEW", "TABLET", "Preview");

        /// <summary>
        /// ColorMessage, MenuColorMessage and this tooltip all carry the literal text "Color" under
        /// three keys. Each key is looked up separately, so their translations can differ.
        /// </summary>
        public static string DayViewTooltipColorMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_TOOLTIP_COLOR", "TABLET", "Color");

        public static string DayViewTooltipExploriaCheckboxMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_TOOLTIP_EXPLORIA_CHECKBOX", "TABLET", "Check a box below to e-Detail any call which has not already been e-detailed.");

        public static string DayViewTooltipPreCallNotesMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_TOOLTIP_PRE_CALL_NOTES", "TABLET", "These pre-call notes are pre-filled from the 'Next Call Notes' from the last call against this account.");

        /// <summary>
        /// Status appears under several keys: this tooltip, ReportStatusMessage and StatusMessage.
        /// Each reads its own entry.
        /// </summary>
        public static string DayViewTooltipStatusMessage => MessageManager.getMessageCatalogWithDefault("DAY_VIEW_TOOLTIP_STATUS", "TABLET", "Status");

        public static string DBRefreshPromptMessage => MessageManager.getMessageCatalogWithDefault("DB_REFRESH_PROMPT", "TABLET", "This will refresh all data from the database. Are you sure?");

        /// <summary>
        /// The literal text has {0} and {1}, so callers pass car plus at least one cdr value.
        /// Filled in, ("3", "calls") reads "Deleted 3 calls". With car alone, composite formatting
        /// would have nothing for {1}.
        /// </summary>
        public static string FormatDeletedMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("DELETED", "TABLET", "Deleted {0} {1}", Prepend(car, cdr));

        public static string DeletedCallCallReportMessage => MessageManager.getMessageCatalogWithDefault("DELETED_CALL_CALL_REPORT", "TABLET", "Deleted Call from Call Report screen");

        public static string DeletedCallMyScheduleMessage => MessageManager.getMessageCatalogWithDefault("DELETED_CALL_MY_SCHEDULE", "TABLET", "Deleted Call from My Schedule");

        /// <summary>
        /// Needs two values like FormatDeletedMessage. ("My", "Schedule") fills to "Delete from My
        /// Schedule"; car goes to {0} and cdr[0] to {1}.
        /// </summary>
        public static string FormatDeleteFrom01Message(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("DELETE_FROM_0_1", "TABLET", "Delete from {0} {1}", Prepend(car, cdr));

        public static string DescriptionMessage => MessageManager.getMessageCatalogWithDefault("DESCRIPTION", "TABLET", "Description");

        /// <summary>
        /// The literal text is the word FALSE, not a bool. Whatever reads this property gets a
        /// string and must compare or parse it itself, and a catalog entry can return any text
        /// here.
        /// </summary>
        public static string DisableMiSignButtonMessage => MessageManager.getMessageCatalogWithDefault("DISABLE_MI_SIGN_BUTTON", "TABLET", "FALSE");

        public static string DistributedByMessage => MessageManager.getMessageCatalogWithDefault("DISTRIBUTED_BY", "TABLET", "Distributed by");

        public static string DocumentsMessage => MessageManager.getMessageCatalogWithDefault("DOCUMENTS", "TABLET", "Documents");

        /// <summary>
        /// A fixed sentence with no placeholder; the apostrophe in "day's" is an ordinary character
        /// in the string.
        /// </summary>
        public static string DoubleClickToAddEditCallCycleMessage => MessageManager.getMessageCatalogWithDefault("DOUBLE_CLICK_TO_ADD_EDIT_CALL_CYCLE", "TABLET", "Double-click to add or edit a label for this day's call cycle.");

        public static string DownloadingDataMessage => MessageManager.getMessageCatalogWithDefault("DOWNLOADING_DATA", "TABLET", "Downloading Data...");

        public static string DownloadAnalyticsMessage => MessageManager.getMessageCatalogWithDefault("DOWNLOAD_ANALYTICS", "TABLET", "Download VInsights Data...");

        public static string DownloadCompleteMessage => MessageManager.getMessageCatalogWithDefault("DOWNLOAD_COMPLETE", "TABLET", "Download Complete!");

        public static string DuplicateLotMessage => MessageManager.getMessageCatalogWithDefault("DUPLICATE_LOT", "TABLET", "Duplicate Lot #");

        public static string DurationMessage => MessageManager.getMessageCatalogWithDefault("DURATION", "TABLET", "Duration");

        public static string EmailLogFilesMessage => MessageManager.getMessageCatalogWithDefault("EMAIL_LOG_FILES", "TABLET", "This will email log files to Tortenex Systems. Would you like to continue?");

        /// <summary>
        /// Another text that holds FALSE rather than wording. Like DisableMiSignButtonMessage, it
        /// comes back as a string for the caller to interpret.
        /// </summary>
        public static string EnableSampleDistributedBySigMessage => MessageManager.getMessageCatalogWithDefault("ENABLE_SAMPLE_DISTRIBUTED_BY_SIG", "TABLET", "FALSE");

        public static string Enter2CharsMessage => MessageManager.getMessageCatalogWithDefault("ENTER_2_CHARS", "TABLET", "Please enter a search value.");

        public static string EnterNumberMessage => MessageManager.getMessageCatalogWithDefault("ENTER_NUMBER", "TABLET", "Please enter a valid number.");

        public static string EnterProxyMessage => MessageManager.getMessageCatalogWithDefault("ENTER_PROXY", "TABLET", "Please enter a proxy port.");

        public static string ErrorsMessage => MessageManager.getMessageCatalogWithDefault("ERRORS", "TABLET", "Errors");

        /// <summary>
        /// The character limit in this text is only words. Nothing in this class measures comment
        /// length, so if the real limit changes, this literal text and any catalog entries must be
        /// updated to match.
        /// </summary>
        public static string ErrorCommentsMessage => MessageManager.getMessageCatalogWithDefault("ERROR_COMMENTS", "TABLET", "Error: Comments must be less than 32,000 characters.");

        public static string ErrorOccurredMessage => MessageManager.getMessageCatalogWithDefault("ERROR_OCCURRED", "TABLET", "An error has occurred.");

        public static string ErrorSendingLogsMessage => MessageManager.getMessageCatalogWithDefault("ERROR_SENDING_LOGS", "TABLET", "Error sending log files to Tortenex Systems.");

        public static string EventsMessage => MessageManager.getMessageCatalogWithDefault("EVENTS", "TABLET", "Events");

        public static string ExitMessage => MessageManager.getMessageCatalogWithDefault("EXIT", "TABLET", "Exit");

        public static string ExitPromptMessage => MessageManager.getMessageCatalogWithDefault("EXIT_PROMPT", "TABLET", "Are you sure you wish to exit VMobile?");

        public static string ExpenseAttendeeMessage => MessageManager.getMessageCatalogWithDefault("EXPENSE_ATTENDEE", "TABLET", "Error: An attendee must be selected for each expense item.");

        /// <summary>
        /// Its key is written in mixed case, unlike almost all the others. The key is passed
        /// exactly as written, so changing its case would pass a different string to the lookup.
        /// </summary>
        public static string EnableSignatureGraphicPicklistMessage => MessageManager.getMessageCatalogWithDefault("Enable_Signature_Graphic_Picklist", "TABLET", "FALSE");

        public static string FailedMessage => MessageManager.getMessageCatalogWithDefault("FAILED", "TABLET", "Failed.");

        public static string FatalErrorMessage => MessageManager.getMessageCatalogWithDefault("FATAL_ERROR", "TABLET", "Fatal Error");

        public static string FieldNotExistMessage => MessageManager.getMessageCatalogWithDefault("FIELD_NOT_EXIST", "TABLET", "Field doesn't exist");

        /// <summary>
        /// Returned as a whole sentence with the "Error:" prefix inside the text. Callers that add
        /// their own prefix would show it twice.
        /// </summary>
        public static string FieldRequiredMessage => MessageManager.getMessageCatalogWithDefault("FIELD_REQUIRED", "TABLET", "Error: field is required");

        public static string FileMessage => MessageManager.getMessageCatalogWithDefault("FILE", "TABLET", "File");

        public static string FilterMessage => MessageManager.getMessageCatalogWithDefault("FILTER", "TABLET", "Filter");

        public static string FlipMessage => MessageManager.getMessageCatalogWithDefault("FLIP", "TABLET", "Flip");

        /// <summary>
        /// Mirror of FormatBackToMessage, with its own key. ("Inbox") gives "Forward to Inbox" when
        /// filled into the literal text.
        /// </summary>
        public static string FormatForwardToMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("FORWARD_TO", "TABLET", "Forward to {0}", Prepend(car, cdr));

        public static string FullscreenMessage => MessageManager.getMessageCatalogWithDefault("FULLSCREEN", "TABLET", "Fullscreen");

        public static string FullscreenOffMessage => MessageManager.getMessageCatalogWithDefault("FULLSCREEN_OFF", "TABLET", "Fullscreen off");

        /// <summary>
        /// Only the wording is supplied here. Comparing a call's date with the current date happens
        /// elsewhere.
        /// </summary>
        public static string FutureDateMessage => MessageManager.getMessageCatalogWithDefault("FUTURE_DATE", "TABLET", "You cannot submit a call with a future date.");

        public static string GettingUpdatesMessage => MessageManager.getMessageCatalogWithDefault("GETTING_UPDATES", "TABLET", "Getting updates...");

        public static string GoOnlineMessage => MessageManager.getMessageCatalogWithDefault("GO_ONLINE", "TABLET", "Go Online");

        public static string HomeTasksColCompleteMessage => MessageManager.getMessageCatalogWithDefault("HOME_TASKS_COL_COMPLETE", "TABLET", "Complete");

        public static string HomeTasksColDuedateMessage => MessageManager.getMessageCatalogWithDefault("HOME_TASKS_COL_DUEDATE", "TABLET", "Due Date");

        public static string IdMessage => MessageManager.getMessageCatalogWithDefault("ID", "TABLET", "Id");

        public static string InformationMessage => MessageManager.getMessageCatalogWithDefault("INFORMATION", "TABLET", "Information");

        public static string InformationalMessage => MessageManager.getMessageCatalogWithDefault("INFORMATIONAL", "TABLET", "Informational");

        public static string InvalidCalendarItemMessage => MessageManager.getMessageCatalogWithDefault("INVALID_CALENDAR_ITEM", "TABLET", "Invalid calendar item");

        /// <summary>
        /// The whole sentence, apostrophe and all, is one string. It has no placeholders, so the
        /// user name is not inserted into it.
        /// </summary>
        public static string InvalidCredsMessage => MessageManager.getMessageCatalogWithDefault("INVALID_CREDS", "TABLET", "Unable to validate new user name and password, please check your credentials and ensure you're connected to the network.");

        public static string InvalidEmailMessage => MessageManager.getMessageCatalogWithDefault("INVALID_EMAIL", "TABLET", "Invalid Email address.");

        /// <summary>
        /// Takes two values: car fills {0} and cdr[0] fills {1}. FormatInvalidLicense2Message below
        /// has only {0}, so a caller holding just the first value uses that one.
        /// </summary>
        public static string FormatInvalidLicense1Message(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("INVALID_LICENSE1", "TABLET", "{0} does not have a valid license to receive samples in {1}.", Prepend(car, cdr));

        /// <summary>
        /// Needs only car; any cdr values end up in the array without a placeholder to fill.
        /// </summary>
        public static string FormatInvalidLicense2Message(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("INVALID_LICENSE2", "TABLET", "{0} does not have a valid license to receive samples.", Prepend(car, cdr));

        public static string InvalidNumberMessage => MessageManager.getMessageCatalogWithDefault("INVALID_NUMBER", "TABLET", "Invalid number format");

        public static string InvalidSignatureMessage => MessageManager.getMessageCatalogWithDefault("INVALID_SIGNATURE", "TABLET", "Invalid Signature");

        public static string InvalidSignature2Message => MessageManager.getMessageCatalogWithDefault("INVALID_SIGNATURE2", "TABLET", "The captured signature is not valid. Please clear or reenter the signature.");

        public static string KeepLogFilesMessage => MessageManager.getMessageCatalogWithDefault("KEEP_LOG_FILES", "TABLET", "Keep log files for:");

        public static string KMRequiredMessage => MessageManager.getMessageCatalogWithDefault("KM_REQUIRED", "TABLET", "At least one key message must  be selected for this product.");

        /// <summary>
        /// The range 1 to 999999 appears only in the text. No quantity is checked here, so the real
        /// rule and this wording must be kept in step by hand.
        /// </summary>
        public static string LargeQtyMessage => MessageManager.getMessageCatalogWithDefault("LARGE_QTY", "TABLET", "Quantity should be between 1 and 999999.");

        /// <summary>
        /// LAST_SYNC has the fixed text "Last Update" with no value. FormatLastUpdateMessage below
        /// uses a different key and adds the value after a colon, so the two are not
        /// interchangeable.
        /// </summary>
        public static string LastSyncMessage => MessageManager.getMessageCatalogWithDefault("LAST_SYNC", "TABLET", "Last Update");

        /// <summary>
        /// The value is passed already formatted. ("today") gives "Last Update: today" when filled
        /// into the literal text; any date formatting is up to the caller.
        /// </summary>
        public static string FormatLastUpdateMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("LAST_UPDATE", "TABLET", "Last Update: {0}", Prepend(car, cdr));

        public static string FormatLicenseMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("LICENSE", "TABLET", "License: {0}", Prepend(car, cdr));

        public static string LicenseInfoMessage => MessageManager.getMessageCatalogWithDefault("LICENSE_INFO", "TABLET", "License Information");

        public static string LicenseValidToSampleMessage => MessageManager.getMessageCatalogWithDefault("LICENSE_VALID_TO_SAMPLE", "TABLET", "LicensenValid tonSample");

        public static string LinksMessage => MessageManager.getMessageCatalogWithDefault("LINKS", "TABLET", "Links");

        /// <summary>
        /// ("user1") fills to "Logged in as: user1". The value is inserted as given.
        /// </summary>
        public static string FormatLoggedInMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("LOGGED_IN", "TABLET", "Logged in as: {0}", Prepend(car, cdr));

        public static string LoginFailedMessage => MessageManager.getMessageCatalogWithDefault("LOGIN_FAILED", "TABLET", "Login Failed. Please ensure your password is correct and try again.");

        /// <summary>
        /// A separate key from LOGIN_FAILED, with its own wording for a failure to reach the server
        /// rather than a wrong password. The caller decides which of the two applies.
        /// </summary>
        public static string LoginFailedSfdcMessage => MessageManager.getMessageCatalogWithDefault("LOGIN_FAILED_SFDC", "TABLET", "Login Failed. Unable to communicate with Salesforce.com, please try again later.");

        public static string LoginInfoMessage => MessageManager.getMessageCatalogWithDefault("LOGIN_INFO", "TABLET", "Login Info");

        public static string LoginInfoEllipsisMessage => MessageManager.getMessageCatalogWithDefault("LOGIN_INFO_ELLIPSIS", "TABLET", "Login Info...");

        public static string LoginOptionsMessage => MessageManager.getMessageCatalogWithDefault("LOGIN_OPTIONS", "TABLET", "Login Options");

        public static string LogLevelMessage => MessageManager.getMessageCatalogWithDefault("LOG_LEVEL", "TABLET", "Log Level:");

        /// <summary>
        /// Builds a mailto string from three values in a fixed order: recipient to {0}, place to
        /// {1}, day to {2}. With ("to", "place", "day") the literal text fills to
        /// "mailto:to?subject=Appointment at place on day".
        /// </summary>
        public static string FormatMailToCall3ParamsMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("MAIL_TO_CALL_3_PARAMS", "TABLET", "mailto:{0}?subject=Appointment at {1} on {2}", Prepend(car, cdr));

        /// <summary>
        /// Four values: recipient, subject text, place, day. car must be the recipient, because
        /// only {0} comes before "?subject=" in the literal text.
        /// </summary>
        public static string FormatMailToEvent4ParamsMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("MAIL_TO_EVENT_4_PARAMS", "TABLET", "mailto:{0}?subject={1} at {2} on {3}", Prepend(car, cdr));

        /// <summary>
        /// car fills the single {0}. ("Account") gives "This Account may already exist." followed
        /// by the rest of the fixed sentence.
        /// </summary>
        public static string FormatMayExistMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("MAY_EXIST", "TABLET", "This {0} may already exist.  Please review these potential duplicates before you save this new account.", Prepend(car, cdr));

        /// <summary>
        /// Three values make a range. ("1", "25", "100") becomes the array ["1", "25", "100"], and
        /// filled into the literal text it reads "1-25 of 100". The order of values decides which
        /// number goes where.
        /// </summary>
        public static string FormatMARangeMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("MA_RANGE", "TABLET", "{0}-{1} of {2}", Prepend(car, cdr));

        public static string MedeventRecordCallMessage => MessageManager.getMessageCatalogWithDefault("MEDEVENT_RECORD_CALL", "TABLET", "Record Call");

        public static string MedicalEventMessage => MessageManager.getMessageCatalogWithDefault("MEDICAL_EVENT", "TABLET", "Medical Event");

        /// <summary>
        /// The MEDICAL_EVENTS key has literal text that differs from MedicalEventMessage above, not
        /// just a plural of it. The two keys are read independently.
        /// </summary>
        public static string MedicalEventsMessage => MessageManager.getMessageCatalogWithDefault("MEDICAL_EVENTS", "TABLET", "Old Med Events");

        public static string MenuAccountSummaryCalendarMessage => MessageManager.getMessageCatalogWithDefault("MENU_ACCOUNT_SUMMARY_CALENDAR", "TABLET", "View Account Summary");

        /// <summary>
        /// The MENU_COLOR_* properties give the colour menu its entries. Each colour name is its
        /// own key, so adding a colour means adding a property and a catalog key.
        /// </summary>
        public static string MenuColorMessage => MessageManager.getMessageCatalogWithDefault("MENU_COLOR", "TABLET", "Color");

        public static string MenuColorClearMessage => MessageManager.getMessageCatalogWithDefault("MENU_COLOR_CLEAR", "TABLET", "Clear");

        public static string MenuColorGrayMessage => MessageManager.getMessageCatalogWithDefault("MENU_COLOR_GRAY", "TABLET", "Gray");

        public static string MenuColorGreenMessage => MessageManager.getMessageCatalogWithDefault("MENU_COLOR_GREEN", "TABLET", "Green");

        public static string MenuColorYellowMessage => MessageManager.getMessageCatalogWithDefault("MENU_COLOR_YELLOW", "TABLET", "Yellow");

        public static string MenuDeleteMessage => MessageManager.getMessageCatalogWithDefault("MENU_DELETE", "TABLET", "Delete");

        public static string MenuDetailPriorityMessage => MessageManager.getMessageCatalogWithDefault("MENU_DETAIL_PRIORITY", "TABLET", "Detail Priority");

        public static string MenuEditCycleTitleMessage => MessageManager.getMessageCatalogWithDefault("MENU_EDIT_CYCLE_TITLE", "TABLET", "Edit Title");

        public static string MenuForwardAsEmailMessage => MessageManager.getMessageCatalogWithDefault("MENU_FORWARD_AS_EMAIL", "TABLET", "Forward as Email");

        public static string MenuMapThisAddressMessage => MessageManager.getMessageCatalogWithDefault("MENU_MAP_THIS_ADDRESS", "TABLET", "Map this address");

        public static string MenuMultichannelCalendarMessage => MessageManager.getMessageCatalogWithDefault("MENU_MULTICHANNEL_CALENDAR", "TABLET", "View Recent Activity");

        public static string MenuNewCalendarEntryMessage => MessageManager.getMessageCatalogWithDefault("MENU_NEW_CALENDAR_ENTRY", "TABLET", "New Calendar Entry");

        /// <summary>
        /// MENU_NEW_CALL and the OPEN_CALL/MENU_OPEN_CALL pair show the pattern here: the same
        /// words under menu and non-menu keys, looked up separately.
        /// </summary>
        public static string MenuNewCallMessage => MessageManager.getMessageCatalogWithDefault("MENU_NEW_CALL", "TABLET", "New Call");

        public static string MenuNewCycleMessage => MessageManager.getMessageCatalogWithDefault("MENU_NEW_CYCLE", "TABLET", "Add Call Cycle Entry");

        public static string MenuNewTotMessage => MessageManager.getMessageCatalogWithDefault("MENU_NEW_TOT", "TABLET", "New Time Off Territory");

        public static string MenuOpenAccountMessage => MessageManager.getMessageCatalogWithDefault("MENU_OPEN_ACCOUNT", "TABLET", "Open Account");

        /// <summary>
        /// Same literal text, "Open Call", as OpenCallMessage further down, but read under
        /// MENU_OPEN_CALL.
        /// </summary>
        public static string MenuOpenCallMessage => MessageManager.getMessageCatalogWithDefault("MENU_OPEN_CALL", "TABLET", "Open Call");

        public static string MessageMessage => MessageManager.getMessageCatalogWithDefault("MESSAGE", "TABLET", "Message");

        public static string MissingLotMessage => MessageManager.getMessageCatalogWithDefault("MISSING_LOT", "TABLET", "You must select a Lot #");

        public static string MissingQtyMessage => MessageManager.getMessageCatalogWithDefault("MISSING_QTY", "TABLET", "You must enter a quantity");

        /// <summary>
        /// The number 25 is part of the sentence only. Nothing here counts matches.
        /// </summary>
        public static string More25MatchesMessage => MessageManager.getMessageCatalogWithDefault("MORE_25_MATCHES", "TABLET", "More than 25 matches.  Please refine your search.");

        public static string NameMessage => MessageManager.getMessageCatalogWithDefault("NAME", "TABLET", "Name");

        /// <summary>
        /// ("Contact") fills to "New Contact". The value is placed after the fixed word; a
        /// translated entry may put {0} elsewhere.
        /// </summary>
        public static string FormatNewObjectMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("NEW_OBJECT", "TABLET", "New {0}", Prepend(car, cdr));

        /// <summary>
        /// Zero and one pending changes each have a fixed text, here and in OnechangeMessage. The
        /// caller picks between them by count.
        /// </summary>
        public static string NochangesMessage => MessageManager.getMessageCatalogWithDefault("NOCHANGES", "TABLET", "You have no pending changes.");

        public static string NoneMessage => MessageManager.getMessageCatalogWithDefault("NONE", "TABLET", "None");

        public static string NothingToUploadMessage => MessageManager.getMessageCatalogWithDefault("NOTHING_TO_UPLOAD", "TABLET", "Nothing to upload. Downloading data...");

        public static string NotAuthorizedToUseAppMessage => MessageManager.getMessageCatalogWithDefault("NOT_AUTHORIZED_TO_USE_APP", "TABLET", "This account is not authorized to use the application.");

        public static string NotAvailableMessage => MessageManager.getMessageCatalogWithDefault("NOT_AVAILABLE", "TABLET", "Not Available");

        public static string NoAccountsSelectedMessage => MessageManager.getMessageCatalogWithDefault("NO_ACCOUNTS_SELECTED", "TABLET", "No Accounts selected.");

        public static string NoAddressMessage => MessageManager.getMessageCatalogWithDefault("NO_ADDRESS", "TABLET", "no address");

        public static string NoAttendeeMessage => MessageManager.getMessageCatalogWithDefault("NO_ATTENDEE", "TABLET", "At least one attendee must be selected.");

        /// <summary>
        /// One value, which goes at the end of the text after the fixed lead-in. A caller listing
        /// several accounts joins them into one string first, since only {0} is filled.
        /// </summary>
        public static string FormatNoCallScheduled1ParamMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("NO_CALL_SCHEDULED_1_PARAM", "TABLET", "No calls were scheduled with the following group accounts as no affiliated individuals were found:nn{0}", Prepend(car, cdr));

        public static string NoConnectionMessage => MessageManager.getMessageCatalogWithDefault("NO_CONNECTION", "TABLET", "Unable to connect.");

        public static string NoConnection2Message => MessageManager.getMessageCatalogWithDefault("NO_CONNECTION2", "TABLET", "You are not connected to the internet or the server couldn't be reached. Please send again when you are connected.");

        public static string NoConnection3Message => MessageManager.getMessageCatalogWithDefault("NO_CONNECTION3", "TABLET", "You are not connected to the internet or the server couldn't be reached. Please try again when you are connected.");

        public static string NoContactsMessage => MessageManager.getMessageCatalogWithDefault("NO_CONTACTS", "TABLET", "No Contacts found.");

        public static string NoCycleToDeleteMessage => MessageManager.getMessageCatalogWithDefault("NO_CYCLE_TO_DELETE", "TABLET", "No Cycle information found to delete.");

        public static string NoDataToPrintMessage => MessageManager.getMessageCatalogWithDefault("NO_DATA_TO_PRINT", "TABLET", "No data found to print.");

        public static string NoErrorsMessage => MessageManager.getMessageCatalogWithDefault("NO_ERRORS", "TABLET", "No Errors.");

        public static string NoMatchesMessage => MessageManager.getMessageCatalogWithDefault("NO_MATCHES", "TABLET", "No matches found.");

        public static string NoMedEventsMessage => MessageManager.getMessageCatalogWithDefault("NO_MED_EVENTS", "TABLET", "No medical events found.");

        public static string NoObjectMessage => MessageManager.getMessageCatalogWithDefault("NO_OBJECT", "TABLET", "Cannot display object.");

        public static string NoPlannedCallsToDeleteMessage => MessageManager.getMessageCatalogWithDefault("NO_PLANNED_CALLS_TO_DELETE", "TABLET", "No planned calls found to delete.");

        public static string NoRecordsMessage => MessageManager.getMessageCatalogWithDefault("NO_RECORDS", "TABLET", "No records to display");

        /// <summary>
        /// ("12") fills to "12 rows". The literal text always uses the plural, so a count of one
        /// also reads "1 rows" unless the catalog entry differs.
        /// </summary>
        public static string FormatNumberOfRowsMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", "TABLET", "{0} rows", Prepend(car, cdr));

        public static string NumberTooLargeMessage => MessageManager.getMessageCatalogWithDefault("NUMBER_TOO_LARGE", "TABLET", "Number is too large");

        public static string ObjectMessage => MessageManager.getMessageCatalogWithDefault("OBJECT", "TABLET", "Object");

        public static string ObjectNotExistMessage => MessageManager.getMessageCatalogWithDefault("OBJECT_NOT_EXIST", "TABLET", "Object does not exist.");

        public static string ObjInfoMessage => MessageManager.getMessageCatalogWithDefault("OBJ_INFO", "TABLET", "Record Information");

        public static string OffHoursMessage => MessageManager.getMessageCatalogWithDefault("OFF_HOURS", "TABLET", "Off Hours");

        /// <summary>
        /// A fixed sentence for exactly one change, with no placeholder, so the count cannot be
        /// passed in.
        /// </summary>
        public static string OnechangeMessage => MessageManager.getMessageCatalogWithDefault("ONECHANGE", "TABLET", "You have 1 pending change.");

        public static string OnedayMessage => MessageManager.getMessageCatalogWithDefault("ONEDAY", "TABLET", "1 day");

        /// <summary>
        /// The single-activity form that goes with FormatActivitiesMessage; its parentheses are in
        /// the text too, so both forms display the same way.
        /// </summary>
        public static string OneActivityMessage => MessageManager.getMessageCatalogWithDefault("ONE_ACTIVITY", "TABLET", "(1 Activity)");

        public static string OpenCallMessage => MessageManager.getMessageCatalogWithDefault("OPEN_CALL", "TABLET", "Open Call");

        public static string OpenEventMessage => MessageManager.getMessageCatalogWithDefault("OPEN_EVENT", "TABLET", "Open Event");

        public static string OpenTotMessage => MessageManager.getMessageCatalogWithDefault("OPEN_TOT", "TABLET", "Open Time-Off-Territory");

        public static string OperationMessage => MessageManager.getMessageCatalogWithDefault("OPERATION", "TABLET", "Operation");

        /// <summary>
        /// OPTIONS carries trailing dots and OPTIONS_TITLE does not. They are separate keys, so a
        /// menu entry and a window title can be worded apart.
        /// </summary>
        public static string OptionsMessage => MessageManager.getMessageCatalogWithDefault("OPTIONS", "TABLET", "Options...");

        public static string OptionsTitleMessage => MessageManager.getMessageCatalogWithDefault("OPTIONS_TITLE", "TABLET", "Options");

        public static string PasswordMessage => MessageManager.getMessageCatalogWithDefault("PASSWORD", "TABLET", "Password:");

        public static string PendingChangesMessage => MessageManager.getMessageCatalogWithDefault("PENDING_CHANGES", "TABLET", "Pending Changes");

        public static string PlannedMessage => MessageManager.getMessageCatalogWithDefault("PLANNED", "TABLET", "Planned");

        public static string PositiveQtyMessage => MessageManager.getMessageCatalogWithDefault("POSITIVE_QTY", "TABLET", "Quantity must be a positive number");

        public static string PotentialMatchMessage => MessageManager.getMessageCatalogWithDefault("POTENTIAL_MATCH", "TABLET", "Potential Match");

        public static string PrintedMessage => MessageManager.getMessageCatalogWithDefault("PRINTED", "TABLET", "Printed");

        public static string ProcessMessage => MessageManager.getMessageCatalogWithDefault("PROCESS", "TABLET", "Process");

        public static string ProcessingDeletePleaseWaitMessage => MessageManager.getMessageCatalogWithDefault("PROCESSING_DELETE_PLEASE_WAIT", "TABLET", "Processing delete.  Please wait...");

        /// <summary>
        /// ProductionStatusMessage and TrainingOnlyStatusMessage further down are short labels
        /// under their own keys. Choosing which to show happens elsewhere.
        /// </summary>
        public static string ProductionStatusMessage => MessageManager.getMessageCatalogWithDefault("PRODUCTION_STATUS", "TABLET", "Production");

        public static string PromptExitCallReportMessage => MessageManager.getMessageCatalogWithDefault("PROMPT_EXIT_CALL_REPORT", "TABLET", "Are you sure you wish to exit this call report?  Any unsaved changes will be lost.");

        public static string ProxyHostMessage => MessageManager.getMessageCatalogWithDefault("PROXY_HOST", "TABLET", "Proxy Host:");

        public static string ProxyInvalidMessage => MessageManager.getMessageCatalogWithDefault("PROXY_INVALID", "TABLET", "Proxy port is invalid.");

        public static string ProxyPortMessage => MessageManager.getMessageCatalogWithDefault("PROXY_PORT", "TABLET", "Proxy Port:");

        public static string ReceivingAnalyticsDataMessage => MessageManager.getMessageCatalogWithDefault("RECEIVING_ANALYTICS_DATA", "TABLET", "Receiving VInsights data...");

        public static string ReceivingDataMessage => MessageManager.getMessageCatalogWithDefault("RECEIVING_DATA", "TABLET", "Receiving data...");

        public static string ReceivingMediaMessage => MessageManager.getMessageCatalogWithDefault("RECEIVING_MEDIA", "TABLET", "Receiving media...");

        public static string RecentItemsMessage => MessageManager.getMessageCatalogWithDefault("RECENT_ITEMS", "TABLET", "Recent Items");

        public static string RecordCallMessage => MessageManager.getMessageCatalogWithDefault("RECORD_CALL", "TABLET", "Record a Call");

        public static string RecordTypeNameMessage => MessageManager.getMessageCatalogWithDefault("RECORD_TYPE_NAME", "TABLET", "Record Type Name");

        public static string FormatRecordTypeOfMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("RECORD_TYPE_OF", "TABLET", "Record type of new {0}", Prepend(car, cdr));

        public static string RefreshMessage => MessageManager.getMessageCatalogWithDefault("REFRESH", "TABLET", "Refresh");

        public static string RefreshCompleteMessage => MessageManager.getMessageCatalogWithDefault("REFRESH_COMPLETE", "TABLET", "Refresh Complete");

        public static string RefreshDatabaseMessage => MessageManager.getMessageCatalogWithDefault("REFRESH_DATABASE", "TABLET", "Refresh Database...");

        public static string RefreshDBMessage => MessageManager.getMessageCatalogWithDefault("REFRESH_DB", "TABLET", "Refresh from DB");

        public static string ReportStatusMessage => MessageManager.getMessageCatalogWithDefault("REPORT_STATUS", "TABLET", "Status");

        public static string RequestReceiptMessage => MessageManager.getMessageCatalogWithDefault("REQUEST_RECEIPT", "TABLET", "Request Receipt");

        /// <summary>
        /// Two values after a fixed leading 1: ("25", "80") fills to "(1-25 of 80)". Unlike
        /// FormatMARangeMessage, the starting number is not a parameter.
        /// </summary>
        public static string FormatRLRangeMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("RL_RANGE", "TABLET", "(1-{0} of {1})", Prepend(car, cdr));

        /// <summary>
        /// The new value fills {0}, so ("123") gives "Sample Card value changed to: 123".
        /// FormatSampleSendCardValueChangeMessage below has the same shape under its own key.
        /// </summary>
        public static string FormatSampleCardValueChangeMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SAMPLE_CARD_VALUE_CHANGE", "TABLET", "Sample Card value changed to: {0}", Prepend(car, cdr));

        public static string FormatSampleSendCardValueChangeMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SAMPLE_SEND_CARD_VALUE_CHANGE", "TABLET", "Sample Send Card value changed to: {0}", Prepend(car, cdr));

        public static string SandboxTitleWarnMessage => MessageManager.getMessageCatalogWithDefault("SANDBOX_TITLE_WARN", "TABLET", "(Sandbox warning: Calls will not be saved)");

        /// <summary>
        /// A long fixed warning with no placeholders. SandboxTitleWarnMessage above is a shorter
        /// text under its own key.
        /// </summary>
        public static string SandboxWarnMessage => MessageManager.getMessageCatalogWithDefault("SANDBOX_WARN", "TABLET", "You have logged into a sandbox environment used for testing and training. If you would like to enter production data, please exit and login with your production user account.");

        public static string SavedMessage => MessageManager.getMessageCatalogWithDefault("SAVED", "TABLET", "Saved");

        public static string SavedCallMessage => MessageManager.getMessageCatalogWithDefault("SAVED_CALL", "TABLET", "Saved Call");

        public static string ScheduleMessage => MessageManager.getMessageCatalogWithDefault("SCHEDULE", "TABLET", "Schedule");

        public static string SchedulerMessage => MessageManager.getMessageCatalogWithDefault("SCHEDULER", "TABLET", "Scheduler");

        public static string ScheduleActivityMessage => MessageManager.getMessageCatalogWithDefault("SCHEDULE_ACTIVITY", "TABLET", "Schedule an Activity");

        public static string ScheduleCallsMessage => MessageManager.getMessageCatalogWithDefault("SCHEDULE_CALLS", "TABLET", "Schedule Calls");

        public static string SearchAttendeeMessage => MessageManager.getMessageCatalogWithDefault("SEARCH_ATTENDEE", "TABLET", "Search Attendee");

        /// <summary>
        /// SEARCH_RECORD_CALL has the same literal text as MEDEVENT_RECORD_CALL, "Record Call",
        /// while RecordCallMessage says "Record a Call". All three are separate keys.
        /// </summary>
        public static string SearchRecordCallMessage => MessageManager.getMessageCatalogWithDefault("SEARCH_RECORD_CALL", "TABLET", "Record Call");

        public static string SearchResultsMessage => MessageManager.getMessageCatalogWithDefault("SEARCH_RESULTS", "TABLET", "Search Results");

        public static string SearchResultsAccountMessage => MessageManager.getMessageCatalogWithDefault("SEARCH_RESULTS_ACCOUNT", "TABLET", "Search Results: Accounts");

        public static string SelectMessage => MessageManager.getMessageCatalogWithDefault("SELECT", "TABLET", "'--select--");

        public static string SelectedFiltersMessage => MessageManager.getMessageCatalogWithDefault("SELECTED_FILTERS", "TABLET", "Selected Filters");

        public static string SelectAllMessage => MessageManager.getMessageCatalogWithDefault("SELECT_ALL", "TABLET", "Select All");

        public static string SelectDateMessage => MessageManager.getMessageCatalogWithDefault("SELECT_DATE", "TABLET", "Select Date");

        /// <summary>
        /// ("Account") fills to "Select Account Record Type". FormatSelectRecordTypeMessage below
        /// puts its value at the end of a longer sentence under another key.
        /// </summary>
        public static string FormatSelectObjRecordTypeMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SELECT_OBJ_RECORD_TYPE", "TABLET", "Select {0} Record Type", Prepend(car, cdr));

        public static string FormatSelectRecordTypeMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SELECT_RECORD_TYPE", "TABLET", "Select a record type for this {0}", Prepend(car, cdr));

        public static string SelectSigneeMessage => MessageManager.getMessageCatalogWithDefault("SELECT_SIGNEE", "TABLET", "Select Signee");

        public static string SendingMessage => MessageManager.getMessageCatalogWithDefault("SENDING", "TABLET", "Sending.  Please be patient, this may take a few minutes...");

        /// <summary>
        /// This literal text ends in a single ellipsis character, while most other texts here use
        /// three dots. Code that matches status text by string would see them as different.
        /// </summary>
        public static string SendingDataMessage => MessageManager.getMessageCatalogWithDefault("SENDING_DATA", "TABLET", "Sending data…");

        public static string SendDataNowMessage => MessageManager.getMessageCatalogWithDefault("SEND_DATA_NOW", "TABLET", "Send Data Now?");

        public static string SendLogsMessage => MessageManager.getMessageCatalogWithDefault("SEND_LOGS", "TABLET", "Send Log Files to Tortenex Systems");

        public static string SendLogFilesMessage => MessageManager.getMessageCatalogWithDefault("SEND_LOG_FILES", "TABLET", "Send Log Files?");

        public static string SendReceiveMessage => MessageManager.getMessageCatalogWithDefault("SEND_RECEIVE", "TABLET", "Send / Receive");

        public static string SendReceiveCompleteMessage => MessageManager.getMessageCatalogWithDefault("SEND_RECEIVE_COMPLETE", "TABLET", "Send / Receive Complete");

        public static string SendUnsyncedNowMessage => MessageManager.getMessageCatalogWithDefault("SEND_UNSYNCED_NOW", "TABLET", "You have unsynced data.  Would you like to send it now?");

        public static string ServerMaintenanceMessage => MessageManager.getMessageCatalogWithDefault("SERVER_MAINTENANCE", "TABLET", "Sync failed, server is in maintenance mode.");

        public static string ShipToCdsMessage => MessageManager.getMessageCatalogWithDefault("SHIP_TO_CDS", "TABLET", "Ship to CDS #:");

        /// <summary>
        /// The number is passed in and fills {0}, so ("ABC") gives "Ship to DEA #: ABC".
        /// ShipToCdsMessage above has no placeholder, so its number must be shown separately.
        /// </summary>
        public static string FormatShipToDeaMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SHIP_TO_DEA", "TABLET", "Ship to DEA #: {0}", Prepend(car, cdr));

        public static string FormatShipToLicenseMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SHIP_TO_LICENSE", "TABLET", "Ship to License: {0}", Prepend(car, cdr));

        public static string ShowAllMessage => MessageManager.getMessageCatalogWithDefault("SHOW_ALL", "TABLET", "Show All");

        /// <summary>
        /// ("10") fills to "Show 10". ShowAllMessage above is the fixed text for showing
        /// everything.
        /// </summary>
        public static string FormatShowSomeMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SHOW_SOME", "TABLET", "Show {0}", Prepend(car, cdr));

        public static string SignMessage => MessageManager.getMessageCatalogWithDefault("SIGN", "TABLET", "Sign");

        /// <summary>
        /// Only the wording of the rule. No signature or card check happens in this class.
        /// </summary>
        public static string SignatureRequiredMessage => MessageManager.getMessageCatalogWithDefault("SIGNATURE_REQUIRED", "TABLET", "A signature or a sample card number is required to submit a call with a sample.");

        public static string SignedMessage => MessageManager.getMessageCatalogWithDefault("SIGNED", "TABLET", "Signed");

        public static string StartDateMessage => MessageManager.getMessageCatalogWithDefault("START_DATE", "TABLET", "Start Date");

        public static string StatusMessage => MessageManager.getMessageCatalogWithDefault("STATUS", "TABLET", "Status");

        public static string StatusBarMessage => MessageManager.getMessageCatalogWithDefault("STATUS_BAR", "TABLET", "Status Bar");

        public static string SubmittedMessage => MessageManager.getMessageCatalogWithDefault("SUBMITTED", "TABLET", "Submitted");

        public static string SubmittedCallMessage => MessageManager.getMessageCatalogWithDefault("SUBMITTED_CALL", "TABLET", "Submitted Call");

        public static string SuccessSentLogsMessage => MessageManager.getMessageCatalogWithDefault("SUCCESS_SENT_LOGS", "TABLET", "Successfully sent log files to Tortenex Systems.");

        public static string SwapAccountMessage => MessageManager.getMessageCatalogWithDefault("SWAP_ACCOUNT", "TABLET", "Swap Account");

        public static string SwapSigneeMessage => MessageManager.getMessageCatalogWithDefault("SWAP_SIGNEE", "TABLET", "Swap Signee");

        public static string SyncMessage => MessageManager.getMessageCatalogWithDefault("SYNC", "TABLET", "Sync");

        public static string SynchronizingMessage => MessageManager.getMessageCatalogWithDefault("SYNCHRONIZING", "TABLET", "Synchronizing");

        public static string SyncingMetadataMessage => MessageManager.getMessageCatalogWithDefault("SYNCING_METADATA", "TABLET", "Updating configuration...");

        public static string SyncLogMessage => MessageManager.getMessageCatalogWithDefault("SYNC_LOG", "TABLET", "Send Log");

        /// <summary>
        /// car is the name of the operation. Combined with another text from this class,
        /// FormatSyncSuccessfulMessage(SendReceiveMessage) fills to "Send / Receive completed
        /// successfully." if the catalog returns the literal texts.
        /// </summary>
        public static string FormatSyncSuccessfulMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SYNC_SUCCESSFUL", "TABLET", "{0} completed successfully.", Prepend(car, cdr));

        public static string SyncUnableConnectMessage => MessageManager.getMessageCatalogWithDefault("SYNC_UNABLE_CONNECT", "TABLET", "Sync failed, unable to connect.");

        /// <summary>
        /// Another number kept as string text. The property returns a string, so any caller that
        /// uses it as a count must parse it.
        /// </summary>
        public static string SyncWarnIntervalMessage => MessageManager.getMessageCatalogWithDefault("SYNC_WARN_INTERVAL", "TABLET", "14");

        /// <summary>
        /// The day count fills {0}: ("14") gives "The application has not been synchronized in the
        /// past 14 days." followed by the question.
        /// </summary>
        public static string FormatSyncWarnMessageMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SYNC_WARN_MESSAGE", "TABLET", "The application has not been synchronized in the past {0} days. Would you like to perform a Send/Receive?", Prepend(car, cdr));

        /// <summary>
        /// For exactly one error the count is fixed in the text, so only the operation name is
        /// passed. With ("Sync") it fills to "Sync completed with 1 error."
        /// </summary>
        public static string FormatSyncWith1ErrorMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SYNC_WITH_1_ERROR", "TABLET", "{0} completed with 1 error.", Prepend(car, cdr));

        /// <summary>
        /// Two values: the operation name then the error count. ("Sync", "3") fills to "Sync
        /// completed with 3 errors."; swapping them puts the number where the name belongs.
        /// </summary>
        public static string FormatSyncWithErrorsMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("SYNC_WITH_ERRORS", "TABLET", "{0} completed with {1} errors.", Prepend(car, cdr));

        public static string SystemMaintenanceMessage => MessageManager.getMessageCatalogWithDefault("SYSTEM_MAINTENANCE", "TABLET", "The system is undergoing maintenance, please try again later.");

        public static string TargetDateMessage => MessageManager.getMessageCatalogWithDefault("TARGET_DATE", "TABLET", "Target Date");

        public static string TimeMessage => MessageManager.getMessageCatalogWithDefault("TIME", "TABLET", "Time");

        public static string TimeOffTerritoryMessage => MessageManager.getMessageCatalogWithDefault("TIME_OFF_TERRITORY", "TABLET", "Time off Territory");

        public static string TooltipAddCallCycleMessage => MessageManager.getMessageCatalogWithDefault("TOOLTIP_ADD_CALL_CYCLE", "TABLET", "Add a Call Cycle Entry");

        public static string TooltipAddPlannedCallsOrCycleMessage => MessageManager.getMessageCatalogWithDefault("TOOLTIP_ADD_PLANNED_CALLS_OR_CYCLE", "TABLET", "Add planned calls or call cycle.");

        public static string TooltipDeleteAllPlannedCallsMessage => MessageManager.getMessageCatalogWithDefault("TOOLTIP_DELETE_ALL_PLANNED_CALLS", "TABLET", "Delete all planned calls.");

        public static string TooltipDeleteCallCycleMessage => MessageManager.getMessageCatalogWithDefault("TOOLTIP_DELETE_CALL_CYCLE", "TABLET", "Delete All Call Cycle Entries");

        /// <summary>
        /// The number 50 is part of the text only; the row count of a search is not checked here.
        /// </summary>
        public static string TooManyRowsMessage => MessageManager.getMessageCatalogWithDefault("TOO_MANY_ROWS", "TABLET", "More than 50 rows match search criteria. Please refine search.");

        public static string TotDataMayBeLostMessage => MessageManager.getMessageCatalogWithDefault("TOT_DATA_MAY_BE_LOST", "TABLET", "A time off territory request may be lost if you delete this entry.nClick OK to delete.");

        public static string TrainingOnlyStatusMessage => MessageManager.getMessageCatalogWithDefault("TRAINING_ONLY_STATUS", "TABLET", "Training");

        public static string UnableToConnectMessage => MessageManager.getMessageCatalogWithDefault("UNABLE_TO_CONNECT", "TABLET", "Failed. Unable to connect.  Please ensure you are connected to the network, and your user name and password are correct.");

        /// <summary>
        /// A single long sentence with no placeholders. The menu path inside it is plain text and
        /// is not tied to the menu texts defined in this class.
        /// </summary>
        public static string UnableToDeleteCertainCalendarItemsMessage => MessageManager.getMessageCatalogWithDefault("UNABLE_TO_DELETE_CERTAIN_CALENDAR_ITEMS", "TABLET", "Unable to display certain calendar items.  Please press Send/Receive and then choose the menu item: Advanced, Refresh database to fix this error.  If the error persists, please contact support.");

        public static string UndefinedMessage => MessageManager.getMessageCatalogWithDefault("UNDEFINED", "TABLET", "Undefined");

        public static string UndeleteMessage => MessageManager.getMessageCatalogWithDefault("UNDELETE", "TABLET", "Undelete");

        public static string UndoMessage => MessageManager.getMessageCatalogWithDefault("UNDO", "TABLET", "Undo");

        public static string UnsavedCallWarningMessage => MessageManager.getMessageCatalogWithDefault("UNSAVED_CALL_WARNING", "TABLET", "You have an unsaved call report open.  Any changes will be lost. Are you sure you wish to continue?");

        public static string UpdatingConfigMessage => MessageManager.getMessageCatalogWithDefault("UPDATING_CONFIG", "TABLET", "Updating Configuration...");

        public static string UploadingDataMessage => MessageManager.getMessageCatalogWithDefault("UPLOADING_DATA", "TABLET", "Uploading data...");

        /// <summary>
        /// The value sits between two full stops. ("Server error") fills to "Upload failed. Server
        /// error. Downloading data...", and a value that already ends in a period would show two in
        /// a row.
        /// </summary>
        public static string FormatUploadFailedMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("UPLOAD_FAILED", "TABLET", "Upload failed. {0}. Downloading data...", Prepend(car, cdr));

        public static string UploadSuccessfulMessage => MessageManager.getMessageCatalogWithDefault("UPLOAD_SUCCESSFUL", "TABLET", "Upload completed successfully.");

        /// <summary>
        /// The one-error form has no placeholder, while FormatUploadWithErrorsMessage below takes
        /// the count. The caller picks between them.
        /// </summary>
        public static string UploadWith1errorMessage => MessageManager.getMessageCatalogWithDefault("UPLOAD_WITH_1ERROR", "TABLET", "Upload completed with 1 error.");

        /// <summary>
        /// ("3") fills to "Upload completed with 3 errors." Unlike the sync version above, the
        /// operation name is fixed in the text, so only the count is passed.
        /// </summary>
        public static string FormatUploadWithErrorsMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("UPLOAD_WITH_ERRORS", "TABLET", "Upload completed with {0} errors.", Prepend(car, cdr));

        public static string UserNameMessage => MessageManager.getMessageCatalogWithDefault("USER_NAME", "TABLET", "User Name:");

        /// <summary>
        /// Its key, like Enable_Signature_Graphic_Picklist, is not all upper case. It is passed
        /// exactly as written.
        /// </summary>
        public static string UnassignedMessage => MessageManager.getMessageCatalogWithDefault("Unassigned", "TABLET", "Unassigned");

        public static string ValueRequiredMessage => MessageManager.getMessageCatalogWithDefault("VALUE_REQUIRED", "TABLET", "A value is required.");

        /// <summary>
        /// ("2.1") fills to "Version 2.1". FormatApplicationStartedMessage above uses the version
        /// in a different sentence under another key.
        /// </summary>
        public static string FormatVersionMessage(string car, params string[] cdr) =>
            MessageManager.getMessageCatalogWithDefault("VERSION", "TABLET", "Version {0}", Prepend(car, cdr));

        public static string ViewMessage => MessageManager.getMessageCatalogWithDefault("VIEW", "TABLET", "View");

        public static string ViewLogMessage => MessageManager.getMessageCatalogWithDefault("VIEW_LOG", "TABLET", "View Log...");

        public static string ViewObjInfoMessage => MessageManager.getMessageCatalogWithDefault("VIEW_OBJ_INFO", "TABLET", "View Record Info...");

        public static string ViewOfficeBestTimesMessage => MessageManager.getMessageCatalogWithDefault("VIEW_OFFICE_BEST_TIMES", "TABLET", "View Office Best Times");

        public static string ViewOtherUsersCalendarsMessage => MessageManager.getMessageCatalogWithDefault("VIEW_OTHER_USERS_CALENDARS", "TABLET", "View other user's calendars");

        public static string ViewOtherUsersCallCyclesMessage => MessageManager.getMessageCatalogWithDefault("VIEW_OTHER_USERS_CALL_CYCLES", "TABLET", "View other user's call cycles");

        public static string ViewPendingChangesMessage => MessageManager.getMessageCatalogWithDefault("VIEW_PENDING_CHANGES", "TABLET", "View Pending Changes...");

        /// <summary>
        /// VIEW_SYNC_LOG and SYNC_LOG both talk about a "Send Log" in their literal texts, while
        /// their keys say sync. The keys, not the texts, decide which entry is read.
        /// </summary>
        public static string ViewSyncLogMessage => MessageManager.getMessageCatalogWithDefault("VIEW_SYNC_LOG", "TABLET", "View Send Log...");

        public static string VinsightsMessage => MessageManager.getMessageCatalogWithDefault("VINSIGHTS", "TABLET", "VInsights");

        public static string VMobileMessage => MessageManager.getMessageCatalogWithDefault("VMOBILE", "TABLET", "VMobile");

        public static string WaitingForResponseMessage => MessageManager.getMessageCatalogWithDefault("WAITING_FOR_RESPONSE", "TABLET", "Waiting for response from server...");

        public static string WarningsMessage => MessageManager.getMessageCatalogWithDefault("WARNINGS", "TABLET", "Warnings");

        public static string WeekMessage => MessageManager.getMessageCatalogWithDefault("WEEK", "TABLET", "Week");

        /// <summary>
        /// The last property. Like the others, it supplies the wording of a rule only and does no
        /// checking of quantities itself.
        /// </summary>
        public static string WholeQtyMessage => MessageManager.getMessageCatalogWithDefault("WHOLE_QTY", "TABLET", "Quantity has to be a whole number");
    }
}
