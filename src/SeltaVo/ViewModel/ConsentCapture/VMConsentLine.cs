/*
 * Models one consent line under a consent source and tracks whether the user has picked a new
 * subscribe state for it. The constructor uses metadata to classify the line as a product, content
 * type or sub-channel line, then runs UpdateMcConsents. That method narrows the supplied
 * multichannel consent records to this line and channel, chooses the record that sets the starting
 * state, and builds double opt-in details when that record is pending. SubscribeState returns the
 * user's choice if there is one and the derived default otherwise. Each choice or undo calls back
 * into the parent's UpdateConsentItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Email;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.ConsentCapture
{
    public class VMConsentLine : TortenexObservableObject, IMCConsentState
    {
        private readonly IMetadataProvider _metadataProvider =
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private VMConsentSource _parent;
        private List<MMultiChannelConsent> _mcConsent;
        private MMultiChannelConsent _existingConsent;
        private MConsentType _consentType;
        private MConsentLine _consentLine;
        private bool _IsProductLine;
        private bool _IsContentType;
        private VMTortenexWarningMVVM _VMTortenexWarningMVVM;
        private RelayCommand _deleteNewMcCommand;
        private RelayCommand _doubleOptInCommand;
        private RelayCommand _viewEmailCommand;
        private VMDoubleOptInDetails _VMDoubleOptInDetails;

        /// <summary>
        /// _defaultState is the state shown when the user has made no choice and is set by
        /// UpdateMcConsents; _subscribeState stays null until the user picks, so null means no
        /// pending change.
        /// </summary>
        private bool _defaultState = false;
        private bool? _subscribeState = null;

        private bool _showBottomBorder = true;
        /// <summary>
        /// Both labels start null to mean not yet resolved; the resolution ends with a non-null
        /// value (empty at worst), so the lookups run only once per line.
        /// </summary>
        private string _label = null;
        private string _groupLabel = null;

        /// <summary>
        /// Set only as a side effect of reading GroupLabel, so it stays false until that getter has
        /// run.
        /// </summary>
        private bool _UsingCommonLabel = false;

        public VMConsentLine(
            MConsentLine Line,
            MConsentType ConsentType,
            List<MMultiChannelConsent> mcConsent,
            VMConsentSource source,
            RelayCommand<object> ResendDoubleOptIn
            )
        {
            _deleteNewMcCommand = new RelayCommand(DeleteNewMCState);
            _mcConsent = mcConsent;
            _consentType = ConsentType;
            _consentLine = Line;
            _parent = source;
            // The resend confirmation dialog runs the caller's command with this line as its
            // parameter; AllowConsentResend checks that same command's CanExecute against this
            // line.
            _VMTortenexWarningMVVM = new VMTortenexWarningMVVM()
            {
                OKMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SEND, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Send"),
                MainMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_RESEND_CONFIRMATION_MESSAGE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Are you sure you want to resend the confirmation email?"),
                OKCommand = ResendDoubleOptIn,
                OkParameter = this,
            };

            // The line kind comes from the object type's API name; anything that is neither
            // product nor content type is handled as a sub-channel line throughout the class.
            var lineObjectType = _metadataProvider.GetObjectTypeById(_consentLine.object_type__v, "consent_line__v", ObjectTypeFilter.None);
            _IsProductLine = lineObjectType.ApiName == "product__v";
            _IsContentType = lineObjectType.ApiName == "content_type__v";
            // Runs last because it reads the line, type, line kind flags and parent that are set
            // above.
            UpdateMcConsents();
        }

        #region Properties

        public VMConsentSource Parent
        {
            get { return _parent; }
        }

        public VMTortenexWarningMVVM VMTortenexWarningMVVM
        {
            get { return _VMTortenexWarningMVVM; }
        }

        public RelayCommand DeleteNewMcCommand => _deleteNewMcCommand;

        /// <summary>
        /// Both commands are created on first access and then reused.
        /// </summary>
        public RelayCommand DoubleOptInToggleCommand => _doubleOptInCommand ?? 
            (_doubleOptInCommand = new RelayCommand(DoubleOptInChecked));
        
        public RelayCommand ViewEmailCommand => _viewEmailCommand ?? 
(_viewEmailCommand=new RelayCommand(ViewEmailPopup));

        public void ViewEmailPopup()
        {
            ApprovedEmailUtils.ViewEmailPopup(VMDoubleOptInDetails);
        }

        public bool AllowConsentResend
        {
            get
            {
                // The property pattern also fails when the details are null, so a line without a
                // pending record can never resend.
                if (_VMDoubleOptInDetails is not { AllowConsentResend: true })
                {
                    return false;
                }

                if (_VMTortenexWarningMVVM?.OKCommand == null || !_VMTortenexWarningMVVM.OKCommand.CanExecute(this))
                {
                    return false;
                }

                if (HasBouncedEmails)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Depends only on the parent source, so every line of one source reports the same value.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (!_parent.CollapseSection && _parent.IsValid)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True only when no stored record governs the line and the user has not chosen a state.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return _existingConsent == null && _subscribeState == null;
            }
        }

        /// <summary>
        /// A user choice hides the pending message, so an undo through DeleteNewMCState brings it
        /// back if the governing record is still pending.
        /// </summary>
        public bool ShowDoubleOptInMessage
        {
            get
            {
                if (_subscribeState != null)
                {
                    return false;
                }

                if (_existingConsent != null &&
                    _existingConsent.opt_type__v == MobileEnum.OptTypeEnum.opt_in_pending__v.ToString())
                {
                    return true;
                }

                return false;
            }
        }

        public string DoubleOptInMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_PENDING,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Confirmation Pending");
            }
        }

        public string DoubleOptInViewMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_TIMELINE_VIEW_EMAIL,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "View Email");
            }
        }
        
        public string DoubleOptInConfirm
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CONSENTCAPTURE_RESEND_CONFIRMATION,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Resend Confirmation");
            }
        }

        public string DoubleOptInHelp
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_HELP,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Account must click link in confirmation email to verify consent");
            }
        }

        public VMDoubleOptInDetails VMDoubleOptInDetails
        {
            get => _VMDoubleOptInDetails;
            set
            {
                if (_VMDoubleOptInDetails != value)
                {
                    _VMDoubleOptInDetails = value;
                    RaisePropertyChanged(nameof(VMDoubleOptInDetails));
                }
            }
        }

        /// <summary>
        /// The setter compares the nullable field with a bool, so the first set always stores a
        /// value, even one equal to the default: choosing true over a default of true still counts
        /// as a new state. The parent is notified after the local notifications so it rebuilds from
        /// the new value.
        /// </summary>
        public bool SubscribeState
        {
            get
            {
                if (_subscribeState != null)
                    return _subscribeState.Value;

                return _defaultState;
            }
            set
            {
                if (_subscribeState != value)
                {
                    _subscribeState = value;
                    RaisePropertyChanges();
                    _parent.UpdateConsentItems();
                }
            }
        }

        public bool HasNewState
        {
            get
            {
                return _subscribeState != null;
            }
        }

        /// <summary>
        /// HasNewSubscribe and HasNewUnsubscribe split HasNewState by the chosen value, and exactly
        /// one of them is true whenever HasNewState is.
        /// </summary>
        public bool HasNewSubscribe
        {
            get
            {
                return (_subscribeState != null && _subscribeState.Value);
            }
        }

        public bool HasNewUnsubscribe
        {
            get
            {
                return (_subscribeState != null && !_subscribeState.Value);
            }
        }

        public string ChannelValue
        {
            get
            {
                return _parent.FieldValue;
            }
        }

        /// <summary>
        /// Records unsubscribe as the user's choice through the setter, which also updates the
        /// parent source.
        /// </summary>
        private void DoubleOptInChecked()
        {
            SubscribeState = false;
            RaisePropertyChanged("ShowDoubleOptInMessage");
        }

        /// <summary>
        /// Undoes the choice: SubscribeState falls back to the derived default, IsDefault can
        /// become true again, and the parent is updated as it is after a set.
        /// </summary>
        public void DeleteNewMCState()
        {
            _subscribeState = null;
            RaisePropertyChanges();
            _parent.UpdateConsentItems();
        }

        internal void RaisePropertyChanges()
        {
            RaisePropertyChanged("SubscribeState");
            RaisePropertyChanged("IsDefault");
            RaisePropertyChanged("ShowDoubleOptInMessage");
            RaisePropertyChanged("HasNewState");
            RaisePropertyChanged("IsVisible");
            RaisePropertyChanged("HasNewSubscribe");
            RaisePropertyChanged("HasNewUnsubscribe");
        }

        /// <summary>
        /// Product lines use the product display name, or else look up the product's name__v by id.
        /// Content type lines do the same for the content type. Other lines use the sub-channel
        /// display name, or else its key. A lookup that finds nothing leaves null, which becomes an
        /// empty string so the value is still cached.
        /// </summary>
        public string Label
        {
            get
            {
                if (_label == null)
                {
                    if (_IsProductLine)
                    {
                        if (String.IsNullOrEmpty(_consentLine.product_display_name__v))
                        {
                            SObject obj = DataServiceUtils.GetObjectFromId("product__v", _consentLine.product__v,
                                new List<string> {"name__v"});
                            if (obj != null)
                                _label = obj.name__v;
                        }
                        else
                        {
                            _label = _consentLine.product_display_name__v;
                        }
                    }
                    else if (_IsContentType)
                    {
                        if (String.IsNullOrEmpty(_consentLine.content_type_display_name__v))
                        {
                            var obj = DataServiceUtils.GetObjectFromId("content_type__v",
                                _consentLine.content_type__v, new List<string> {"name__v"});
                            if (obj != null)
                                _label = obj.name__v;
                        }
                        else
                        {
                            _label = _consentLine.content_type_display_name__v;
                        }
                    }
                    else
                    {
                        _label = _consentLine.sub_channel_display_name__v;
                        if (String.IsNullOrEmpty(_label))
                        {
                            _label = _consentLine.sub_channel_key__v;
                        }
                    }

                    if (_label == null)
                        _label = String.Empty;
                }
                return _label;
            }
        }

        /// <summary>
        /// Cached like Label. Product lines use the detail group display name, or else the name of
        /// the detail group's product record, or else the localized Common text, which also sets
        /// UsingCommonLabel. Content type and sub-channel lines both take group_by__v.
        /// </summary>
        public string GroupLabel
        {
            get
            {
                if (_groupLabel == null)
                {
                    _UsingCommonLabel = false;
                    if (_IsProductLine)
                    {
                        if (String.IsNullOrEmpty(_consentLine.detail_group_display_name__v))
                        {
                            SObject obj = DataServiceUtils.GetObjectFromId("product__v", _consentLine.detail_group__v,
                                new List<string> { "name__v"});
                            if (obj != null)
                                _groupLabel = obj.name__v;
                            else
                            {
                                _groupLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common");
                                _UsingCommonLabel = true;
                            }
                        }
                        else
                        {
                            _groupLabel = _consentLine.detail_group_display_name__v;
                        }
                    }
                    else
                    {
                        _groupLabel = _consentLine.group_by__v;
                    }

                    if (_groupLabel == null)
                        _groupLabel = String.Empty;
                }
                return _groupLabel;
            }
        }

        /// <summary>
        /// Meaningful only after GroupLabel has been read once; later reads return the cached label
        /// and leave the flag as it was.
        /// </summary>
        public bool UsingCommonLabel
        {
            get
            {
                return _UsingCommonLabel;
            }
        }

        public bool HasSubChannelInfo
        {
            get
            {
                if (!_IsProductLine && !_IsContentType && !String.IsNullOrEmpty(_consentLine.sub_channel_description__v) )
                    return true;

                return false;
            }
        }

        public string SubChannelDescription
        {
            get
            {
                return _consentLine.sub_channel_description__v;
            }
        }
        

        public MConsentType ConsentType
        {
            get { return _consentType; }
        }

        public MConsentLine Line
        {
            get { return _consentLine; }
        }

        public string PrimaryLabel
        {
            get { return this.Label; }
        }

        /// <summary>
        /// Reads the backing field rather than GroupLabel, so it is null until GroupLabel has been
        /// read.
        /// </summary>
        public string SecondaryLabel
        {
            get { return this._groupLabel; }
        }

        public string SubscribeLabel
        {
            get 
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CHANNEL_SUBSCRIBE,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Subscribe");
            }
        }

        public string UnsubscribeLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CHANNEL_UNSUBSCRIBE,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Unsubscribe");
            }
        }

        public string BouncedEmailLabel
        {
            get
            {
                return this._parent.BouncedEmailLabel;
            }
        }

        public bool HasBouncedEmails
        {
            get
            {
                return this._parent.HasBouncedEmails;
            }
        }

        /// <summary>
        /// Each id accessor returns its field only for the matching line kind and an empty string
        /// otherwise, so only the ids of this line's kind are filled.
        /// </summary>
        public string ProductId
        {
            get
            {
                if (_IsProductLine)
                    return _consentLine.product__v;
                return String.Empty;
            }
        }

        public string ProductDetailGroupId
        {
            get
            {
                if (_IsProductLine)
                    return _consentLine.detail_group__v;
                return String.Empty;
            }
        }

        public string SubChannelKey
        {
            get
            {
                if (!_IsProductLine && !_IsContentType)
                    return _consentLine.sub_channel_key__v;
                return String.Empty;
            }
        }

        public string ContentTypeId
        {
            get
            {
                if (_IsContentType)
                    return _consentLine.content_type__v;
                return String.Empty;
            }
        }

        public string LineId
        {
            get
            {
                return _consentLine.id;
            }
        }

        public VMConsentSource ConsentSource
        {
            get
            {
                return _parent;
            }
        }

        public string UndoMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNDO,
                    MessageCatalogConstants.MSG_CAT_TABLET,
                    "Undo");
            }
        }

        public bool ShowBottomBorder
        {
            get
            {
                return _showBottomBorder;
            }
            set
            {
                if (_showBottomBorder == value)
                    return;

                _showBottomBorder = value;
                RaisePropertyChanged("ShowBottomBorder");
            }
        }
        #endregion

        /// <summary>
        /// Refreshes the pending email details when there are any, and always re-notifies
        /// AllowConsentResend because that flag is computed from those details.
        /// </summary>
        internal void RebuildDoubleOptInDetails()
        {
            if (this.VMDoubleOptInDetails != null)
            {
                this.VMDoubleOptInDetails.RebuildEmailList();
            }
            
            RaisePropertyChanged("AllowConsentResend");
        }

        /// <summary>
        /// Decides which stored record governs this line and sets the default state from it. The
        /// steps run in order: filter to this line, take the first record that meets the type's
        /// restriction, fall back to legacy marketing records for approved email types, compare
        /// with the source's own latest records by capture time, then resolve pending double
        /// opt-in.
        /// </summary>
        internal void UpdateMcConsents()
        {
            var latestConsent = (MMultiChannelConsent)null;
            var latestConfirmedConsent = (MMultiChannelConsent)null;
            // With a source that has a channel value, a record matches on that value
            // case-insensitively, and its consent type and line id are not checked. With a blank
            // source, a record must carry this consent type and line id and have no channel value.
            // In both cases the key for the line kind must match: product and detail group,
            // content type, or sub-channel key.
            var consentList = this._mcConsent
                .Where(x =>
                {
                    if (!this._parent.IsBlankSource)
                    {
                        if (string.Compare(x.channel_value__v, this._parent.FieldValue, true) != 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (x.consent_type__v != this._consentType.id ||
                            x.consent_line__v != this._consentLine.id ||
                            !string.IsNullOrEmpty(x.channel_value__v))
                        {
                            return false;
                        }
                    }

                    if (this._IsProductLine)
                    {
                        if (x.product__v != this._consentLine.product__v ||
                            x.detail_group__v != this._consentLine.detail_group__v)
                        {
                            return false;
                        }
                    }
                    else if (this._IsContentType)
                    {
                        if (x.content_type__v != this._consentLine.content_type__v)
                        {
                            return false;
                        }
                    }
                    else if (x.sub_channel_key__v != this._consentLine.sub_channel_key__v)
                    {
                        return false;
                    }
                    return true;
                }).ToList();

            // Deferred query, enumerated again below for the confirmed record; FirstOrDefault
            // takes the first in the supplied list order, so that order decides which record
            // counts as latest.
            var matchingConsentList = consentList.Where(x => MarketingConsentHelper.MatchesRestriction(x, ConsentSource.VMConsentType));
            
            latestConsent = matchingConsentList.FirstOrDefault();

            // The fallback applies only when nothing matched, the source type is an approved email
            // type, and this consent type is restricted to marketing. It then accepts records of
            // the legacy channel's object type or records marked marketing. A blank or unknown
            // legacy channel leaves the restricted result, which is empty, in place.
            if (latestConsent == null &&
                ConsentSource.VMConsentType.IsApprovedEmailType && string.Equals(_consentType.consent_restricted_to__v, MobileEnum.ConsentRestrictedTo.marketing__v.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                var legacyObjectType = string.IsNullOrWhiteSpace(_consentType.legacy_consent_channel__v) ? null :
                   _metadataProvider.GetObjectTypeByApiName( 
                    _consentType.legacy_consent_channel__v,
                    "multichannel_consent__v", ObjectTypeFilter.None);

                if (legacyObjectType != null)
                {
                    matchingConsentList = consentList.Where(x =>
                        x.object_type__v == legacyObjectType.Id || x.consent_restricted_to__v ==
                        MobileEnum.ConsentRestrictedTo.marketing__v.ToString());

                    latestConsent = matchingConsentList.FirstOrDefault();
                }
            }
            
            // The first record that is not pending, taken from whichever list was chosen above; it
            // may be an opt-out.
            latestConfirmedConsent = matchingConsentList
                .Where(x => x.opt_type__v != MobileEnum.OptTypeEnum.opt_in_pending__v.ToString()).FirstOrDefault();
            // The source's own latest record wins when the line has none or when the source's
            // record was captured later; a tie keeps the line's record.
            if (_parent.LatestConsent != null)
            {
                if (latestConsent == null)
                {
                    latestConsent = _parent.LatestConsent;
                }
                else
                {
                    if (EmailValidation.MCC_CaptureDateTime(_parent.LatestConsent) >
                        EmailValidation.MCC_CaptureDateTime(latestConsent))
                    {
                        latestConsent = _parent.LatestConsent;
                    }

                }
            }

            // Same rule for the confirmed record, using the source's ConfirmedConsent.
            if (_parent.ConfirmedConsent != null)
            {
                if (latestConfirmedConsent == null)
                {
                    latestConfirmedConsent = _parent.ConfirmedConsent;
                }
                else
                {
                    // This compares the source's confirmed consent against the line's confirmed
                    // consent.
                    if (EmailValidation.MCC_CaptureDateTime(_parent.ConfirmedConsent) >
                        EmailValidation.MCC_CaptureDateTime(latestConfirmedConsent))
                    {
                        latestConfirmedConsent = _parent.ConfirmedConsent;
                    }

                }
            }

            // Example: the latest record is pending and the confirmed one is opt_in, so the opt_in
            // record governs. If the type defaults to on and there is no confirmed record, no
            // record governs and the type default applies. A confirmed opt-out keeps the pending
            // record, and so does a missing confirmed record when the type defaults to off.
            _existingConsent = latestConsent;
            if (_existingConsent != null &&
                _existingConsent.opt_type__v == MobileEnum.OptTypeEnum.opt_in_pending__v.ToString())
            {
                //In the default state when MCC is in double optin,
                //Check if VO has last MCC with optin consent.
                //If TRUE set the "_existingConsent" to VO last MCC
                if (_parent.VMConsentType.DefaultState)
                {
                    if (latestConfirmedConsent == null)
                    {
                        _existingConsent = null;
                    }
                    else if (latestConfirmedConsent.opt_type__v == MobileEnum.OptTypeEnum.opt_in__v.ToString())
                    {
                        _existingConsent = latestConfirmedConsent;
                    }
                }
                else if (latestConfirmedConsent != null &&
                         latestConfirmedConsent.opt_type__v == MobileEnum.OptTypeEnum.opt_in__v.ToString())
                {
                    _existingConsent = latestConfirmedConsent;
                }
            }

            // Both opt_in and pending records start checked, and any other opt type starts
            // unchecked. Double opt-in details are built only when the governing record is
            // pending, from its sent email and transaction id.
            if (_existingConsent != null)
            {
                if (_existingConsent.opt_type__v == MobileEnum.OptTypeEnum.opt_in__v.ToString())
                    this._defaultState = true;
                else
                    this._defaultState = _existingConsent.opt_type__v == MobileEnum.OptTypeEnum.opt_in_pending__v.ToString();

                if (_existingConsent.opt_type__v == MobileEnum.OptTypeEnum.opt_in_pending__v.ToString())
                {
                    this.VMDoubleOptInDetails =
                        new VMDoubleOptInDetails(_existingConsent.sent_email__v,
                            _existingConsent.related_transaction_id__v);
                }
            }
            else
            {
                // With no governing record, the consent type's default applies.
                this._defaultState = _parent.VMConsentType.DefaultState;
            }

            // All of these properties are computed from the fields set above, so they are
            // re-notified after every recompute.
            RaisePropertyChanges();
            RaisePropertyChanged("SubscribeState");
            RaisePropertyChanged("CollapseSection");
            RaisePropertyChanged("IsDefault");
            RaisePropertyChanged("ShowDoubleOptInMessage");
            RaisePropertyChanged("HasBouncedEmails");
            RaisePropertyChanged("AllowConsentResend");
        }
        /// <summary>
        /// Drops the references to the parent, records and dialog command; many getters read these
        /// fields, so the line cannot be used after Cleanup.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            _parent = null;
            _mcConsent = null;
            _consentType = null;
            _consentLine = null;

            _VMTortenexWarningMVVM.OKCommand = null;
            _VMTortenexWarningMVVM.OkParameter = null;
            _VMTortenexWarningMVVM = null;
        }
    }
}
