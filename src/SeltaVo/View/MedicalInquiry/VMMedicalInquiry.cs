/*
 * Drives the medical inquiry editor: it loads one inquiry and, in multi-product mode, the sibling
 * inquiries that share its group identifier, and it keeps their common fields, delivery details
 * and status in step. InitInstance reads the parameters, then PostInitInstance loads the account
 * and builds the address, phone, fax and email picklists. Each delivery method can either pick an
 * existing value or switch into a "New_Check" mode that takes typed text, and PreSave and DoSave
 * copy the chosen value into the model before saving. Validate pre-saves every live inquiry, runs
 * validation rules (through a clone when the record has rules) and merges sibling errors into the
 * main record. SaveAll writes the siblings before the main record and sets their status from the
 * current command. Signing, cloning, call recording and receipt-email commands end in a save,
 * navigation or both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utility;
using SeltaVo.View;
using SeltaVo.ViewModel;
using SeltaVo.Metadata;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.View.Metadata.MedicalInquiry;
using SeltaVo.Utils;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Features;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using Windows.UI.Popups;
using SeltaVo.View.Controls.MedicalInquiry;
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel.Email;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Xml.Linq;
using SQLite;
using System.Threading;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Service.RemoteMeeing;
using Tortenex.CrmDesktop.Common.Interfaces;
using DataModelsShared;
using SeltaVo.ViewModel.MedicalInquiry;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.View.Email;
using CommonServiceLocator;

namespace SeltaVo.View.MedicalInquiry
{
    public class VMMedicalInquiry: VMBase, IEmailReceiptVM
    {
        /// <summary>
        /// Delivery-detail field names that CopyCommonFields adds to CommonFields when the delivery
        /// method control is shared, so siblings take the main record's address parts, contact
        /// values and New_Check flags along with the method.
        /// </summary>
        public static string[] DeliveryDetailFields = new string[] { "address__v", "address_line_1__v", "address_line_2__v", "city__v", "state_province__v", "zip__v", "country__v",
                                                                     "New_Check_mail__v", "New_Check_email__v", "New_Check_phone__v", "New_Check_fax__v", "phone_number__v", "email__v", "fax_number__v"};

        /// <summary>
        /// Message text read once when the type is first used; ResetRequiredFieldsError passes it
        /// when clearing errors on the typed-value fields.
        /// </summary>
        public static string required = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);

        /// <summary>
        /// Placeholder address with an empty id that heads the Addresses list and stands for "no
        /// address". PreSave turns it into null when no new mail address is used, and RevertPreSave
        /// puts it back. MemberwiseClone in DeepCopySibling shares this reference with the copy.
        /// </summary>
        internal MAddress addressNone = new MAddress() { id = String.Empty, name__v = MessageManager.StringNone };

        internal bool DonotCall;
        /// <summary>
        /// Lazily filled cache for DefaultCallObjectTypeId: null means not yet computed, and an
        /// empty string means no default was found.
        /// </summary>
        private string _defaultCallObjectTypeId;

        /// <summary>
        /// Comma-separated, single-quoted address ids of the account's addresses, for example ids
        /// a1 and a2 give 'a1','a2'. It is built by InitAddresses and ResetAddresses and passed to
        /// the phone and fax queries, so those lists must be built after the addresses.
        /// </summary>
        private string _addressIds;

        /// <summary>
        /// Picklist sources for the delivery details; each is rebuilt with a leading "none" entry
        /// whose value is an empty string.
        /// </summary>
        public ObservableCollection<TortenexPicklistEntry> Faxes { get; set; } = new ObservableCollection<TortenexPicklistEntry>();
        public ObservableCollection<TortenexPicklistEntry> Phones { get; set; } = new ObservableCollection<TortenexPicklistEntry>();
        public ObservableCollection<MAddress> Addresses { get; set; } = new ObservableCollection<MAddress>();
        public ObservableCollection<TortenexPicklistEntry> Emails { get; set; } = new ObservableCollection<TortenexPicklistEntry>();

        /// <summary>
        /// Parent call report taken from the "ParentCallReport" init parameter; it stays null when
        /// the inquiry is opened outside a call report, and Sign then uses the local signature
        /// page.
        /// </summary>
        public VMCallReport CallReport { get; private set; }
        /// <summary>
        /// Set on view models built by InitSiblingCynoTec so that their own PostInitInstance does
        /// not load siblings again.
        /// </summary>
        public bool IsSibling { get; set; }

        /// <summary>
        /// Other inquiries of the same group, owned by the main view model. Unsaved siblings are
        /// removed from the list outright; saved ones stay with IsRemoved set so that SaveAll can
        /// delete them.
        /// </summary>
        private IList<VMMedicalInquiry> _siblingMIs = new List<VMMedicalInquiry>();

        /// <summary>
        /// Set in InitInstance when assign_to_user__v is editable; DoSave creates a fulfillment
        /// child only when this is true.
        /// </summary>
        private bool _enableMIFAssignment;
        /// <summary>
        /// True when the inquiry object metadata has a group_identifier__v field.
        /// </summary>
        public bool GroupIdentifierVisible => MetadataProvider.GetObjectField("group_identifier__v", "medical_inquiry__v", true) != null;
        /// <summary>
        /// Section signals; CloneSectionSignals copies these and the Enable_ flags onto new and
        /// loaded siblings. InitAddresses reads Allow_new_mail, so they must be set before
        /// PostInitInstance.
        /// </summary>
        public bool Allow_new_phone { get; set; }
        public bool Allow_new_fax { get; set; }
        public bool Allow_new_mail { get; set; }
        public bool Allow_new_Email { get; set; }

        public bool Enable_Mail { get; set; }
        public bool Enable_Phone { get; set; }
        public bool Enable_Fax { get; set; }
        public bool Enable_Eamil { get; set; }
        /// <summary>
        /// Turns on group handling: sibling loading, group identifier and count in SaveAll, sibling
        /// checks in IsDeleteable, and keeping the group identifier in the clone command.
        /// </summary>
        public bool Multi_Products { get; set; }

        public bool IsMPISectionSignalActive
        {
            get
            {
                return _isMPISectionSignalActive;
            }
            set
            {
                _isMPISectionSignalActive = value;
            }
        }

        bool _isMPISectionSignalActive = false;

        /// <summary>
        /// When true, a delivery method change on this view model's model is pushed to every
        /// sibling model in Model_PropertyChanged.
        /// </summary>
        public bool ShareDeliveryMethod { get; set; }

        public MAccount Account { get; set; }

        /// <summary>
        /// Same tests as CommandSign_CanExecute except that a remotely captured signature does not
        /// disable this flag; it is false in Static state, without a model or without an editable
        /// signature field.
        /// </summary>
        public bool EnableSign
        {
            get
            {
                if (this.VMState == eObjectState.Static || this._medicalInquiry == null)
                {
                    return false;
                }

                VaultObject.Field signatureField = MetadataProvider.GetFieldDefn("medical_inquiry__v", "signature__v", true);
                if (signatureField == null || !signatureField.Editable)
                {
                    return false;
                }

                // The setting blocks signing only once a signature date exists; an unsigned record
                // can still be signed.
                if (TortenexSettings.GetBooleanWithDefault("disable_mi_sign_button__v", "DISABLE_MI_SIGN_BUTTON", MessageCatalogConstants.MSG_CAT_TABLET, false) && HasSignatureDate)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Every check must pass: the record is submitted, sent_email__v is both creatable and
        /// editable, sent_email__v has a "medical_inquiry__v" object type, and the page layout has
        /// an executable sent_email_action__v action.
        /// </summary>
        public bool ShowSendEmail
        {
            get
            {
                if (_medicalInquiry == null)
                {
                    return false;
                }

                if (_medicalInquiry.medical_inquiry_status__v != "submitted__v")
                {
                    return false;
                }

                DescribeObjectResult sentEmailDescribe = MetadataProvider.GetDescribeObjectResult("sent_email__v", null);
                if (sentEmailDescribe == null || !sentEmailDescribe.Creatable || !sentEmailDescribe.Editable)
                {
                    return false;
                }

                if (MetadataProvider.GetObjectTypeByApiName("medical_inquiry__v", "sent_email__v") == null)
                {
                    return false;
                }

                // List.Find returns null when the layout has no such action, which the next check
                // treats as hidden.
                var sendEmailAction = DescrPageControl.DescribeLayoutActions.Find(x => x.Name == "sent_email_action__v");
                if (sendEmailAction == null || !sendEmailAction.Executable)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Hidden in Edit state. Otherwise it needs a submitted record, at least one creatable call
        /// object type, a creatable call object, an editable call2__v field on the inquiry and a
        /// record_call__v layout action; this property does not test whether that action is
        /// executable.
        /// </summary>
        public bool ShowRecordCall
        {
            get
            {
                if (this.VMState == eObjectState.Edit || _medicalInquiry == null)
                {
                    return false;
                }

                if (_medicalInquiry.medical_inquiry_status__v != "submitted__v")
                {
                    return false;
                }

                if (!MetadataProvider.GetObjectTypes("call2__v", ObjectTypeFilter.Creatable).Any())
                {
                    return false;
                }

                DescribeObjectResult callDescribe = MetadataProvider.GetDescribeObjectResult("call2__v", null);
                if (callDescribe == null || !callDescribe.Creatable)
                {
                    return false;
                }

                VaultObject.Field callField = MetadataProvider.GetObjectField("medical_inquiry__v", "call2__v", true);
                if (callField == null || !callField.Editable)
                {
                    return false;
                }

                if (DescrPageControl.DescribeLayoutActions.Find(x => x.Name == "record_call__v") == null)
                {
                    return false;
                }

                return true;
            }
        }

        private RelayCommand _commandsign__v;

        /// <summary>
        /// Created on first access and then reused, so the UI always binds to the same command
        /// instance.
        /// </summary>
        public RelayCommand Commandsign__v
        {
            get
            {
                if (_commandsign__v == null)
                {
                    _commandsign__v = new RelayCommand(Sign, CommandSign_CanExecute);
                }
                return _commandsign__v;
            }
        }

        /// <summary>
        /// An unsigned record with an editable signature field can be signed. A signed record can
        /// be signed again only if its signature was not captured remotely and the disable setting
        /// is off.
        /// </summary>
        public bool CommandSign_CanExecute()
        {
            if (this.VMState == eObjectState.Static || this._medicalInquiry == null)
            {
                return false;
            }

            VaultObject.Field signatureField = MetadataProvider.GetFieldDefn("medical_inquiry__v", "signature__v", true);
            if (signatureField == null || !signatureField.Editable)
            {
                return false;
            }

            if (HasSignatureDate)
            {
                if (MedicalInquiry.signature_captured_remotely__v || 
                    TortenexSettings.GetBooleanWithDefault("disable_mi_sign_button__v", "DISABLE_MI_SIGN_BUTTON", MessageCatalogConstants.MSG_CAT_TABLET, false))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets CommandName to Sign before Validate, so CustomValidations skips the submit-only
        /// checks. Navigation to a signature page happens only when validation passes.
        /// </summary>
        private void Sign()
        {
            CommandName = KnownCommand.Sign;
            if (this.Validate())
            {
                // save multiple MI information before MISignaturePage display 
                if (_siblingMIs.Count > 0)
                {
                    foreach (var sibling in _siblingMIs)
                    {
                        sibling.CopyCommonFields(this);
                    }
                }
                
                // jump from the last MI page in the history when signing
                if (IsInOverlayMode)
                {
                    (NavigationService as OverlayNavigationService).History.Pop();
                }

                // Resolved before the branch because IsRemoteSignatureEnabled needs it; without a
                // call report GetCall returns an empty MCall.
                var call = GetCall(this.CallReport);
                // Remote signing needs a call report and is also decided by the account and the
                // remote meeting state. The remote page is given this view model, the report, the
                // resolved call and that call's remote meeting id.
                if (this.CallReport != null && Utils.SignatureUtils.IsRemoteSignatureEnabled(this.Account, Utils.SignatureUtils.IsRemoteMeetingActive(this.CallReport), call))
                {
                    this.NavigationService.Navigate("MIRemoteSignaturePage",
                        new ViewModel.Call.VMMIRemoteSignaturePage(this, this.CallReport, call,
                                                                ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>(),
                                                                new ViewModel.Call.VMRemoteSignature(new RemoteSignatureController(ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.ICrmDesktopRemoteSignatureService>(), ServiceLocator.Current.GetInstance<IRemoteMeetingServiceAPI>(),
                                                                    call.tortenex_remote_meeting_id__v))));
                }
                else
                {
                    this.NavigationService.Navigate("MISignaturePage", new VMMISignaturePage(this));
                }
                

                // Each call adds another Model_PropertyChanged subscription to the main model (in
                // edit mode) and to every sibling model, so it must pair with the removals in
                // Cleanup.
                AddPropertyChangedEvents();
            }
        }

        /// <summary>
        /// Returns the call report's own call unless a remote meeting has an attendee whose entity
        /// id equals this inquiry's account and that attendee has its own call object; the first
        /// such attendee's call wins. For example, if account A attends with call C2, C2 is
        /// returned for an inquiry on account A.
        /// </summary>
        private MCall GetCall(VMCallReport vmCallReport)
        {
            if (vmCallReport == null)
            {
                return new MCall();
            }

            MCall call = vmCallReport.Call;
            if (vmCallReport.RemoteMeetingVM != null)
            {
                IEnumerable<ICallEntity> attendees = vmCallReport.RemoteMeetingVM.GetAttendeesForRemoteMeeting(true, true);
                foreach (var attendee in attendees)
                {
                    if (attendee.Entity.id == this._medicalInquiry.account__v && attendee.AttendeeCallObject != null)
                    {
                        call = attendee.AttendeeCallObject;
                        break;
                    }
                }
            }
            return call;
        }

        /// <summary>
        /// A new command is created on every read.
        /// </summary>
        public override RelayCommand Commandcancel__v => new RelayCommand(Cancel);

        /// <summary>
        /// ReturnState wins and ends the method. In overlay mode the overlay is closed and the view
        /// model cleaned up only when the close button is shown; in Edit state a sync is triggered
        /// first. Every path except ReturnState finishes with GoBack.
        /// </summary>
        private void Cancel()
        {
            if (ReturnState != null)
            {
                NavigationService.NavigateTo(ReturnState);
                return;
            }
            else if (IsInOverlayMode)
            {
                if (ShowOverlayCloseButton)
                {
                    ServiceLocator.Current.GetInstance<View.Utility.OverlayController>().CloseOverlay();
                    this.Cleanup();
                }
            }
            else if (this.VMState == eObjectState.Edit)
            {
                //Special case bug
                //Addition of MI in Call Report and then cancel. 
                //As we are updating the Call object as well as MI real time when we cancel call sync is getting triggered.
                RealTimeSyncUtils.TriggerAutoSend();
            }
            
           NavigationService.GoBack();
        }

        private RelayCommand _ShowManageEmailPopupCommand;
        /// <summary>
        /// Does nothing without an account; the Closed handler refreshes the account data once the
        /// popup is dismissed.
        /// </summary>
        private void ShowManageEmailPopup()
        {
            if (Account == null)
            {
                return;
            }

            Microsoft.UI.Xaml.Controls.Primitives.Popup popup = ApprovedEmailUtils.ManageEmailAddressesPopup(Account);
            popup.Closed += ManageEmailPopup_Closed;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Reloads the account by id, because the popup can change its email addresses, then
        /// detaches itself so the handler fires once per popup.
        /// </summary>
        private void ManageEmailPopup_Closed(object sender, object e)
        {
            MAccount newAccount = DataServiceUtils.GetObjectFromId("account__v", Account.id) as MAccount;
            Account = newAccount; // set the account again
            var popup = sender as Microsoft.UI.Xaml.Controls.Primitives.Popup; // remove events
            if (popup != null)
            {
                popup.Closed -= ManageEmailPopup_Closed;
            }

            // Rebuilt so that ShowEmailFlyout sees the updated address list.
            _AccountEmailInfo = new AccountEmailInfo(Account); // refetch the email info so the email list is updated.

            // Reopens the flyout on the last anchor element only if one was shown before.
            if (_receiptSelection != null)
            {
                ShowEmailFlyout(_receiptSelection); // refresh the list of emails
            }
        }

        private RelayCommand _commandsave__v;

        public RelayCommand Commandsave__v
        {
            get
            {
                if (_commandsave__v == null)
                {
                    // Save is invoked with its defaults, so validation and auto send both run.
                    _commandsave__v = new RelayCommand(() => { Save(); });
                }
                return _commandsave__v;
            }
        }

        private RelayCommand _commandsubmit__v;

        public RelayCommand Commandsubmit__v
        {
            get
            {
                if (_commandsubmit__v == null)
                {
                    _commandsubmit__v = new RelayCommand(SubmitAction);
                }
                return _commandsubmit__v;
            }
        }

        private RelayCommand<Microsoft.UI.Xaml.FrameworkElement> _showEmailFlyout;

        public RelayCommand<Microsoft.UI.Xaml.FrameworkElement> ShowMenuFlyoutCommand
        {
            get
            {
                if (_showEmailFlyout == null)
                {
                    _showEmailFlyout = new RelayCommand<Microsoft.UI.Xaml.FrameworkElement>(ShowEmailFlyout);
                }
                return _showEmailFlyout;
            }
        }

        /// <summary>
        /// The anchor is stored before the null check, so calling with null also forgets the
        /// previous anchor. The flyout is not shown when receipts are unsupported, there is no
        /// account email info, or no address other than the "none" text exists.
        /// </summary>
        private void ShowEmailFlyout(Microsoft.UI.Xaml.FrameworkElement elem)
        {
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

            // Counts only real addresses; a null Emails list counts as zero.
            if ((AccountEmailInfo.Emails?.Count(x => x.Email != ApprovedEmailUtils.NoneText) ?? 0) == 0)
            {
                return;
            }
            
            var flyout = new TortenexMenuFlyout();
            flyout.Items.Clear();
            
            // One menu item per real address, bound to EmailSelectedCommand with the EmailInfo as
            // its parameter; the flyout opens above the anchor.
            foreach (var email in AccountEmailInfo.Emails)
            {
                if (email?.Email == ApprovedEmailUtils.NoneText)
                {
                    continue;
                }

                var item = new MenuFlyoutItem();
                item.Text = email?.Email;
                item.Command = EmailSelectedCommand;
                item.CommandParameter = email;
                flyout.Items.Add(item);
            }

            flyout.PlacementTarget = elem;
            flyout.Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top;
            flyout.Closed += flyout_Closed;
            flyout.IsOpen = true;
        }

        /// <summary>
        /// Detaches itself, and if the user closed the flyout without picking an address, unchecks
        /// RequestReceipt, whose setter also drops the selected EmailInfo.
        /// </summary>
        private void flyout_Closed(object sender, object e)
        {
            var flyout = sender as TortenexMenuFlyout;
            if (flyout != null)
            {
                flyout.Closed -= flyout_Closed;
            }
            if (string.IsNullOrEmpty(MedicalInquiry.receipt_email__v))
            {
                this.RequestReceipt = false;
            }
        }

        /// <summary>
        /// The "manage email addresses" entry opens the popup instead of being selected. Any other
        /// entry becomes the receipt address and turns RequestReceipt on; both display properties
        /// are refreshed either way.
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
                this.MedicalInquiry.receipt_email__v = emailInfo?.Email;
                this.RequestReceipt = true;
            } 
            
            RaisePropertyChanged("SelectedRecieptAddress");
            RaisePropertyChanged("AdminEmailmessage");
        }

        /// <summary>
        /// Does nothing unless Model is an inquiry. With the required call channel picker on and
        /// the channel formula off, it does not navigate here: it attaches a channel flyout to the
        /// button, and navigation happens when an option is picked. Otherwise it navigates at once.
        /// </summary>
        private void RecordCall(Microsoft.UI.Xaml.Controls.Button button)
        {
            var mediacalInquiry = Model as MMedicalInquiry;
            if (mediacalInquiry == null)
            {
                return;
            }

            if (CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled)
            {
                if (button == null)
                {
                    return;
                }

                // The button Tag may carry a FlyoutPlacementMode; any other Tag falls back to
                // BottomEdgeAlignedLeft.
                var tag = button.Tag as FlyoutPlacementMode?;
                var flyoutPlacementMode = tag ?? FlyoutPlacementMode.BottomEdgeAlignedLeft;
                var flyout = new Flyout()
                {
                    FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                    Placement = flyoutPlacementMode,
                    ShouldConstrainToRootBounds = false,
                    AreOpenCloseAnimationsEnabled = false
                };
                var callChannelOptionsCtrl = new CallChannelOptionsCtrl();
                // The selection handler is attached only when the channel item is first created,
                // so it keeps using the inquiry captured on that first call.
                if (_callChannelVM == null)
                {
                    _callChannelVM = new ViewModel.Call.CallChannelActionItem();
                    _callChannelVM.CallChannelOptionSelected += (object sender, object e) =>
                    {
                        Dictionary<string, object> param = new Dictionary<string, object>()
                        {
                            { "medical_inquiry__v", mediacalInquiry.id }
                        };
                        if (!string.IsNullOrEmpty(mediacalInquiry.account__v))
                        {
                            param.Add("account__v", mediacalInquiry.account__v);
                        }

                        // The picked channel value is added to the new call's parameters and then
                        // reset to null so the next opening starts with no selection.
                        if (_callChannelVM.SelectedOption != null)
                        {
                            param.Add("call_channel__v", _callChannelVM.SelectedOption.Value);
                            _callChannelVM.SelectedOption = null;
                        }

                        // Opens a new call in Create state with the default call object type for
                        // the account's type, prefilled with this inquiry and its account.
                        var callVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().
                            CreateInstance(null, "call2__v", DefaultCallObjectTypeId, eObjectState.Create, param);
                        NavigationService.Navigate("call2__v", callVM);
                    };
                }
                callChannelOptionsCtrl.DataContext = CallChannelVM;
                flyout.Content = callChannelOptionsCtrl;
                button.Flyout = flyout;
            }
            else
            {
                // Same parameters as the flyout path, without a channel.
                var param = new Dictionary<string, object>
                {
                    { "medical_inquiry__v", mediacalInquiry.id },
                };
            
                if (!string.IsNullOrEmpty(mediacalInquiry.account__v))
                {
                    param.Add("account__v", mediacalInquiry.account__v);
                }

                var callVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().
                    CreateInstance(null, "call2__v", DefaultCallObjectTypeId, eObjectState.Create, param);
                NavigationService.Navigate("call2__v", callVM);
            }
        }

        /// <summary>
        /// Reads the flag named "New_Check_" plus the method name, for example
        /// DeliveryMethod.fax__v reads New_Check_fax__v; a null value counts as false.
        /// </summary>
        internal bool IsNew(DeliveryMethod method)
        {
            object value = GetValue("New_Check_" + method.ToString());
            return value != null && (bool)value;
        }

        /// <summary>
        /// In multi-product mode the whole group must be deletable, including siblings marked as
        /// removed, because Delete removes every sibling model.
        /// </summary>
        public override bool IsDeleteable()
        {
            if (!base.IsDeleteable())
            {
                return false;
            }

            if (Multi_Products)
            {
                foreach (VMMedicalInquiry vm in _siblingMIs)
                {
                    if (!vm.IsDeleteable())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public RelayCommand Commandsend_email__v => new RelayCommand(() =>
        {
            // Only the id is set on this account object; MedicalInquirySendEmail receives it with
            // the inquiry.
            var account = new MAccount();
            account.id = this.MedicalInquiry.account__v;

            new MedicalInquirySendEmail(new List<MAccount> { account }, this.MedicalInquiry)
                .ToApprovedEmailPage();
        });

        public RelayCommand AddMICommand { get; set; }

        private bool _new_Check_mail__v;
        /// <summary>
        /// Checking new-mail mode sets the address to the placeholder and clears the picklist
        /// error. Unchecking clears the flat address values and their required flags through
        /// ResetAddressFields and leaves address__v as it is. The three notifications let the UI
        /// swap the picklist and the entry fields.
        /// </summary>
        public bool New_Check_mail__v
        {
            get { return _new_Check_mail__v; }
            set
            {
                if (_new_Check_mail__v != value)
                {
                    _new_Check_mail__v = value;

                    if (_new_Check_mail__v)
                    {
                        this.MedicalInquiry.address__v = addressNone;
                        string fieldName = DescribeDeliveryDetail.GetPicklistFieldName(DeliveryMethod.mail__v); 
                        ClearFieldError(fieldName);
                    }
                    else
                    {
                        ResetAddressFields();
                    }

                    RaisePropertyChanged("Enable_Picklist_mail__v");
                    RaisePropertyChanged("New_Check_mail__v");
                    RaisePropertyChanged("Enable_New_mail__v");
                }
            }
        }

        /// <summary>
        /// The picklist is usable when OptionalPicklistEnabled allows it and the typed-entry mode
        /// is off.
        /// </summary>
        public bool Enable_Picklist_mail__v { get { return OptionalPicklistEnabled(DeliveryMethod.mail__v) && !_new_Check_mail__v; } }

        /// <summary>
        /// Typed entry is usable only on an unsigned record with new-entry mode on.
        /// </summary>
        public bool Enable_New_mail__v { get { return !HasSignatureDate && _new_Check_mail__v; } }

        public MAddress New_mail__v { get; set; }

        private bool _new_Check_phone__v;
        /// <summary>
        /// Both branches set the stored number to the "none" text; PreSave later replaces it with
        /// New_phone__v while the mode is on. Unchecking also empties the typed value and clears
        /// the error on the typed-value field, and checking clears the picklist error instead.
        /// </summary>
        public bool New_Check_phone__v
        {
            get { return _new_Check_phone__v; }
            set
            {
                if (_new_Check_phone__v != value)
                {
                    _new_Check_phone__v = value;

                    if (value == true)
                    {
                        this.MedicalInquiry.phone_number__v = MessageManager.StringNone;
                        string fieldName = DescribeDeliveryDetail.GetPicklistFieldName(DeliveryMethod.phone__v);
                        ClearFieldError(fieldName);
                    }
                    else
                    {
                        this.New_phone__v = string.Empty;
                        this.MedicalInquiry.phone_number__v = MessageManager.StringNone;
                        string fieldName = DescribeDeliveryDetail.GetNewTextFieldName(DeliveryMethod.phone__v);
                        ClearFieldError(fieldName);
                    }

                    RaisePropertyChanged("Enable_Picklist_phone__v");
                    RaisePropertyChanged("New_Check_phone__v");
                    RaisePropertyChanged("Enable_New_phone__v");
                }
            }
        }

        public bool Enable_Picklist_phone__v { get { return OptionalPicklistEnabled(DeliveryMethod.phone__v) && !_new_Check_phone__v; } }

        public bool Enable_New_phone__v { get { return !HasSignatureDate && _new_Check_phone__v; } }

        private string _new_phone__v;
        public string New_phone__v
        {
            get { return _new_phone__v; }
            set
            {
                _new_phone__v = value;
                RaisePropertyChanged("New_phone__v");
            }
        }

        private bool _new_Check_fax__v;
        /// <summary>
        /// Same pattern as New_Check_phone__v, applied to the fax number and its fields.
        /// </summary>
        public bool New_Check_fax__v
        {
            get { return _new_Check_fax__v; }
            set
            {
                if (_new_Check_fax__v != value)
                {
                    _new_Check_fax__v = value;

                    if (value == true)
                    {
                        this.MedicalInquiry.fax_number__v = MessageManager.StringNone;
                        string fieldChbxName = DescribeDeliveryDetail.GetPicklistFieldName(DeliveryMethod.fax__v);
                        ClearFieldError(fieldChbxName);
                    }
                    else
                    {
                        this.New_fax__v = string.Empty;
                        this.MedicalInquiry.fax_number__v = MessageManager.StringNone;
                        string fieldTxtFaxName = DescribeDeliveryDetail.GetNewTextFieldName(DeliveryMethod.fax__v);
                        ClearFieldError(fieldTxtFaxName);
                    }

                    RaisePropertyChanged("Enable_Picklist_fax__v");
                    RaisePropertyChanged("New_Check_fax__v");
                    RaisePropertyChanged("Enable_New_fax__v");
                }
            }
        }

        public bool Enable_Picklist_fax__v { get { return OptionalPicklistEnabled(DeliveryMethod.fax__v) && !_new_Check_fax__v; } }

        public bool Enable_New_fax__v { get { return !HasSignatureDate && _new_Check_fax__v; } }

        private string _new_fax__v;
        public string New_fax__v
        {
            get { return _new_fax__v; }
            set
            {
                _new_fax__v = value;
                RaisePropertyChanged("New_fax__v");
            }
        }

        private bool _new_Check_email__v;
        /// <summary>
        /// Same pattern as New_Check_phone__v, applied to the email address and its fields.
        /// </summary>
        public bool New_Check_email__v
        {
            get { return _new_Check_email__v; }
            set
            {
                if (_new_Check_email__v != value)
                {
                    _new_Check_email__v = value;

                    if (value == true)
                    {
                        this.MedicalInquiry.email__v = MessageManager.StringNone;
                        string fieldChbxName = DescribeDeliveryDetail.GetPicklistFieldName(DeliveryMethod.email__v);
                        ClearFieldError(fieldChbxName);
                    }
                    else
                    {
                        this.New_email__v = string.Empty;
                        this.MedicalInquiry.email__v = MessageManager.StringNone;
                        string fieldTxtEmailName = DescribeDeliveryDetail.GetNewTextFieldName(DeliveryMethod.email__v);
                        ClearFieldError(fieldTxtEmailName);
                    }

                    RaisePropertyChanged("Enable_Picklist_email__v");
                    RaisePropertyChanged("New_Check_email__v");
                    RaisePropertyChanged("Enable_New_email__v");
                }
            }
        }

        public bool Enable_Picklist_email__v { get { return OptionalPicklistEnabled(DeliveryMethod.email__v) && !_new_Check_email__v; } }

        public bool Enable_New_email__v { get { return !HasSignatureDate && _new_Check_email__v; } }

        private string _new_email__v;
        public string New_email__v
        {
            get { return _new_email__v; }
            set
            {
                _new_email__v = value;
                RaisePropertyChanged("New_email__v");
            }
        }

        /// <summary>
        /// False when no model is loaded; otherwise true once signature_date__v has a value.
        /// </summary>
        public bool HasSignatureDate
        {
            get
            {
                if (_medicalInquiry == null)
                {
                    return false;
                }
                return _medicalInquiry.signature_date__v.HasValue;
            }
        }

        /// <summary>
        /// Checks whether the picklist of the given delivery method can be edited
        /// </summary>
        /// <param name="method">method to check</param>
        /// <returns>false only when the method is the current delivery method and the record is signed</returns>
        private bool OptionalPicklistEnabled(DeliveryMethod method)
        {
            // urgent_mail__v counts as mail__v here, so for example a signed record whose method
            // is urgent_mail__v locks the mail picklist while phone, fax and email stay editable.
            string currentDeliveryMethod = this._medicalInquiry.delivery_method__v;
            if (currentDeliveryMethod.Equals("urgent_mail__v")) currentDeliveryMethod = "mail__v";

            if (currentDeliveryMethod.Equals(method.ToString()))
            {
                return !HasSignatureDate;
            }
            return true;
        }

        private MMedicalInquiry _medicalInquiry;
        /// <summary>
        /// Typed view of Model, assigned in PostInitInstance and replaced in DeepCopySibling.
        /// </summary>
        public MMedicalInquiry MedicalInquiry
        {
            get { return _medicalInquiry; }
            set { _medicalInquiry = value; }
        }

        public IList<VMMedicalInquiry> SilbingMIs
        {
            get { return _siblingMIs; }
            set { _siblingMIs = value; }
        }
        
        /// <summary>
        /// Counts non-removed siblings plus the main record unless it is removed; for example three
        /// siblings with one removed, and the main record kept, gives 2 + 1 = 3.
        /// </summary>
        public int TotalMIs
        {
            get { return _siblingMIs.Count(x => !x.IsRemoved) + (IsRemoved ? 0 : 1); } // add the count of the main MI.
        }

        /// <summary>
        /// Set by RemoveSibling on saved siblings; SaveAll deletes flagged siblings and Validate
        /// skips them.
        /// </summary>
        public bool IsRemoved { get; set; }

        /// <summary>
        /// The toggles are turned off first because their setters write the model fields; the
        /// explicit "none" values that follow then win. Finally, the typed and picklist fields of
        /// every delivery method lose their required flag.
        /// </summary>
        public void ResetDetails()
        {
            //reset new_check logic.
            this.New_Check_email__v = false;
            this.New_Check_fax__v = false;
            this.New_Check_phone__v = false;
            this.New_Check_mail__v = false;

            this.MedicalInquiry.phone_number__v = MessageManager.StringNone;
            this.MedicalInquiry.email__v = MessageManager.StringNone;
            this.MedicalInquiry.fax_number__v = MessageManager.StringNone;
            this.MedicalInquiry.address__v = addressNone;

            foreach (DeliveryMethod method in DescribeDeliveryDetail.orderedMethods)
            {
                string txtField = DescribeDeliveryDetail.GetNewTextFieldName(method);
                string chbxField = DescribeDeliveryDetail.GetPicklistFieldName(method);

                if (this.VMFields.ContainsKey(txtField))
                {
                    this.VMFields[txtField].IsRequired = false;
                }
                if (this.VMFields.ContainsKey(chbxField))
                {
                    this.VMFields[chbxField].IsRequired = false;
                }
            }
        }

        /// <summary>
        /// For every delivery method, removes errors from the typed-value field (passing the
        /// required message) and from the picklist field, then resets the address fields.
        /// </summary>
        public void ResetRequiredFieldsError()
        {
            foreach (DeliveryMethod method in DescribeDeliveryDetail.orderedMethods)
            {                
                string txtFieldName = DescribeDeliveryDetail.GetNewTextFieldName(method);
                string chbxFieldName = DescribeDeliveryDetail.GetPicklistFieldName(method);

                this.ClearFieldError(txtFieldName, required);                
                this.ClearFieldError(chbxFieldName);                
            }
            ResetRequiredAddressFields();
        }

        /// <summary>
        /// Uses the layout's address section fields when any exist, otherwise the fixed address
        /// field list; a field missing from VMFields still has its error cleared.
        /// </summary>
        internal void ResetRequiredAddressFields()
        {
            if (this.AddressSectionFields != null && this.AddressSectionFields.Count > 0)
            {
                foreach (VMField vmField in this.AddressSectionFields)
                {
                    if (this.VMFields.ContainsKey(vmField.DescribeControl.DefnField.Name))
                    {
                        this.VMFields[vmField.DescribeControl.DefnField.Name].IsRequired = false;
                    }
                    this.ClearFieldError(vmField.DescribeControl.DefnField.Name);
                }
            }
            else
            {
                foreach (string fieldName in DescribeDeliveryDetail.addrFields)
                {
                    if (this.VMFields.ContainsKey(fieldName))
                    {
                        this.VMFields[fieldName].IsRequired = false;
                    }
                    this.ClearFieldError(fieldName);
                }
            }
        }

        /// <summary>
        /// Copies the given view model (which need not be this one) as a new sibling of this view
        /// model and subscribes to its model changes, so account and delivery method changes on it
        /// reach Model_PropertyChanged.
        /// </summary>
        internal VMMedicalInquiry CloneMedicalInquiry(VMMedicalInquiry vm)
        {
            VMMedicalInquiry cloneMedicalInquiry = vm.DeepCopySibling();

           
            cloneMedicalInquiry.Model.PropertyChanged += Model_PropertyChanged;
          
            _siblingMIs.Add(cloneMedicalInquiry);

            return cloneMedicalInquiry;
        }

        
        
        /// <summary>
        /// MemberwiseClone shares every reference field with the source, so this method replaces
        /// the ones that must differ: the picklist dictionary (new lists holding the same entries),
        /// the model, the four picklist collections, the sibling list, VMFields and the address
        /// section set. Fields not replaced here, such as Account, CallReport and CommonFields,
        /// stay shared with the source.
        /// </summary>
        public VMMedicalInquiry DeepCopySibling()
        {
            VMMedicalInquiry vm = this.MemberwiseClone() as VMMedicalInquiry;

            vm.PickListDictionary = new Dictionary<string, ObservableCollection<TortenexPicklistEntry>>();
            foreach (KeyValuePair<string, ObservableCollection<TortenexPicklistEntry>> kvp in this.PickListDictionary)
            {
                ObservableCollection<TortenexPicklistEntry> deepCopyEntryList = new ObservableCollection<TortenexPicklistEntry>();
                vm.PickListDictionary.Add(kvp.Key, deepCopyEntryList);

                foreach (TortenexPicklistEntry entry in kvp.Value)
                {
                    deepCopyEntryList.Add(entry);
                }
            }

            
            
            SObject model = new MMedicalInquiry();
            // The copy gets a new id so that saving it creates a separate record instead of
            // overwriting the source.
            this.MedicalInquiry.DeepCopy(ref model);
            model.SetNewId();
            vm.Model = model;
            vm.MedicalInquiry = model as MMedicalInquiry;
          
            vm.Addresses = new ObservableCollection<MAddress>(this.Addresses);

            vm.Faxes = new ObservableCollection<TortenexPicklistEntry>(this.Faxes);

            vm.Emails = new ObservableCollection<TortenexPicklistEntry>(this.Emails);

            vm.Phones = new ObservableCollection<TortenexPicklistEntry>(this.Phones);

            
            // Create state makes the copy save as a new record.
            vm.VMState = eObjectState.Create;
            vm.SilbingMIs = new ObservableCollection<VMMedicalInquiry>();
            vm.VMFields = new Dictionary<string, VMField>();
            if (this.AddressSectionFields != null)
            {
                vm.AddressSectionFields = new HashSet<VMField>(this.AddressSectionFields);
            }
            vm.CloneFieldsError(FieldErrors);
            return vm;
        }

        /// <summary>
        /// Starts with empty field and record errors and copies only the errors whose field key
        /// exists in this view model's VMFields, each into a new collection.
        /// </summary>
        internal void CloneFieldsError(Dictionary<string, ObservableCollection<string>> fieldsError)
        {
            this.FieldErrors = new Dictionary<string, ObservableCollection<string>>();
            this.RecordErrors = new ObservableCollection<string>();
            foreach (KeyValuePair<string, ObservableCollection<string>> fieldError in fieldsError)
            {
                if (this.VMFields.ContainsKey(fieldError.Key))
                {
                    this.FieldErrors[fieldError.Key] = new ObservableCollection<string>(fieldError.Value);
                }
            }
        }

        

        /// <summary>
        /// Builds a new record of the same object type with this record's account and call. Section
        /// signals are copied before PostInitInstance because address initialisation reads
        /// Allow_new_mail.
        /// </summary>
        internal VMMedicalInquiry AddNewMedicalInquiry()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("account__v", this.MedicalInquiry.account__v);
            param.Add("call2__v", this.MedicalInquiry.call2__v);
            VMMedicalInquiry newVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "medical_inquiry__v", this.MedicalInquiry.object_type__v, eObjectState.Create, param) as VMMedicalInquiry;
            newVM.CloneSectionSignals(this);
            newVM.PostInitInstance();

            // Common fields are copied except name, mobile id and id, so the new sibling keeps its
            // own identity.
            if (this.CommonFields != null)
            {
                foreach (string field in this.CommonFields)
                {
                    if (!field.Equals("name__v") && !field.Equals("mobile_id__v") && !field.Equals("id"))
                    {
                        newVM.SetValue(field, this.GetValue(field));
                    }
                }
            }
            if (this.AddressSectionFields != null)
            {
                newVM.AddressSectionFields = new HashSet<VMField>(this.AddressSectionFields);
            }
            _siblingMIs.Add(newVM);
            return newVM;
        }

        /// <summary>
        /// Copies the four Allow_new and four Enable flags from the other view model.
        /// </summary>
        internal void CloneSectionSignals(VMMedicalInquiry other)
        {
            this.Allow_new_Email = other.Allow_new_Email;
            this.Allow_new_fax = other.Allow_new_fax;
            this.Allow_new_mail = other.Allow_new_mail;
            this.Allow_new_phone = other.Allow_new_phone;
            this.Enable_Eamil = other.Enable_Eamil;
            this.Enable_Phone = other.Enable_Phone;
            this.Enable_Fax = other.Enable_Fax;
            this.Enable_Mail = other.Enable_Mail;
        }

        /// <summary>
        /// An unknown id is ignored. A sibling never saved is dropped from the list; a saved one is
        /// only flagged, so SaveAll deletes it from the store.
        /// </summary>
        internal void RemoveSibling(String siblingId)
        {
            VMMedicalInquiry vm = this.SilbingMIs.FirstOrDefault(x => x.Model.id == siblingId);
            if (vm != null)
            {
                if (vm.Model.IsNew_vod)
                {
                    _siblingMIs.Remove(vm);
                }
                else
                {
                    vm.IsRemoved = true;
                }
            }
        }

        /// <summary>
        /// Submitted records and a non-editable inquiry object hide the attachment action;
        /// otherwise the base rules decide.
        /// </summary>
        public override bool ShowAddAttachment()
        {
            if (this.MedicalInquiry.medical_inquiry_status__v == "submitted__v")
            {
                return false;
            }

            DescribeObjectResult describeResult = MetadataProvider.GetDescribeObjectResult("medical_inquiry__v", null);
            if (describeResult == null || !describeResult.Editable)
            {
                return false;
            }

            return base.ShowAddAttachment();
        }

        /// <summary>
        /// Validates even when called directly by other views. After a successful SaveAll in
        /// overlay mode with a close button, Submit goes back before closing the overlay, while any
        /// other command keeps the record in Edit state and closes the overlay. In overlay mode
        /// without a close button it goes back.
        /// </summary>
        public override void Save(bool validate = true, bool allowAutoSend = true)
        {
            // calling Validate here as other views are calling Save rather than Validate
            if (this.Validate())
            {
                if (SaveAll() && IsInOverlayMode)
                {
                    if (ShowOverlayCloseButton)
                    {
                        if (this.CommandName != KnownCommand.Submit)
                        {
                            this.VMState = eObjectState.Edit;
                        }
                        else
                        {
                            // Go back to records in a group if Submit is clicked
                            this.NavigationService.GoBack();
                        }
                        this.CloseOverlay.Execute(null);
                    }
                    else
                    {
                        this.NavigationService.GoBack();
                    }
                }
            }
        }

        /// <summary>
        /// Forces the Save command so the submit-only checks do not run, then saves with no auto
        /// send and no navigation.
        /// </summary>
        public override bool SaveWithoutNavigation()
        {
            this.CommandName = KnownCommand.Save;
            if (this.Validate())
            {
                return SaveAll(true, false);
            }
            return false;
        }

        // method has to return intent to save completion, not validation success
        internal bool SaveAll(bool allowAutoSend = true, bool allowNavigation = true)
        {
            // if multi-products
            if (this.Multi_Products)
            {
                // The group gets one fresh mobile id the first time it is saved, and every sibling
                // then takes that same identifier.
                if (String.IsNullOrEmpty(_medicalInquiry.group_identifier__v))
                {
                    _medicalInquiry.group_identifier__v = SObject.GetNewMobileID();
                }

                // Group count counts the main record plus live siblings: for example four siblings
                // with one removed give 4 + 1 - 1 = 4.
                int removedMICount = 0;
                foreach (VMMedicalInquiry vm in _siblingMIs)
                {
                    if (vm.IsRemoved)
                    {
                        removedMICount = removedMICount + 1;
                    }
                }

                _medicalInquiry.group_count__v = _siblingMIs.Count + 1 - removedMICount; 

                if (_siblingMIs.Count > 0)
                {
                    foreach (VMMedicalInquiry vm in _siblingMIs)
                    {
                        if (vm.IsRemoved)
                        {
                            // Removed siblings are deleted, except during clone validation, and
                            // are never saved.
                            if (!InCloneValidation)
                            {
                                vm.Delete(false); // delete the record if the MI is removed.
                            }
                            continue;
                        }

                        // Each live sibling takes the main record's common fields, group
                        // identifier and count, and the same status the main record gets below,
                        // before it is saved.
                        vm.CopyCommonFields(this);
                        vm.MedicalInquiry.group_identifier__v = _medicalInquiry.group_identifier__v;
                        vm.MedicalInquiry.group_count__v = _siblingMIs.Count + 1 - removedMICount;

                        if (this.CommandName == KnownCommand.Submit)
                        {
                            vm.MedicalInquiry.medical_inquiry_status__v = "submitted__v";
                        }
                        else
                        {
                            vm.MedicalInquiry.medical_inquiry_status__v = "saved__v";
                        }
                        // Siblings are saved before the main record, without auto send; the
                        // transaction log is written only for a sibling that saved and not during
                        // clone validation.
                        if (vm.DoSave(false))
                        {
                            if (!InCloneValidation)
                            {
                                VTransUtil.WriteMIToVTrans(vm.MedicalInquiry.id, this.CommandName == KnownCommand.Submit);
                            }
                        }
                    }
                }
            }
            
            // loading the changed value for the main medical inquiry
            if (this.CommandName == KnownCommand.Submit)
            {
                _medicalInquiry.medical_inquiry_status__v = "submitted__v";
            }
            else
            {
                _medicalInquiry.medical_inquiry_status__v = "saved__v";
            }

            if (this.DoSave(false))
            {
                // Clone validation stops here, before the transaction log, navigation and auto
                // send.
                if (InCloneValidation) return true; //cloned validation

                VTransUtil.WriteMIToVTrans(_medicalInquiry.id, this.CommandName == KnownCommand.Submit);
                // ReturnState takes precedence; otherwise the view goes back only outside overlay
                // mode and when no close button is shown.
                if (allowNavigation)
                {
                    if (ReturnState != null)
                    {
                        NavigationService.NavigateTo(ReturnState);
                    }
                    else if (!IsInOverlayMode && !ShowOverlayCloseButton)
                    {
                        NavigationService.GoBack();
                    }
                }

                if (allowAutoSend)
                {
                    // The task is not awaited, so SaveAll returns before the receipt email
                    // completes. Auto send is skipped when the inquiry references an unsynced call
                    // or a new account.
                    AutoSendSubmit(!ReferencesNewObject());
                }
                
                return true;
            }
            // Returns false when the main record fails to save, even if siblings were saved.
            return false;
        }

        /// <summary>
        /// The receipt email is handled first, and only for submitted records; the auto send
        /// follows only when requested.
        /// </summary>
        private async Task AutoSendSubmit(bool doAutoSend)
        {
            if (_medicalInquiry.IsSubmitted())
            {
                await SaveReceiptEmail();
            }
            if (doAutoSend)
            {
                AutoSendSave();
            }
        }

        /// <summary>
        /// Attached to the main model and to sibling models, and the sender is not inspected. An
        /// account change therefore always rebuilds this view model's lists from the main record's
        /// account, which also clears the selected delivery values; a delivery method change copies
        /// the main record's method to every sibling when ShareDeliveryMethod is set.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "account__v":
                    ResetAddresses();
                    ResetFax();
                    ResetPhone();
                    ResetEmail();
                    // The account is reloaded and pushed to the siblings only when it is one of
                    // the fields the group shares.
                    if (CommonFields != null && CommonFields.Contains("account__v"))
                    {
                        UpdateAccountRelatedData();
                    }
                    break;
                case "delivery_method__v":
                    if (ShareDeliveryMethod)
                    {
                        var mainMedicalInquiry = this.Model as MMedicalInquiry;
                        if (mainMedicalInquiry != null)
                        {
                            foreach (VMMedicalInquiry vm in _siblingMIs)
                            {
                                var siblingMedicalInquiry = vm.Model as MMedicalInquiry;
                                if (siblingMedicalInquiry != null)
                                {
                                    siblingMedicalInquiry.delivery_method__v = mainMedicalInquiry.delivery_method__v;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        // Changing the property changed event handlers in Cleanup for multichannel and in the constructor. At other places we are calling Cleanup, so it was causing the issue with duplicate event handlers
        //So had to move the event handler binding addition and removal to constructor and cleanup also -- it will be consistent behaviour.

        public override void Cleanup()
        {
            // Removal uses the same edit-mode condition as the subscription, so the add and remove
            // counts on the main model stay balanced.
            if (this.Model != null && IsEditMode())
            {
                this.Model.PropertyChanged -= Model_PropertyChanged;
            }

            if (_siblingMIs != null && _siblingMIs.Count > 0)
            {
                foreach (var vm in _siblingMIs)
                {
                    if (vm != null && vm.Model != null)
                    {
                        vm.Model.PropertyChanged -= Model_PropertyChanged;
                    }
                }
            }

            // Handlers are removed before base cleanup runs.
            base.Cleanup();

        }

        public void AddPropertyChangedEvents()
        {
            if (this.Model != null && IsEditMode())
            {
                this.Model.PropertyChanged += Model_PropertyChanged; ;
            }

            if (_siblingMIs != null && _siblingMIs.Count > 0)
            {
                foreach (var vm in _siblingMIs)
                {
                    if (vm != null && vm.Model != null)
                    {
                        vm.Model.PropertyChanged += Model_PropertyChanged;
                    }
                }
            }

        }

        /// <summary>
        /// Delivery detail field names are mapped through DescribeDeliveryDetail instead of being
        /// used directly.
        /// </summary>
        public override string GetModelFieldName(VMField field)
        {
            return DescribeDeliveryDetail.GetModelFieldName(field.DescribeControl.DefnField.Name);
        }

        /// <summary>
        /// Deep-clones the view model graph, marks the clone and its siblings as clone-validation
        /// copies so SaveAll performs no deletes, no transaction log writes, no navigation and no
        /// auto send, then saves the clone and runs the rules on it and on its live siblings. Only
        /// the main clone's result is returned.
        /// </summary>
        protected override bool ValidateByClone(bool usePageLayout = false)
        {
            var lookup = new CloneReferenceLookup();
            var clonedVm = DeepCloneHelper.DeepClone(this, lookup, ObjectsToSkipForClone(), CloneFieldsToKeep, CloneIgnoreFields, "");
            clonedVm.InCloneValidation = true;
            foreach (VMMedicalInquiry siblingVM in clonedVm._siblingMIs)
            {
                siblingVM.InCloneValidation = true;
            }
            clonedVm.PreSaveCloneValidation();
            clonedVm.SaveAll();
            bool bSuccess = clonedVm.RunOfflineValidationRules(usePageLayout);

            foreach (VMMedicalInquiry siblingVM in clonedVm._siblingMIs)
            {
                if (!siblingVM.IsRemoved)
                {
                    siblingVM.RunOfflineValidationRules(usePageLayout);
                }                
            }

            // Post-clone work and clean-up both run on the same lookup built for the clone.
            this.ExtraCloneValidation(lookup);
            this.CleanUpClone(lookup);

            return bSuccess;

        }

        /// <summary>
        /// Without a model, validation fails at once. The result depends only on whether
        /// RecordErrors is empty after all passes, not on the value ValidateByClone returns.
        /// </summary>
        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            if (this.Model == null)
            {
                return false;
            }

            // pre-save so all MIs have the account display field etc
            this.PreSave();
            if (_siblingMIs.Count > 0)
            {
                foreach (VMMedicalInquiry vm in _siblingMIs)
                {
                    if (vm.IsRemoved)
                        continue;
                    // Pre-save runs on every live record before any rule, so each rule sees the
                    // values that will be stored.
                    vm.PreSave();
                }
            }

            bool cloneValidated = false;
            if (useCloneValidation && this.HasValidationRules())
            {
                // Any exception from the clone pass falls back to offline rules on this record,
                // and cloneValidated stays false.
                try
                {
                    this.ValidateByClone(usePageLayout);
                    cloneValidated = true;
                }
                catch
                {
                    // ignore exception and do an offline validation
                    this.RunOfflineValidationRules(usePageLayout);
                }
            }
            else
            {
                this.RunOfflineValidationRules(usePageLayout);
            }
            // Custom validations from MetadataProvider so custom rules.
            this.CustomValidations();

            if (_siblingMIs.Count > 0)
            {
                foreach (VMMedicalInquiry vm in _siblingMIs)
                {
                    if (!vm.IsRemoved)
                    {
                        // After a successful clone pass the siblings' copies were already checked,
                        // so here they only get custom validations.
                        if (!cloneValidated)
                        {
                            vm.RunOfflineValidationRules(usePageLayout);
                        }
                        vm.CustomValidations();
                        // Sibling record errors are merged into the main record's list without
                        // duplicates, so one failing sibling blocks the whole save.
                        foreach (string error in vm.RecordErrors)
                        {
                            if (!RecordErrors.Contains(error))
                            {
                                RecordErrors.Add(error);
                            }
                        }
                    }
                }
            }

            // On failure the pre-save address change is undone so the picklist shows "none" again.
            if (this.RecordErrors.Any())
            {
                this.RevertPreSave();
            }

            return this.RecordErrors.Count == 0;
        }

        /// <summary>
        /// Restores the placeholder wherever PreSave set the address to null, on this record and on
        /// every sibling, removed ones included.
        /// </summary>
        private void RevertPreSave()
        {
            if (_medicalInquiry.address__v == null)
            {
                _medicalInquiry.address__v = addressNone;
            }
            foreach (var vm in _siblingMIs)
            {
                vm.RevertPreSave();
            }
        }

        public override void CustomValidations()
        {
            base.CustomValidations();
            // The signature and assigned-user checks apply only when submitting.
            if (CommandName == KnownCommand.Submit)
            {
                SubmitValidations();
            }
        }

        /// <summary>
        /// In new-entry mode the typed value replaces the stored one; otherwise a null value
        /// becomes an empty string. Without new-mail mode, the placeholder or a null address
        /// becomes null, so no address reference is saved.
        /// </summary>
        private void PreSave()
        {
            if (New_Check_fax__v)
            {
                _medicalInquiry.fax_number__v = New_fax__v;
            }
            else if (_medicalInquiry.fax_number__v == null)
            {
                _medicalInquiry.fax_number__v = string.Empty;
            }
            if (New_Check_phone__v)
            {
                _medicalInquiry.phone_number__v = New_phone__v;
            }
            else if (_medicalInquiry.phone_number__v == null)
            {
                _medicalInquiry.phone_number__v = string.Empty;
            }
            if (New_Check_email__v)
            {
                _medicalInquiry.email__v = New_email__v;
            }
            else if (_medicalInquiry.email__v == null)
            {
                _medicalInquiry.email__v = string.Empty;
            }
            if (!New_Check_mail__v) // without a new mail address, an empty address__v is cleared.
            {
                if (_medicalInquiry.address__v == null || _medicalInquiry.address__v.Equals(addressNone))
                {
                    _medicalInquiry.address__v = null;
                }
            }
        }

        public void SubmitValidations()
        {
            // A missing signature blocks Submit only when signature_date__v is on the edit layout.
            if (_medicalInquiry.signature_date__v == null && MetadataProvider.IsFieldOnEditLayout("medical_inquiry__v", RecordTypeId, "signature_date__v"))
            {
                // Error message missing for signature field
                this.RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("SIGNATURE_REQUIRED", "MEDICAL_INQUIRY", "A signature is required to submit a Medical Inquiry."));
            }

            // Assign to user field mandatory issue
            if ((MetadataProvider.IsFieldOnLayout("medical_inquiry__v", Model.object_type__v, "assign_to_user__v", false) || MetadataProvider.IsControlOnLayout("medical_inquiry__v", Model.object_type__v, "mi_assign_to_user_field_control__v"))
                && MedicalInquiry?.assign_to_user__v?.IsSomething() == true)
            {
                // Uses the cached user reference first and queries the user only when no reference
                // or no status is available.
                Model.References.TryGetValue("assign_to_user__vr", out SObject user);
                if (user?.status__v?.IsNothing() != false)
                {
                    user = DataServiceUtils.GetObjectFromId("user__sys", MedicalInquiry.assign_to_user__v, new List<string>() { "id", "status__v" });
                }

                // An inactive assignee adds both a field error and a record error, so Validate
                // fails.
                if (user is MUser && user.status__v == "inactive__v")
                {
                    string message = CoreMessageManager.InactiveUserMessage;
                    SetFieldError("assign_to_user__v", message);
                    AddRecordError(message);
                }
            }
        }
        public override bool DoSave(bool allowAutoSend = true)
        {
            // Read before saving; nothing later in this method reads it.
            bool isNewMedicalInquiry = _medicalInquiry.IsNew_vod;
            
            // With an existing address picked, its parts are copied into the flat address fields
            // and null parts become empty strings. In new-mail mode the typed flat fields are kept
            // as they are.
            if (this.New_Check_mail__v == false && this.MedicalInquiry.address__v != null && !this.MedicalInquiry.address__v.Equals(addressNone))
            {
                _medicalInquiry.address_line_1__v = this.MedicalInquiry.address__v.name__v; // replace with the friendly name.
                _medicalInquiry.address_line_2__v = this.MedicalInquiry.address__v.street_address_2_cda__v ?? string.Empty;
                _medicalInquiry.city__v = this.MedicalInquiry.address__v.city_cda__v ?? string.Empty;
                _medicalInquiry.state_province__v = this.MedicalInquiry.address__v.state_province__v ?? string.Empty;
                _medicalInquiry.country__v = this.MedicalInquiry.address__v.country__v ?? string.Empty;
                _medicalInquiry.zip__v = this.MedicalInquiry.address__v.postal_code_cda__v ?? string.Empty;
            }

            // The entity reference always mirrors the account.
            _medicalInquiry.entity_reference_id__v = _medicalInquiry.account__v;

            //Build the MIF obect
            if (_enableMIFAssignment && MetadataProvider.CanCreate("medical_inquiry_fulfillment__v") && _medicalInquiry.medical_inquiry_status__v == "submitted__v")
            {
                VaultObject.Field fulfillmentCreateField = MetadataProvider.GetObjectField("fulfillment_created__v", "medical_inquiry__v", true);
                // A fulfillment is created only for a submitted record assigned to the logged-in
                // user and only when fulfillment_created__v is editable; the flag is then set on
                // the inquiry.
                if (!string.IsNullOrEmpty(this.MedicalInquiry.assign_to_user__v) &&
                    this.MedicalInquiry.assign_to_user__v.Equals(MUser.LoginUser.id) &&
                    fulfillmentCreateField != null && fulfillmentCreateField.Editable)
                {
                    MMedicalInquiryFulfillment fulfillment = createNewMIFObject();
                    (this.Model as MMedicalInquiry).AddChild("medical_inquiry_fulfillment__vr", fulfillment);
                    _medicalInquiry.fulfillment_created__v = true;
                }
            }

            bool returnValue = base.DoSave(allowAutoSend);

            
       
            // The action log entry is written only after a successful save.
            if (returnValue == true)
            {
                ActivityLog.updateActionLog(SeltaVo.ViewModel.KnownCommand.Save.ToString(), "medical_inquiry__v", String.Format("{0} MedicalInquiry {1}", KnownCommand.Save.ToString(), _medicalInquiry.id));
            }
            return returnValue;
        }

        /// <summary>
        /// Fills a new fulfillment from the inquiry's current values after DoSave has filled the
        /// flat address fields. The logged-in user is both initiator and owner, and the initiation
        /// time is the current local time.
        /// </summary>
        private MMedicalInquiryFulfillment createNewMIFObject()
        {
            MMedicalInquiryFulfillment fulfillment = SObjectBuilder.CreateNewInstance("medical_inquiry_fulfillment__v") as MMedicalInquiryFulfillment;
            //MIF Objects are not located in DB, so transafering the needed fields from Medical_Inquiry to Medical_Inquiry_Fulfillment
            fulfillment.entity_reference_id__v = _medicalInquiry.entity_reference_id__v;
            fulfillment.account__v = _medicalInquiry.account__v;
            fulfillment.city__v = _medicalInquiry.city__v;
            fulfillment.country__v = _medicalInquiry.country__v;
            fulfillment.state_province__v = _medicalInquiry.state_province__v;
            fulfillment.zip__v = _medicalInquiry.zip__v;
            fulfillment.initiated_by__v = MUser.LoginUser.id;
            fulfillment.inquiry_text__v = _medicalInquiry.inquiry_text__v;
            fulfillment.address_line_1__v = _medicalInquiry.address_line_1__v;
            fulfillment.address_line_2__v = _medicalInquiry.address_line_2__v;
            fulfillment.delivery_method__v = _medicalInquiry.delivery_method__v;
            fulfillment.fax_number__v = _medicalInquiry.fax_number__v;
            fulfillment.email__v = _medicalInquiry.email__v;
            fulfillment.phone_number__v = _medicalInquiry.phone_number__v;
            fulfillment.ownerid__v = MUser.LoginUser.id;
            fulfillment.rush_delivery__v = _medicalInquiry.rush_delivery__v;
            fulfillment.product__v = _medicalInquiry.product__v;
            fulfillment.account_display_name__v = this.Account.name__v;


            // Status is assigned when either a queue or a user is set, otherwise new.
            if (!String.IsNullOrEmpty(_medicalInquiry.assign_to_queue__v) || !String.IsNullOrEmpty(_medicalInquiry.assign_to_user__v))
            {
                fulfillment.medical_inquiry_fulfillment_status__v = "assigned__v";
            }
            else
            {
                fulfillment.medical_inquiry_fulfillment_status__v = "new__v";
            }
            fulfillment.assigned_to__v = _medicalInquiry.assign_to_user__v;
            fulfillment.call__v = _medicalInquiry.call2__v;
            fulfillment.initiated_datetime__v = DateTime.Now;
            // The object type is looked up by the delivery method's API name, with urgent_mail__v
            // mapped to mail__v; for example fax__v picks the fulfillment object type named
            // fax__v, and none found leaves the type null.
            if (!String.IsNullOrEmpty(fulfillment.delivery_method__v))
            {
                string methodName = fulfillment.delivery_method__v == "urgent_mail__v" ? "mail__v" : fulfillment.delivery_method__v;
                  VaultObject.ObjectType objectType = MetadataProvider.GetObjectTypeByApiName(methodName, "medical_inquiry_fulfillment__v");
                fulfillment.object_type__v = objectType?.id;                
            }
            return fulfillment;
        }

        protected override ISet<string> RelatedChildrenToSave()
        {
            // Names the child relationship that DoSave adds the fulfillment to, so it is saved
            // together with the inquiry.
            return new HashSet<String>() { "medical_inquiry_fulfillment__vr" };
        }

        /// <summary>
        /// Copy the common fields from the main MI
        /// </summary>
        /// <param name="mainVM"></param>
        private void CopyCommonFields(VMMedicalInquiry mainVM)
        {
            // UnionWith changes the set in place and ignores names already present, so the added
            // delivery fields stay in CommonFields for later calls.
            if (CommonFields.Contains("delivery_method_field_control__v"))
            {
                this.CommonFields.UnionWith(DeliveryDetailFields);
            }
            foreach (string field in CommonFields)
            {
                // Identity fields are skipped so each sibling stays a separate record.
                if (!field.Equals("name__v") && !field.Equals("mobile_id__v") && !field.Equals("id"))
                {
                    this.SetValue(field, mainVM.GetValue(field));
                }
            }
        }

        public override void Delete(bool goBack)
        {
            // The merge status is turned off while records are removed and is recomputed from the
            // current navigation at the end.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

            DataSvc.Delete(this.Model);
            // Every sibling model is deleted, including those marked as removed.
            foreach (VMMedicalInquiry vm in this.SilbingMIs)
            {
                if (vm.Model != null)
                {
                    DataSvc.Delete(vm.Model);
                }
            }

            ActivityLog.updateActionLog(SeltaVo.ViewModel.KnownCommand.Delete.ToString(), "medical_inquiry__v", String.Format("{0} MedicalInquiry {1}", KnownCommand.Delete.ToString(), _medicalInquiry.id));
            // When going back, sync is triggered first; in Edit state the view goes back twice.
            if (goBack)
            {
                RealTimeSyncUtils.TriggerAutoSend();
                this.NavigationService.GoBack();
                if (this.VMState == eObjectState.Edit)
                {
                    this.NavigationService.GoBack();
                }
            }

            //if there are no unmerged records, move auto sync status to "true"
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// True when the linked call is not yet synced, or when the account id has 20 or more
        /// characters, for example a 20-character id counts and an 18-character id does not.
        /// </summary>
        internal bool ReferencesNewObject()
        {            
            if (!String.IsNullOrEmpty(this.MedicalInquiry.call2__v) && !VMCallUtils.IsCallSynced(this.MedicalInquiry.call2__v))
            {
                // if Call is not synced refers to a new object
                return true;
            }

            if (!String.IsNullOrEmpty(this.MedicalInquiry.account__v) && this.MedicalInquiry.account__v.Length >= 20)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Opens a fresh Edit view model of the same record, whose initialisation also loads its
        /// siblings, then turns it and every sibling into new records under one new group
        /// identifier. This view model's own record is left unchanged.
        /// </summary>
        internal void MedicalInquirySalesforceClone()
        {
            VMMedicalInquiry newVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(_medicalInquiry.id, "medical_inquiry__v", _medicalInquiry.object_type__v, eObjectState.Edit) as VMMedicalInquiry;
            newVM.PostInitInstance();
           
            var groupIdentifier = SObject.GetNewMobileID();

            newVM.SetNewValueForSalesforceClone(groupIdentifier);

            foreach (VMMedicalInquiry vm in newVM._siblingMIs)
            {
                vm.SetNewValueForSalesforceClone(groupIdentifier);
            }

            NavigationService.Navigate("medical_inquiry__v", newVM);
        }

        /// <summary>
        /// Gives the record a new id and clears signature, status, assignment, fulfillment and lock
        /// flags, and stamps the creation time with the current time. Multi-product records take
        /// the shared group identifier, while single records lose both product and group
        /// identifier.
        /// </summary>
        internal void SetNewValueForSalesforceClone(string groupIdentifier)
        {
            this.MedicalInquiry.SetNewId();
            this.MedicalInquiry.signature__v = String.Empty;
            this.MedicalInquiry.signature_date__v = null;
            this.MedicalInquiry.medical_inquiry_status__v = string.Empty;
            this.MedicalInquiry.assign_to_user__v = string.Empty;
            this.MedicalInquiry.fulfillment_status__v = string.Empty;
            this.MedicalInquiry.fulfillment_created__v = false;
            this.MedicalInquiry.mobile_created_datetime__v = DateTime.Now;
            this.MedicalInquiry.lock__v = false;
            this.MedicalInquiry.submitted_by_mobile__v = false;
            this.MedicalInquiry.previously_submitted__v = false;
            if (this.Multi_Products)
            {
                this.MedicalInquiry.group_identifier__v = groupIdentifier;
            }
            else
            {
                this.MedicalInquiry.product__v = String.Empty;
                this.MedicalInquiry.group_identifier__v = String.Empty;
            }
            
            this.VMState = eObjectState.Create;
        }

        public override RelayCommand Commandclone__v => new RelayCommand(MedicalInquirySalesforceClone);

        /// <summary>
        /// The main query selects every metadata field of the inquiry object. A child query loads
        /// fulfillments with id, name, owner and every property declared on
        /// MMedicalInquiryFulfillment, found by reflection.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();
            foreach (VaultObject.Field field in MetadataProvider.GetObjectFields("medical_inquiry__v"))
            {
                DataSvc.SelectFields.UnionWith(ToSelectFieldName(field));
            }

            IDataService fulfillmentDataSvc = DataServiceFactory.GetInstance();
            fulfillmentDataSvc.ObjectName = "medical_inquiry_fulfillment__v";
            fulfillmentDataSvc.SelectFields = new HashSet<string>() { "id", "name__v", "ownerid__v" };
            foreach (PropertyInfo property in typeof(MMedicalInquiryFulfillment).GetTypeInfo().DeclaredProperties)
            {
                fulfillmentDataSvc.SelectFields.Add(property.Name);
            }
            DataSvc.AddChild("medical_inquiry_fulfillment__vr", fulfillmentDataSvc);
        }

        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);
            // Restores the receipt address chosen before signing, which CreateEmailInfoParam
            // carries over to the new view model.
            if (Parameters != null && Parameters.ContainsKey(SELECTED_EMAIL_INFO_PARAM))
            {
                _selectedEmailInfo = Parameters[SELECTED_EMAIL_INFO_PARAM] as EmailInfo;
            }

            if (initParams != null && initParams.TryGetValue("ParentCallReport", out object parentCallReport))
            {
                CallReport = parentCallReport as VMCallReport;
            }

            VaultObject.Field assignToUserField = MetadataProvider.GetObjectField("assign_to_user__v", "medical_inquiry__v", true);
            if (assignToUserField != null && assignToUserField.Editable)
            {
                _enableMIFAssignment = true;
            }
        }

        /// <summary>
        /// The order matters: addresses are built before phones and faxes because those queries use
        /// _addressIds.
        /// </summary>
        internal override void PostInitInstance()
        {
            // This guard makes a second call do nothing. AddNewMedicalInquiry and InitSiblingCynoTec
            // call it directly.
            if (Initialized)
            {
                return;
            }

            base.PostInitInstance();
            _medicalInquiry = this.Model as MMedicalInquiry;
            if (_medicalInquiry == null)
            {
                return;
            }

            // A new or cloned record starts with no status until SaveAll sets it.
            if (this.VMState == eObjectState.Create || this.VMState == eObjectState.Clone)
            {
                _medicalInquiry.medical_inquiry_status__v = string.Empty;
            }

            if (!string.IsNullOrEmpty(_medicalInquiry.account__v))
            {
                // The account is loaded with a fixed field list, and the email info is built only
                // if the account exists.
                Account = DataServiceUtils.GetObjectFromId("account__v", _medicalInquiry.account__v, new HashSet<string>() { "id", "name__v", "object_type__v", "last_name_cda__v", "first_name_cda__v", "salutation__v", "credentials__v", "do_not_call__v", "approved_email_opt_type__v", "ispersonaccount__v", "language__v" }) as MAccount;
                if (Account != null)
                {
                    _AccountEmailInfo = new AccountEmailInfo(Account);
                }
            }

            DefaultDisclaimer = getDefaultDisclaimer();

            // Subscribed only in edit mode; Cleanup uses the same condition when removing.
            if (this.Model != null && IsEditMode())
            {
                this.Model.PropertyChanged += Model_PropertyChanged;
            }

            // Only the main record loads siblings, and only for multi-product records that already
            // have a group identifier.
            if (!IsSibling && !string.IsNullOrEmpty(_medicalInquiry.group_identifier__v) && Multi_Products)
            {
                InitSiblingCynoTec();
            }

            InitProducts();
            InitAddresses();
            InitEmails();
            InitFax();
            InitPhone();
            ActivityLog.updateActionLog("MedicalInquiry", "call2__v", "Open MedicalInquiry with id " + _medicalInquiry.id);
        }

        /// <summary>
        /// Prefers the disclaimer stored on the record, then the settings text when the signature
        /// page is not active. Otherwise it uses the text for the default disclaimer language if
        /// that language is available, and an empty string in every other case.
        /// </summary>
        internal string getDefaultDisclaimer()
        {
            if (!string.IsNullOrEmpty(this.MedicalInquiry.disclaimer__v))
            {
                return this.MedicalInquiry.disclaimer__v;
            }

            if (!Utils.LanguagesDisclaimers.IsSignaturePageActive())
            {
                return TortenexSettings.GetTextWithDefault("disclaimer_mi__v", "Disclaimer Text");
            }

            Utils.LanguagesDisclaimers languageDisclaimer = new Utils.LanguagesDisclaimers(this.MedicalInquiry.account__v, Utils.SignaturePageTypes.medical_inquiry__v);
            var availableLanguages = languageDisclaimer.GetLanguages();

            if (availableLanguages.Count == 0)
            {
                return string.Empty;
            }

            var currentLang = availableLanguages.FirstOrDefault(x => x.LanguageCode == languageDisclaimer.GetDefaultDisclaimerLanguage());
            if (currentLang != null)
            {
                return languageDisclaimer.GetDisclaimerByLanguage(currentLang.LanguageCode);
            }


            return string.Empty;
        }

        private void InitSiblingCynoTec()
        {
            // Each sibling is built in this view model's state and takes the section signals
            // before its own initialisation, which skips sibling loading because IsSibling is set.
            foreach (string siblingId in RepoMedicalInq.GetSiblingMIs(_medicalInquiry.id, _medicalInquiry.group_identifier__v))
            {
                // Siblings open in the same state as the main record and take its section signals
                // before their own initialisation.
                VMMedicalInquiry siblingVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(siblingId, "medical_inquiry__v", _medicalInquiry.object_type__v, this.VMState) as VMMedicalInquiry;
                siblingVM.IsSibling = true;
                siblingVM.CloneSectionSignals(this);
                siblingVM.PostInitInstance();
                _siblingMIs.Add(siblingVM);
            }
        }

        /// <summary>
        /// Values are formatted for the current UI culture when the field is a phone field, falling
        /// back to the raw value when formatting yields null. A null stored number becomes empty,
        /// which matches the "none" entry.
        /// </summary>
        private void InitPhone()
        {
            Phones.Clear();
            Phones.Add(new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false));

            VaultObject.Field phoneField = MetadataProvider.GetObjectField("phone_number__v", "medical_inquiry__v", true);
            bool isPhone = phoneField?.IsPhone ?? false;
            CultureInfo culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
            foreach (string phone in RepoMedicalInq.GetPhones(_medicalInquiry.account__v, _addressIds))
            {
                string displayValue = isPhone ? ValueFormatter.ValueToDisplayString(phone, phoneField, culture, true) ?? phone : phone;
                Phones.Add(new TortenexPicklistEntry(displayValue, displayValue, false));
            }

            if (_medicalInquiry.phone_number__v == null)
            {
                _medicalInquiry.phone_number__v = string.Empty;
                return;
            }

            // A stored number not in the list is treated as typed: for example a stored "555-0100"
            // missing from the account's phones fills New_phone__v and turns on new-entry mode.
            // The mode's setter then sets the stored value to the "none" text until PreSave copies
            // New_phone__v back.
            if (Phones.Select(i => i.Value).FirstOrDefault(x => x.Equals(_medicalInquiry.phone_number__v)) == null)
            {
                New_phone__v = _medicalInquiry.phone_number__v;
                New_Check_phone__v = true;
            }
        }

        /// <summary>
        /// Reloads the account with the same field list PostInitInstance uses and pushes the
        /// account id to every sibling model.
        /// </summary>
        private void UpdateAccountRelatedData()
        {
            Account = DataServiceUtils.GetObjectFromId("account__v", _medicalInquiry.account__v, new HashSet<string>() { "id", "name__v", "object_type__v", "last_name_cda__v", "first_name_cda__v", "salutation__v", "credentials__v", "do_not_call__v", "approved_email_opt_type__v", "ispersonaccount__v", "language__v" }) as MAccount;
            foreach (VMMedicalInquiry vm in _siblingMIs)
            {
                vm.MedicalInquiry.account__v = _medicalInquiry.account__v;
            }
        }

        /// <summary>
        /// Unlike InitPhone, values are listed unformatted; the stored number is cleared only when
        /// no number was typed.
        /// </summary>
        private void ResetPhone()
        {
            Phones.Clear();
            Phones.Add(new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false));
            foreach (string phone in RepoMedicalInq.GetPhones(_medicalInquiry.account__v, _addressIds))
            {
                Phones.Add(new TortenexPicklistEntry(phone, phone, false));
            }

            if (string.IsNullOrEmpty(New_phone__v))
            {
                _medicalInquiry.phone_number__v = string.Empty;
            }
        }

        private void InitFax()
        {
            Faxes.Clear();
            Faxes.Add(new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false));

            VaultObject.Field faxField = MetadataProvider.GetObjectField("fax_number__v", "medical_inquiry__v", true);
            bool isPhone = faxField?.IsPhone ?? false;
            CultureInfo culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
            foreach (string fax in RepoMedicalInq.GetFaxes(_medicalInquiry.account__v, _addressIds))
            {
                string displayValue = isPhone ? ValueFormatter.ValueToDisplayString(fax, faxField, culture, true) ?? fax : fax;
                Faxes.Add(new TortenexPicklistEntry(displayValue, displayValue, false));
            }

            if (_medicalInquiry.fax_number__v == null)
            {
                _medicalInquiry.fax_number__v = string.Empty;
                return;
            }

            if (Faxes.Select(i => i.Value).FirstOrDefault(x => x.Equals(_medicalInquiry.fax_number__v)) == null)
            {
                New_fax__v = _medicalInquiry.fax_number__v;
                New_Check_fax__v = true;
            }
        }

        /// <summary>
        /// Unlike ResetPhone, this always clears both the stored and the typed fax number.
        /// </summary>
        private void ResetFax()
        {
            Faxes.Clear();
            Faxes.Add(new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false));
            foreach (string fax in RepoMedicalInq.GetFaxes(_medicalInquiry.account__v, _addressIds))
            {
                Faxes.Add(new TortenexPicklistEntry(fax, fax, false));
            }

            _medicalInquiry.fax_number__v = string.Empty;
            New_fax__v = string.Empty;
        }

        /// <summary>
        /// Same matching as InitPhone, with values left unformatted: an address not in the list
        /// turns on new-entry mode with that value.
        /// </summary>
        private void InitEmails()
        {
            Emails.Add(new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false));
            foreach (string email in RepoMedicalInq.GetEmails(_medicalInquiry.account__v))
            {
                Emails.Add(new TortenexPicklistEntry(email, email, false));
            }

            if (_medicalInquiry.email__v == null)
            {
                _medicalInquiry.email__v = string.Empty;
                return;
            }

            if (Emails.Select(i => i.Value).FirstOrDefault(x => x.Equals(_medicalInquiry.email__v)) == null)
            {
                New_email__v = _medicalInquiry.email__v;
                New_Check_email__v = true;
            }
        }

        private void ResetEmail()
        {
            Emails.Clear();
            Emails.Add(new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false));
            foreach (string email in RepoMedicalInq.GetEmails(_medicalInquiry.account__v))
            {
                Emails.Add(new TortenexPicklistEntry(email, email, false));
            }

            _medicalInquiry.email__v = string.Empty;
            New_email__v = string.Empty;
        }

        /// <summary>
        /// A "none" entry is put first unless the list already starts with an empty value, so an
        /// empty list gets exactly that entry. A null product becomes empty.
        /// </summary>
        private void InitProducts()
        {
            if (this.PickListDictionary.TryGetValue("product__v", out ObservableCollection<TortenexPicklistEntry> products))
            {
                if (!products.Any() || !string.IsNullOrEmpty(products[0].Value))
                {
                    products.Insert(0, new TortenexPicklistEntry(MessageManager.StringNone, string.Empty, false));
                }
            }

            if (_medicalInquiry.product__v == null)
            {
                _medicalInquiry.product__v = string.Empty;
            }
        }

        private void InitAddresses()
        {
            Addresses.Add(addressNone);
            int count = 0;
            StringBuilder addressIds = new StringBuilder();
            foreach (MAddress address in RepoMedicalInq.GetAddresses(_medicalInquiry.account__v))
            {
                Addresses.Add(address);
                if (count > 0)
                {
                    addressIds.Append(",");
                }
                addressIds.Append("'").Append(address.id).Append("'");
                count++;
            }
            _addressIds = addressIds.ToString();

            _medicalInquiry.address__v = addressNone;
            bool found = false;
            foreach (MAddress address in Addresses)
            {
                if (_medicalInquiry.address_line_1__v != null && _medicalInquiry.address_line_1__v.Equals(address.AddrLine)
                    && (string.IsNullOrEmpty(_medicalInquiry.address_line_2__v) || _medicalInquiry.address_line_2__v.Equals(address.street_address_2_cda__v))
                    && _medicalInquiry.city__v != null && _medicalInquiry.city__v.Equals(address.city_cda__v))
                {
                    _medicalInquiry.address__v = address;
                    found = true;
                    break;
                }
            }

            // On a match the flat address fields are cleared, because DoSave rebuilds them from
            // the chosen address. A saved mail or urgent mail record without a match switches to
            // new-mail mode, keeping its stored flat fields, when new mail is allowed.
            if (found)
            {
                ResetAddressFields();
            }
            else if (!_medicalInquiry.IsNew_vod && Allow_new_mail)
            {
                if (_medicalInquiry.delivery_method__v.Equals(DeliveryMethod.mail__v.ToString()) || _medicalInquiry.delivery_method__v.Equals(DeliveryMethod.urgent_mail__v.ToString()))
                {
                    New_Check_mail__v = true;
                }
            }
        }

        /// <summary>
        /// Same list building as InitAddresses, but the selection is reset to the placeholder and
        /// the flat address values are cleared instead of matched.
        /// </summary>
        private void ResetAddresses()
        {
            Addresses.Clear();
            Addresses.Add(addressNone);
            int count = 0;
            StringBuilder addressIds = new StringBuilder();
            foreach (MAddress address in RepoMedicalInq.GetAddresses(_medicalInquiry.account__v))
            {
                Addresses.Add(address);
                if (count > 0)
                {
                    addressIds.Append(",");
                }
                addressIds.Append("'").Append(address.id).Append("'");
                count++;
            }
            _addressIds = addressIds.ToString();

            _medicalInquiry.address__v = null;
            _medicalInquiry.address__v = addressNone;
            ClearAddressValues();
        }

        /// <summary>
        /// Clears the six flat address fields, and also every address section field from the
        /// layout, through SetValue.
        /// </summary>
        private void ClearAddressValues()
        {
            _medicalInquiry.address_line_2__v = string.Empty;
            _medicalInquiry.address_line_1__v = string.Empty;
            _medicalInquiry.city__v = string.Empty;
            _medicalInquiry.state_province__v = string.Empty;
            _medicalInquiry.country__v = string.Empty;
            _medicalInquiry.zip__v = string.Empty;
            if (AddressSectionFields != null && AddressSectionFields.Count > 0)
            {
                foreach (VMField vmField in AddressSectionFields)
                {
                    SetValue(vmField.DescribeControl.DefnField.Name, string.Empty);
                }
            }
        }

        /// <summary>
        /// Clears the values and also removes the required flags and errors from the address
        /// fields.
        /// </summary>
        private void ResetAddressFields()
        {
            ClearAddressValues();
            ResetRequiredAddressFields();
        }

        /// <summary>
        /// Clears the signature on every record and saves without auto send under the Save command.
        /// It then reopens the record in a new Edit view model that keeps the receipt selection and
        /// ReturnState.
        /// </summary>
        internal void ClearSignature()
        {
            _medicalInquiry.ClearSignature();
            CommandName = KnownCommand.Save; //Setting command name Save so the validation page does not unnecessarily appear during AutoSave
            foreach (var vm in _siblingMIs)
            {
                vm.MedicalInquiry.ClearSignature();
            }

            SaveAll(false); //clear signature info otherwise state will be reset
            // this will cause the MI to be saved in Edit mode
            var newVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(this.Model.id, "medical_inquiry__v", 
                this.Model.object_type__v, eObjectState.Edit, CreateEmailInfoParam()) as VMMedicalInquiry;
            if (ReturnState != null)
            {
                newVM.ReturnState = ReturnState;
            }
            NavigationService.Navigate("medical_inquiry__v", newVM);
        }

        /// <summary>
        /// Returns null when no receipt address was chosen, so the new view model gets no
        /// parameters.
        /// </summary>
        Dictionary<string, object> CreateEmailInfoParam()
        {
            if (_selectedEmailInfo == null)
            {
                return null;
            }

            return new Dictionary<string, object> { { SELECTED_EMAIL_INFO_PARAM, _selectedEmailInfo } };
        }

        /// <summary>
        /// Signs the main record and every sibling with the same value and disclaimer, saves
        /// without auto send, logs the sign action and reopens the record in Edit state.
        /// </summary>
        internal void SignNow(string signValue, string disclaimer)
        {
            _medicalInquiry.SignNow(signValue, disclaimer);
            foreach (var vm in _siblingMIs)
            {
                vm.MedicalInquiry.SignNow(signValue, disclaimer);
            }

            SaveAll(false); //want to save signature info now

            // this will cause the MI to be saved in Edit mode
            var newVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(this.Model.id, "medical_inquiry__v", 
                this.Model.object_type__v, eObjectState.Edit, CreateEmailInfoParam()) as VMMedicalInquiry;
            if (ReturnState != null)
            {
                newVM.ReturnState = ReturnState;
            }
            ActivityLog.updateActionLog(SeltaVo.ViewModel.KnownCommand.Sign.ToString(), "medical_inquiry__v", String.Format("{0} MedicalInquiry {1}", KnownCommand.Sign.ToString(), _medicalInquiry.id));
            NavigationService.Navigate("medical_inquiry__v", newVM);
        }

        /// <summary>
        /// Same flow as SignNow, but stores the remote signing time and the signee name as well.
        /// </summary>
        internal void SignRemote(string signValue, string disclaimer, DateTime signTime, string signeeName)
        {
            _medicalInquiry.SignRemote(signValue, disclaimer, signTime, signeeName);
            foreach (var vm in _siblingMIs)
            {
                vm.MedicalInquiry.SignRemote(signValue, disclaimer, signTime, signeeName);
            }

            //want to save signature info now
            SaveAll(false);

            // this will cause the MI to be saved in Edit mode
            var newVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(this.Model.id, "medical_inquiry__v", this.Model.object_type__v, eObjectState.Edit, CreateEmailInfoParam()) as VMMedicalInquiry;
            if (ReturnState != null)
            {
                newVM.ReturnState = ReturnState;
            }
            ActivityLog.updateActionLog(SeltaVo.ViewModel.KnownCommand.Sign.ToString(), "medical_inquiry__v", String.Format("{0} MedicalInquiry {1}", KnownCommand.Sign.ToString(), _medicalInquiry.id));
            NavigationService.Navigate("medical_inquiry__v", newVM);
        }

        public string DefaultDisclaimer { get; set; }

        public ISet<VMField> AddressSectionFields { get; set; }

        /// <summary>
        /// Names of fields shared across the group; AddNewMedicalInquiry copies nothing when it is
        /// null.
        /// </summary>
        public ISet<string> CommonFields { get; set; }

        public string AddMIButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADD_SECTION_MPI, MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY, "Add Section");
            }
        }

        public IEnumerable<TortenexPicklistEntry> CountryPicklistEntries
        {
            get
            {
                if (this.PickListDictionary.TryGetValue("country__v", out ObservableCollection<TortenexPicklistEntry> result))
                {
                    return result;
                }
                return Enumerable.Empty<TortenexPicklistEntry>();
            }
        }

        /// <summary>
        /// Computed once from the account's object type: no account or type gives an empty string,
        /// and a type without a default call type also gives an empty string.
        /// </summary>
        public string DefaultCallObjectTypeId
        {
            get
            {
                if (_defaultCallObjectTypeId == null)
                {
                    string accountObjectTypeId = this.Account?.object_type__v;
                    if (string.IsNullOrEmpty(accountObjectTypeId))
                    {
                        _defaultCallObjectTypeId = string.Empty;
                    }
                    else
                    {
                        _defaultCallObjectTypeId = MetadataProvider.GetDefaultCallObjectTypeId(accountObjectTypeId) ?? string.Empty;
                    }
                }
                return _defaultCallObjectTypeId;
            }
        }

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> Commandrecord_call__v => new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(RecordCall);

        const string SELECTED_EMAIL_INFO_PARAM = "SelectedEmailInfo";
        private AccountEmailInfo _AccountEmailInfo;
        private EmailInfo _selectedEmailInfo;

        public AccountEmailInfo AccountEmailInfo => _AccountEmailInfo;

        /// <summary>
        /// All of these must hold: the receipts setting is non-zero, approved_document__v and
        /// multichannel_route__v both have describe results, and request_receipt__v and
        /// receipt_email__v are both editable on the inquiry.
        /// </summary>
        public bool IsEmailReceiptSupported
        {
            get
            {
                int iEnable = TortenexSettings.GetIntegerWithDefault("enable_approved_email_receipts__v", null, null, 0, "approved_email_settings__v");

                if (iEnable == 0)
                {
                    return false;
                }

                if (MetadataProvider.GetDescribeObjectResult("approved_document__v", null) is DescribeObjectResult approvedDocDescribe)
                {
                    if (MetadataProvider.GetDescribeObjectResult("multichannel_route__v", null) is DescribeObjectResult repoMRouteDescribe)
                    {
                        VaultObject.Field fieldMI = MetadataProvider.GetObjectField("request_receipt__v", "medical_inquiry__v", fieldNameCaseSensitive: true);
                        if (fieldMI != null && fieldMI.Editable)
                        {
                            VaultObject.Field objectField = MetadataProvider.GetObjectField("receipt_email__v", "medical_inquiry__v", fieldNameCaseSensitive: true);
                            if (objectField != null && objectField.Editable)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Shows the chosen address only when a receipt is requested, an address is set and the
        /// account has at least one real address; otherwise it shows the "Request Receipt" label.
        /// </summary>
        public string SelectedRecieptAddress
        {
            get
            {
                if (!string.IsNullOrEmpty(this.MedicalInquiry.receipt_email__v) && this.MedicalInquiry.request_receipt__v
                    && AccountEmailInfo != null)
                {
                    var emails = AccountEmailInfo.Emails;
                    if (emails?.Count(x => x.Email != ApprovedEmailUtils.NoneText) > 0)
                    {
                        return this.MedicalInquiry.receipt_email__v;
                    }
                }

                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_REQUEST_RECEIPT, MessageCatalogConstants.MSG_CAT_TABLET, "Request Receipt");
            }
        } 

        public bool RequestReceipt
        {
            get
            {
                return this.MedicalInquiry.request_receipt__v; ;
            }
            set
            {
                // Unchecking clears the receipt address and the chosen EmailInfo;
                // IsAdminModeActive is raised because it depends on this value.
                if (this.MedicalInquiry.request_receipt__v != value)
                {
                    this.MedicalInquiry.request_receipt__v = value;
                    if (!this.MedicalInquiry.request_receipt__v)
                    {
                        this.MedicalInquiry.receipt_email__v = string.Empty;

                        _selectedEmailInfo = null;
                    }

                    RaisePropertyChanged("RequestReceipt");
                    RaisePropertyChanged("SelectedRecieptAddress");

                    RaisePropertyChanged("IsAdminModeActive");
                }
            }
        }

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


        private RelayCommand<EmailInfo> _EmailSelectedCommand;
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

        private Microsoft.UI.Xaml.FrameworkElement _receiptSelection;

        /// <summary>
        /// A receipt can be saved only when receipts are supported, the record is signed, a receipt
        /// was requested with an address, and at least one multichannel route exists for the
        /// inquiry object and its object type's API name.
        /// </summary>
        public bool CanSaveReceiptEmail()
        {
            // No email template assigned
            if (!IsEmailReceiptSupported)
            {
                return false;
            }

            // Signature is required
            if (!this.MedicalInquiry.signature_date__v.HasValue)
            {
                return false;
            }

            // user has to setup to request
            if (!this.MedicalInquiry.request_receipt__v)
            {
                return false;
            }

            if (string.IsNullOrEmpty(this.MedicalInquiry.receipt_email__v))
            {
                return false;
            }

            SQLiteConnectionWithLock dbFunc = SeltaVo.Database.DbFunc.NewPooledConn;

            int count = 0;
            VaultObject.ObjectType objectTypeRecord = MetadataProvider.GetObjectTypeById(this.MedicalInquiry.object_type__v, "medical_inquiry__v");
            if (objectTypeRecord == null)
            {
                return false;
            }
            using (dbFunc.Lock())
            {
                // The object name and object type API name are bound as parameters, and the count
                // is read under the connection lock.
                SQLiteCommand select = dbFunc.CreateCommand("select Count() FROM multichannel_route__v where object__v  = ? " +
                    "AND record_type_name__v = ?");
                select.Bind("medical_inquiry__v");
                select.Bind(objectTypeRecord.ApiName);
                count = select.ExecuteScalar<int>();
            }
            if (count < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when a receipt cannot be saved or no template is found.
        /// Otherwise it previews and saves the email for the account and chosen address.
        /// </summary>
        public async Task<string> SaveReceiptEmail()
        {
            if (!CanSaveReceiptEmail())
            {
                return string.Empty;
            }

            string garPackageId = string.Empty;
            
            VaultObject.ObjectType objectTypeRecord = MetadataProvider.GetObjectTypeById(this.MedicalInquiry.object_type__v, "medical_inquiry__v");
            // Single quotes in the API name are doubled so that the where clause stays valid.
            string whereClause = string.Format("object__v  = '{0}' AND record_type_name__v = '{1}'", "medical_inquiry__v", objectTypeRecord.ApiName?.Replace("'", "''"));
            var multichannelRoutes = DataServiceUtils.GetObjectsByQuery("multichannel_route__v", whereClause).Cast<MMultiChannelRouting>().ToList();

            // Route order: the account's language, then the app language, then the default route,
            // then the first route. For example, with routes for fr and en, an fr account picks
            // fr, while a de account in an en app picks en.
            if (multichannelRoutes.Any(x => 
            { 
                return x.language__v == this.Account.language__v;
            }))
            {
                garPackageId = multichannelRoutes.FirstOrDefault(x => { return x.language__v == this.Account.language__v; }).approved_document__v;
            }
            else if (multichannelRoutes.Any(x =>
            {
                return x.language__v == LocalizationUtils.Language;
            }))
            {
                garPackageId = multichannelRoutes.FirstOrDefault(x => { return x.language__v == LocalizationUtils.Language; }).approved_document__v;
            }
            else if (multichannelRoutes.Any(x =>
            {
                return x.default__v;
            }))
            {
                garPackageId = multichannelRoutes.FirstOrDefault(x => { return x.default__v; }).approved_document__v;
            }
            else
            {
                garPackageId = multichannelRoutes.FirstOrDefault().approved_document__v;
            }
            
            if (string.IsNullOrEmpty(garPackageId))
            {
                return string.Empty;
            }

            VMPreviewEmail emailVM = new VMPreviewEmail(null) { IsPreviewMode = true, TemplateId = garPackageId };
            // A single record is referenced by its id, and a group by its group identifier.
            return await emailVM.SaveReceiptEmail(this.Account, _selectedEmailInfo, "medical_inquiry__v", this._siblingMIs.Count == 0 ? this.MedicalInquiry.id : this.MedicalInquiry.group_identifier__v);
        }

        public void ClearEmailReceiptInfo()
        {
            this.RequestReceipt = false;
        }

        /// <summary>
        /// Active only while a receipt is requested and either the user is an approved email admin
        /// or a test address is configured.
        /// </summary>
        public bool IsAdminModeActive
        {
            get
            {
                string strAdminEmail = TortenexSettings.GetSetting("approved_email_test_address__v", "approved_email_settings__v");

                bool isUserAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();

                return this.RequestReceipt && (isUserAdmin || !string.IsNullOrEmpty(strAdminEmail));
            }
        }

        /// <summary>
        /// Empty when no receipt address is set. Otherwise {0} is filled with the configured test
        /// address, or, when none is configured, with the admin user's own email, and with an empty
        /// string for other users.
        /// </summary>
        public string AdminEmailmessage
        {
            get
            {
                string errorString = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_TEST_MODE_MSG, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "ALERT: All outbound emails will be sent to {0}, and will not be sent to the Account email addresses.");

                if (string.IsNullOrEmpty(this.MedicalInquiry.receipt_email__v))
                {
                    return string.Empty;
                }

                string testAddress = string.Empty;
                string strAdminEmail = TortenexSettings.GetSetting("approved_email_test_address__v", "approved_email_settings__v");

                bool isUserAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();

                if (string.IsNullOrEmpty(strAdminEmail))
                {
                    if (isUserAdmin)
                    {
                        testAddress = MetadataProvider.GetUserInfo().userEmail;
                    }
                }
                else
                {
                    testAddress = strAdminEmail;
                }

                return errorString.Replace("{0}", testAddress);
            }
        }
    }
}
