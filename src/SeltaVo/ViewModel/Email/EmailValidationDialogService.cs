using Microsoft.UI.Xaml;
using SeltaVo.Settings;
using SeltaVo.View.Controls;


namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Service class to handle email validation warning dialogs with consistent UI patterns.
    /// Centralizes dialog creation and button logic for email template validation scenarios.
    /// </summary>
    public class EmailValidationDialogService
    {
        /// <summary>
        /// Shows a warning dialog when a template has a new version available.
        /// </summary>
        /// <param name="onContinue">Callback for Continue button.</param>
        /// <param name="onGoBack">Callback for Go Back button.</param>
        public void ShowNewTemplateAvailableWarning(RoutedEventHandler onContinue, RoutedEventHandler onGoBack)
        {
            var continueText = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_TEMPLATE_UPDATE,
                 MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Template Update");

            var message = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_EMAIL_TEMPLATE_EXPIRED_NEW_VERSION_AVAIL,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "This template has a new version available. Are you sure you want to continue?");

            // The Continue button text is looked up by a literal key, not by a catalog constant.
            var btnContinue = MessageManager.getMessageCatalogWithDefault("CONTINUE",
                MessageCatalogConstants.MSG_CAT_COMMON, "Continue");

            var btnGoBack = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_GO_BACK,
                MessageCatalogConstants.MSG_CAT_COMMON, "Go Back");

            // Here the dialog's heading slot holds the "Template Update" text and the question
            // goes in the body, with Continue as the first button.
            new TortenexWarning(continueText, message, btnContinue, btnGoBack, onContinue, onGoBack).Show();
        }

        /// <summary>
        /// Shows a warning dialog when a document is expired or not available.
        /// </summary>
        /// <param name="onDiscard">Callback for Discard button.</param>
        /// <param name="onGoBack">Callback for Go Back button.</param>
        public void ShowApprovedDocumentExpiredWarning(RoutedEventHandler onDiscard, RoutedEventHandler onGoBack)
        {
            var title = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_EMAIL_TEMPLATE_EXPIRED,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email template expired");

            var btnDiscard = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_APPROVEDEMAIL_DISCARD,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Discard");

            var btnGoBack = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_GO_BACK,
                MessageCatalogConstants.MSG_CAT_COMMON, "Go Back");

            // This dialog is given no heading; the expiry text is passed in the message slot.
            new TortenexWarning(string.Empty, title, btnDiscard, btnGoBack, onDiscard, onGoBack).Show();
        }

        /// <summary>
        /// Shows a warning dialog when email fragments are expired.
        /// </summary>
        /// <param name="onContinue">Callback for Continue button.</param>
        /// <param name="onGoBack">Callback for Go Back button.</param>
        public void ShowFragmentsExpiredWarning(RoutedEventHandler onContinue, RoutedEventHandler onGoBack)
        {
            var title = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_EMAIL_FRAGMENT_EXPIRED,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email Fragment Expired");

            // The fragment message tells the user that expired documents have already been
            // removed, so Continue goes on without them.
            var message = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_INELIGIBLE_FRAGMENT,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                "One or more documents are no longer valid to be sent and have been removed. Access the attachments icon to see the available documents.");

            var btnContinue = MessageManager.getMessageCatalogWithDefault("CONTINUE",
                MessageCatalogConstants.MSG_CAT_COMMON, "Continue");

            var btnGoBack = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_GO_BACK,
                MessageCatalogConstants.MSG_CAT_COMMON, "Go Back");

            new TortenexWarning(title, message, btnContinue, btnGoBack, onContinue, onGoBack).Show();
        }

        /// <summary>
        /// Shows a warning dialog when a template is unavailable for selected recipients.
        /// </summary>
        /// <param name="onDiscard">Callback for Discard button.</param>
        /// <param name="onGoBack">Callback for Go Back button.</param>
        public void ShowTemplateUnavailableWarning(RoutedEventHandler onDiscard, RoutedEventHandler onGoBack)
        {
            // This reuses the ineligible-fragment key, so when the catalog has that entry the
            // shown text is the fragment message; "Email template unavailable" appears only as the
            // fallback.
            var message = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_INELIGIBLE_FRAGMENT,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email template unavailable");

            var btnDiscard = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_APPROVEDEMAIL_DISCARD,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Discard");

            var btnGoBack = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_GO_BACK,
                MessageCatalogConstants.MSG_CAT_COMMON, "Go Back");

            // Like the expired-template dialog, this one has an empty heading and offers Discard
            // first.
            new TortenexWarning(string.Empty, message, btnDiscard, btnGoBack, onDiscard, onGoBack).Show();
        }
    }
}
