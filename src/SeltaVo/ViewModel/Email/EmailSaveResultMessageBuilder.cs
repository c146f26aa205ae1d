/*
 * Turns save outcomes for sent emails into user-facing text: an error title for one result, a pill
 * label for an error count, and a success title and message for a batch of results. Every string
 * starts from a catalog lookup that is given a key, a category and a default text. Some templates
 * are filled with string.Format using numbered placeholders, and others with
 * ReplaceVaultTokensInMessage using named ${...} tokens. The batch methods check categories in a
 * fixed order (unschedule, then reschedule or scheduled, then draft, then sent) and return the
 * text for the first category that matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Result message builder results for saving the sent email. 
    /// </summary>
    public class EmailSaveResultMessageBuilder
    {
        /// <summary>
        /// Build title error message for the saving sent emails. 
        /// </summary>
        /// <param name="result">Result data.</param>
        /// <returns>Title error message. </returns>
        public string BuildErrorTitle(SaveSentEmailResult result)
        {
            // Only a scheduled result needs a fourth argument, the send date, so it gets its own
            // template and return.
            if (result.Status == EmailRecordStatus.Scheduled)
            {
                var template = MessageManager.getMessageCatalogWithDefault(
              MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_SCHEDULED_CONFIRM,
              MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "{0} will be sent to {1} of {2} recipients on {3}.");
                // The "g" format gives the short date and short time in the current culture; if
                // ScheduledDate is null, the ?. yields null and string.Format leaves {3} empty.
                return string.Format(template,
                    result.DocumentName, result.SuccessCount, result.TotalCount, result.ScheduledDate?.ToString("g"));
            }

            // Any status other than Scheduled or Draft, Sent included, uses the "was sent"
            // template.
            return string.Format(
                result.Status == EmailRecordStatus.Draft
                    ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_INELIGIBLE_RECIPIENTS_DRAFT_WARNING,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "{0} was saved for {1} of {2} recipients.")
                    : MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_SENT_MESSAGE,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "{0} was sent to {1} of {2} recipients."),
                result.DocumentName,
                result.SuccessCount,
                result.TotalCount);
        }

        /// <summary>
        /// Build error pill title with count. 
        /// </summary>
        /// <param name="errorCount">Error count.</param>
        /// <returns>Error pill title. </returns>
        public string BuildErrorPillTitle(int errorCount)
        {
            // The singular text is used only when the count is exactly 1, so 0 becomes "0 Errors".
            var errorText = errorCount == 1
            ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error")
            : MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "Errors");

            return $"{errorCount} {errorText}";
        }

        /// <summary>
        /// Builds the success notification title based on the save operation results.
        /// </summary>
        /// <param name="results">Collection of save results</param>
        /// <returns>The notification title</returns>
        public string BuildSuccessNotificationTitle(IEnumerable<SaveSentEmailResult> results)
        {
            // A null or empty batch returns an empty title and no lookup is done.
            if (results == null || !results.Any())
            {
                return string.Empty;
            }

            // The three counts are independent, so one result can add to more than one of them;
            // the checks below settle the precedence.
            int draftCount = results.Count(r => r.Status == EmailRecordStatus.Draft);
            int rescheduleCount = results.Count(r => r.IsRescheduleSuccess);
            int unscheduleCount = results.Count(r => r.Operation == EmailSaveOperation.Unschedule);

            // Unschedule title
            if (unscheduleCount > 0)
            {
                // Unschedule takes precedence: a batch with one unschedule and two drafts gets
                // "Unscheduled".
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_UNSCHEDULED,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                    "Unscheduled");
            }

            // Reschedule title
            if (rescheduleCount > 0)
            {
                // Reschedule is detected by IsRescheduleSuccess, not by status, and it outranks
                // drafts.
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_SCHEDULED_EMAIL_UPDATED,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V,
                    "Scheduled Email Updated");
            }

            // Draft title
            if (draftCount == 0)
            {
                // When there is no unschedule, reschedule or draft, as in a batch of pure sends,
                // the title is empty and only the message describes the result.
                return string.Empty; // No title needed for send operations
            }

            // Count zero has already returned above, so this branch means exactly one draft.
            if (draftCount <= 1)
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_TITLE_SINGLE_DRAFT_SAVED_V,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V,
                    "Draft Saved"
                );
            }

            return MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_TITLE_MULTIPLE_DRAFTS_SAVED_V,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V,
                "Drafts Saved"
            );
        }

        /// <summary>
        /// Builds the success notification message based on the save operation results.
        /// </summary>
        /// <param name="results">Collection of save results</param>
        /// <returns>The notification message</returns>
        public string BuildSuccessNotificationMessage(IEnumerable<SaveSentEmailResult> results)
        {
            // A null or empty batch gives an empty message, matching the title method.
            if (results == null || !results.Any())
            {
                return string.Empty;
            }

            // ToList avoids running the filter again for Any and First.
            var unscheduledResults = results.Where(r => r.Operation == EmailSaveOperation.Unschedule).ToList();

            if (unscheduledResults.Any())
            {
                // Only the first unscheduled result is named, even when several were unscheduled.
                var firstResult = unscheduledResults.First();
                var template = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_UNSCHEDULED,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V,
                    "${template_name} has been unscheduled");
                // The dictionary key has no ${ } wrapper; ReplaceVaultTokensInMessage is given it
                // to fill the ${template_name} token in the template.
                var tokens = new Dictionary<string, string> { { "template_name", firstResult.DocumentName } };
                return MessageManager.ReplaceVaultTokensInMessage(template, tokens);
            }

            // Check for scheduled results (reschedule)
            var scheduledResults = results.Where(r => r.Status == EmailRecordStatus.Scheduled).ToList();
            // The scheduled branch picks results by Status == Scheduled, unlike the title method,
            // which uses IsRescheduleSuccess.
            if (scheduledResults.Any())
            {
                var firstResult = scheduledResults.First();
                // The scheduled branch uses the same template and arguments as BuildErrorTitle,
                // filled from the first scheduled result.
                return string.Format(
                    MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_SCHEDULED_CONFIRM,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "{0} will be sent to {1} of {2} recipients on {3}."),
                    firstResult.DocumentName,
                    firstResult.SuccessCount,
                    firstResult.TotalCount,
                    firstResult.ScheduledDate?.ToString("g"));
            }

            // Draft message
            var draftResults = results.Where(r => r.Status == EmailRecordStatus.Draft).ToList();
            if (draftResults.Any())
            {
                // One draft names the document; two or more report only a count.
                if (draftResults.Count == 1)
                {
                    var firstResult = draftResults.First();
                    var template = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_BODY_SINGLE_DRAFT_SAVED_V,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V,
                        "${template_name} has been saved as a draft");
                    var tokens = new Dictionary<string, string> { { "template_name", firstResult.DocumentName } };
                    return MessageManager.ReplaceVaultTokensInMessage(template, tokens);
                }
                else
                {
                    var template = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_BODY_MULTIPLE_DRAFTS_SAVED_V,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V,
                        "${template_count} templates have been saved as drafts");
                    // The count is passed as text. For example, three drafts give "3 templates
                    // have been saved as drafts" with the default template.
                    var tokens = new Dictionary<string, string> { { "template_count", draftResults.Count.ToString() } };
                    return MessageManager.ReplaceVaultTokensInMessage(template, tokens);
                }
            }

            // Sent results are reached only when no unschedule, scheduled or draft result exists,
            // and only the first one is reported.
            var sentResults = results.Where(r => r.Status == EmailRecordStatus.Sent).ToList();
            if (sentResults.Any())
            {
                var firstResult = sentResults.First();

                return string.Format(
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_SENT_MESSAGE,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "{0} was sent to {1} of {2} recipients."),
                    firstResult.DocumentName,
                    firstResult.SuccessCount,
                    firstResult.TotalCount);
            }

            // Results whose status matches none of the checked values give an empty message.
            return string.Empty;
        }
    }
}
