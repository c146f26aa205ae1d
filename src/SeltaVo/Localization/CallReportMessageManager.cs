/*
 * Supplies the user-facing text for call-report screens through static members, each of which
 * passes a fixed key, the group name "CallReport" and an English default text to
 * getMessageCatalogWithDefault in the Settings namespace. Plain texts are exposed as properties.
 * Texts with placeholders are Format methods: they take the first argument separately and any
 * further arguments as a params array, then join them in order before making the call. The class
 * keeps no state, so nothing is cached, each read performs a new lookup, and no call order is
 * required. Three obsolete Get methods forward to the newer members.
 */
using System;
using VMNS = SeltaVo.Settings;

namespace SeltaVo.Localization
{
    /// <summary>
    /// Static and with no fields, so it cannot be instantiated and needs no setup before any member
    /// is read. Every member name ends in Message and otherwise follows its key, with Format added
    /// in front for the members that take arguments.
    /// </summary>
    public static class CallReportMessageManager
    {
        /// <summary>
        /// Marked obsolete without the error flag, so existing callers still compile and only see a
        /// warning that points to CallLocationMessage. The body reads that property, so both always
        /// give the same text.
        /// </summary>
        [Obsolete("Use CallLocationMessage")]
        public static string GetCallLocationMessage()
        {
            return CallLocationMessage;
        }

        /// <summary>
        /// Same pattern as above: a warning-only obsolete wrapper whose result is whatever
        /// NoOneSampledMessage returns at the time of the call.
        /// </summary>
        [Obsolete("Use NoOneSampledMessage")]
        public static string GetNoOneSampledMessage()
        {
            return NoOneSampledMessage;
        }

        /// <summary>
        /// Forwards the two names by position. entityName becomes car and fills {0}, and
        /// productName becomes the only element of the params array and fills {1}. For example,
        /// ("Clinic A", "Drug B") produces the argument list ["Clinic A", "Drug B"] under the key
        /// RESTRICT_DETAIL.
        /// </summary>
        [Obsolete("Use FormatRestrictDetailMessage")]
        public static string GetRestrictDetailMessage(string entityName, string productName)
        {
            return FormatRestrictDetailMessage(entityName, productName);
        }

        /// <summary>
        /// Expression-bodied properties like this one have no backing field, so every read calls
        /// the catalog again with the key, here ACCOUNT_NOT_VALIDATED. If the text is needed
        /// several times in one pass, read it once into a local variable.
        /// </summary>
        public static string AccountNotValidatedMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ACCOUNT_NOT_VALIDATED", "CallReport", "This account has not been validated. You cannot record a call against it.");

        /// <summary>
        /// The collection expression puts car first and then every element of cdr in order, so
        /// position alone decides the placeholder: {0} gets car, {1} gets cdr[0] and {2} gets
        /// cdr[1]. In the default text, {0} is followed directly by a literal "s", so ("Nurse",
        /// "Ohio", "Product X") would read "Nurses in Ohio cannot receive Product X".
        /// </summary>
        public static string FormatAccountSampleProductRestrictionMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("ACCOUNT_SAMPLE_PRODUCT_RESTRICTION", "CallReport", "{0}s in {1} cannot receive {2}", [car, .. cdr]);

        /// <summary>
        /// The address checks come in three families (CDS, DEA and state distributor/TDDD). Each
        /// family has separate keys for a missing number, an expired number and an invalid status,
        /// so the caller chooses the exact reason to show.
        /// </summary>
        public static string AddressNotCdsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADDRESS_NOT_CDS", "CallReport", "The selected address does not have a CDS #.");

        public static string AddressNotDeaMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADDRESS_NOT_DEA", "CallReport", "The selected address is not a valid DEA address.");

        public static string AddressNotStateDistributorMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADDRESS_NOT_STATE_DISTRIBUTOR", "CallReport", "The selected business address does not have a TDDD #.");

        /// <summary>
        /// The default text has only {0}, so car alone covers it. Any extra elements of cdr are
        /// still appended to the argument list after car.
        /// </summary>
        public static string FormatAddressScheduleInvalidMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADDRESS_SCHEDULE_INVALID", "CallReport", "You cannot drop/deliver a controlled substance from Schedule {0} to this address.", [car, .. cdr]);

        public static string AddAccountsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_ACCOUNTS", "CallReport", "Add Accounts");

        public static string AddAllMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_ALL", "CallReport", "Add All...");

        public static string AddAttendeeMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_ATTENDEE", "CallReport", "Add Attendee");

        /// <summary>
        /// Has the same default "Add Line" as AddFollowupLineMessage but a different key, so a
        /// catalog can hold different wording for the two.
        /// </summary>
        public static string AddExpenseLineMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_EXPENSE_LINE", "CallReport", "Add Line");

        public static string AddFollowupLineMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_FOLLOWUP_LINE", "CallReport", "Add Line");

        /// <summary>
        /// The doubled "Message" in the name comes from the key ADD_KEYMESSAGE plus the Message
        /// suffix that every member carries.
        /// </summary>
        public static string AddKeyMessageMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_KEYMESSAGE", "CallReport", "Add Key Message");

        public static string AddOtherLinkMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_OTHER_LINK", "CallReport", "Add Other...");

        /// <summary>
        /// With no further arguments the list is just [car], which fills {0}. For example,
        /// ("Sample") matches the default "Add {0}" as "Add Sample".
        /// </summary>
        public static string FormatAddSamplePromoItemMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_SAMPLE_PROMO_ITEM", "CallReport", "Add {0}", [car, .. cdr]);

        public static string AddUsersMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ADD_USERS", "CallReport", "Add Users");

        public static string AlertToChangeTerrMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ALERT_TO_CHANGE_TERR", "CallReport", "Leaving this page will discard all unsaved changes. Do you wish to continue?");

        public static string AlertToRemoveAcctCallobjectiveMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ALERT_TO_REMOVE_ACCT_CALLOBJECTIVE", "CallReport", "Account Call Objectives will be removed from this Call Report.  Would you like to continue?");

        public static string AlertToRemoveCallobjectiveMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ALERT_TO_REMOVE_CALLOBJECTIVE", "CallReport", "Selected Call Objectives will be removed from this Call Report.  Would you like to continue?");

        public static string AllUsersMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ALL_USERS", "CallReport", "All Users");

        /// <summary>
        /// Has one placeholder, so a single account name in car is enough for the default text.
        /// </summary>
        public static string FormatAssmcaInvalidMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("ASSMCA_INVALID", "CallReport", "{0} does not have a ASSMCA # for PR.", [car, .. cdr]);

        public static string AttendeesRecordDetailsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ATTENDEES_RECORD_DETAILS", "CallReport", "Attendees on Record Details");

        public static string AttendeeDeselectPromptMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ATTENDEE_DESELECT_PROMPT", "CallReport", "Removing this Attendee will delete all associated activity. Are you sure?");

        public static string AttendeeSignatureRequiredMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ATTENDEE_SIGNATURE_REQUIRED", "CallReport", "Signature Required");

        /// <summary>
        /// car is a string, not a number, so callers must convert the day count to text first.
        /// Nothing here checks that the value is numeric.
        /// </summary>
        public static string FormatCallBackdateWarningMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("CALL_BACKDATE_WARNING", "CallReport", "You may not save a call more than {0} days in the past.", [car, .. cdr]);

        public static string CallDateErrorMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("CALL_DATE_ERROR", "CallReport", "Please verify that the Call Date is set to the current Date.");

        /// <summary>
        /// Also returned by the obsolete GetCallLocationMessage, so any change to this key or
        /// default changes what that wrapper returns too.
        /// </summary>
        public static string CallLocationMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("CALL_LOCATION", "CallReport", "Call Location");

        public static string CdsExpiredMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("CDS_EXPIRED", "CallReport", "The CDS # for the selected address has expired.");

        /// <summary>
        /// Unlike FormatAddressScheduleInvalidMessage, this default names the item as well. car
        /// fills {0} and cdr[0] fills the schedule in {1}, so cdr needs at least one element to
        /// cover the default text.
        /// </summary>
        public static string FormatCdsScheduleInvalidMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("CDS_SCHEDULE_INVALID", "CallReport", "You cannot drop/deliver {0} from Schedule {1} to this address.", [car, .. cdr]);

        public static string CdsStatusInvalidMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("CDS_STATUS_INVALID", "CallReport", "The CDS # for the selected address is not valid.");

        public static string FormatChildCallErrorMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("CHILD_CALL_ERROR", "CallReport", "There are errors for {0}.", [car, .. cdr]);

        /// <summary>
        /// Has three placeholders: car fills the schedule {0}, cdr[0] the credential {1}, and
        /// cdr[1] the state {2}. Arguments are matched only by position, so swapping them gives a
        /// readable but wrong sentence.
        /// </summary>
        public static string FormatCredentialScheduleInvalidMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("CREDENTIAL_SCHEDULE_INVALID", "CallReport", "You cannot drop/deliver a controlled substance from Schedule {0} for credential {1} in the state of {2}.", [car, .. cdr]);

        public static string DatetimeCopyMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DATETIME_COPY", "CallReport", "Update Datetime of Attendee Calls?");

        /// <summary>
        /// The default text is an error that names field identifiers word for word. It is only
        /// returned as a string here and starts no check of those fields.
        /// </summary>
        public static string DeaCfgIntegrationErrMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DEA_CFG_INTEGRATION_ERR", "CallReport", "DEA_Expiration_Date_vod__c, DEA_License_Address_vod__c,  DEA_Schedule_vod__c, DEA_Status_vod__c, DEA_vod__c, ASSMCA_vod__c must be visible, if DEA_Address_vod__c is visible to a user");

        public static string DeaExpiredMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DEA_EXPIRED", "CallReport", "The DEA # for this address has expired.");

        public static string DeaNotValidMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DEA_NOT_VALID", "CallReport", "The DEA # for this address is not a valid DEA #.");

        public static string DeaStatusInvalidMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DEA_STATUS_INVALID", "CallReport", "The DEA # for this address is no longer valid.");

        public static string DeleteMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DELETE", "CallReport", "Delete");

        public static string DetailedProductsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DETAILED_PRODUCTS", "CallReport", "Detailed Products");

        public static string DetailSelectorMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DETAIL_SELECTOR", "CallReport", "Detail Selector");

        /// <summary>
        /// Unlike the labels around it, this member and EnableDualLicenseCheckMessage,
        /// EnableExpirationFilterMessage and MaximumSamplesMessage have setting-like defaults
        /// ("FALSE", "TRUE", "FALSE", "20"). They come back as strings; nothing here converts or
        /// validates them, so each caller has to parse the text.
        /// </summary>
        public static string DisableSignButtonMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DISABLE_SIGN_BUTTON", "CallReport", "FALSE");

        public static string DoneAndNewMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DONE_AND_NEW", "CallReport", "Done and New");

        /// <summary>
        /// car is the only value used by the default text and fills the name before "does not have
        /// a valid State License".
        /// </summary>
        public static string FormatDualLicenseErrorMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("DUAL_LICENSE_ERROR", "CallReport", "{0} does not have a valid State License to receive the samples.", [car, .. cdr]);

        public static string DuplicateBrcMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DUPLICATE_BRC", "CallReport", "Duplicate Sample Request");

        /// <summary>
        /// {0} sits at the end of the sentence and is the only slot, so any list of account names
        /// must already be joined into car. Elements of cdr have no place in the default text.
        /// </summary>
        public static string FormatDuplicateChildAccountMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("DUPLICATE_CHILD_ACCOUNT", "CallReport", "The following Accounts have already been selected as an Attendee. You can only add an Attendee at one location. {0}", [car, .. cdr]);

        public static string DuplicateRecipientMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DUPLICATE_RECIPIENT", "CallReport", "Duplicate Recipient");

        public static string DupContactMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("DUP_CONTACT", "CallReport", "Duplicate contact found for account.");

        /// <summary>
        /// Returns the string "TRUE" by default, not a bool, so comparisons must work on the text
        /// form and its casing.
        /// </summary>
        public static string EnableDualLicenseCheckMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ENABLE_DUAL_LICENSE_CHECK", "CallReport", "TRUE");

        /// <summary>
        /// Default "FALSE" is text as well; an empty or unexpected catalog value is passed through
        /// unchanged.
        /// </summary>
        public static string EnableExpirationFilterMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ENABLE_EXPIRATION_FILTER", "CallReport", "FALSE");

        public static string ErrorMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ERROR", "CallReport", "Error");

        public static string FirstNameMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("FIRST_NAME", "CallReport", "First Name");

        public static string FollowupAssignedToMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("FOLLOWUP_ASSIGNEDTO", "CallReport", "Assigned To");

        public static string FollowupCommentsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("FOLLOWUP_COMMENTS", "CallReport", "Comments");

        public static string FollowupDateMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("FOLLOWUP_DATE", "CallReport", "Date");

        public static string FollowupNameMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("FOLLOWUP_NAME", "CallReport", "Name");

        public static string FollowupStatusMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("FOLLOWUP_STATUS", "CallReport", "Status");

        public static string FollowupSubjectMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("FOLLOWUP_SUBJECT", "CallReport", "Subject");

        public static string GeneralCommentMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("GENERAL_COMMENT", "CallReport", "General Comment");

        public static string GroupCallConfirmCancelMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("GROUP_CALL_CONFIRM_CANCEL", "CallReport", "Are you sure you want to Cancel? Doing so may cause unsaved data for Attendee Calls to be lost.");

        /// <summary>
        /// The digit in the key INIT_ERROR_1 is kept in the member name as InitError1.
        /// </summary>
        public static string InitError1Message
            => VMNS.MessageManager.getMessageCatalogWithDefault("INIT_ERROR_1", "CallReport", "Account cannot be determined.  Verify Account Plan is active.");

        /// <summary>
        /// As with the duplicate-account message, the names of the accounts that were not validated
        /// must be joined into car, because the default text has only {0}.
        /// </summary>
        public static string FormatInvalidAttendeesMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("INVALID_ATTENDEES", "CallReport", "The following accounts have not been validated and cannot be added as attendees: {0}", [car, .. cdr]);

        public static string ItemMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("ITEM", "CallReport", "Item");

        public static string JumpToAttendeeMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("JUMP_TO_ATTENDEE", "CallReport", "Jump to");

        public static string LastNameMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("LAST_NAME", "CallReport", "Last Name");

        public static string ManageAccountsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("MANAGE_ACCOUNTS", "CallReport", "Manage Accounts");

        public static string ManageAttendeesMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("MANAGE_ATTENDEES", "CallReport", "Manage Attendees");

        public static string ManageUsersMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("MANAGE_USERS", "CallReport", "Manage Users");

        /// <summary>
        /// The default is the string "20", not an int. FormatTooManySamplesMessage gets its {0} as
        /// a separate string argument, so nothing in this class links the two values.
        /// </summary>
        public static string MaximumSamplesMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("MAXIMUM_SAMPLES", "CallReport", "20");

        public static string MedicalDiscussionRequiredMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("MEDICAL_DISCUSSION_REQUIRED", "CallReport", "At least one Medical Discussion is required.");

        /// <summary>
        /// Short form with no placeholders. FormatNegSampleErrorMsgMessage, key
        /// NEG_SAMPLE_ERROR_MSG, is the detailed variant with values.
        /// </summary>
        public static string NegSampleErrorMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("NEG_SAMPLE_ERROR", "CallReport", "Not enough inventory");

        /// <summary>
        /// Has three placeholders in order: car is the entered quantity {0}, cdr[0] the item {1},
        /// and cdr[1] the on-hand quantity {2}. Quantities must be turned into strings first. For
        /// example, ("5", "Item A", "3") fills {0}, {1} and {2} in that order.
        /// </summary>
        public static string FormatNegSampleErrorMsgMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("NEG_SAMPLE_ERROR_MSG", "CallReport", "The entered quantity {0} for {1} exceeds the remaining on-hand quantity {2}.", [car, .. cdr]);

        public static string NewAccountMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("NEW_ACCOUNT", "CallReport", "New Account");

        public static string NewAddrMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("NEW_ADDR", "CallReport", "Add New Address");

        public static string NewAttendeeMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("NEW_ATTENDEE", "CallReport", "New Attendee");

        public static string NewContactMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("NEW_CONTACT", "CallReport", "New Contact");

        public static string NextStepMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("NEXT_STEP", "CallReport", "Next");

        public static string NoAccountAccessMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("NO_ACCOUNT_ACCESS", "CallReport", "Cannot load call. You do not have access to the associated Account.");

        /// <summary>
        /// The state name goes in car as the only argument.
        /// </summary>
        public static string FormatNoCSInStateMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("NO_CS_IN_STATE", "CallReport", "You cannot drop/deliver controlled substances in the state of {0}.", [car, .. cdr]);

        /// <summary>
        /// Also returned by the obsolete GetNoOneSampledMessage, so both members always use the key
        /// NO_ONE_SAMPLED.
        /// </summary>
        public static string NoOneSampledMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("NO_ONE_SAMPLED", "CallReport", "Someone must be selected to have received the sample");

        public static string OtherItemsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("OTHER_ITEMS", "CallReport", "Other Items");

        public static string ProdDiscAddSectionMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("PRODDISC_ADD_SECTION", "CallReport", "Add Section");

        public static string ProductMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("PRODUCT", "CallReport", "Product");

        public static string ProductFieldErrorMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("PRODUCT_FIELD_ERROR", "CallReport", "The Product Field is required for Product Discussions.  Please contact your System Administrator.");

        public static string ProfessionalMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("PROFESSIONAL", "CallReport", "Professional");

        public static string PromotionalItemsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("PROMOTIONAL_ITEMS", "CallReport", "Promotional Items");

        public static string RecipientMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("RECIPIENT", "CallReport", "Recipient");

        public static string RecordDetailsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("RECORD_DETAILS", "CallReport", "Record Details");

        public static string RecordDetailsTextMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("RECORD_DETAILS_TEXT", "CallReport", "Select accounts to record details.");

        public static string RecordTypeLabelMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("RECORD_TYPE_LABEL", "CallReport", "Object Type");

        public static string RemoveAllMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("REMOVE_ALL", "CallReport", "Remove All...");

        public static string RemoveAllSamplesMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("REMOVE_ALL_SAMPLES", "CallReport", "Clear Selection");

        public static string RemoveAllSamplesMsgMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("REMOVE_ALL_SAMPLES_MSG", "CallReport", "Clear all selected samples and promotional items?");

        /// <summary>
        /// The default text has one slot, so several missing field names must be joined into car
        /// before the call.
        /// </summary>
        public static string FormatRequiredFieldsWithContextMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("REQUIRED_FIELDS_WITH_CONTEXT", "CallReport", "Required fields missing: {0}", [car, .. cdr]);

        public static string RequireDetailsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("REQUIRE_DETAILS", "CallReport", "A detailed product must be selected in order to submit the call.");

        /// <summary>
        /// The default text starts "A {0} is required", so car must read correctly after "A".
        /// cdr[0] fills {1} with the list of detailed products.
        /// </summary>
        public static string FormatRequireDiscussionsMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("REQUIRE_DISCUSSIONS", "CallReport", "A {0} is required for the following detailed products: {1}", [car, .. cdr]);

        /// <summary>
        /// Target of the obsolete GetRestrictDetailMessage, which passes its two parameters by
        /// position. The argument order (car for {0}, cdr[0] for {1}) must stay the same, or that
        /// wrapper's output breaks.
        /// </summary>
        public static string FormatRestrictDetailMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("RESTRICT_DETAIL", "CallReport", "{0} is unable to be detailed the product {1}", [car, .. cdr]);

        /// <summary>
        /// Same two-slot layout as the restrict-detail text: car fills {0} and cdr[0] fills the
        /// product {1}.
        /// </summary>
        public static string FormatRestrictDroppedProductMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("RESTRICT_DROPPED_PRODUCT", "CallReport", "{0} is unable to receive the selected product {1}", [car, .. cdr]);

        /// <summary>
        /// Needs two elements in cdr: cdr[0] fills the product {1} and cdr[1] fills the
        /// presentation {2}, after car in {0}.
        /// </summary>
        public static string FormatRestrictPresentationMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("RESTRICT_PRESENTATION", "CallReport", "{0} is unable to be presented the product {1} in presentation {2}", [car, .. cdr]);

        public static string SampleMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SAMPLE", "CallReport", "Sample");

        public static string SamplesAndBrcsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SAMPLES_AND_BRCS", "CallReport", "Samples and Sample Requests");

        public static string SamplesItemsMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SAMPLES_ITEMS", "CallReport", "Items");

        public static string SamplesQuantityMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SAMPLES_QUANTITY", "CallReport", "Qty");

        public static string SamplesReceivedByMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SAMPLES_RECEIVED_BY", "CallReport", "Received By");

        public static string SampleCardNoSamplesMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SAMPLE_CARD_NO_SAMPLES", "CallReport", "A Sample must be added to the Call Report in order to Submit a Paper Sample Call.");

        public static string SaveMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SAVE", "CallReport", "Save");

        /// <summary>
        /// The key SAVENEW has no underscore, unlike DONE_AND_NEW, so the catalog entry must use
        /// exactly this spelling.
        /// </summary>
        public static string SaveNewMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SAVENEW", "CallReport", "Save & New");

        public static string SearchAttendeeMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SEARCH_ATTENDEE", "CallReport", "Search");

        public static string ShipToLocationMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SHIP_TO_LOCATION", "CallReport", "Ship To Location");

        public static string SignaturePendingBadgeMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SIGNATURE_PENDING_BADGE", "CallReport", "Signature Pending");

        public static string SignatureReceivedBadgeMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SIGNATURE_RECEIVED_BADGE", "CallReport", "Signature Received");

        public static string StateDistributorMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("STATE_DISTRIBUTOR", "CallReport", "State Distributor #");

        /// <summary>
        /// Two slots: car fills {0} before "is not authorized", and cdr[0] fills the product {1}.
        /// </summary>
        public static string FormatStateDistributorCategoryInvalidMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("STATE_DISTRIBUTOR_CATEGORY_INVALID", "CallReport", "{0} is not authorized to receive the selected product {1} at the selected address.", [car, .. cdr]);

        public static string StateDistributorExpiredMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("STATE_DISTRIBUTOR_EXPIRED", "CallReport", "The TDDD # for the selected business address has expired.");

        public static string StateDistributorStatusInvalidMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("STATE_DISTRIBUTOR_STATUS_INVALID", "CallReport", "The TDDD # for the selected business address is not valid.");

        public static string SubmitMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("SUBMIT", "CallReport", "Submit");

        /// <summary>
        /// Two slots in sentence order: car fills {0} and cdr[0] fills {1}.
        /// </summary>
        public static string FormatSupervisingAccountRequiredMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("SUPERVISING_ACCOUNT_REQUIRED", "CallReport", "A Supervising Physician is required for {0} in {1}.", [car, .. cdr]);

        /// <summary>
        /// Each of the three Swap formatters uses only {0}, filled by car. Any elements of cdr come
        /// after it in the list but have no slot in the default text.
        /// </summary>
        public static string FormatSwapExistingAttendeeErrorMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("SWAP_EXISTING_ATTENDEE_ERROR", "CallReport", "{0} does not require a signature.", [car, .. cdr]);

        public static string FormatSwapShipToLocationMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("SWAP_SHIP_TO_LOCATION", "CallReport", "{0} cannot sign under the selected Ship to Location", [car, .. cdr]);

        public static string FormatSwapSupervisingAccountMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("SWAP_SUPERVISING_ACCOUNT", "CallReport", "{0} cannot sign under the selected Supervising Physician.", [car, .. cdr]);

        /// <summary>
        /// The limit shown in the default text is only part of the message; this class does not
        /// count attendees.
        /// </summary>
        public static string TooManyAttendeesMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("TOO_MANY_ATTENDEES", "CallReport", "Cannot save record with more than 100 attendees.  Please save in separate records.");

        public static string UnassignedMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("UNASSIGNED", "CallReport", "Unassigned");

        /// <summary>
        /// car must already hold the limit as text, for example a value parsed from and then
        /// formatted back from MaximumSamplesMessage by the caller.
        /// </summary>
        public static string FormatTooManySamplesMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("TOO_MANY_SAMPLES", "CallReport", "Cannot have more than {0} samples", [car, .. cdr]);

        public static string UnlockMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("UNLOCK", "CallReport", "Unlock");

        public static string WholeNumQuantityMessage
            => VMNS.MessageManager.getMessageCatalogWithDefault("WHOLE_NUM_QUANTITY", "CallReport", "Quantity has to be a whole number");

        /// <summary>
        /// car fills {0} at the front of the title and the rest of the default text after the dash
        /// is fixed, so only the leading part changes between calls.
        /// </summary>
        public static string FormatWindowTitleMessage(string car, params string[] cdr)
            => VMNS.MessageManager.getMessageCatalogWithDefault("WINDOW_TITLE", "CallReport", "{0} — Tortenex CRM", [car, .. cdr]);
    }
}
