/*
 * Presents one consent source, which is either a channel value read from a field of a source
 * record or, when no record or field is given, the consent type on its own as a blank source. The
 * constructor sets up the field, then works out the bounce status and the stored consent for the
 * current value, then builds the ordered consent lines and groups. A subscribe-all or
 * unsubscribe-all choice made on the source takes priority over choices made on single lines.
 * UpdateConsentItems gathers the pending opt-ins and opt-outs and reports them through the counts
 * command. Editing the source field goes through EditSource, then SaveEdit or CancelEdit, with an
 * optional DCR notes step before CompleteEditOperation saves the record or marks it modified.
 */
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Data;
using QRCoder;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.ConfigurationProvider;
using Tortenex.CrmDesktop.VelreVo;
using SeltaVo.Controller;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service.Query;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.View;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Network;
using SeltaVo.ViewModel.Picklist;
using SeltaVo.ViewModel.Picklist.PicklistItems;
using SeltaVo.ViewModel.Remote;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.ConsentCapture
{
    /// <summary>
    /// Implements IMCConsentState so the source can go into NewOptIns and NewOptOuts in the same
    /// way as its lines. It implements IFieldErrorSupport so validation messages can be stored per
    /// field name and shown against the source field editor.
    /// </summary>
    public class VMConsentSource : TortenexObservableObject, IFieldErrorSupport, IMCConsentState
    {
        /// <summary>
        /// Resolved through the service locator when the instance is created, so the locator must
        /// be set up before any source is built.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private string _acctId;
        private string _fieldName;
        private SObject _srcSobj;
        private List<MMultiChannelConsent> _mcConsent;
        /// <summary>
        /// The code treats the first matching record in _mcConsent as the latest, so the order of
        /// the list passed in decides which record wins. _existingConsent is the record that is
        /// shown after the pending double opt-in rules in UpdateMcConsents are applied.
        /// </summary>
        private MMultiChannelConsent _existingConsent = null;
        private MMultiChannelConsent _latestConsent = null;
        /// <summary>
        /// First matching record whose opt type is not opt_in_pending__v, meaning the most recent
        /// consent that no longer waits for confirmation.
        /// </summary>
        private MMultiChannelConsent _confirmedConsent = null;
        private MConsentType _consentType;
        /// <summary>
        /// Preference passed in by the caller. ShowSubcribeAll still shows the buttons when there
        /// are no lines, and hides them while the field is blank.
        /// </summary>
        private bool _ShowSubcribeAll = true;
        private DescribeFieldConfig _desc;
        private Field _fld;
        /// <summary>
        /// Keyed by field name. The constructor adds an empty list for the source field so that
        /// lookups and clears find an entry.
        /// </summary>
        private Dictionary<string, ObservableCollection<string>> _fieldErrors = new Dictionary<string, ObservableCollection<string>>();
        /// <summary>
        /// Rebuilt by UpdateConsentItems. It holds either this source on its own, when a
        /// source-level choice exists, or the lines that have new states.
        /// </summary>
        private ObservableCollection<IMCConsentState> _NewOptIns = new ObservableCollection<IMCConsentState>();
        private ObservableCollection<IMCConsentState> _NewOptOuts = new ObservableCollection<IMCConsentState>();

        /// <summary>
        /// Raw line definitions kept from construction. BuildConsentLines turns them into
        /// VMConsentLine instances in Lines and sorts those into Groups.
        /// </summary>
        private List<MConsentLine> _consentLines;
        private ObservableCollection<VMConsentLine> _lines = new ObservableCollection<VMConsentLine>();
        private ObservableCollection<VMConsentGroup> _groups = new ObservableCollection<VMConsentGroup>();

        /// <summary>
        /// Supplied by the owner. EditSource runs it with this source to open the editor, and
        /// finish-edit is run with true after a completed edit or false after a cancel.
        /// </summary>
        private RelayCommand<VMConsentSource> _editCommand;
        private RelayCommand<bool> _finishEditCommand = null;
        private RelayCommand _saveCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _UpdateCountsCommand;

        private VMConsentType _vmConstentType;
        private VMTortenexWarningMVVM _VMTortenexWarningMVVM;

        private bool _showBottomDivider = true;

        // Button to resend double opt-in email
        private RelayCommand<object> _resendDoubleOptin;

        /// <summary>
        /// A separate view model for the same record, created in the _PREPARE state. It does the
        /// validation, the DCR checks and the save. ExecuteSave replaces it after each save.
        /// </summary>
        private VMBase _vmbase;
        private TortenexPageField _pageField;
        private DescribeFieldConfig _ctrl;
        /// <summary>
        /// When true, edits stay on the source record and only SourceModified is set. When false,
        /// CompleteEditOperation saves at once through ExecuteSave.
        /// </summary>
        private bool _saveEditsAtSave;
        /// <summary>
        /// Only read after an immediate save, to decide whether a background sync is triggered.
        /// </summary>
        private bool _isSafeToQueue;
        /// <summary>
        /// Set in the constructor when there is no source record or no field name. Most members
        /// then skip all field access.
        /// </summary>
        private bool _blankSource;
        /// <summary>
        /// Written as a side effect of the FieldViewValue getter. ShowAddButton, ShowEditButton and
        /// ShowSubcribeAll therefore reflect the last time that getter ran.
        /// </summary>
        private bool _fieldBlank;
        /// <summary>
        /// State shown when no new choice exists. It comes from the existing consent, or from the
        /// consent type default when there is no existing consent.
        /// </summary>
        private bool _defaultState;
        /// <summary>
        /// Null means the user has made no source-level choice. True means subscribe all and false
        /// means unsubscribe all.
        /// </summary>
        private bool? _subscribeState;
        private string _bouncedEmailLabel = null;
        private bool _hasBouncedEmails = false;
        private RelayCommand _doubleOptInCommand;
        private RelayCommand _subscribeAllCommand;
        private RelayCommand _unSubScribeAllCommand;
        private RelayCommand _viewEmailCommand;
        private RelayCommand _localEdit;
        private RelayCommand _deleteNewMcCommand;
        private VMDoubleOptInDetails _VMDoubleOptInDetails;

        // Option settings
        private bool _showOptInSeperator;
        private bool _showOptOutSeperator;

        // DCR Notes
        private string _dcrNotesTitle;
        private string _DCRNotesColumnFieldLabel;
        private string _DCRNotesColumnOldValue;
        private string _DCRNotesColumnNewValue;
        private string _DCRNotesErrorText;
        private bool _showDRCNotesPopup;
        private RelayCommand _DCRNotesCancelCommand;
        private RelayCommand _DCRNotesSubmitCommand;

        /// <summary>
        /// Captured by EditSource before the editor opens. Later steps compare the edited value
        /// against it, and cancel or DCR handling write it back.
        /// </summary>
        private object _oldFieldValue;
        /// <summary>
        /// Raised while the SubscribeState setter resets every line. Any UpdateConsentItems call
        /// made during that time returns at once, and the lists are rebuilt a single time
        /// afterwards.
        /// </summary>
        private bool _skipUpdateConsent;

        /// <summary>
        /// Builds a blank source by passing null for the record and the field name, so the channel
        /// title stands in for a field value.
        /// </summary>
        public VMConsentSource(
            String AccountID,
            VMConsentType ConsentType,
            bool ShowSubscribeAll,
            bool SaveEditsAtSave,
            bool IsSafeToQueue,
            List<MMultiChannelConsent> mcConsent,
            List<MConsentLine> Lines,
            RelayCommand<VMConsentSource> editCommand,
            RelayCommand<bool> finishEditCommand,
            RelayCommand UpdateCountsCommand,
            RelayCommand<object> ResendDoubleOptIn
            ) : this(AccountID, ConsentType, null, null, ShowSubscribeAll, SaveEditsAtSave, IsSafeToQueue, mcConsent, Lines, editCommand, finishEditCommand, UpdateCountsCommand, ResendDoubleOptIn)
        {
        }

        /// <summary>
        /// A maintainer must keep the order of the steps. The source fields and the page field are
        /// set up first, because UpdateBounceStatus, UpdateMcConsents and BuildConsentLines at the
        /// end all read _blankSource, _fld and FieldValue.
        /// </summary>
        public VMConsentSource(
            String AccountID,
            VMConsentType ConsentType,
            SObject SourceObject,
            string FieldName,
            bool ShowSubscribeAll,
            bool SaveEditsAtSave,
            bool IsSafeToQueue,
            List<MMultiChannelConsent> mcConsent,
            List<MConsentLine> Lines,
            RelayCommand<VMConsentSource> editCommand,
            RelayCommand<bool> finishEditCommand,
            RelayCommand UpdateCountsCommand,
            RelayCommand<object> ResendDoubleOptIn
            )
        {
            _acctId = AccountID;
            _mcConsent = mcConsent;
            _consentType = ConsentType.ConsentType;
            _isSafeToQueue = IsSafeToQueue;
            _vmConstentType = ConsentType;
            _consentLines = Lines;
            _editCommand = editCommand;
            _finishEditCommand = finishEditCommand;
            _UpdateCountsCommand = UpdateCountsCommand;
            _localEdit = new RelayCommand(EditSource);
            _ShowSubcribeAll = ShowSubscribeAll;
            _saveCommand = new RelayCommand(SaveEdit);
            _cancelCommand = new RelayCommand(CancelEdit);
            _deleteNewMcCommand = new RelayCommand(DeleteNewMCState);
            _saveEditsAtSave = SaveEditsAtSave;

            _resendDoubleOptin = ResendDoubleOptIn;

            _VMTortenexWarningMVVM = new VMTortenexWarningMVVM();
            // Confirmation dialog for resending the double opt-in email. Its OK action runs the
            // resend command with this source as the parameter, and AllowConsentResend also asks
            // that command whether it can run.
            _VMTortenexWarningMVVM.OKMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SEND, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Send");
            _VMTortenexWarningMVVM.MainMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_RESEND_CONFIRMATION_MESSAGE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Are you sure you want to resend the confirmation email?");
            _VMTortenexWarningMVVM.OKCommand = ResendDoubleOptIn;
            _VMTortenexWarningMVVM.OkParameter = this;

            // The catalog text has a {0} placeholder that is filled with the account's formatted
            // name. If the catalog gives back an empty string, _bouncedEmailLabel stays null.
            string bouncedEmailMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MC_APPROVED_EMAIL_BOUNCED_ERROR, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} has an invalid email address. Use a valid one or contact your system administrator.");
            if (!String.IsNullOrEmpty(bouncedEmailMessage))
            {
                _bouncedEmailLabel = String.Format(bouncedEmailMessage, _vmConstentType.AccountFormattedName);
            }

            // A null record or an empty field name each make the source blank. In that case _fld,
            // _desc, _vmbase and _pageField are never assigned.
            if (SourceObject == null || String.IsNullOrEmpty(FieldName))
            {
                _blankSource = true;
            }
            if (!_blankSource)
            {
                _srcSobj = SourceObject;
                _fieldName = FieldName;
                _fld = _metadataProvider.GetObjectField(_fieldName, _srcSobj.SObjName, true);
                _desc = new DescribeFieldConfig(_fld, null, null);                  // Create a fake describefield control
                // Works out a binding path for a field that has no section configuration, checking
                // three places in order. A property on the model type gives "Model.<name>". A
                // property on the view model type gives "<name>". Anything else falls back to
                // "Model.CustomFields[<name>]". For example, a field named email__v that exists on
                // the model type binds as "Model.email__v".
                if (String.IsNullOrEmpty(_desc.DescribeField.BindProperty))       // This is usually picked up in the section config, but item not configured
                {
                    Type modelType = SObjectBuilder.GetModelType(_srcSobj.SObjName);
                    PropertyInfo pi = modelType.GetRuntimeProperty(_desc.DescribeField.DefnField.Name);
                    if (pi != null)
                    {
                        _desc.DescribeField.BindProperty = "Model." + _desc.DescribeField.DefnField.Name;
                    }
                    else
                    {
                        Type viewModelType = ServiceLocator.Current.GetInstance<IViewModelBuilder>().GetViewModelType(_srcSobj.SObjName);
                        pi = viewModelType.GetRuntimeProperty(_desc.DescribeField.DefnField.Name);
                        if (pi != null)
                        {
                            _desc.DescribeField.BindProperty = _desc.DescribeField.DefnField.Name;
                        }
                        else
                        {
                            _desc.DescribeField.BindProperty = "Model.CustomFields[" + _desc.DescribeField.DefnField.Name + "]";
                        }
                    }
                }
                // Makes sure an error list exists for the source field before any validation runs.
                _fieldErrors[_fieldName] = new ObservableCollection<string>();
                object value = _srcSobj.GetValue(_fieldName); // we need to trigger the lazy loading on the field incase this is Json field. See SFA - 18781 for more info.

                // Builds the view model that carries validation and saving for this record, using
                // the record's id, object name and object type.
                _vmbase = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(_srcSobj.id, _srcSobj.SObjName, _srcSobj.object_type__v, eObjectState._PREPARE);
                if (_vmbase != null)
                {
                    _vmbase.PostInitInstance();
                }
                // Looks up the page field definition, including its DCR settings, that the editor
                // binds to.
                _pageField = ApprovedEmailUtils.GetPageFieldInfoWithDCR(_vmbase, _fld);

                if ((_pageField != null) && (_vmbase != null))
                {
                    // When edits are saved with the page, the field is made writable and the
                    // binding two-way so that changes land straight on the source record. The
                    // converter parameter still forces read-only display mode.
                    if (ConsentType.SaveEditsAtSave)
                    {
                        _pageField.VMField.ReadOnly = false;
                    }
                    _pageField.PageFieldBinding.ConverterParameter = new VMSourceToViewTargetParameter() { VMField = _pageField.VMField, VMObject = this, ForceReadOnlyMode = true };
                    if (ConsentType.SaveEditsAtSave)
                    {
                        _pageField.PageFieldBinding.Mode = BindingMode.TwoWay;
                    }
                    // Registers the field with the base view model so that its validation and DCR
                    // checks include it.
                    _vmbase.AddVMFields(new List<VMField> { _pageField.VMField });
                    _ctrl = _pageField.VMField.DescribeControl;
                    // Required comes from the page field rather than the field metadata, so the
                    // editor follows what the layout marks as required.
                    _desc.Required = _pageField.VMField.IsRequired;     // Take the required flag from the control, since a file pickup change may not be in the metadata
                    if (_pageField.VMField.DCRFieldTypeDefn != null)
                    {
                        // Stores the value as it was before editing as the field's
                        // BeforeChangeValue when the field has a DCR definition.
                        _pageField.VMField.BeforeChangeValue = _srcSobj.GetValue(_fieldName);
                    }
                }
            }

            // UpdateBounceStatus and UpdateMcConsents both key on FieldValue. BuildConsentLines
            // then hands _mcConsent and this source to every line.
            UpdateBounceStatus();
            UpdateMcConsents();
            BuildConsentLines();
        }


        /// <summary>
        /// Resend is allowed only when all of these hold: double opt-in details exist and allow a
        /// resend, the resend command exists and can run for this source, and no bounced email is
        /// recorded for the value.
        /// </summary>
        public bool AllowConsentResend
        {
            get
            {
                if (_VMDoubleOptInDetails == null || !_VMDoubleOptInDetails.AllowConsentResend)
                {
                    return false;
                }
                if ((_VMTortenexWarningMVVM?.OKCommand == null) || (!_VMTortenexWarningMVVM.OKCommand.CanExecute(this)))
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

        public VMTortenexWarningMVVM VMTortenexWarningMVVM
        {
            get
            {
                return _VMTortenexWarningMVVM;
            }
        }

        public string AccountID
        {
            get
            {
                return _acctId;
            }
        }

        public Boolean IsBlankSource
        {
            get
            {
                return _blankSource;
            }
        }

        /// <summary>
        /// Text of the source field. It is empty for a blank source or a null value, and otherwise
        /// the value's ToString().
        /// </summary>
        public String FieldValue
        {
            get
            {
                if (_blankSource)
                {
                    return string.Empty;
                }
                object value = _srcSobj.GetValue(_fieldName);
                if (value == null)
                {
                    return string.Empty;
                }
                return value.ToString();
            }
        }

        /// <summary>
        /// Gives the same text as FieldValue.
        /// </summary>
        public String ChannelValue
        {
            get
            {
                return FieldValue;
            }
        }

        public VMConsentType VMConsentType
        {
            get
            {
                return _vmConstentType;
            }
        }

        public TortenexPageField PageField
        {
            get
            {
                return _pageField;
            }
        }

        /// <summary>
        /// Gives "&lt;object&gt;.&lt;field&gt;". For example, object account__v and field email__v
        /// give "account__v.email__v". It is empty when either part is missing, so it is always
        /// empty for a blank source.
        /// </summary>
        public String Source
        {
            get
            {
                if (String.IsNullOrEmpty(_srcSobj?.SObjName) || String.IsNullOrEmpty(_fieldName))
                {
                    return string.Empty;
                }
                return _srcSobj.SObjName + "." + _fieldName;
            }
        }

        /// <summary>
        /// Apart from returning display text, this getter updates _fieldBlank and raises change
        /// notifications for the add and edit buttons. Reading it is what keeps those buttons in
        /// step with the field.
        /// </summary>
        public String FieldViewValue
        {
            get
            {
                if (_blankSource)
                {
                    return _vmConstentType.ChannelTitle;
                }
                else
                {
                    VMValueToViewConverter conv = new VMValueToViewConverter();
                    string prop = $"{_srcSobj.SObjName}.{_fieldName}";

                    // The record, the "<object>.<field>" path and an empty culture string are
                    // passed to the converter, which formats the value the same way as elsewhere
                    // in the view.
                    object valToShow = conv.Convert(_srcSobj, typeof(string), prop, string.Empty);
                    if (valToShow == null)
                    {
                        return String.Empty;
                    }
                    Field fld = _metadataProvider.GetObjectField(_fieldName, _srcSobj.SObjName, true);
                    // An empty formatted value gives a prompt built from the field label.
                    // Otherwise the result is "<value> (<label>)".
                    if (String.IsNullOrEmpty(valToShow.ToString()))
                    {
                        _fieldBlank = true;
                        RaisePropertyChanged("ShowAddButton");
                        RaisePropertyChanged("ShowEditButton");
                        return String.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_ADD_CHANNEL_SOURCE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Please enter a value for {0}"), fld.Label);
                    }
                    else
                    {
                        _fieldBlank = false;
                        RaisePropertyChanged("ShowAddButton");
                        RaisePropertyChanged("ShowEditButton");
                        return $"{valToShow} ({fld.Label})";
                    }
                }
            }
        }

        /// <summary>
        /// Getter falls back to the default state from the stored consent when the user has made no
        /// choice.
        /// </summary>
        public Boolean SubscribeState
        {
            get
            {
                if (_subscribeState.HasValue)
                {
                    return _subscribeState.Value;
                }
                return _defaultState;
            }
            set
            {
                // Compares the nullable state with the new value, so assigning the same value
                // again does nothing. Assigning any value when the state is null always counts as
                // a change.
                if (_subscribeState != value)
                {
                    // Choosing subscribe while the shown consent is a pending double opt-in works
                    // as an undo. DeleteNewMCState clears any new choice and the method returns
                    // without recording a subscribe.
                    if ((value == true) && (_existingConsent != null) && (_existingConsent.opt_type__v == "opt_in_pending__v"))
                    {
                        DeleteNewMCState();
                        return;
                    }
                    _subscribeState = value;
                    RaiseSubscribeStateChanged();
                    // A source-level choice replaces every line-level choice. Each line's new
                    // state is deleted and the groups are refreshed before the lists are rebuilt
                    // once.
                    _skipUpdateConsent = true;
                    foreach (VMConsentLine line in Lines)
                    {
                        line.DeleteNewMCState();
                    }
                    foreach (VMConsentGroup grp in Groups)
                    {
                        grp.RaisePropertyChanges();
                    }
                    _skipUpdateConsent = false;
                    UpdateConsentItems();
                    // The owning consent type is told to re-evaluate whether its section
                    // collapses.
                    this.VMConsentType.RaisePropertyChanged("CollapseSection");
                }
            }
        }

        public string BouncedEmailLabel
        {
            get
            {
                return _bouncedEmailLabel;
            }
        }

        public bool HasBouncedEmails
        {
            get
            {
                return _hasBouncedEmails;
            }
            set
            {
                // AllowConsentResend is raised as well because a bounced address blocks resends.
                SetProperty(ref _hasBouncedEmails, value);
                RaisePropertyChanged("AllowConsentResend");
            }
        }

        public string FieldName
        {
            get
            {
                return _fieldName;
            }
        }

        /// <summary>
        /// Commands are created on first access and then reused, so bindings always receive the
        /// same instance.
        /// </summary>
        public RelayCommand DoubleOptInToggleCommand
        {
            get
            {
                if (_doubleOptInCommand == null)
                {
                    _doubleOptInCommand = new RelayCommand(DoubleOptInChecked);
                }
                return _doubleOptInCommand;
            }
        }

        public RelayCommand SubscribeAllCommand
        {
            get
            {
                if (_subscribeAllCommand == null)
                {
                    _subscribeAllCommand = new RelayCommand(SubscribeAllAction);
                }
                return _subscribeAllCommand;
            }
        }

        public RelayCommand UnSubscribeAllCommand
        {
            get
            {
                if (_unSubScribeAllCommand == null)
                {
                    _unSubScribeAllCommand = new RelayCommand(UnSubscribeAllAction);
                }
                return _unSubScribeAllCommand;
            }
        }

        public RelayCommand ViewEmailCommand
        {
            get
            {
                return _viewEmailCommand ??= new RelayCommand(ViewEmailPopup);
            }
        }



        /// <summary>
        /// Gives "&lt;channel title&gt; (&lt;formatted value&gt;)" for a record source, and only
        /// the channel title for a blank source.
        /// </summary>
        public String SourceConfirmHeading
        {
            get
            {
                if (_blankSource)
                {
                    return _vmConstentType.ChannelTitle;
                }
                else
                {
                    VMValueToViewConverter conv = new VMValueToViewConverter();
                    string prop = $"{_srcSobj.SObjName}.{_fieldName}";
                    object valToShow = conv.Convert(_srcSobj, typeof(string), prop, string.Empty);
                    if (valToShow == null)
                    {
                        return String.Empty;
                    }
                    return $"{_vmConstentType.ChannelTitle} ({valToShow.ToString()})";
                }
            }
        }

        /// <summary>
        /// True only when there is no stored consent and no new choice.
        /// </summary>
        public Boolean IsDefault => _existingConsent == null && !_subscribeState.HasValue;

        /// <summary>
        /// A section with a source-level choice, or with no lines, is collapsed.
        /// </summary>
        public Boolean CollapseSection => (_subscribeState.HasValue) || (Lines.Count == 0);

        public Boolean ShowSubcribeAll
        {
            get
            {
                // For example, with the flag false, no lines and a non-blank field, the buttons
                // show. With a blank field they never show.
                return ((_ShowSubcribeAll) || (Lines.Count == 0)) && (!_fieldBlank);
            }
            set
            {
                if (_ShowSubcribeAll != value)
                {
                    _ShowSubcribeAll = value;
                    RaisePropertyChanged("ShowSubcribeAll");
                }
            }
        }

        public Boolean ShowAddButton
        {
            get
            {
                return CanEditSource && _fieldBlank;
            }
        }
        public Boolean ShowEditButton
        {
            get
            {
                return CanEditSource && !_fieldBlank;
            }
        }

        /// <summary>
        /// The checks run in order and the first one that fails returns false. Blank sources,
        /// sources with a subscribe-all choice, sources with pending line changes and fields that
        /// are not String or Object can never be edited.
        /// </summary>
        public Boolean CanEditSource
        {
            get
            {
                if (_blankSource) // Cannot edit a source that is blank
                {
                    return false;
                }
                if (_subscribeState != null) // Button functions in a different way in this case
                {
                    return false;
                }
                if (this.HasChanges) // Need to resolve changes before allowing a source edit
                {
                    return false;
                }
                if (_fld.Type != FieldType.String && _fld.Type != FieldType.Object) // Can only edit certain types of items
                {
                    return false;
                }
                // When saving with the page, editability comes from the field metadata. Otherwise
                // it comes from the page field's ReadOnly flag, and it is false when no page field
                // exists.
                if (_vmConstentType.SaveEditsAtSave) // Update directly onto the object, where the page handles edits
                {
                    return _fld.Editable && !_fld.FormulaField && !_fld.Rollup;
                }
                else  // Open popup window for user to manually edit the source object, which handles its own saves
                {
                    return _pageField != null && !_pageField.VMField.ReadOnly; 
                }
            }
        }

        public string SaveButtonText
        {
            get 
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            }
        }

        public string CancelButtonText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public string SubmitButtonText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit");
            }
        }

        public RelayCommand EditCommand
        {
            get
            {
                return _localEdit;
            }
        }

        public RelayCommand SaveEditCommand
        {
            get
            {
                return _saveCommand;
            }
        }

        public RelayCommand CancelEditCommand
        {
            get
            {
                return _cancelCommand;
            }
        }

        public RelayCommand DeleteNewMcCommand
        {
            get
            {
                return _deleteNewMcCommand;
            }
        }

        public DescribeFieldConfig DescribeFieldControl
        {
            get
            {
                return _desc;
            }
        }

        /// <summary>
        /// Assignments are ignored, and nothing in this class changes _srcSobj after construction.
        /// </summary>
        public SObject Model
        {
            get
            {
                return _srcSobj;
            }
            set
            {
                // Do nothing
            }
        }

        // IFieldErrorSupport property implementations
        public Dictionary<string, ObservableCollection<string>> FieldErrors
        {
            // Assignments are ignored. ClearFieldErrorCollection and SaveEdit change the backing
            // dictionary directly.
            get
            {
                return _fieldErrors;
            }
            set
            {
                // Do nothing
            }
        }

        public ObservableCollection<IMCConsentState> NewOptIns
        {
            get
            {
                return _NewOptIns;
            }
        }

        public ObservableCollection<IMCConsentState> NewOptOuts
        {
            get
            {
                return _NewOptOuts;
            }
        }

        public ObservableCollection<VMConsentLine> Lines
        {
            get
            {
                return _lines;
            }
        }

        public ObservableCollection<VMConsentGroup> Groups
        {
            get
            {
                return _groups;
            }
        }

        /// <summary>
        /// Gives 0 when Groups is null.
        /// </summary>
        public Int32 GroupCount
        {
            get
            {
                return Groups?.Count ?? 0;
            }
        }

        public Boolean IsSubscribeAllEnabled
        {
            get
            {
                // Subscribe-all is disabled only while subscribe is the current new choice. A null
                // state leaves both buttons enabled.
                return !(_subscribeState == true);
            }
        }

        public Boolean IsUnSubscribeAllEnabled
        {
            get
            {
                return !(_subscribeState == false);
            }
        }

        public String PrimaryLabel
        {
            get
            {
                // The unsubscribe label shows when the effective state is false, whether it comes
                // from a new choice or from the default.
                if (SubscribeState == false)
                {
                    return UnSubscribeAll;
                }
                return SubscribeAll;
            }
        }

        public string SecondaryLabel
        {
            get
            {
                return String.Empty;
            }
        }

        public MConsentType ConsentType
        {
            get
            {
                return _consentType;
            }
        }

        public MMultiChannelConsent ExistingConsent
        {
            get
            {
                return _existingConsent;
            }
        }

        public MMultiChannelConsent LatestConsent
        {
            get
            {
                return _latestConsent;
            }
        }

        public MMultiChannelConsent ConfirmedConsent
        {
            get
            {
                return _confirmedConsent;
            }
        }

        /// <summary>
        /// Shown only when there is no new choice and the shown consent is still pending
        /// confirmation. Any new choice hides the message.
        /// </summary>
        public bool ShowDoubleOptInMessage
        {
            get
            {
                if (_subscribeState != null)
                {
                    return false;
                }
                if (_existingConsent != null)
                {
                    if (_existingConsent.opt_type__v == "opt_in_pending__v")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool ShowDoubleOptInHyperLink
        {
            get
            {
                // The link shows only on sources without lines.
                return ShowDoubleOptInMessage && Lines.Count == 0;
            }
        }

        public string SubscribeAll
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_SUBSCRIBE_ALL, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Subscribe All");
            }
        }

        public string UnSubscribeAll
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_UNSUBSCRIBE_ALL, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Unsubscribe All");
            }
        }

        public string DoubleOptInMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_PENDING, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Confirmation Pending");
            }
        }

        public string UndoMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNDO, MessageCatalogConstants.MSG_CAT_TABLET, "Undo");
            }
        }

        public string DoubleOptInViewMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_TIMELINE_VIEW_EMAIL, MessageCatalogConstants.MSG_CAT_COMMON, "View Email");
            }
        }

        public string DoubleOptInConfirm
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_RESEND_CONFIRMATION, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Resend Confirmation");
            }
        }

        public string DoubleOptInHelp
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_HELP, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Account must click link in confirmation email to verify consent");
            }
        }

        public string ChannelSubscribeLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CHANNEL_SUBSCRIBE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Subscribe All");
            }
        }

        public String ProductId => String.Empty;        // Source does not have this context

        public String ProductDetailGroupId => String.Empty;        // Source does not have this context

        public String ContentTypeId => String.Empty;        // Source does not have this context

        public String SubChannelKey => String.Empty;        // Source does not have this context

        public String LineId => String.Empty;                       // Source does not have this context

        /// <summary>
        /// Returns itself, so code working through IMCConsentState can reach the source from either
        /// a source or a line.
        /// </summary>
        public VMConsentSource ConsentSource => this;

        public VMDoubleOptInDetails VMDoubleOptInDetails
        {
            get
            {
                return _VMDoubleOptInDetails;
            }
            set
            {
                if (_VMDoubleOptInDetails != value)
                {
                    _VMDoubleOptInDetails = value;
                    RaisePropertyChanged("VMDoubleOptInDetails");
                }
            }
        }

        public Boolean HasNewState => _subscribeState != null;

        public Boolean HasNewSubscribe => _subscribeState != null && _subscribeState.Value == true;

        public Boolean HasNewUnsubscribe => _subscribeState != null && _subscribeState.Value == false;

        /// <summary>
        /// A record source always shows its label. A blank source shows it only once a new state
        /// has been chosen, and the same rule applies to the subscribe and unsubscribe variants
        /// below.
        /// </summary>
        public Boolean ShowSourceLabel
        {
            get
            {
                if (!_blankSource)
                {
                    return true;
                }
                return HasNewState;
            }
        }

        public Boolean ShowSubscribeSourceLabel
        {
            get
            {
                if (!_blankSource)
                {
                    return true;
                }
                return HasNewSubscribe;
            }
        }

        public Boolean ShowUnsubscribeSourceLabel
        {
            get
            {
                if (!_blankSource)
                {
                    return true;
                }
                return HasNewUnsubscribe;
            }
        }

        /// <summary>
        /// True when UpdateConsentItems has collected at least one new opt-in or opt-out.
        /// CanEditSource reads it to block editing while changes are unresolved.
        /// </summary>
        public Boolean HasChanges
        {
            get
            {
                return NewOptIns.Count > 0 || NewOptOuts.Count > 0;
            }
        }

        public Boolean HasSubscribeChanges
        {
            get
            {
                return NewOptIns.Count > 0;
            }
        }

        public Boolean HasUnsubscribeChanges
        {
            get
            {
                return NewOptOuts.Count > 0;
            }
        }

        public Boolean ShowOptInSeperator
        {
            get
            {
                return _showOptInSeperator;
            }
            set
            {
                if (_showOptInSeperator != value)
                {
                    _showOptInSeperator = value;
                    RaisePropertyChanged("ShowOptInSeperator");
                }
            }
        }

        public Boolean ShowOptOutSeperator
        {
            get
            {
                return _showOptOutSeperator;
            }
            set
            {
                if (_showOptOutSeperator != value)
                {
                    _showOptOutSeperator = value;
                    RaisePropertyChanged("ShowOptOutSeperator");
                }
            }
        }

        public bool IsValid
        {
            get
            {
                // A blank source has no field to fill in, so it is always valid.
                if (IsBlankSource)
                {
                    return true;
                }
                // Only valid if a field value is present
                if (String.IsNullOrEmpty(FieldValue))
                {
                    return false;
                }
                return true;
            }
        }

        // The property is DCR-aware (references backing VMField types)
        public Boolean IsDCR
        {
            get
            {
                // DCR handling needs the page field, the base view model and the field metadata,
                // so a blank source is never a DCR source.
                if ((_pageField == null) || (_vmbase == null) || (_fld == null))
                {
                    return false;
                }
                return _pageField?.VMField.DCRFieldTypeDefn != null;
            }
        }

        /// <summary>
        /// returns true if there is a pending DCR for this field or field type
        /// </summary>
        public bool ShowDCRPending
        {
            get
            {
                // Pending is reported only when the base view model supports DCR and reports a
                // pending request for this field's name.
                if (IsDCR) // Checks for DCR configuration
                {
                    if (_pageField != null) // Check for page item
                    {
                        IVMBaseDCR viewModel = _vmbase as IVMBaseDCR;
                        if ((viewModel != null) && (_fld != null))
                        {
                            if (viewModel.HasPendingDRC(_fld.Name))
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
        /// returns true if the key indicator is required due to DCRs
        /// </summary>
        /// <returns>true if the indicator should be shown</returns>
        public bool ShowDCRKey
        {
            get
            {
                // The key icon shows only for Editable and Sensitive DCR field types.
                if (IsDCR) // Checks for DCR configuration
                {
                    if (_pageField != null) // Check for page item
                    {
                        if ((_vmbase != null) && (_fld != null))
                        {
                            DCRFieldType fieldType = _pageField.VMField.GetDCRFieldType();
                            if (fieldType == DCRFieldType.Editable || fieldType == DCRFieldType.Sensitive) // only these need the key indicator
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        public DCRButtonStyle DCRKeyStyle
        {
            get
            {
                if (!ShowDCRKey)
                {
                    return DCRButtonStyle.None;
                }
                // Editable maps to the plain DCR style and Sensitive to the required style. Every
                // other type maps to None.
                DCRFieldType? pageField = _pageField.VMField.GetDCRFieldType();
                switch (pageField)
                {
                    case DCRFieldType.Editable:
                        {
                            return DCRButtonStyle.DCRButtonStyle;
                        }
                    case DCRFieldType.Sensitive:
                        {
                            return DCRButtonStyle.DCRRequiredButtonStyle;
                        }
                    default:
                        {
                            break;
                        }
                }
                return DCRButtonStyle.None;
            }
        }

        public DCRButtonStyle DCRPendingStyle
        {
            get
            {
                DCRFieldType? pageField;
                if (!ShowDCRPending)
                {
                    return DCRButtonStyle.None;
                }
                // The pending style also covers History and Immutable fields, which use the plain
                // pending style. Sensitive uses the pending required style.
                pageField = _pageField.VMField.GetDCRFieldType();
                switch (pageField)
                {
                    case DCRFieldType.Editable:
                        {
                            return DCRButtonStyle.DCRPendingButtonStyle;
                        }
                    case DCRFieldType.Sensitive:
                        {
                            return DCRButtonStyle.DCRPendingRequiredButtonStyle;
                        }
                    case DCRFieldType.History:
                    case DCRFieldType.Immutable:
                        {
                            return DCRButtonStyle.DCRPendingButtonStyle;
                        }
                }
                return DCRButtonStyle.None;
            }
        }

        public string DCRKeyMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_LOCK_ICON_MESSAGE, MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_MODIFY);
            }
        }

        public string DCRPendingMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_DCR_EXIST, MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_PENDING);
            }
        }

        public string DCRNotesTitle
        {
            get
            {
                // Starts from a built-in title and replaces it with the data_change_request__v
                // object label when metadata exists. Because the cache only holds non-empty
                // values, an empty label means the lookup runs again on each read.
                if (String.IsNullOrEmpty(_dcrNotesTitle))
                {
                    _dcrNotesTitle = "Data Change Request";
                    DescribeObjectResult objDescribe = _metadataProvider.GetDescribeObjectResult("data_change_request__v");
                    if (objDescribe != null)
                    {
                        _dcrNotesTitle = objDescribe.Label;
                    }
                }
                return _dcrNotesTitle;
            }
        }

        public String DCRNotesErrorTextLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_APPROVAL_REQUIRED, MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_APPROVAL_REQUIRED);
            }
        }

        /// <summary>
        /// Label to use instead of the hardcoded field name in DCR Notes
        /// </summary>
        public string DCRNotesColumnFieldLabel
        {
            get
            {
                // Same caching pattern for each column header, which read the field_name__v,
                // old_value__v and new_value__v labels of data_change_request_line__v.
                if (String.IsNullOrEmpty(_DCRNotesColumnFieldLabel))
                {
                    _DCRNotesColumnFieldLabel = "Field";     // Default value
                    Field @field = _metadataProvider.GetObjectField("field_name__v", "data_change_request_line__v", true);
                    if (@field != null)
                    {
                        _DCRNotesColumnFieldLabel = @field.Label;
                    }
                }
                return _DCRNotesColumnFieldLabel;
            }
        }

        public string DCRNotesColumnOldValueLabel
        {
            get
            {
                if (String.IsNullOrEmpty(_DCRNotesColumnOldValue))
                {
                    _DCRNotesColumnOldValue = "Current Value";
                    Field @field = _metadataProvider.GetObjectField("old_value__v", "data_change_request_line__v", true);
                    if (@field != null)
                    {
                        _DCRNotesColumnOldValue = @field.Label;
                    }
                }
                return _DCRNotesColumnOldValue;
            }
        }

        public string DCRNotesColumnNewValueLabel
        {
            get
            {
                if (String.IsNullOrEmpty(_DCRNotesColumnNewValue))
                {
                    _DCRNotesColumnNewValue = "New Value";
                    Field @field = _metadataProvider.GetObjectField("new_value__v", "data_change_request_line__v", true);
                    if (@field != null)
                    {
                        _DCRNotesColumnNewValue = @field.Label;
                    }
                }
                return _DCRNotesColumnNewValue;
            }
        }

        public Boolean HasDCRNotes
        {
            get
            {
                // Notes exist only for DCR sources whose base view model supplies submit notes.
                return VMDCRNotes != null;
            }
        }

        public VMDCRNotes VMDCRNotes
        {
            get
            {
                if (IsDCR)
                {
                    IVMBaseDCR viewModelBase = _vmbase as IVMBaseDCR;
                    if (viewModelBase != null)
                    {
                        return viewModelBase.DCRSubmitNotes;
                    }
                }
                return null;
            }
        }

        public string DCRNotesFieldLabel
        {
            get
            {
                return VMDCRNotes?.NotesField?.Label;
            }
        }

        public Boolean IsDCRNotesRequired
        {
            get
            {
                // Notes are required only when a notes object and its notes field both exist and
                // the notes say so.
                if (VMDCRNotes == null)
                {
                    return false;
                }
                if (VMDCRNotes.NotesField == null)
                {
                    return false;
                }
                return VMDCRNotes.NotesRequired;
            }
        }

        public int DCRNotesMaxLines
        {
            get
            {
                if (VMDCRNotes == null)
                {
                    return 0;
                }
                // Caps the notes editor at four lines. For example, DisplayLines 6 gives 4 and
                // DisplayLines 2 gives 2.
                return Math.Min(VMDCRNotes.DisplayLines, 4);
            }
        }

        public string DCRNotesErrorText
        {
            get
            {
                return _DCRNotesErrorText;
            }
            set
            {
                if (_DCRNotesErrorText != value)
                {
                    _DCRNotesErrorText = value;
                    RaisePropertyChanged("DCRNotesErrorText");
                }
            }
        }

        public string DCRNotesDescription
        {
            get
            {
                // Accounts use formatted_name__v and other records use name__v. The object label
                // is added in parentheses when the object's describe result is available.
                string formattedName = Model.name__v;
                if (Model is MAccount)
                {
                    MAccount acct = Model as MAccount;
                    formattedName = acct.formatted_name__v;
                }

                string objectLabel = string.Empty;
                DescribeObjectResult objectDescribe = _metadataProvider.GetDescribeObjectResult(Model.SObjName);
                if (objectDescribe != null)
                {
                    objectLabel = $" ({objectDescribe.Label})";
                }

                return formattedName + objectLabel;
            }
        }

        public bool ShowDCRNotesPopup
        {
            get
            {
                return _showDRCNotesPopup;
            }
            set
            {
                if (_showDRCNotesPopup != value)
                {
                    _showDRCNotesPopup = value;
                    RaisePropertyChanged("ShowDCRNotesPopup");
                }
            }
        }

        public RelayCommand DCRNotesCancelCommand
        {
            get
            {
                if (_DCRNotesCancelCommand == null)
                {
                    _DCRNotesCancelCommand = new RelayCommand(DCRNotesCancel);
                }
                return _DCRNotesCancelCommand;
            }
        }

        public RelayCommand DCRNotesSubmitCommand
        {
            get
            {
                if (_DCRNotesSubmitCommand == null)
                {
                    _DCRNotesSubmitCommand = new RelayCommand(DCRNotesSubmit);
                }
                return _DCRNotesSubmitCommand;
            }
        }

        public Boolean ShowBottomDivider
        {
            get
            {
                return _showBottomDivider;
            }
            set
            {
                SetProperty(ref _showBottomDivider, value);
            }
        }


        /// <summary>
        /// Set by CompleteEditOperation when edits are kept for the page save instead of being
        /// saved here.
        /// </summary>
        internal bool SourceModified { get; set; }


        #region Commands
        /// <summary>
        /// Second half of SaveEdit when the notes popup was shown. It blocks with a required-field
        /// message when notes are required and empty, and otherwise closes the popup and finishes
        /// the edit.
        /// </summary>
        private void DCRNotesSubmit()
        {
            if (IsDCRNotesRequired)
            {
                if (String.IsNullOrEmpty(VMDCRNotes?.DCR?.notes__v))
                {
                    DCRNotesErrorText = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
                    return;
                }
            }
            DCRNotesErrorText = String.Empty;
            ShowDCRNotesPopup = false;
            CompleteEditOperation();
        }

        /// <summary>
        /// Only hides the popup. The edited value and the open editor stay as they are.
        /// </summary>
        private void DCRNotesCancel()
        {
            ShowDCRNotesPopup = false;
        }

        private void SubscribeAllAction()
        {
            SubscribeState = true;
        }

        private void UnSubscribeAllAction()
        {
            SubscribeState = false;
        }

        /// <summary>
        /// Records an unsubscribe-all choice and refreshes the double opt-in message, which hides
        /// once a new state exists.
        /// </summary>
        private void DoubleOptInChecked()
        {
            SubscribeState = false;

            // Also notify these to reset the message state
            RaisePropertyChanged("ShowDoubleOptInMessage");
            RaisePropertyChanged("ShowDoubleOptInHyperLink");
        }

        /// <summary>
        /// Raises every property that depends on _subscribeState. A new property that reads it must
        /// be added here.
        /// </summary>
        private void RaiseSubscribeStateChanged()
        {
            RaisePropertyChanged("SubscribeState");
            RaisePropertyChanged("CollapseSection");
            RaisePropertyChanged("IsDefault");
            RaisePropertyChanged("HasNewState");
            RaisePropertyChanged("HasNewSubscribe");
            RaisePropertyChanged("HasNewUnsubscribe");
            RaisePropertyChanged("PrimaryLabel");
            RaisePropertyChanged("ShowSourceLabel");
            RaisePropertyChanged("ShowSubscribeSourceLabel");
            RaisePropertyChanged("ShowUnsubscribeSourceLabel");
            RaisePropertyChanged("CanEditSource");
            RaisePropertyChanged("ShowAddButton");
            RaisePropertyChanged("ShowEditButton");
            RaisePropertyChanged("IsSubscribeAllEnabled");
            RaisePropertyChanged("IsUnSubscribeAllEnabled");
        }

        /// <summary>
        /// Clears the source-level choice. Unlike the SubscribeState setter, it only refreshes the
        /// lines and does not reset them, so UpdateConsentItems then collects any line-level
        /// changes again.
        /// </summary>
        private void DeleteNewMCState()
        {
            _subscribeState = null;
            RaiseSubscribeStateChanged();
            foreach (VMConsentLine line in Lines)
            {
                line.RaisePropertyChanges();
            }
            foreach (VMConsentGroup grp in Groups)
            {
                grp.RaisePropertyChanges();
            }
            UpdateConsentItems();

            // Also notify these to reset the message state
            RaisePropertyChanged("ShowDoubleOptInMessage");
            RaisePropertyChanged("ShowDoubleOptInHyperLink");
        }

        /// <summary>
        /// Rebuilds the email lists of the source and of every line, then re-checks whether a
        /// resend is allowed.
        /// </summary>
        internal void RebuildDoubleOptInDetails()
        {
            if (VMDoubleOptInDetails != null)
            {
                VMDoubleOptInDetails.RebuildEmailList();
            }
            foreach (VMConsentLine line in Lines)
            {
                line.RebuildDoubleOptInDetails();
            }
            RaisePropertyChanged("AllowConsentResend");
        }

        public void UpdateGroupProperties()
        {
            foreach (VMConsentGroup grp in Groups)
            {
                grp.RaisePropertyChanges();
            }
        }

        /// <summary>
        /// set the error message for the specified field.  messages will be added if they are not already present
        /// </summary>
        /// <param name="fieldName">field name that has a problem</param>
        /// <param name="msg">the error message</param>
        public void SetFieldError(string fieldName, string msg)
        {
            // An absent message, as judged by IsNothing, turns the call into a clear of every
            // error on that field.
            if (msg.IsNothing())
            {
                ClearFieldError(fieldName);
                return;
            }

            // A missing field gets a new list holding the message. An existing list gains the
            // message only if it is not already there, so duplicates are never stored.
            if (!_fieldErrors.TryGetValue(fieldName, out ObservableCollection<string> errors))
            {
                _fieldErrors[fieldName] = new ObservableCollection<string>() { msg };
            }
            else
            {
                if (!errors.Contains(msg))
                {
                    errors.Add(msg);
                }
            }

            // Any exception raised during the change notification is caught, so the stored error
            // stays recorded.
            try
            {
                this.RaisePropertyChanged("FieldErrors");
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// set the message as a field error message on the specified field
        /// </summary>
        /// <param name="field">the field to assign the error message to</param>
        /// <param name="msg">the error message</param>
        public void SetFieldError(Field field, string msg)
        {
            this.SetFieldError(field.Name, msg);
        }

        public void ClearFieldError(string fieldName, string errorToClear = null)
        {
            // A field with no entry gets an empty list and no notification is sent. Otherwise one
            // message is removed, or all of them when errorToClear is null.
            if (!_fieldErrors.TryGetValue(fieldName, out ObservableCollection<string> errors))
            {
                _fieldErrors[fieldName] = new ObservableCollection<string>();
                return;
            }

            if (errorToClear != null)
            {
                errors.Remove(errorToClear);
            }
            else
            {
                // Clear the entire list of error messages
                errors.Clear();
            }

            try
            {
                RaisePropertyChanged("FieldErrors");
            }
            catch (Exception e)
            {
            }
        }

        public void ClearFieldError(Field field, string errorToClear = null)
        {
            ClearFieldError(field.Name, errorToClear);
        }
        /// <summary>
        /// indicates whether the specified field has an error or whether the specified field has the specified error
        /// </summary>
        /// <param name="fieldName">name of the field</param>
        /// <param name="errorMessage">if supplied, also checks that the field has a matching message</param>
        /// <returns>true if field has an error (matching message, if specified)</returns>
        public bool HasFieldError(string fieldName, string errorMessage = null)
        {
            if (FieldErrors.TryGetValue(fieldName, out ObservableCollection<string> errors))
            {
                // A field whose list is empty counts as having no error. When a message is given,
                // that exact text must be in the list.
                if (errors.Count > 0)
                {
                    return errorMessage.IsNothing() ? true : errors.Contains(errorMessage);
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the error messages for the specified field, or empty string if field does not have an error
        /// </summary>
        /// <param name="fieldName">name of the field</param>
        /// <returns>concatenated error messages per field (in multiple lines), empty string if field has no errors</returns>
        public string GetFieldErrorMessage(string fieldName)
        {
            if (FieldErrors.TryGetValue(fieldName, out ObservableCollection<string> errors))
            {
                // For example, the messages "Required" and "Too long" become two lines. A field
                // with an empty list also gives an empty string.
                return string.Join(Environment.NewLine, errors);
            }
            return string.Empty;
        }

        public void RaiseFieldErrorChanged()
        {
            RaisePropertyChanged("FieldErrors");
        }

        public void ClearFieldErrorCollection()
        {
            // Replaces the dictionary, which also drops the entry the constructor made for the
            // source field. ClearFieldError or SaveEdit creates it again when needed.
            _fieldErrors = new Dictionary<string, ObservableCollection<string>>();
            RaiseFieldErrorChanged();
        }

        /// <summary>
        /// Keeps the value as it was before the edit for the later compare or restore, closes any
        /// notes popup, and hands control to the owner's edit command.
        /// </summary>
        void EditSource()
        {
            _oldFieldValue = _srcSobj.GetValue(_fieldName);
            ShowDCRNotesPopup = false;
            _editCommand.Execute(this);
        }

        /// <summary>
        /// Finishes an edit by checking the DCR type, then whether the value changed, then
        /// validation, then the DCR notes, and only then calls CompleteEditOperation. Each early
        /// exit either cancels the edit or leaves the editor open with errors.
        /// </summary>
        void SaveEdit()
        {
            if (IsDCR)
            {
                DCRFieldType? pageField = _pageField.VMField.GetDCRFieldType();
                // Immutable DCR fields always cancel the edit. Sensitive and Editable fields also
                // cancel when edits are saved with the page.
                if (pageField == DCRFieldType.Immutable || (_saveEditsAtSave && (pageField == DCRFieldType.Sensitive || pageField == DCRFieldType.Editable)))
                {
                    CancelEdit();
                    return;
                }
            }
            // Equal values cancel the edit. A null old value never counts as unchanged, so for
            // example null to null still goes on to validation.
            if (_oldFieldValue != null && _oldFieldValue.Equals(_srcSobj.GetValue(_fieldName)))       // Check if the value changed
            {
                CancelEdit();
                return;
            }
            // The cloned data service holds only this field in its select list, so the later save
            // writes just the edited field.
            DataService ds = DataService.CloneDataServce(_vmbase.DataSvc);            // Clone the object's definition
            ds.SelectFields.Clear();                                // Create a dummy section config that always saves this item
            _vmbase.DataSvc = ds;
            _vmbase.DataSvc.SelectFields.Add(_fld.Name);
            _vmbase.SetValue(_fieldName, _srcSobj.GetValue(_fieldName));        // Assign the value from the recent edit
            if (_vmbase.VMFields.ContainsKey(_fieldName))                // Sets the page item flag to update the data model properly
            {
                // Marks the field as changed so the base view model treats it as edited when it
                // saves.
                _vmbase.VMFields[_fieldName].IsChanged = true;
            }
            _vmbase.Validate(false, true);
            // Notes properties are raised after validation so the notes popup shows current
            // values.
            RaisePropertyChanged("VMDCRNotes");
            RaisePropertyChanged("DCRNotesFieldLabel");
            RaisePropertyChanged("DCRNotesMaxLines");
            RaisePropertyChanged("IsDCRNotesRequired");
            if (_vmbase.RecordErrors.Count > 0)             // Copy back validation / business rule messages
            {
                // Copies the base view model's error list for the field into this source's
                // dictionary. It copies the reference to the same collection.
                if (_vmbase.HasFieldError(_fieldName))
                {
                    _fieldErrors[_fieldName] = _vmbase.FieldErrors[_fieldName];
                }
            }

            // Stops with the errors shown and the editor still open. Nothing is saved and
            // finish-edit is not called.
            if (HasFieldError(_desc.DefnField.Name))
            {
                RaisePropertyChanged("FieldErrors");
                return;
            }
            _fieldErrors[_desc.DefnField.Name] = new ObservableCollection<string>();
            RaisePropertyChanged("FieldErrors");

            if (IsDCR)
            {
                // A DCR edit with notes stops here and waits for DCRNotesSubmit, which finishes
                // the edit.
                if (HasDCRNotes)
                {
                    ShowDCRNotesPopup = true;
                    return;
                }
                else
                {
                    CompleteEditOperation();
                }
            }
            else
            {
                CompleteEditOperation();
            }
        }

        /// <summary>
        /// Clears all errors, then saves or marks the source modified, refreshes every
        /// value-dependent property, resets consent choices when the value changed, and tells the
        /// owner the edit succeeded.
        /// </summary>
        void CompleteEditOperation()
        {
            _fieldErrors.Clear();

            if (IsDCR)
            {
                // For Sensitive and Editable DCR fields the record gets its old value back, so the
                // displayed value stays as it was.
                DCRFieldType? pageField = _pageField.VMField.GetDCRFieldType();
                if (pageField == DCRFieldType.Sensitive || pageField == DCRFieldType.Editable)
                {
                    _srcSobj.SetValue(_fieldName, _oldFieldValue);      // Required to create the DCR
                }
            }

            if (!_saveEditsAtSave)
            {
                ExecuteSave();
                // Background sync runs only after an immediate save and only when the owner said
                // queueing is allowed.
                if (_isSafeToQueue)
                {
                    RealTimeSyncUtils.TriggerAutoSend();         // Quietly sync in the background
                }
            }
            else
            {
                SourceModified = true;
            }
            RaiseFieldValueChanged();
            // Consent choices belong to the old channel value. For example, a change from "a" to
            // "b" clears them, and so does an empty value. An unchanged value keeps them.
            string oldValue = string.Empty;
            if (_oldFieldValue != null)
            {
                oldValue = _oldFieldValue.ToString();
            }
            if (String.IsNullOrEmpty(FieldValue) || FieldValue != oldValue)
            {
                ClearMCStateOnFieldChange();
            }

            if (_finishEditCommand != null)
            {
                _finishEditCommand.Execute(true);
            }
        }

        /// <summary>
        /// Clears the new state on the source and on every line after the channel value changes.
        /// </summary>
        public void ClearMCStateOnFieldChange()
        {
            DeleteNewMCState();
            foreach (VMConsentLine line in Lines)
            {
                line.DeleteNewMCState();
            }
        }

        /// <summary>
        /// Saves through the current base view model, then replaces it with a new one for the same
        /// record. The page field is attached again so later edits, validation and DCR checks start
        /// from the saved state.
        /// </summary>
        internal void ExecuteSave()
        {
            _vmbase.DoSave();                                        // Save the edited data
            _vmbase = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(_srcSobj.id, _srcSobj.SObjName, _srcSobj.object_type__v, eObjectState._PREPARE);
            _vmbase.PostInitInstance();
            if (_pageField != null)
            {
                _vmbase.AddVMFields(new List<VMField> { _pageField.VMField });
            }
            RaiseDCRProperties();
        }

        /// <summary>
        /// Writes the captured old value back to both the record and the base view model, clears
        /// the changed flag and errors, and tells the owner the edit was cancelled.
        /// </summary>
        void CancelEdit()
        {
            _fieldErrors.Clear();
            _srcSobj.SetValue(_fieldName, _oldFieldValue);
            _vmbase.SetValue(_fieldName, _srcSobj.GetValue(_fieldName));
            if (_vmbase.VMFields.ContainsKey(_fieldName))                // Sets the page item flag to update the data model properly
            {
                _vmbase.VMFields[_fieldName].IsChanged = false;
            }
            RaiseFieldValueChanged();
            if (_finishEditCommand != null)
            {
                _finishEditCommand.Execute(false);
            }
        }
        #endregion


        public void UpdateConsentItems()
        {
            // Returns at once while the SubscribeState setter is resetting lines.
            if (_skipUpdateConsent) return;

            _NewOptIns.Clear();
            _NewOptOuts.Clear();
            // A source-level choice replaces every line-level choice. For example, subscribe-all
            // with two changed lines gives NewOptIns holding only this source. With no source
            // choice, each changed line goes into the list that matches its state.
            if (this.HasNewState)
            {
                if (this.SubscribeState == true)
                {
                    NewOptIns.Add(this);
                }
                else
                {
                    NewOptOuts.Add(this);
                }
            }
            else
            {
                foreach (VMConsentLine line in Lines)
                {
                    if (line.HasNewState)
                    {
                        if (line.SubscribeState == true)
                        {
                            NewOptIns.Add(line);
                        }
                        else
                        {
                            NewOptOuts.Add(line);
                        }
                    }
                }
            }
            // The owner's counts command runs after every rebuild so that totals outside this
            // source stay current.
            if (_UpdateCountsCommand != null)
            {
                _UpdateCountsCommand.Execute(null);
            }
            RaisePropertyChanged("HasChanges");
            RaisePropertyChanged("CanEditSource");
            RaisePropertyChanged("ShowAddButton");
            RaisePropertyChanged("ShowEditButton");
            RaisePropertyChanged("HasSubscribeChanges");
            RaisePropertyChanged("HasUnsubscribeChanges");

        }

        /// <summary>
        /// After the field value changes, this raises the display properties and recomputes the
        /// bounce status and stored consents for the new value. It then refreshes the consents of
        /// every line and the groups.
        /// </summary>
        public void RaiseFieldValueChanged()
        {
            RaisePropertyChanged("FieldViewValue");
            RaisePropertyChanged("PrimaryLabel");
            RaisePropertyChanged("FieldValue");
            RaisePropertyChanged("SourceConfirmHeading");
            RaisePropertyChanged("IsValid");
            RaisePropertyChanged("ShowSubcribeAll");
            RaisePropertyChanged("ShowAddButton");
            RaisePropertyChanged("ShowEditButton");
            RaiseDCRProperties();
            UpdateBounceStatus();
            UpdateMcConsents();
            foreach (VMConsentLine line in Lines)
            {
                line.UpdateMcConsents();
            }
            foreach (VMConsentGroup grp in Groups)
            {
                grp.RaisePropertyChanges();
            }
        }

        private void RaiseDCRProperties()
        {
            RaisePropertyChanged("ShowDCRKey");
            RaisePropertyChanged("ShowDCRPending");
            RaisePropertyChanged("DCRKeyStyle");
            RaisePropertyChanged("DCRPendingStyle");
        }

        private void BuildConsentLines()
        {
            // Ensure that all lines are cleaned up appropriately
            while (Lines.Count > 0)
            {
                // Each old line is cleaned up before it is removed. Lines and groups are rebuilt
                // from scratch on every call.
                Lines[0].Cleanup();
                Lines.RemoveAt(0);
            }

            List<VMConsentLine> sortedLines = new List<VMConsentLine>();
            foreach (MConsentLine ln in _consentLines)
            {
                sortedLines.Add(new VMConsentLine(ln, _consentType, _mcConsent, this, _resendDoubleOptin));
            }
            // Sorts by display order with missing orders last, then by label. For example, orders
            // 2, none and 1 come out as 1, 2, none.
            foreach (VMConsentLine line in sortedLines.OrderBy(x => (x.Line.display_order__v.HasValue) ? x.Line.display_order__v.Value : Int32.MaxValue).ThenBy(x => x.Label))
            {
                Lines.Add(line);
            }

            // Ensure that all groups are cleaned up appropriately
            while (Groups.Count > 0)
            {
                Groups[0].Cleanup();
                Groups.RemoveAt(0);
            }

            List<VMConsentGroup> sortedGroups = new List<VMConsentGroup>();
            VMConsentGroup commonGroup = null;
            // Lines are grouped by GroupLabel in order of first appearance. The group created by a
            // line using the common label is remembered.
            foreach (VMConsentLine line in Lines)
            {
                VMConsentGroup grp = sortedGroups.FirstOrDefault(x => x.GroupName == line.GroupLabel);
                if (grp == null)
                {
                    grp = new VMConsentGroup() { GroupName = line.GroupLabel };
                    sortedGroups.Add(grp);
                    if (line.UsingCommonLabel)
                    {
                        commonGroup = grp;
                    }
                }
                grp.AddLine(line);
            }

            // Groups are sorted by name, and the common group is moved to the end.
            List<VMConsentGroup> thisGroup = sortedGroups.OrderBy(x => x.GroupName).ToList();
            // this is to move the Ungrouped Lines(like "Other Communication") to the bottom 
            if (commonGroup != null)
            {
                thisGroup.Remove(commonGroup);
                thisGroup.Add(commonGroup);
            }

            // When there is only one GroupName to display in OnePage Setup
            // and it is the VMCommonLabel then we ensure it is collapsed(the group row is shown without the name.).
            if (thisGroup.Count == 1 && commonGroup == thisGroup[0])
            {
                // The single common group is drawn without its name.
                commonGroup.HideGroup = true;
            }

            foreach (VMConsentGroup group in thisGroup)
            {
                Groups.Add(group);
            }

            // Lines raises a change notification here.
            RaisePropertyChanged("Lines");
        }

        // We are only intending to raise a hard bounce warning for account source values
        private void UpdateBounceStatus()
        {
            // Blank sources, non-String fields and channel metrics being turned off all clear the
            // flag without running a query.
            if (_blankSource || _fld.Type != FieldType.String || !ApprovedEmailUtils.AreChannelMetricsEnabled())
            {
                this.HasBouncedEmails = false;
                return;
            }
            string objectTypeId = _metadataProvider.GetObjectTypeIdByApi("email__v", "channel_metrics__v");
            // Single quotes in the account id and the field value are doubled before going into
            // the query. For example, ab'c becomes ab''c.
            string bouncedMetricQuery = $"object_type__v='{objectTypeId}' AND account__v = '{_acctId?.Replace("'", "''")}' AND channel_value__v = '{this.FieldValue.Replace("'", "''")}' AND email_delivery_error__v = 'bounced__v'";
            // Any matching channel_metrics__v record with the bounced__v delivery error marks the
            // value as bounced. Only its id is read.
            SObject result = DataServiceUtils.GetObjectsByQuery("channel_metrics__v", new HashSet<string>() { "id" }, bouncedMetricQuery).FirstOrDefault();
            this.HasBouncedEmails = result != null;
        }

        /// <summary>
        /// Reduces the retrieved consents down to the best value that relates to this VMConsentSource
        /// </summary>
        private void UpdateMcConsents()
        {
            // 1. reduce the MC consent list down to only those that refer to this source
            IEnumerable<MMultiChannelConsent> relevantMcs = _mcConsent.
                Where(x =>
                    ((String.IsNullOrEmpty(x.product__v))) &&
                    (String.IsNullOrEmpty(x.content_type__v)) &&
                    (String.IsNullOrEmpty(x.sub_channel_key__v)) &&
                    ((!_blankSource && String.Compare(x.channel_value__v, this.FieldValue, true) == 0) ||
                      (_blankSource && x.consent_type__v == _consentType.id && String.IsNullOrEmpty(x.channel_value__v))) &&
                    MarketingConsentHelper.MatchesRestriction(x, _vmConstentType)
                    );

            // 2. Work out the relevance of the MC consent list
            // Latest opt-in state, where there are multiple items in the list for the same value (any or all states)
            _latestConsent = relevantMcs.
                FirstOrDefault();
            // The first filter kept records with no product, content type or sub channel key,
            // whose channel value equals FieldValue ignoring case, or, for a blank source, whose
            // consent type matches and whose channel value is empty, and which pass
            // MatchesRestriction. When nothing matched for a marketing-restricted approved email
            // type, the fallback below runs.
            if (_latestConsent == null && _vmConstentType.IsApprovedEmailType &&
                string.Equals(_consentType.consent_restricted_to__v, "marketing__v", StringComparison.OrdinalIgnoreCase))
            {
                // The legacy channel name is looked up as a non-shared object type of
                // multichannel_consent__v. A missing name or type leaves the first result, which
                // is null.
                ObjectType legacyObjectType = string.IsNullOrWhiteSpace(_consentType.legacy_consent_channel__v)
                    ? null
                    : _metadataProvider.GetObjectTypeByApiName(
                        _consentType.legacy_consent_channel__v,
                        "multichannel_consent__v",
                        ObjectTypeFilter.NonSharedOnly);
                if (legacyObjectType != null)
                {
                    // Same filter without MatchesRestriction. It accepts records of the legacy
                    // object type, or records restricted to marketing__v.
                    relevantMcs = _mcConsent.
                        Where(x =>
                            ((String.IsNullOrEmpty(x.product__v))) &&
                            (String.IsNullOrEmpty(x.content_type__v)) &&
                            (String.IsNullOrEmpty(x.sub_channel_key__v)) &&
                            ((!_blankSource && String.Compare(x.channel_value__v, this.FieldValue, true) == 0) ||
                              (_blankSource && x.consent_type__v == _consentType.id && String.IsNullOrEmpty(x.channel_value__v))) &&
                            (x.object_type__v == legacyObjectType.Id ||
                             x.consent_restricted_to__v == "marketing__v"));
                    _latestConsent = relevantMcs.
                        FirstOrDefault();
                }
            }
            // Latest record that has been confirmed
            _confirmedConsent = relevantMcs.
                FirstOrDefault(x => x.opt_type__v != "opt_in_pending__v");     // Double opt-in items must be confirmed

            // Use the latest value by default
            _existingConsent = _latestConsent;

            // If an opt-in_pending is the only record, then display account's prior value instead, if there is a prior value
            if (_existingConsent != null && _existingConsent.opt_type__v == "opt_in_pending__v")
            {
                // A pending double opt-in may be replaced by a confirmed record. When the consent
                // type's default state is true, a missing confirmed record clears the existing
                // consent so the default applies, and a confirmed opt-in takes its place. When the
                // default state is false, only a confirmed opt-in replaces it. Any other case
                // keeps showing the pending record.
                if (this.VMConsentType.DefaultState)
                {
                    if (_confirmedConsent == null)
                    {
                        _existingConsent = null;
                    }
                    else if (_confirmedConsent.opt_type__v == "opt_in__v")
                    {        // See SFA - 7684, only confirmed values should show when the consents are not shown as pending state from the backend
                        _existingConsent = _confirmedConsent;
                    }
                }
                else
                {
                    if (_confirmedConsent != null && _confirmedConsent.opt_type__v == "opt_in__v")
                    {    // See SFA - 7684, only confirmed values should show when the consents are not shown as pending state from the backend
                        _existingConsent = _confirmedConsent;
                    }
                }
            }

            if (_existingConsent != null)
            {
                // A pending record counts as subscribed. Pending records also create double opt-in
                // details from the sent email and the transaction id.
                _defaultState = ((_existingConsent.opt_type__v == "opt_in__v") || (_existingConsent.opt_type__v == "opt_in_pending__v"));
                if (_existingConsent.opt_type__v == "opt_in_pending__v")
                {
                    VMDoubleOptInDetails = new VMDoubleOptInDetails(_existingConsent.sent_email__v, _existingConsent.related_transaction_id__v);
                }
            }
            else
            {
                // With no stored consent, the consent type's default decides the state.
                _defaultState = this.VMConsentType.DefaultState;
            }

            // Notifies everything that reads the recomputed consent fields. This runs on each call
            // from the constructor or RaiseFieldValueChanged.
            RaisePropertyChanged("SubscribeState");
            RaisePropertyChanged("CollapseSection");
            RaisePropertyChanged("IsDefault");
            RaisePropertyChanged("ShowDoubleOptInMessage");
            RaisePropertyChanged("ShowDoubleOptInHyperLink");
        }

        public void ViewEmailPopup()
        {
            // Opens the sent double opt-in email described by the current details.
            ApprovedEmailUtils.ViewEmailPopup(this.VMDoubleOptInDetails);
        }

        /// <summary>
        /// Releases references to the owner's commands, the consent data and the resend dialog. It
        /// also cleans up and empties every line and group. Afterwards AllowConsentResend returns
        /// false because the dialog is null.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            _editCommand = null;
            _finishEditCommand = null;
            _resendDoubleOptin = null;
            _mcConsent = null;
            _consentLines = null;
            _consentType = null;
            _VMTortenexWarningMVVM.OKCommand = null;
            _VMTortenexWarningMVVM.OkParameter = null;
            _VMTortenexWarningMVVM = null;
            foreach (VMConsentLine line in this.Lines)
            {
                line.Cleanup();
            }
            this.Lines.Clear();
            foreach (VMConsentGroup grp in this.Groups)
            {
                grp.Cleanup();
            }
            this.Groups.Clear();
        }

    }

}
