/*
 * Supplies the event management screens with their display strings as static members. Each member
 * is one call to MessageManager.getMessageCatalogWithDefault with a key, a category and a default
 * English text. Plain properties take no input. The Format methods with positional arguments pass
 * an array of values for {0}, {1} placeholders. The Format methods on "__v" keys instead fetch the
 * text first, then pass it with a name-to-value dictionary to
 * MessageManager.ReplaceVaultTokensInMessage to fill ${name} tokens. Nothing is stored here, so
 * members can be called in any order, and each call runs the lookup again.
 */
using System.Collections.Generic;
using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    /// <summary>
    /// The upper-case keys all use the "EVENT_MANAGEMENT" category, and the lower-case keys ending
    /// in "__v", from AllPersonsMessage on, use "events_management__v". A new entry needs both the
    /// key and the category of its family.
    /// </summary>
    public static class EMMessageManager
    {
        /// <summary>
        /// The property is expression-bodied, so the catalog call runs on every read instead of
        /// being kept in a field, and each read returns whatever that call gives at that moment.
        /// </summary>
        public static string AddAttendeeMessage => MessageManager.getMessageCatalogWithDefault("ADD_ATTENDEE", "EVENT_MANAGEMENT", "Add Attendee");

        public static string AddSpeakerMessage => MessageManager.getMessageCatalogWithDefault("ADD_SPEAKER", "EVENT_MANAGEMENT", "Add Speaker");

        /// <summary>
        /// The collection expression [arg0, ..extraArgs] builds one string array with arg0 at index
        /// 0 and the extra values after it in order, so arg0 lines up with {0} and extraArgs[0]
        /// with {1}. This default text uses only {0}, so FormatAttendeeAddedMessage("Ana") is
        /// enough.
        /// </summary>
        public static string FormatAttendeeAddedMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("ATTENDEE_ADDED", "EVENT_MANAGEMENT", "Last Attendee Added: {0}", [arg0, ..extraArgs]);

        public static string CantFindNameMessage => MessageManager.getMessageCatalogWithDefault("CANT_FIND_NAME", "EVENT_MANAGEMENT", "I don't see my name");

        public static string ClearSignatureButtonMessage => MessageManager.getMessageCatalogWithDefault("CLEAR_SIGNATURE_BUTTON", "EVENT_MANAGEMENT", "Clear Signature");

        public static string CompanyFieldsForPrintMessage => MessageManager.getMessageCatalogWithDefault("COMPANY_FIELDS_FOR_PRINT", "EVENT_MANAGEMENT", "");

        public static string CompleteRegistrationMessage => MessageManager.getMessageCatalogWithDefault("COMPLETE_REGISTRATION", "EVENT_MANAGEMENT", "Complete Registration");

        public static string CVMessage => MessageManager.getMessageCatalogWithDefault("CV", "EVENT_MANAGEMENT", "CV");

        public static string CventIntServiceTitleMessage => MessageManager.getMessageCatalogWithDefault("CVENT_INT_SERVICE_TITLE", "EVENT_MANAGEMENT", "Service");

        public static string DuplicateTeamMemberErrorMessage => MessageManager.getMessageCatalogWithDefault("DUPLICATE_TEAM_MEMBER_ERROR", "EVENT_MANAGEMENT", "This person is already on the event team");

        /// <summary>
        /// It uses a separate key from DuplicateTeamMemberErrorMessage, so the group wording can be
        /// given its own catalog text.
        /// </summary>
        public static string DuplicateTeamMemberErrorGroupMessage => MessageManager.getMessageCatalogWithDefault("DUPLICATE_TEAM_MEMBER_ERROR_GROUP", "EVENT_MANAGEMENT", "This group is already on the event team");

        public static string EMEnableTestingWindowsMessage => MessageManager.getMessageCatalogWithDefault("EM_ENABLE_TESTING_WINDOWS", "EVENT_MANAGEMENT", "Yes");

        public static string EMOfflineHelpMessage => MessageManager.getMessageCatalogWithDefault("EM_OFFLINE_HELP", "EVENT_MANAGEMENT", "Unable to access server. Some features may be unavailable. Sync is required after updating any attendees. To attempt to reconnect, return to the events list and re-select the event.");

        public static string EndTimeBeforeStartTimeMessage => MessageManager.getMessageCatalogWithDefault("END_TIME_BEFORE_START_TIME", "EVENT_MANAGEMENT", "The end time must be later than the start time.");

        public static string EventCanceledMessage => MessageManager.getMessageCatalogWithDefault("EVENT_CANCELED", "EVENT_MANAGEMENT", "Event Canceled");

        public static string EventHomeNoEventDataMessage => MessageManager.getMessageCatalogWithDefault("EVENT_HOME_NO_EVENT_DATA", "EVENT_MANAGEMENT", "No Events to Display");

        public static string EventHomePastMessage => MessageManager.getMessageCatalogWithDefault("EVENT_HOME_PAST", "EVENT_MANAGEMENT", "Past");

        public static string EventHomeUpcomingMessage => MessageManager.getMessageCatalogWithDefault("EVENT_HOME_UPCOMING", "EVENT_MANAGEMENT", "Upcoming");

        /// <summary>
        /// The default text has two placeholders, so callers pass arg0 and one extra value.
        /// FormatEventRecordAddFailMessage("Dr.", "Lee") builds ["Dr.", "Lee"], giving {0} = "Dr."
        /// and {1} = "Lee". With no extra value the array has one entry and nothing is supplied for
        /// {1}.
        /// </summary>
        public static string FormatEventRecordAddFailMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("EVENT_RECORD_ADD_FAIL", "EVENT_MANAGEMENT", "You were not able to add {0} {1} to the event.", [arg0, ..extraArgs]);

        /// <summary>
        /// It takes the same two values as FormatEventRecordAddFailMessage; only the key and the
        /// default text differ.
        /// </summary>
        public static string FormatEventRecordAddSuccessMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("EVENT_RECORD_ADD_SUCCESS", "EVENT_MANAGEMENT", "You have successfully added {0} {1} to the event.", [arg0, ..extraArgs]);

        /// <summary>
        /// The remove messages follow the same shape, with arg0 for {0} and the first extra value
        /// for {1}.
        /// </summary>
        public static string FormatEventRecordDeleteFailMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("EVENT_RECORD_DELETE_FAIL", "EVENT_MANAGEMENT", "You were not able to remove {0} {1} from the event.", [arg0, ..extraArgs]);

        public static string FormatEventRecordDeleteSuccessMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("EVENT_RECORD_DELETE_SUCCESS", "EVENT_MANAGEMENT", "You have successfully removed {0} {1} from the event.", [arg0, ..extraArgs]);

        public static string EventWelcomeMessage => MessageManager.getMessageCatalogWithDefault("EVENT_WELCOME", "EVENT_MANAGEMENT", "Welcome to");

        public static string FilterHostEventsMessage => MessageManager.getMessageCatalogWithDefault("FILTER_HOST_EVENTS", "EVENT_MANAGEMENT", "Host Events");

        public static string FilterSpeakerMessage => MessageManager.getMessageCatalogWithDefault("FILTER_SPEAKER", "EVENT_MANAGEMENT", "Speaker");

        public static string FinishMessage => MessageManager.getMessageCatalogWithDefault("FINISH", "EVENT_MANAGEMENT", "Finish");

        public static string GenerateInvitesConfirmedMessage => MessageManager.getMessageCatalogWithDefault("GENERATE_INVITES_CONFIRMED", "EVENT_MANAGEMENT", "Generating invitations. This may take several minutes. When complete, you can view and print the invitations from the Attachments section.");

        public static string GenerateSignInConfirmedMessage => MessageManager.getMessageCatalogWithDefault("GENERATE_SIGN_IN_CONFIRMED", "EVENT_MANAGEMENT", "Generating Sign In Sheet. This may take several minutes. When complete, you can view and print the sign in sheet from the Attachments section.");

        /// <summary>
        /// Every argument is a string, so the date for {0} has to be formatted by the caller before
        /// it is passed in.
        /// </summary>
        public static string FormatLastTopicMessageMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("LAST_TOPIC_MESSAGE", "EVENT_MANAGEMENT", "The selected attendee last heard this topic on {0}", [arg0, ..extraArgs]);

        public static string LockedEventMessage => MessageManager.getMessageCatalogWithDefault("LOCKED_EVENT", "EVENT_MANAGEMENT", "Event is Locked");

        public static string MealOptInMessage => MessageManager.getMessageCatalogWithDefault("MEAL_OPT_IN", "EVENT_MANAGEMENT", "Opt In");

        public static string MealOptInErrorMessage => MessageManager.getMessageCatalogWithDefault("MEAL_OPT_IN_ERROR", "EVENT_MANAGEMENT", "Please opt in or out of receiving a meal");

        public static string MealOptOutMessage => MessageManager.getMessageCatalogWithDefault("MEAL_OPT_OUT", "EVENT_MANAGEMENT", "Opt Out");

        public static string NewBudgetPeriodWarningMessage => MessageManager.getMessageCatalogWithDefault("NEW_BUDGET_PERIOD_WARNING", "EVENT_MANAGEMENT", "The new event time is in a new budget period. You may have to manually select new budgets.");

        public static string NewWalkInMessage => MessageManager.getMessageCatalogWithDefault("NEW_WALK_IN", "EVENT_MANAGEMENT", "New Walk-In");

        public static string NextApproverMessage => MessageManager.getMessageCatalogWithDefault("NEXT_APPROVER", "EVENT_MANAGEMENT", "Next Approver");

        public static string NextStepsTitleMessage => MessageManager.getMessageCatalogWithDefault("NEXT_STEPS_TITLE", "EVENT_MANAGEMENT", "Next Steps");

        public static string CancelRelatedEventsMessage => MessageManager.getMessageCatalogWithDefault("CANCEL_RELATED_EVENTS", "EVENT_MANAGEMENT", "All future events in this series will also be canceled");

        public static string NoEventConfigMessage => MessageManager.getMessageCatalogWithDefault("NO_EVENT_CONFIG", "EVENT_MANAGEMENT", "You are not allowed to schedule this type of event during this time frame. Please contact your administrator.");

        /// <summary>
        /// It needs only arg0, which is placed in {0} within the sentence; any extra values are
        /// still added to the array but have no placeholder in the default text.
        /// </summary>
        public static string FormatNoGenerateFileMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("NO_GENERATE_FILE", "EVENT_MANAGEMENT", "The file for {0} could not be generated because the attachment is not available. Please contact your system administrator.", [arg0, ..extraArgs]);

        public static string PleaseEnterInformationMessage => MessageManager.getMessageCatalogWithDefault("PLEASE_ENTER_INFORMATION", "EVENT_MANAGEMENT", "Please enter your information");

        public static string PleaseSelectOneMessage => MessageManager.getMessageCatalogWithDefault("PLEASE_SELECT_ONE", "EVENT_MANAGEMENT", "Please Select One");

        public static string PleaseSignInMessage => MessageManager.getMessageCatalogWithDefault("PLEASE_SIGN_IN", "EVENT_MANAGEMENT", "Please sign in");

        public static string PleaseSignInRegisterMessage => MessageManager.getMessageCatalogWithDefault("PLEASE_SIGN_IN_REGISTER", "EVENT_MANAGEMENT", "Please sign in or register");

        /// <summary>
        /// Here {0} sits at the end of the heading, so with the default text an arg0 of "(3)" would
        /// stand right after "Recent Events ".
        /// </summary>
        public static string FormatRecentEventsMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("RECENT_EVENTS", "EVENT_MANAGEMENT", "Recent Events {0}", [arg0, ..extraArgs]);

        public static string RegisterMessage => MessageManager.getMessageCatalogWithDefault("REGISTER", "EVENT_MANAGEMENT", "Register");

        public static string RemoveAttendeeMessage => MessageManager.getMessageCatalogWithDefault("REMOVE_ATTENDEE", "EVENT_MANAGEMENT", "Remove Attendee");

        public static string RemoveSpeakerMessage => MessageManager.getMessageCatalogWithDefault("REMOVE_SPEAKER", "EVENT_MANAGEMENT", "Remove Speaker");

        public static string RequiredFieldsMessage => MessageManager.getMessageCatalogWithDefault("REQUIRED_FIELDS", "EVENT_MANAGEMENT", "Please fill in all required fields");

        public static string RescheduleRelatedEventsMessage => MessageManager.getMessageCatalogWithDefault("RESCHEDULE_RELATED_EVENTS", "EVENT_MANAGEMENT", "Other events in this series will also be rescheduled");

        public static string SelectAttendeeMessage => MessageManager.getMessageCatalogWithDefault("SELECT_ATTENDEE", "EVENT_MANAGEMENT", "Select Attendees");

        public static string SelectSpeakerMessage => MessageManager.getMessageCatalogWithDefault("SELECT_SPEAKER", "EVENT_MANAGEMENT", "Select Speaker");

        public static string SelectTemplateMessage => MessageManager.getMessageCatalogWithDefault("SELECT_TEMPLATE", "EVENT_MANAGEMENT", "Please select a template from the left hand side to see a preview.");

        /// <summary>
        /// arg0 fills the single {0} at the end of the default text.
        /// </summary>
        public static string FormatSelectingDuplicateRecordErrorMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("SELECTING_DUPLICATE_RECORD_ERROR", "EVENT_MANAGEMENT", "Selected individual(s) already added as {0}", [arg0, ..extraArgs]);

        /// <summary>
        /// It needs two values. FormatServiceRateMessage("50", "hour") builds ["50", "hour"], one
        /// for each side of "{0} / {1}". Called with arg0 alone, the array has no entry for {1}.
        /// </summary>
        public static string FormatServiceRateMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("SERVICE_RATE", "EVENT_MANAGEMENT", "{0} / {1}", [arg0, ..extraArgs]);

        /// <summary>
        /// It has the same one-placeholder shape as FormatRecentEventsMessage, with arg0 as index 0
        /// of the array.
        /// </summary>
        public static string FormatServicesMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("SERVICES", "EVENT_MANAGEMENT", "Services {0}", [arg0, ..extraArgs]);

        public static string ServicesFilterMessage => MessageManager.getMessageCatalogWithDefault("SERVICES_FILTER", "EVENT_MANAGEMENT", "Services");

        public static string SignErrorNoAttendeesMessage => MessageManager.getMessageCatalogWithDefault("SIGN_ERROR_NO_ATTENDEES", "EVENT_MANAGEMENT", "Please add attendees before launching the Sign In Sheet");

        public static string SignInMessage => MessageManager.getMessageCatalogWithDefault("SIGN_IN", "EVENT_MANAGEMENT", "Sign In");

        public static string SignInSetupMessage => MessageManager.getMessageCatalogWithDefault("SIGN_IN_SETUP", "EVENT_MANAGEMENT", "Sign In Setup");

        public static string SignInTapNameMessage => MessageManager.getMessageCatalogWithDefault("SIGN_IN_TAP_NAME", "EVENT_MANAGEMENT", "Tap your name to continue");

        public static string ThankYou1Message => MessageManager.getMessageCatalogWithDefault("THANK_YOU_1", "EVENT_MANAGEMENT", "Thank you!");

        public static string ThankYou2Message => MessageManager.getMessageCatalogWithDefault("THANK_YOU_2", "EVENT_MANAGEMENT", "Your registration was successful");

        public static string TopicMessage => MessageManager.getMessageCatalogWithDefault("TOPIC", "EVENT_MANAGEMENT", "Topic");

        /// <summary>
        /// This is the same pattern again: arg0 becomes the only value for the trailing {0}.
        /// </summary>
        public static string FormatTrainingMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("TRAINING", "EVENT_MANAGEMENT", "Training {0}", [arg0, ..extraArgs]);

        public static string TrainingFilterMessage => MessageManager.getMessageCatalogWithDefault("TRAINING_FILTER", "EVENT_MANAGEMENT", "Training");

        public static string UnableRetrieveMaterialMessage => MessageManager.getMessageCatalogWithDefault("UNABLE_RETRIEVE_MATERIAL", "EVENT_MANAGEMENT", "Unable to retrieve latest materials to display.");

        public static string WalkInMessage => MessageManager.getMessageCatalogWithDefault("WALK_IN", "EVENT_MANAGEMENT", "Walk-In");

        /// <summary>
        /// From here on the keys carry the "__v" suffix and the category argument is
        /// "events_management__v" instead of "EVENT_MANAGEMENT".
        /// </summary>
        public static string AllPersonsMessage => MessageManager.getMessageCatalogWithDefault("all_persons__v", "events_management__v", "All Persons");

        public static string FormatFieldIsRequiredMessage(string @field) => MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("field_is_required__v", "events_management__v", "${field} is required"), new Dictionary<string, string> { { "field", @field } });

        /// <summary>
        /// Two tokens need two dictionary entries. FormatMaxCreateErrorMessage("10", "Attendees")
        /// maps "max_limit" → "10" and "object_name" → "Attendees", matching ${max_limit} and
        /// ${object_name}. The collection initializer adds the entries with Add, so the two key
        /// literals must stay distinct or building the dictionary throws.
        /// </summary>
        public static string FormatMaxCreateErrorMessage(string max_limit, string object_name) => MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("max_create_error__v", "events_management__v", "You cannot add more than ${max_limit} ${object_name} at a time."), new Dictionary<string, string> { { "max_limit", max_limit }, { "object_name", object_name } });

        /// <summary>
        /// It uses the same tokens and parameter order as FormatMaxCreateErrorMessage; only the key
        /// and the verb in the default text change.
        /// </summary>
        public static string FormatMaxDeleteErrorMessage(string max_limit, string object_name) => MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("max_delete_error__v", "events_management__v", "You cannot remove more than ${max_limit} ${object_name} at a time."), new Dictionary<string, string> { { "max_limit", max_limit }, { "object_name", object_name } });

        /// <summary>
        /// It shares its default text with FormatNoDeleteSignedEventspeakerMessage but has its own
        /// key, so each can be given different catalog text.
        /// </summary>
        public static string FormatNoDeleteSignedAttendeeMessage(string object_name) => MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("no_delete_signed_attendee__v", "events_management__v", "You may not delete an ${object_name} with a signature."), new Dictionary<string, string> { { "object_name", object_name } });

        public static string FormatNoDeleteSignedEventspeakerMessage(string object_name) => MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("no_delete_signed_eventspeaker__v", "events_management__v", "You may not delete an ${object_name} with a signature."), new Dictionary<string, string> { { "object_name", object_name } });

        /// <summary>
        /// button_name is both the parameter and the single dictionary key, matching the
        /// ${button_name} token at the end of the default text.
        /// </summary>
        public static string FormatNoEventActionMessage(string button_name) => MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("no_event_action__v", "events_management__v", "Cannot find Event Action for the button: ${button_name}"), new Dictionary<string, string> { { "button_name", button_name } });

        /// <summary>
        /// Like the other "__v" properties below, it takes no values and so calls only the catalog
        /// lookup, without ReplaceVaultTokensInMessage.
        /// </summary>
        public static string OfflineDataAlertMessage => MessageManager.getMessageCatalogWithDefault("offline_data_alert__v", "events_management__v", "Limited data displayed. Please connect to the internet to access the full dataset.");

        public static string SyncErrorFoundMessage => MessageManager.getMessageCatalogWithDefault("sync_error_found__v", "events_management__v", "A sync error was found. Resolve the sync error, then try again.");

        public static string ViewsMessage => MessageManager.getMessageCatalogWithDefault("views__v", "events_management__v", "Views");
    }
}
