/*
 * Exposes localized user-interface strings as static members grouped by feature area. Each string
 * comes from MessageManager.getMessageCatalogWithDefault, which is given a message key, a category
 * and an English fallback text. Plain labels are read-only properties that repeat the lookup on
 * every read, because nothing here caches the result. Parameterized messages come in two styles.
 * Fallbacks with ${name} tokens go through MessageManager.ReplaceVaultTokensInMessage with a
 * dictionary of token values, while fallbacks with a {0} placeholder pass an argument array
 * straight to the lookup. All values are strings, so callers format numbers and dates before
 * passing them.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    /// <summary>
    /// Holds shared labels from two categories: members down to ManualCreationMessage read
    /// vaultcrm_common__v, and those from FormatAddObjectMessage onward read vaultcrm_common2__v. A
    /// key only has meaning together with its category, so moving a member between the groups
    /// changes which catalog entry it resolves.
    /// </summary>
    public static class VaultCrmCommonMessageManager
    {
        /// <summary>
        /// Method form of ValidMessage that returns exactly what the property returns, running the
        /// same lookup on each call.
        /// </summary>
        [Obsolete("Use ValidMessage")]
        public static string GetValidMessage() { return ValidMessage; }
        /// <summary>
        /// Nothing is cached, so each read returns whatever the lookup yields at that moment rather
        /// than a value fixed when the class was first used.
        /// </summary>
        public static string ActionsMessage { get { return MessageManager.getMessageCatalogWithDefault("actions__v", "vaultcrm_common__v", "Actions"); } }
        public static string BlockingDialogBodyConfirmContinueMessage { get { return MessageManager.getMessageCatalogWithDefault("blocking_dialog_body_confirm_continue__v", "vaultcrm_common__v", "Do you wish to continue?"); } }
        public static string BlockingDialogBodyDiscardChangesMessage { get { return MessageManager.getMessageCatalogWithDefault("blocking_dialog_body_discard_changes__v", "vaultcrm_common__v", "Leaving this page will discard all unsaved changes."); } }
        /// <summary>
        /// Token replacement runs on whatever the lookup returned, catalog text or fallback, so a
        /// catalog entry must use the same ${records} and ${all_records} names as the dictionary
        /// keys. With records "3" and all_records "10", the fallback becomes "3 out of 10 records
        /// successfully updated". The dictionary is built fresh on each call, and its keys are
        /// distinct literals, so the collection initializer never meets a duplicate key.
        /// </summary>
        public static string FormatBulkSuccessUpdateMessage(string records, string all_records) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("bulk_success_update__v", "vaultcrm_common__v", "${records} out of ${all_records} records successfully updated"), new Dictionary<string, string> { { "records", records }, { "all_records", all_records } }); }
        /// <summary>
        /// Counts arrive as strings, so a caller holding integers converts them first. With "2" and
        /// "8", the fallback reads "2 out of 8 records selected."
        /// </summary>
        public static string FormatBulkUpdateRowsSelectedMessage(string selected_records, string all_records) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("bulk_update_rows_selected__v", "vaultcrm_common__v", "${selected_records} out of ${all_records} records selected."), new Dictionary<string, string> { { "selected_records", selected_records }, { "all_records", all_records } }); }
        public static string FormatBulkUpdateRowsToBeAppliedMessage(string selected_records) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("bulk_update_rows_to_be_applied__v", "vaultcrm_common__v", "Bulk edits will be applied to ${selected_records} rows."), new Dictionary<string, string> { { "selected_records", selected_records } }); }
        public static string CancelMessage { get { return MessageManager.getMessageCatalogWithDefault("cancel__v", "vaultcrm_common__v", "Cancel"); } }
        public static string ClearFiltersMessage { get { return MessageManager.getMessageCatalogWithDefault("clear_filters__v", "vaultcrm_common__v", "Clear Filters"); } }
        public static string ContinueMessage { get { return MessageManager.getMessageCatalogWithDefault("continue__v", "vaultcrm_common__v", "Continue"); } }
        public static string CopyMessage { get { return MessageManager.getMessageCatalogWithDefault("copy__v", "vaultcrm_common__v", "Copy"); } }
        /// <summary>
        /// object_name is inserted exactly as given, so "Account" turns the fallback into "Edit
        /// Account".
        /// </summary>
        public static string FormatEditObjectMessage(string object_name) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("edit_object__v", "vaultcrm_common__v", "Edit ${object_name}"), new Dictionary<string, string> { { "object_name", object_name } }); }
        public static string ErrorMessage { get { return MessageManager.getMessageCatalogWithDefault("error__v", "vaultcrm_common__v", "Error"); } }
        /// <summary>
        /// These three fallbacks are lowercase phrases, worded to sit inside a longer filter
        /// description rather than stand alone.
        /// </summary>
        public static string FilterIsAfterMessage { get { return MessageManager.getMessageCatalogWithDefault("filter_is_after__v", "vaultcrm_common__v", "is after"); } }
        public static string FilterIsBeforeMessage { get { return MessageManager.getMessageCatalogWithDefault("filter_is_before__v", "vaultcrm_common__v", "is before"); } }
        public static string FilterIsInTheRangeMessage { get { return MessageManager.getMessageCatalogWithDefault("filter_is_in_the_range__v", "vaultcrm_common__v", "is in the range"); } }
        public static string InstructionsMessage { get { return MessageManager.getMessageCatalogWithDefault("instructions__v", "vaultcrm_common__v", "Instructions"); } }
        /// <summary>
        /// Unlike its neighbours this property has no Message suffix, and callers must refer to it
        /// by this exact name.
        /// </summary>
        public static string Not_Assigned { get { return MessageManager.getMessageCatalogWithDefault("not_assigned__v", "vaultcrm_common__v", "Not Assigned"); } }
        /// <summary>
        /// Both values are inserted verbatim: for field "Name" and max "80", the fallback becomes
        /// "Name cannot exceed 80 characters".
        /// </summary>
        public static string FormatMaxCharReachedMessage(string field_name, string max_value) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("max_char_reached__v", "vaultcrm_common__v", "${field_name} cannot exceed ${max_value} characters"), new Dictionary<string, string> { { "field_name", field_name }, { "max_value", max_value } }); }
        /// <summary>
        /// Parameter order is min, max, field name, and the GetNumberValueValidationMessage
        /// delegate below forwards its arguments in that order. With "1", "99" and "Quantity", the
        /// fallback reads "Please enter a value between 1 and 99 for Quantity".
        /// </summary>
        public static string FormatNumberValueValidationMessage(string min_value, string max_value, string field_name) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("number_value_validation__v", "vaultcrm_common__v", "Please enter a value between ${min_value} and ${max_value} for ${field_name}"), new Dictionary<string, string> { { "min_value", min_value }, { "max_value", max_value }, { "field_name", field_name } }); }
        /// <summary>
        /// Positional style: the doubled braces in the interpolated literal escape to a literal
        /// {0}, so the fallback text is "{0} Selected" and no value is filled in at this level. The
        /// required car and any extras in cdr are joined into one array, car first, and handed to
        /// the lookup with the fallback; calling with "5" alone gives the array ["5"]. Concat and
        /// ToArray come from System.Linq.
        /// </summary>
        public static string FormatNumSelectedMessage(string car, params string[] cdr) { return MessageManager.getMessageCatalogWithDefault("num_selected__v", "vaultcrm_common__v", $"{{0}} Selected", new[] { car }.Concat(cdr).ToArray()); }
        public static string OpenMessage { get { return MessageManager.getMessageCatalogWithDefault("open__v", "vaultcrm_common__v", "Open"); } }
        /// <summary>
        /// Same positional pattern as FormatNumSelectedMessage. The array always has at least one
        /// element because car is required, even when cdr is empty.
        /// </summary>
        public static string FormatObjectTypeSelectorCreateMessage(string car, params string[] cdr) { return MessageManager.getMessageCatalogWithDefault("object_type_selector_create__v", "vaultcrm_common__v", $"Create {{0}}", new[] { car }.Concat(cdr).ToArray()); }
        public static string FormatObjectTypeSelectorSelectMessage(string car, params string[] cdr) { return MessageManager.getMessageCatalogWithDefault("object_type_selector_select__v", "vaultcrm_common__v", $"Select {{0}}.", new[] { car }.Concat(cdr).ToArray()); }
        public static string RemoveMessage { get { return MessageManager.getMessageCatalogWithDefault("remove__v", "vaultcrm_common__v", "Remove"); } }
        public static string SaveAndCreateMessage { get { return MessageManager.getMessageCatalogWithDefault("save_and_create__v", "vaultcrm_common__v", "Save + Create"); } }
        public static string ShowMoreMessage { get { return MessageManager.getMessageCatalogWithDefault("show_more__v", "vaultcrm_common__v", "Show More"); } }
        public static string TaskStatusMessage { get { return MessageManager.getMessageCatalogWithDefault("task_status__v", "vaultcrm_common__v", "Task Status"); } }
        public static string ThisFieldIsRequiredMessage { get { return MessageManager.getMessageCatalogWithDefault("this_field_is_required__v", "vaultcrm_common__v", "This field is required."); } }
        public static string UnsavedChangesMessage { get { return MessageManager.getMessageCatalogWithDefault("unsaved_changes__v", "vaultcrm_common__v", "Unsaved Changes"); } }
        public static string ValidMessage { get { return MessageManager.getMessageCatalogWithDefault("valid__v", "vaultcrm_common__v", "Valid"); } }
        /// <summary>
        /// max_decimal_places is inserted as text, so "2" produces "Please enter no more than 2
        /// digits after the decimal."
        /// </summary>
        public static string FormatValidateDecimalPlacesMessage(string max_decimal_places) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("validate_decimal_places__v", "vaultcrm_common__v", "Please enter no more than ${max_decimal_places} digits after the decimal."), new Dictionary<string, string> { { "max_decimal_places", max_decimal_places } }); }

        /// <summary>
        /// A public static field, not a method, holding a delegate bound to
        /// FormatNumberValueValidationMessage during static initialization. Invoking it forwards
        /// the three strings in min, max, field order. The field is not readonly, so assigning
        /// another delegate changes the result for every caller that goes through it.
        /// </summary>
        [Obsolete("Use FormatNumberValueValidationMessage")]
        public static Func<string, string, string, string> GetNumberValueValidationMessage = new Func<string, string, string, string>(FormatNumberValueValidationMessage);
        /// <summary>
        /// Delegate counterpart of FormatValidateDecimalPlacesMessage, created the same way. The
        /// Obsolete attribute makes the compiler warn at each use, while the call still works.
        /// </summary>
        [Obsolete("Use FormatValidateDecimalPlacesMessage")]
        public static Func<string, string> GetValidateDecimalPlacesMessage = new Func<string, string >(FormatValidateDecimalPlacesMessage);
        /// <summary>
        /// The fallbacks in this run name rich-text formatting and link actions, and these members
        /// still read vaultcrm_common__v like the ones above.
        /// </summary>
        public static string DisplayTextMessage { get { return MessageManager.getMessageCatalogWithDefault("display_text__v", "vaultcrm_common__v", "Display Text"); } }
        public static string UrlMessage { get { return MessageManager.getMessageCatalogWithDefault("url__v", "vaultcrm_common__v", "URL"); } }
        public static string InsertLinkMessage { get { return MessageManager.getMessageCatalogWithDefault("insert_link__v", "vaultcrm_common__v", "Insert Link"); } }
        public static string BoldMessage { get { return MessageManager.getMessageCatalogWithDefault("bold__v", "vaultcrm_common__v", "Bold"); } }
        public static string ItalicMessage { get { return MessageManager.getMessageCatalogWithDefault("italic__v", "vaultcrm_common__v", "Italic"); } }
        public static string UnderlineMessage { get { return MessageManager.getMessageCatalogWithDefault("underline__v", "vaultcrm_common__v", "Underline"); } }
        public static string IndentMessage { get { return MessageManager.getMessageCatalogWithDefault("indent__v", "vaultcrm_common__v", "Indent"); } }
        public static string OutdentMessage { get { return MessageManager.getMessageCatalogWithDefault("outdent__v", "vaultcrm_common__v", "Outdent"); } }

        /// <summary>
        /// This member uses key escalated_on__v in vaultcrm_common__v with a plain fallback.
        /// CoreMessageManager.FormatEscalatedOnMessage uses the same key in core__v with a {0}
        /// placeholder, and because the categories differ, the two resolve separate entries.
        /// </summary>
        public static string EscalatedOnMessage { get { return MessageManager.getMessageCatalogWithDefault("escalated_on__v", "vaultcrm_common__v", "Escalated on"); } }
        public static string ResolutionTimeMessage { get { return MessageManager.getMessageCatalogWithDefault("resolution_time__v", "vaultcrm_common__v", "Resolution Time"); } }
        public static string ManualCreationMessage { get { return MessageManager.getMessageCatalogWithDefault("manual_creation__v", "vaultcrm_common__v", "Manual Creation"); } }
        /// <summary>
        /// First member reading vaultcrm_common2__v. object_label fills ${object_label}, so
        /// "Contact" gives "Add Contact".
        /// </summary>
        public static string FormatAddObjectMessage(string object_label) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("add_object__v", "vaultcrm_common2__v", "Add ${object_label}"), new Dictionary<string, string> { { "object_label", object_label } }); }
        /// <summary>
        /// The fallback joins the two values with an en dash, so from_date "X" and to_date "Y" give
        /// "X – Y". Both arrive already formatted as strings.
        /// </summary>
        public static string FormatFilterDateRangeMessage(string from_date, string to_date) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("filter_date_range__v", "vaultcrm_common2__v", "${from_date} – ${to_date}"), new Dictionary<string, string> { { "from_date", from_date }, { "to_date", to_date } }); }
        /// <summary>
        /// One-sided counterparts of FormatFilterDateRangeMessage, each filling its single ${date}
        /// token.
        /// </summary>
        public static string FormatFilterFromDateMessage(string date) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("filter_from_date__v", "vaultcrm_common2__v", "From ${date}"), new Dictionary<string, string> { { "date", date } }); }
        public static string FormatFilterToDateMessage(string date) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("filter_to_date__v", "vaultcrm_common2__v", "To ${date}"), new Dictionary<string, string> { { "date", date } }); }
        public static string GoBackMessage { get { return MessageManager.getMessageCatalogWithDefault("go_back__v", "vaultcrm_common2__v", "Go Back"); } }
        /// <summary>
        /// The fallback puts a plus sign before the count, so number "4" and record_name "Calls"
        /// give "+4 More Calls". The record name is used as passed, with no plural handling here.
        /// </summary>
        public static string FormatNumberMoreRecordsMessage(string number, string record_name) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("number_more_records__v", "vaultcrm_common2__v", "+${number} More ${record_name}"), new Dictionary<string, string> { { "number", number }, { "record_name", record_name } }); }
        public static string ProductMessage { get { return MessageManager.getMessageCatalogWithDefault("product__v", "vaultcrm_common2__v", "Product"); } }
        public static string FormatSearchItemMessage(string item) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("search_item__v", "vaultcrm_common2__v", "Search ${item}"), new Dictionary<string, string> { { "item", item } }); }
        /// <summary>
        /// The key reads selected_filters__v but the fallback is "Filtered". The key only
        /// identifies the catalog entry and need not match the display text.
        /// </summary>
        public static string SelectedFiltersMessage { get { return MessageManager.getMessageCatalogWithDefault("selected_filters__v", "vaultcrm_common2__v", "Filtered"); } }
        public static string TypeMessage { get { return MessageManager.getMessageCatalogWithDefault("type__v", "vaultcrm_common2__v", "Type"); } }
        public static string EditLinkMessage { get { return MessageManager.getMessageCatalogWithDefault("edit_link__v", "vaultcrm_common2__v", "Edit Link"); } }
        public static string RemoveLinkMessage { get { return MessageManager.getMessageCatalogWithDefault("remove_link__v", "vaultcrm_common2__v", "Remove Link"); } }
        public static string OpenInBrowserMessage { get { return MessageManager.getMessageCatalogWithDefault("open_in_browser__v", "vaultcrm_common2__v", "Open in Browser"); } }
        /// <summary>
        /// num_chars is inserted as given, so "120" yields "Character Count: 120".
        /// </summary>
        public static string FormatCharacterCountMessage(string num_chars) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("character_count__v", "vaultcrm_common2__v", "Character Count: ${num_chars}"), new Dictionary<string, string> { { "num_chars", num_chars } }); }
        public static string NumberedListMessage { get { return MessageManager.getMessageCatalogWithDefault("numbered_list__v", "vaultcrm_common2__v", "Numbered List"); } }
        public static string BulletedListMessage { get { return MessageManager.getMessageCatalogWithDefault("bulleted_list__v", "vaultcrm_common2__v", "Bulleted List"); } }
        public static string ExpandedViewMessage { get { return MessageManager.getMessageCatalogWithDefault("expanded_view__v", "vaultcrm_common2__v", "Expanded View"); } }


    }

    /// <summary>
    /// The small manager classes from here on each use their own category name with uppercase or
    /// mixed-case keys rather than the __v form. These keys and categories are passed to the same
    /// lookup unchanged.
    /// </summary>
    public static class AlignMessageManager
    {
        public static string FutureAlignmentsMessage { get { return MessageManager.getMessageCatalogWithDefault("FUTURE_ALIGNMENTS", "ALIGN", "Future Territory Alignments"); } }
    }

    public static class ApiMessageManager
    {
        /// <summary>
        /// The fallback wraps the {0} placeholder in single quotes, so the object name sits inside
        /// quotes wherever the placeholder is filled. car goes first in the array, followed by any
        /// cdr values.
        /// </summary>
        public static string FormatNoPermissionErrorMessage(string car, params string[] cdr) { return MessageManager.getMessageCatalogWithDefault("NO_PERMISSION_ERROR", "API", $"User does not have permission to update or create records for object '{{0}}'.", new[] { car }.Concat(cdr).ToArray()); }
    }

    public static class CalendarMessageManager
    {
        public static string DateMessage { get { return MessageManager.getMessageCatalogWithDefault("DATE", "CALENDAR", "Date"); } }
        public static string TimeMessage { get { return MessageManager.getMessageCatalogWithDefault("TIME", "CALENDAR", "Time"); } }
    }

    public static class CallPlanMessageManager
    {
        /// <summary>
        /// The key "My Calls" contains a space and differs from the fallback "My Schedule". The key
        /// must match its catalog entry exactly, so neither string should be edited to match the
        /// other.
        /// </summary>
        public static string MyCallsMessage { get { return MessageManager.getMessageCatalogWithDefault("My Calls", "Callplan", "My Schedule"); } }
    }

    public static class ClmMessageManager
    {
        /// <summary>
        /// The placeholder opens the sentence, so car is what the restriction message is about. Any
        /// extra cdr values still go into the array, though the fallback refers only to {0}.
        /// </summary>
        public static string FormatRestrictedSegmentPresentationMessage(string car, params string[] cdr) { return MessageManager.getMessageCatalogWithDefault("RESTRICTED_SEGMENT_PRESENTATION", "CLM", $"{{0}} is not in the appropriate segment(s) and therefore cannot view this presentation.", new[] { car }.Concat(cdr).ToArray()); }
    }

    /// <summary>
    /// Reads two categories: members down to SelectMultipleDocumentedInterestMessage use core__v,
    /// and the rest use core2__v.
    /// </summary>
    public static class CoreMessageManager
    {
        /// <summary>
        /// object_label_plural is inserted as given, so "Products" gives "Selected Products will be
        /// removed from this Call Report. Would you like to continue?"
        /// </summary>
        public static string FormatAlertToRefreshListCriteriaMessage(string object_label_plural) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("alert_to_refresh_list_criteria__v", "core__v", "Selected ${object_label_plural} will be removed from this Call Report. Would you like to continue?"), new Dictionary<string, string> { { "object_label_plural", object_label_plural } }); }
        /// <summary>
        /// With number "2" and result "No Answer", the fallback becomes "Attempt 2: No Answer".
        /// </summary>
        public static string FormatAttemptNumberResultMessage(string number, string result) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("attempt_number_result__v", "core__v", "Attempt ${number}: ${result}"), new Dictionary<string, string> { { "number", number }, { "result", result } }); }

        public static string DescriptionMessage { get { return MessageManager.getMessageCatalogWithDefault("description__v", "core__v", "Description"); } }
        public static string FormatEscalatedOnMessage(string car, params string[] cdr) { return MessageManager.getMessageCatalogWithDefault("escalated_on__v", "core__v", $"Escalated on {{0}}", new[] { car }.Concat(cdr).ToArray()); }
        public static string InactiveUserMessage { get { return MessageManager.getMessageCatalogWithDefault("inactive_user__v", "core__v", "The selected user is inactive. Please choose a different user."); } }
        public static string LabelMessage { get { return MessageManager.getMessageCatalogWithDefault("label__v", "core__v", "Label"); } }
        public static string NoSubjectMessage { get { return MessageManager.getMessageCatalogWithDefault("no_subject__v", "core__v", "No Subject"); } }
        /// <summary>
        /// Singular and plural day phrases are separate entries, and nothing here chooses between
        /// them. The caller picks FormatNumberDayMessage for a count such as "1" and
        /// FormatNumberDaysMessage for "3".
        /// </summary>
        public static string FormatNumberDayMessage(string car, params string[] cdr) { return MessageManager.getMessageCatalogWithDefault("number_day__v", "core__v", $"{{0}} Day", new[] { car }.Concat(cdr).ToArray()); }
        public static string FormatNumberDaysMessage(string car, params string[] cdr) { return MessageManager.getMessageCatalogWithDefault("number_days__v", "core__v", $"{{0}} Days", new[] { car }.Concat(cdr).ToArray()); }
        public static string SelectMultipleDocumentedInterestMessage { get { return MessageManager.getMessageCatalogWithDefault("select_multiple_documented_interest__v", "core__v", "Select the documented interests that were discussed"); } }

        /// <summary>
        /// First member reading core2__v.
        /// </summary>
        public static string CancelWithoutSavingMessage { get { return MessageManager.getMessageCatalogWithDefault("cancel_without_saving__v", "core2__v", "Cancel Without Saving"); } }
        public static string ChangesLostMessage { get { return MessageManager.getMessageCatalogWithDefault("changes_lost__v", "core2__v", "All changes will be lost. Continue to cancel?"); } }
        public static string FormatDueMessage(string due_date) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("due__v", "core2__v", "Due ${due_date}"), new Dictionary<string, string> { { "due_date", due_date } }); }
        public static string EditedMessage { get { return MessageManager.getMessageCatalogWithDefault("edited__v", "core2__v", "Edited"); } }
        public static string InformationMessage { get { return MessageManager.getMessageCatalogWithDefault("information__v", "core2__v", "Information"); } }
        public static string InvalidForSamplingMessage { get { return MessageManager.getMessageCatalogWithDefault("invalid_for_sampling__v", "core2__v", "Invalid for Sampling"); } }
        public static string LeaveCommentMessage { get { return MessageManager.getMessageCatalogWithDefault("leave_comment__v", "core2__v", "Leave a Comment"); } }
        /// <summary>
        /// The count is passed as text, so "3" gives "3 errors found. Address the errors before
        /// trying again".
        /// </summary>
        public static string FormatProfilingErrorMessage(string number_of_errors) { return MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("profiling_error__v", "core2__v", "${number_of_errors} errors found. Address the errors before trying again"), new Dictionary<string, string> { { "number_of_errors", number_of_errors } }); }
        public static string NoAccountsDisplayMessage { get { return MessageManager.getMessageCatalogWithDefault("no_accounts_display__v", "core2__v", "No accounts to display"); } }
        public static string SlideAlreadyAddedMessage { get { return MessageManager.getMessageCatalogWithDefault("slide_already_added__v", "core2__v", "This slide has already been added to this presentation. Slides can only be added once to a custom presentation."); } }
        public static string StatusMessage { get { return MessageManager.getMessageCatalogWithDefault("status__v", "core2__v", "Status"); } }
        public static string SurveyAnonymousResponseMessage { get { return MessageManager.getMessageCatalogWithDefault("survey_anonymous_response__v", "core2__v", "Anonymous Response"); } }
        /// <summary>
        /// Shares the fallback "Open" with OpenMessage but uses a different key and category, so a
        /// catalog can translate the two differently.
        /// </summary>
        public static string SurveyTabOpenMessage { get { return MessageManager.getMessageCatalogWithDefault("survey_tab_open__v", "core2__v", "Open"); } }
        public static string SurveyTabSubmittedMessage { get { return MessageManager.getMessageCatalogWithDefault("survey_tab_submitted__v", "core2__v", "Submitted"); } }
        public static string TryAdjustFiltersMessage { get { return MessageManager.getMessageCatalogWithDefault("try_adjust_filters__v", "core2__v", "Try Adjusting Filters"); } }
        public static string UnmodifiedCallDateMessageMessage { get { return MessageManager.getMessageCatalogWithDefault("unmodified_call_date_message__v", "core2__v", "You have not modified the call date."); } }
        public static string UnmodifiedCallDateTitleMessage { get { return MessageManager.getMessageCatalogWithDefault("unmodified_call_date_title__v", "core2__v", "Submit Without Modifying Call Date"); } }
        public static string ValidForSamplingMessage { get { return MessageManager.getMessageCatalogWithDefault("valid_for_sampling__v", "core2__v", "Valid for Sampling"); } }
    }

    /// <summary>
    /// The fallbacks are single-letter abbreviations. The third property's name and its key
    /// ABBR_Remaining mix capital and lower-case letters unlike the other two, and the key must
    /// stay as written for the lookup to match.
    /// </summary>
    public static class CyclePlanMessageManager
    {
        public static string AbbrGoalMessage { get { return MessageManager.getMessageCatalogWithDefault("ABBR_GOAL", "CyclePlan", "G"); } }
        public static string AbbrActualMessage { get { return MessageManager.getMessageCatalogWithDefault("ABBR_ACTUAL", "CyclePlan", "A"); } }
        public static string ABBRRemainingMessage { get { return MessageManager.getMessageCatalogWithDefault("ABBR_Remaining", "CyclePlan", "R"); } }
    }
}
