/*
 * Tab item that hosts an email template preview. The constructor builds a VMPreviewEmail for the
 * template and recipients and subscribes to its alert and save events. It may also start loading a
 * saved email for viewing or editing, then fills the account fields and creates the
 * PreviewEmailTemplate control as the tab content. Activation enables property notifications and
 * refreshes fragments, HTML and validation; deactivation disables them. Alerts are forwarded to
 * the mediator, and closing or deleting the tab unsubscribes and clears the alerts it raised.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.Globalization;
using Newtonsoft.Json;
using WinRT;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;
using SeltaVo.Params;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Controls.TabCtrl;
using SeltaVo.View.Email;

namespace SeltaVo.ViewModel.Email
{
    public class PreviewEmailTabItem : EmailTabItem, IContainEmailTemplateId
    {
        private string? _templateId;
        private List<AccountEmailInfo> _emailRecipients;
        private VMPreviewEmail _VM;
        /// <summary>
        /// Alerts this tab last reported to the mediator, kept so they can be cleared when they are
        /// replaced or when the tab closes.
        /// </summary>
        private List<EmailPageAlert> _existingAlerts = new List<EmailPageAlert>();

        public PreviewEmailTabItem(AccountEmailInfo? selectedAccount, List<AccountEmailInfo> emailRecipients,
            string templateId, IEmailPageMediator mediator,
            TortenexTabCtrl? parentTabControl, List<string>? selectedFragmentId, ApprovedEmailEntryModule entryPointModule,
            EmailTabContext? emailTabContext = null, List<ShortLinkResult>? clmPresentationShortLinks = null)
        {
            IsCountTabItem = false;
            EmailMediator = mediator;
            Account = selectedAccount;
            _templateId = templateId;
            _emailRecipients = emailRecipients;
            // Create ViewModel
            _VM = new VMPreviewEmail(entryPointModule);
            _VM.TemplateId = templateId;
            _VM.EmailList = emailRecipients;
            _VM.NewAlerts += GotNewAlerts;
            _VM.EmailSaveCompleted += EmailSaveCompleted;
            _VM.PreSelectedFragmentIds = selectedFragmentId;
            _VM.ClmPresentationShortLinks = clmPresentationShortLinks;

            if (emailTabContext is not null)
            {
                // Loading is started without awaiting, so the constructor continues while the
                // saved email loads. The helpers catch and log their own exceptions.
                switch (emailTabContext)
                {
                    case ViewEmailContext viewCtx:
                        _ = InitializeViewSavedContextAsync(viewCtx.savedEmailSummary);
                        break;
                    case EditEmailContext editCtx:
                        _ = InitializeEditSavedContextAsync(editCtx.savedEmail, editCtx.savedEmailSummary);
                        break;
                }
            }

            SetAccountInfo();

            // Create the control
            var templateControl = new PreviewEmailTemplate(_VM);
            _VM.SelectedSubject = _VM.SelectedSubject; // raise property changed so subject gets set on first tab creation

            // Uses the view model's TemplateName as it stands at construction time, falling back
            // to the raw template id.
            var tabTitle = _VM.TemplateName ?? _templateId;

            ImageIconSource tabIcon = new ImageIconSource
            {
                ImageSource = SeltaVo.View.Converter.SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/Mail_Template.svg")
            };

            // Set tab properties
            SetData(tabTitle, templateControl, tabIcon, true, parentTabControl);
        }
        /// <summary>
        /// The null checks and the catch keep a failed load from escaping the discarded task;
        /// failures are only logged.
        /// </summary>
        private async Task InitializeViewSavedContextAsync(MSentEmailRowViewModel sentEmail)
        {
            try
            {
                if (sentEmail is not null && _VM is not null)
                {
                    await _VM.LoadViewSavedContextAsync(sentEmail);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("InitializeViewSavedContext failed", ex);
            }
        }
        private async Task InitializeEditSavedContextAsync(MSentEmail savedEmail, MSentEmailRowViewModel savedEmailSummary)
        {
            try
            {
                if (savedEmail is not null && savedEmailSummary is not null && _VM is not null)
                {
                    await _VM.LoadEditSavedContextAsync(savedEmail, savedEmailSummary);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("InitializeEditSavedContext failed", ex);
            }
        }

        public override void RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected)
        {
            _VM.RecipientChanged(accounts, selected);
        }

        public override void UnloadTab()
        {
            base.UnloadTab();

            CleanUp();
        }

        public override void ItemDeleted()
        {
            base.ItemDeleted();

            CleanUp();
        }

        /// <summary>
        /// Discard reports the summary id with true, while re-create, update and reschedule report
        /// the saved email id with false. Create closes the tab only in create-new mode. Update or
        /// Reschedule outside edit mode, and any other result, does nothing.
        /// </summary>
        private void EmailSaveCompleted(object? sender, EmailSaveCompletedEventArgs args)
        {
            switch (args.Result)
            {
                case EmailSaveOperation.Discard:
                    EmailMediator.NotifyEmailEdited(this, _VM.SavedEmailSummary!.id, true);
                    break;
                case EmailSaveOperation.Create when _VM.IsCreateNew:
                    DeleteMe();
                    break;
                case EmailSaveOperation.RecreateFromUnscheduled:
                    EmailMediator.NotifyEmailEdited(this, _VM.SavedEmail!.id, false);
                    break;
                case EmailSaveOperation.Update when _VM.IsEditSaved:
                case EmailSaveOperation.Reschedule when _VM.IsEditSaved:
                    EmailMediator.NotifyEmailEdited(this, _VM.SavedEmail!.id, false);
                    break;
            }
        }

        public override void EmailTemplateListChanged(string templateId, bool add)
        {
            // do nothing
        }

        public override void BecomeActive()
        {
            // The flag is set before the refresh steps and cleared in BecomeInActive, so it
            // brackets the active period. Validation runs last, after base activation.
            _VM.ShouldRaisePropertyChanged = true;
            _VM.ProcessPreSelectedFragments();
            _VM.ProcessClmPresentationFragments();
            _VM.UpdateHtml();
            base.BecomeActive();
            _VM.RunValidation();
        }

        public override void BecomeInActive()
        {
            _VM.ShouldRaisePropertyChanged = false;
            base.BecomeInActive();
        }

        /// <summary>
        /// Runs from both UnloadTab and ItemDeleted. The handlers are removed before the view model
        /// cleanup, then the alerts this tab last raised are cleared with the mediator.
        /// </summary>
        private void CleanUp()
        {
            _VM.NewAlerts -= GotNewAlerts;
            _VM.EmailSaveCompleted -= EmailSaveCompleted;
            _VM.CleanupBeforeClose();
            EmailMediator.NotifyClearAlerts(this, _existingAlerts);
        }

        # region Alerts
        /// <summary>
        /// Reports the new alerts, clears only the previous ones that are not repeated, and keeps
        /// the new list as the current set. Example: with previous {A,B} and new {B,C}, B is
        /// dropped from the old list, so the mediator gets {B,C} as occurring and {A} to clear.
        /// </summary>
        public void GotNewAlerts(object? sender, NewAlertsEventArgs args)
        {
            var alerts = args.Alerts.ToList();

            foreach (var alert in alerts)
            {
                _existingAlerts.RemoveAll(x => x.Equals(alert));
            }


            EmailMediator.NotifyAlertOccurs(this, alerts);
            EmailMediator.NotifyClearAlerts(this, _existingAlerts);

            _existingAlerts = alerts;
        }
        #endregion
        /// <summary>
        /// With no account, the view model fields are reset to empty strings and null. The account
        /// email comes from the selected email and may be null.
        /// </summary>
        private void SetAccountInfo()
        {
            if (Account is not null)
            {
                _VM.AccountEmail = Account.SelectedEmail?.Email;
                _VM.AccountName = Account.Account.formatted_name__v;
                _VM.Account = Account.Account;
            }
            else
            {
                _VM.AccountEmail = string.Empty;
                _VM.AccountName = string.Empty;
                _VM.Account = null;
            }
        }

        /// <summary>
        /// Never null; an unset id gives an empty string.
        /// </summary>
        public string EmailTemplateId => _templateId ?? string.Empty;
    }
}
