/*
 * Manages the email receipt for a call report, plus remote meeting checks. The user turns on
 * RequestReceipt and picks an address from a flyout built from the account's approved emails,
 * leaving out the "none" placeholder. The flyout can lead to a manage-addresses popup, which
 * reloads the account and reopens the flyout on the same element. Saving checks preconditions and
 * routing rows, picks a template and hands off to a preview email view model. State shared across
 * these members is Call.request_receipt__v, Call.receipt_email__v, _selectedEmailInfo,
 * _AccountEmailInfo and the last flyout anchor in _receiptSelection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DataModelsShared.RemoteMeeting;
using HtmlAgilityPack;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Properties;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.URLRouting;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.EngageMeeting;
using SeltaVo.ViewModel.MCCO;
using Tortenex.CrmDesktop.Common.Service;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.View.Attributes;
using SeltaVo.View.Call;
using SeltaVo.View.Controls;
 
namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        /// <summary>
        /// Shows the stored address only when it is non-empty, a receipt is requested and the
        /// account has at least one email other than the placeholder; otherwise it shows the prompt
        /// text. A null Emails list makes the Count null, and null &gt; 0 is false. For example, a
        /// call holding "a@x" whose account lists only the placeholder displays the prompt.
        /// </summary>
        public string SelectedRecieptAddress
        {
            get
            {
                if (!String.IsNullOrEmpty(Call.receipt_email__v) 
                    && Call.request_receipt__v
                    && AccountEmailInfo != null && AccountEmailInfo.Emails?.
                        Count(x => x.Email != ApprovedEmailUtils.NoneText) > 0)
                {
                    return Call.receipt_email__v;
                }

                return TabletMessageManager.GetRequestReceiptMessage();
            }
        }

        public bool RequestReceipt
        {
            get
            {
                return Call.request_receipt__v;
            }
            // Acts only on a real change. Turning the receipt off also clears the stored address
            // and selection, so CanSaveReceiptEmail then fails until a new address is picked.
            set
            {
                if (Call.request_receipt__v != value)
                {
                    Call.request_receipt__v = value;
                    if (!Call.request_receipt__v)
                    {
                        Call.receipt_email__v = string.Empty;
                        _selectedEmailInfo = null;
                    }
                    
                    // The address text, the admin alert and admin mode all derive from
                    // request_receipt__v, so each is re-notified with it.
                    RaisePropertyChanged("RequestReceipt");
                    RaisePropertyChanged("SelectedRecieptAddress");
                    RaisePropertyChanged("AdminEmailmessage");
                    RaisePropertyChanged("IsAdminModeActive");
                }
            }
        }

        public bool ShowCallRequestReceipt
        {
            get
            {
                // Depends on whether the call2__v metadata defines a request_receipt__v field.
                return MetadataProvider.DoesFieldExist("call2__v", "request_receipt__v");
            }
        }

        /// <summary>
        /// Created lazily on first read; later reads return the same instance.
        /// </summary>
        public RelayCommand ShowManageEmailPopupCommand
        {
            get
            {
                if (_ShowManageEmailPopupCommand == null)
                {
                    _ShowManageEmailPopupCommand = new RelayCommand(ShowManageEmailPopup);
                }

                return _ShowManageEmailPopupCommand;
            }
        }

        public RelayCommand<EmailInfo> EmailSelectedCommand
        {
            get
            {
                if (_EmailSelectedCommand == null)
                {
                    _EmailSelectedCommand = new RelayCommand<EmailInfo>(EmailSelected);
                }

                return _EmailSelectedCommand;
            }
        }

        public RelayCommand<FrameworkElement> ShowMenuFlyoutCommand
        {
            get
            {
                if (_showEmailFlyout == null)
                {
                    _showEmailFlyout = new RelayCommand<FrameworkElement>(ShowEmailFlyout);
                }

                return _showEmailFlyout;
            }
        }

        private void ShowEmailFlyout(FrameworkElement elem)
        {
            // Stored before any check, so ManageEmailPopup_Closed reopens on this element even if
            // this call returns early.
            _receiptSelection = elem;
            if (_receiptSelection == null)
            {
                return;
            }

            if (!IsEmailReceiptSupported)
            {
                return;
            }

            if (AccountEmailInfo == null)
            {
                return;
            }

            // When the account's only entries are the "none" placeholder, no flyout opens. A null
            // Emails list counts as empty here, so no flyout opens either.
            if ((AccountEmailInfo.Emails?.Count(x => x.Email != ApprovedEmailUtils.NoneText) ?? 0) == 0)
            {
                return;
            }

            // Builds a fresh flyout each time, with one item per non-placeholder entry. Each item
            // runs EmailSelectedCommand with its EmailInfo as the parameter.
            var flyout = new TortenexMenuFlyout();
            flyout.Items.Clear();
            foreach (var item in AccountEmailInfo.Emails)
            {
                if (item?.Email == ApprovedEmailUtils.NoneText)
                {
                    continue;
                }

                MenuFlyoutItem menuItem = new MenuFlyoutItem();
                menuItem.Text = item?.Email;
                menuItem.Command = EmailSelectedCommand;
                menuItem.CommandParameter = item;
                flyout.Items.Add(menuItem);
            }

            flyout.PlacementTarget = elem;
            flyout.Placement = PlacementMode.Top;
            // Subscribed once per new flyout; flyout_Closed removes it again.
            flyout.Closed += flyout_Closed;
            flyout.IsOpen = true;
        }

        /// <summary>
        /// Unsubscribes from the closing flyout. If no address was stored when it closed, it turns
        /// RequestReceipt off, which through its setter also clears the selection.
        /// </summary>
        private void flyout_Closed(object sender, object e)
        {
            TortenexMenuFlyout flyout = sender as TortenexMenuFlyout;
            if (flyout != null)
            {
                flyout.Closed -= flyout_Closed;
            }

            if (String.IsNullOrEmpty(Call.receipt_email__v))
            {
                RequestReceipt = false;
            }
        }

        public EmailInfo SelectedReceiptEmailInfo
        {
            get
            {
                return _selectedEmailInfo;
            }
        }
        /// <summary>
        /// Sets the selection and address directly. It raises no notifications and leaves
        /// RequestReceipt as it is.
        /// </summary>
        public void UpdateSelecteEmailInfoOnSwap(EmailInfo emailInfo)
        {
            _selectedEmailInfo = emailInfo;
            Call.receipt_email__v = emailInfo?.Email;
        }
        /// <summary>
        /// Choosing the manage entry opens the popup and changes nothing else. Any other entry
        /// becomes the selection and turns RequestReceipt on.
        /// </summary>
        private void EmailSelected(EmailInfo emailInfo)
        {
            if (emailInfo?.Email == ApprovedEmailUtils.ManageEmailAddressesText)
            {
                ShowManageEmailPopup();
            }
            else
            {
                _selectedEmailInfo = emailInfo;
                Call.receipt_email__v = emailInfo?.Email;
                RequestReceipt = true;
            }

            // Raised in both branches because the RequestReceipt setter notifies only on a change,
            // and the receipt may already have been on.
            RaisePropertyChanged("SelectedRecieptAddress");
            RaisePropertyChanged("AdminEmailmessage");
        }

        /// <summary>
        /// Returns silently without an account. Otherwise ManageEmailPopup_Closed runs when the
        /// popup closes.
        /// </summary>
        private void ShowManageEmailPopup()
        {
            if (_AccountEmailInfo == null || _AccountEmailInfo.Account == null)
            {
                return;
            }

            var managePopup = ApprovedEmailUtils.ManageEmailAddressesPopup(_AccountEmailInfo.Account);
            managePopup.Closed += ManageEmailPopup_Closed;
            managePopup.IsOpen = true;
        }

        private void ManageEmailPopup_Closed(object sender, object e)
        {
            // Refresh AccountOutboundEmails
            var Account = DataServiceUtils.GetObjectFromId("account__v", _AccountEmailInfo.Account.id) as MAccount;

            Popup popup = sender as Popup;
            if(popup != null)
            {
                popup.Closed -= ManageEmailPopup_Closed;
            }

            // Replaces the cached account info before reopening, so the flyout lists the reloaded
            // emails.
            _AccountEmailInfo = new AccountEmailInfo(Account);
            if (_receiptSelection != null)
            {
                ShowEmailFlyout(_receiptSelection);
            }
        }

        /// <summary>
        /// Checks run in order: support flag, signature state, receipt requested, address present,
        /// object type found, and at least one multichannel_route__v row for call2__v with the
        /// call's record type. An unsigned call whose attendees are all ProntoSigned cannot save.
        /// Because All is true on an empty set, an unsigned call with no attendees also cannot
        /// save. A failing count query also returns false.
        /// </summary>
        public bool CanSaveReceiptEmail()
        {
            if (!IsEmailReceiptSupported)
            {
                return false;
            }

            if (!Entity.AttendeeCall.Call.signature_date__v.HasValue)
            {
                if (Attendees.All(x => x.ProntoSigned))
                {
                    return false;
                }
            }

            if (!Call.request_receipt__v)
            {
                return false;
            }

            if (String.IsNullOrEmpty(Call.receipt_email__v))
            {
                return false;
            }

            var conn = DbFunc.NewPooledConn;
            var Count = 0;
            var objectType = MetadataProvider.GetObjectTypeById(Call.object_type__v, "call2__v");
            if (objectType == null)
            {
                return false;
            }

            // The pooled connection is locked only for the count query.
            using (conn.Lock(false))
            {
                try
                {
                    var command = conn.CreateCommand("select Count() FROM multichannel_route__v where object__v  = ? AND record_type_name__v = ?");
                    command.Bind("call2__v");
                    command.Bind(objectType.ApiName);
                    Count = command.ExecuteScalar<int>();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            if (Count < 1)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns an empty string when saving is not allowed or no approved document id is found.
        /// Otherwise it returns the result of VMPreviewEmail.SaveReceiptEmail.
        /// </summary>
        public async Task<string> SaveReceiptEmail()
        {
            if (!CanSaveReceiptEmail())
            {
                return string.Empty;
            }


            var ApprovedID = string.Empty;
            var objectType = MetadataProvider.GetObjectTypeById(Call.object_type__v, "call2__v");
            // Single quotes in the record type name are doubled so the name stays inside the
            // quoted literal of the query.
            var query = $"object__v  = '{"call2__v"}' AND record_type_name__v = '{objectType.ApiName?.Replace("'", "''")}'";

            var TemplateIDs = DataServiceUtils.GetObjectsByQuery("multichannel_route__v", query).Cast<MMultiChannelRouting>().ToList();

            // The template is picked by account language first, then the UI language, then the
            // default route, then the first route. For example, with routes for "de" (default) and
            // "en", an account in "fr" and a UI in "en", the "en" route's approved document is
            // used.
            if (TemplateIDs.Any(x => x.language__v == _AccountEmailInfo.Account.language__v))
            {
                ApprovedID = TemplateIDs.FirstOrDefault(x => x.language__v == _AccountEmailInfo.Account.language__v).approved_document__v;
            }
            else if (TemplateIDs.Any(x => x.language__v == LocalizationUtils.Language))
            {
                ApprovedID = TemplateIDs.FirstOrDefault(x => x.language__v == LocalizationUtils.Language).approved_document__v;
            }
            else if (TemplateIDs.Any(x => x.default__v))
            {
                ApprovedID = TemplateIDs.FirstOrDefault(x => x.default__v).approved_document__v;
            }
            else
            {
                // CanSaveReceiptEmail already required at least one route row, through a SQL count
                // with the same filters.
                ApprovedID = TemplateIDs.FirstOrDefault().approved_document__v;
            }

            if (string.IsNullOrEmpty(ApprovedID))
            {
                return string.Empty;
            }

            // The translator is initialized before the preview view model is created and used.
            await ServiceLocator.Current.GetInstance<ICcmTranslator>().EnsureInitialized();

            var email = new VMPreviewEmail(null);
            email.IsPreviewMode = true;
            email.TemplateId = ApprovedID;
            var ObjectID = string.Empty;
            // The receipt is tied to the signing record. That is this entity's call when it is the
            // signee, otherwise the first signing attendee that has an AttendeeCall. If neither
            // applies, it falls back to the main call id.
            if (Entity.Signee)
            {
                ObjectID = Entity.AttendeeCall.Call.id;
            }
            else
            {
                foreach (var attendee in Attendees)
                {
                    if (attendee.Signee)
                    {
                        if(attendee.AttendeeCall != null)
                        {
                            ObjectID = attendee.AttendeeCall.Call.id;
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(ObjectID))
            {
                ObjectID = Call.id;
            }

            return await email.SaveReceiptEmail(_AccountEmailInfo.Account, _selectedEmailInfo, "call__v", ObjectID);
        }

        /// <summary>
        /// Going through the setter clears the address and selection and raises every dependent
        /// notification.
        /// </summary>
        public void ClearEmailReceiptInfo()
        {
            RequestReceipt = false;
        }

        /// <summary>
        /// Test mode applies only while a receipt is requested, and then either when the user is an
        /// approved email admin or when a test address setting is configured.
        /// </summary>
        public bool IsAdminModeActive
        {
            get
            {
                var setting = TortenexSettings.GetSetting("approved_email_test_address__v", "approved_email_settings__v");
                var isUserApprovedEmailAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();
                return RequestReceipt && (isUserApprovedEmailAdmin || !string.IsNullOrEmpty(setting));
            }
        }

        /// <summary>
        /// Empty unless an address is stored and test mode is active. A configured test address
        /// takes precedence over the admin user's own email. For example, an admin with no setting
        /// sees the catalog text with their own userEmail in place of {0}.
        /// </summary>
        public string AdminEmailmessage
        {
            get
            { 
                string alertMessage = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_TEST_MODE_MSG, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "ALERT: All outbound emails will be sent to {0}, and will not be sent to the Account email addresses.");   
                if (String.IsNullOrEmpty(Call.receipt_email__v))
                {
                    return string.Empty;
                }

                if (!IsAdminModeActive)
                {
                    return String.Empty;
                }

                string alertEmail = String.Empty;
                var setting = TortenexSettings.GetSetting("approved_email_test_address__v", "approved_email_settings__v");
                var isUserApprovedEmailAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();
                if (string.IsNullOrEmpty(setting))
                {
                    if (isUserApprovedEmailAdmin)
                    {
                        alertEmail  = MetadataProvider.GetUserInfo()?.userEmail;
                    }
                }
                else
                {
                    alertEmail = setting;
                }
                
                // Replace, unlike string.Format, leaves any other braces in the catalog text
                // untouched.
                return alertMessage.Replace("{0}", alertEmail);
            }
        }

        /// <summary>
        /// Fixed to false in this class.
        /// </summary>
        public bool IsRemoteMeetingEnabled()
        {
            return false;
        }
        /// <summary>
        /// A call counts as remote when remote_meeting__v is set.
        /// </summary>
        public bool IsRemoteMeetingCall
        {
            get
            {
                return Call != null && !String.IsNullOrEmpty(Call.remote_meeting__v);
            }
        }
        public bool IsRemoteMeetingScheduledWithAttendees
        {
            get
            {
                return _isRemoteMeetingScheduledWithAttendees;
            }
            set
            {
                _isRemoteMeetingScheduledWithAttendees = value;
                RaisePropertyChanged("IsRemoteMeetingScheduledWithAttendees");
            }
        }
        /// <summary>
        /// True only for a remote call where remote meeting invitations are enabled, which is not a
        /// person call and has at least one attending attendee. Any exception during the check
        /// yields false. Every call sets the property, so a notification is always raised.
        /// </summary>
        private void updateIsRemoteMeetingScheduledWithAttendees()
        {
            try
            {
                IsRemoteMeetingScheduledWithAttendees = IsRemoteMeetingCall
                                                            && VMEngageMeetingSchedule.IsSendInvitationsEnabled(ApprovedEmailEntryPoint.RemoteMeeting)
                                                            && !IsPersonCall()
                                                            && Attendees != null && Attendees.Where(x => x.Attending).Count() > 0;
            }
            catch (Exception)
            {
                IsRemoteMeetingScheduledWithAttendees = false;
            }
        }

        /// <summary>
        /// The messages added last time are removed first, so repeated calls never stack duplicates
        /// in RecordErrors. For a person call, that removal is the only effect.
        /// </summary>
        private void updateRemoteRecordError()
        {
            if (!String.IsNullOrEmpty(_prevRemoteNewAccountError))
            {
                RecordErrors.Remove(_prevRemoteNewAccountError);
            }

            if (!String.IsNullOrEmpty(_prevRemoteUserContactError))
            {
                RecordErrors.Remove(_prevRemoteUserContactError);
            }

            _prevRemoteNewAccountError = null;
            _prevRemoteUserContactError = null;
            if (!IsPersonCall())
            {
                if (RemoteSelectedNewAccountAttendees.Count > 0)
                {
                    // For example, two attending new accounts named A and B produce the catalog
                    // text ending in "A, B.".
                    _prevRemoteNewAccountError = string.Format(MessageManager.getMessageCatalogWithDefault(
                        "NEW_ACCOUNT_SCHEDULE_ERROR_ON_UPDATE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                         "The following newly created accounts cannot be added to a remote meetings: {0}"), CallEntityListToString(RemoteSelectedNewAccountAttendees));
                    RecordErrors.Add(_prevRemoteNewAccountError);
                }

                if (RemoteSelectedUserContactAttendees.Count > 0)
                {
                    _prevRemoteUserContactError = string.Format(MessageManager.getMessageCatalogWithDefault("USER_CONTACT_ERROR_ON_UPDATE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                         "The following users/contacts cannot be added to a remote meetings: {0}"), CallEntityListToString(RemoteSelectedUserContactAttendees));
                    RecordErrors.Add(_prevRemoteUserContactError);
                }
            }
        }

        /// <summary>
        /// Attending attendees of User or Contact type. Each read builds a new list, which is empty
        /// when there are no attendees.
        /// </summary>
        public List<VMCallEntity> RemoteSelectedUserContactAttendees
        {
            get
            {
                if (_attendees == null)
                {
                    return new List<VMCallEntity>();
                }

                return _attendees.Where(x => x.Attending &&
                                                (x.EntityType == eCallEntityType.User ||
                                                 x.EntityType == eCallEntityType.Contact)).ToList();
            }
        }

        /// <summary>
        /// Attending account attendees with no PersonId, which this code treats as newly created
        /// accounts.
        /// </summary>
        public List<VMCallEntity> RemoteSelectedNewAccountAttendees
        {
            get
            {
                if (_attendees == null)
                {
                    return new List<VMCallEntity>();
                }

                return _attendees.Where(x => x.Attending && string.IsNullOrEmpty(x.PersonId) && x.IsAccount).ToList();
            }
        }
        /// <summary>
        /// Joins display names with ", " and ends with a period. An empty list gives an empty
        /// string.
        /// </summary>
        public string CallEntityListToString(List<VMCallEntity> list)
        {
            if (list.Count > 0)
            {
                return string.Join(", ", list.Select(x => x.DisplayName).ToList()) + ".";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true only when Status equals "Success", ignoring case. A JSON null result or any
        /// other status is written to the activity log and returns false. Exceptions from
        /// Deserialize propagate to the caller.
        /// </summary>
        private bool processUserMSGraphAuthorizedResponse(string responseString)
        {
            bool responseProcessed = false;

            var deserializedResponse = JsonSerializer.Deserialize<MSUserAuthorizedResponse>(responseString);
            if (deserializedResponse == null)
            {
                ActivityLog.updateActionLog("Call", "call2__v",
                        "Could not deserialize the following response from user-authorized endpoint: " + responseString);
            }
            else
            {
                if (string.Equals(deserializedResponse.Status, "Success", StringComparison.OrdinalIgnoreCase))
                {
                    responseProcessed = true;
                }
                else
                {
                    var failureMessage = deserializedResponse.FailureMessage ?? "";
                    ActivityLog.updateActionLog("Call", "call2__v",
                          "User-authorized responded with an error: " + failureMessage);
                }
            }

            return responseProcessed;
        }

        /// <summary>
        /// Delegates to the two-argument overload with false as the second argument.
        /// </summary>
        public async Task<bool> ScheduleMSTeamsActionAsync(bool isMeetNow)
        {
            return await ScheduleMSTeamsActionAsync(isMeetNow, false);
        }
    }
}
