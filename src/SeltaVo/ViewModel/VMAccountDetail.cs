/*
 * Drives the account detail page. It loads an account through the inherited data service and
 * exposes bindable commands that start calls, media, orders, insights, contracts, consent capture
 * and AOC signing from that account. Edits are saved together with territory, dynamic-attribute
 * and data change request records. Set-up runs in order: InitInstance (country code and dynamic
 * picklists), InitDataService (extra select fields), then PostInitInstance, which hooks name
 * recomputation in edit mode or computes AOC and sample opt-in state in view mode. A subscription
 * to the auto-sync merge manager refreshes opt-in and AOC state after background merges until
 * Cleanup removes it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json.Linq;
using SQLite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using MelneDor.Common.Applications.Services;
using SeltaVo.Global;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.AOC;
using SeltaVo.Model.Network;
using SeltaVo.Model.Note;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Services;
using SeltaVo.Services.Interfaces;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Utils;
using SeltaVo.View.AOC;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Controls.Email;
using SeltaVo.ViewModel.Account.KOLProfile;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.AOC;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.ConsentCapture;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Inventory;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.NAW;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Views;
using Windows.System;
using Windows.UI.ViewManagement;
using Baseline.Services.Core;
using Baseline.VQLAnalyzer.VQL;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Account detail view model built on the DCR base. Most members treat Model as an MAccount and
    /// cast it freely, so they expect an account record to be loaded first.
    /// </summary>
    [DebuggerDisplay("VMAccountDetail: {Model.Name}")]

    public class VMAccountDetail : VMBaseDCR
    {
        private ITortenexAccountSettingsProvider _tortenexSettingsProvider;
        public ITortenexAccountSettingsProvider TortenexSettingsProvider
        {
            // Resolved from the service locator on first read and cached in the backing field, so
            // later reads reuse the same provider instance.
            get { return _tortenexSettingsProvider ??= ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>(); }
        }

        /// <summary>
        /// Territory (TSF) view model for this account, filled by InitVMAcctTerrInfo. Save,
        /// RunOfflineValidationRules and CustomValidations each fold it in whenever it is non-null.
        /// </summary>
        public VMTSF VMTerrAccountInfo { get; set; }
        /// <summary>
        /// PostInitInstance loads territory info only when this is true and tsf__v metadata is
        /// described, so it has to be set before that call.
        /// </summary>
        public bool HasTSF { get; set; }

        private IAccountSunrisebar _AccountSunrisebar;

        public IAccountSunrisebar AccountSunrisebar
        {
            // Created on first access. PostInitInstance assigns its AccountId only in view mode.
            get { return _AccountSunrisebar ?? (_AccountSunrisebar = new VMAccountSunrisebar()); }
        }

        private bool _HasValidSampleOptIn;
        public bool HasValidSampleOptIn
        {
            get { return _HasValidSampleOptIn; }
            set
            {
                _HasValidSampleOptIn = value;
                // The change notification lets bindings refresh when InitSampleOptInStatus sets
                // the flag after a background merge. Within this class it is only ever set to
                // true.
                RaisePropertyChanged("HasValidSampleOptIn");
            }
        }
    

        private RelayCommand _act_LaunchMedia = null;
        public RelayCommand ACT_LaunchMedia
        {
            get
            {
                if (_act_LaunchMedia == null)
                    _act_LaunchMedia = new RelayCommand(OnActLaunchMedia, IsMediaEabled);
                return _act_LaunchMedia;
            }
        }

        /// <summary>
        /// Hands off to the inherited Commandlaunch_media__v command, which is executed with no
        /// parameter.
        /// </summary>
        private void OnActLaunchMedia()
        {
            //Launch clm offline
            Commandlaunch_media__v.Execute(null);
        }

        /// <summary>
        /// Starts an offline account-mode media session. The account id is passed directly and also
        /// as the account__v entry, and the default call object type is resolved from the account's
        /// object type.
        /// </summary>
        protected override void LaunchMediaAction()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("account__v", Model.id);
            string defaultCallObjectTypeId = ServiceLocator.Current.GetInstance<global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>().GetDefaultCallObjectTypeId(Model.object_type__v);
            ServiceLocator.Current.GetInstance<ICallReportService>().StartAccountModeOffline(Model.id, Model.object_type__v, defaultCallObjectTypeId, dictionary);
        }

        /// <summary>
        /// Shows the account-not-validated warning from the call report catalog, falling back to
        /// the built-in text when the catalog has no entry.
        /// </summary>
        private void ShowDoNotCallDialog()
        {
            string messageCatalogWithDefault = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED, MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEF_MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED);
            ScrollableDialogBox scrollableDialogBox = new ScrollableDialogBox("", messageCatalogWithDefault);
            scrollableDialogBox.ShowWarning();
        }

        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _act_Order = null;
        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ACT_Order
        {
            get
            {
                if (_act_Order == null)
                    _act_Order = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnOrder);
                return _act_Order;
            }
        }

        /// <summary>
        /// GetCommandNewParameters presets object_type__v from the account's DefaultOrderType, so
        /// orders normally go straight to CommandNew without a picker.
        /// </summary>
        private void OnOrder(Microsoft.UI.Xaml.Controls.Button btn)
        {
            OnCreateOtherNewObject("order__v", btn);
        }

        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _createCommercialInsightCommand = null;
        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> CreateCommercialInsightCommand
        {
            get 
            { 
                // The ??= operator builds the command on the first read and caches it for later
                // reads.
                return _createCommercialInsightCommand ??= new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnCreateCommercialInsight); 
            }
        }

        private void OnCreateCommercialInsight(Microsoft.UI.Xaml.Controls.Button btn)
        {
            OnCreateOtherNewObject("commercial_insight__v", btn); 
        }

        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _act_MedicalInsight = null;
        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ACT_MedicalInsight
        {
            get
            {
                if (_act_MedicalInsight == null)
                    _act_MedicalInsight = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnMedicalInsight);
                return _act_MedicalInsight;
            }
        }

        private void OnMedicalInsight(Microsoft.UI.Xaml.Controls.Button btn)
        {
            // GetCommandNewParameters presets date__v to today for medical insights but adds no
            // object type. Unless the base parameters supply one, the record type picker opens.
            OnCreateOtherNewObject("medical_insight__v", btn);


        }

        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _act_InvMonitor = null;

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ACT_InvMonitor
        {
        get
        {
        if (_act_InvMonitor == null)
        _act_InvMonitor = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnInvMonitor);
        return _act_InvMonitor;
        }
        }

        private void OnInvMonitor(Microsoft.UI.Xaml.Controls.Button btn)
        {
        // The picker is skipped only when the account has a DefaultImType, because only then does
        // GetCommandNewParameters preset object_type__v.
        OnCreateOtherNewObject("inventory_monitoring__v", btn);


        }

        /// <summary>
        /// Shared path for the create buttons. If the parameters already carry object_type__v, the
        /// record is created at once through CommandNew. Otherwise a flyout anchored below the
        /// button hosts a RecordTypeSelector that receives the same parameters. A null button or an
        /// empty object name does nothing, so a command fired without a CommandParameter is
        /// ignored.
        /// </summary>
        private void OnCreateOtherNewObject(string objName, Microsoft.UI.Xaml.Controls.Button btn)
        {
            if (string.IsNullOrEmpty(objName) || btn == null)
            {
                return;
            }

            Dictionary<string, object> commandNewParameters = GetCommandNewParameters(objName);
            if (commandNewParameters.ContainsKey("object_type__v"))
            {
                CommandNew.Execute(commandNewParameters);
            }
            else
            {
                TortenexFlyout flyout = new TortenexFlyout
                {
                    PlacementTarget = btn,
                    Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom
                };
                // IsOpen is never set here; the selector receives both the flyout and this view
                // model.
                flyout.Content = new RecordTypeSelector(this, flyout, commandNewParameters);
            }
        }

        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _act_RecordACall = null;

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ACT_RecordACall
        {
            get
            {
                // Both record-call commands use the same enable rule, IsCallEnabledFromMoreBtn.
                if (_act_RecordACall == null)
                    _act_RecordACall = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnRecordACall, IsCallEnabled);
                return _act_RecordACall;
            }
        }

        private void OnRecordACall(Microsoft.UI.Xaml.Controls.Button btn)
        {
            // Stores the anchor and placement that Commandrecord_call__v reads when it builds the
            // call channel flyout. Both must be set before the command executes, or the picker
            // mode has nothing to anchor to.
            _callChannelTargetBtn = btn;
            _callChannelPlacementMode = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedLeft;
            Commandrecord_call__v.Execute(null);
        }

        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _act_RecordACallFromMoreBtn = null;

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ACT_RecordACallFromMoreBtn
        {
            get
            {
                if (_act_RecordACallFromMoreBtn == null)
                    _act_RecordACallFromMoreBtn = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnRecordACallFromMoreBtn, IsCallEnabledFromMoreBtn);
                return _act_RecordACallFromMoreBtn;
            }
        }

        private void OnRecordACallFromMoreBtn(Microsoft.UI.Xaml.Controls.Button btn)
        {
            _callChannelTargetBtn = btn;
            // Same as OnRecordACall, except the channel flyout opens to the right of the overflow
            // menu entry instead of below the button.
            _callChannelPlacementMode = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.RightEdgeAlignedTop;
            Commandrecord_call__v.Execute(null);
        }

        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _act_NewMedicalInquiry = null;
        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ACT_NewMedicalInquiry
        {
            get
            {
                if (_act_NewMedicalInquiry == null)
                    _act_NewMedicalInquiry = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnNewMedicalInquiry);
                return _act_NewMedicalInquiry;
            }
        }

        /// <summary>
        /// Unlike OnCreateOtherNewObject, this builds its own parameters: only the object name and
        /// the account id, with no References map. It always shows the active record types above
        /// the button.
        /// </summary>
        private void OnNewMedicalInquiry(Microsoft.UI.Xaml.Controls.Button btn)
        {

            Dictionary<string, object> initParams = new Dictionary<string, object>();
            initParams.Add("SObjName", "medical_inquiry__v");
            initParams.Add("account__v", Model?.id);

            TortenexFlyout flyout = new TortenexFlyout
            {
                IsOpen = false,
                Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top,
                PlacementTarget = btn
            };

            flyout.Content = new RecordTypeSelector(flyout, initParams, global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Active);
        }

        private RelayCommand _act_NewContract = null;

        public RelayCommand ACT_NewContract
        {
            get
            {
                if (_act_NewContract == null)
                    _act_NewContract = new RelayCommand(OnNewContract);
                return _act_NewContract;
            }
        }

        /// <summary>
        /// Opens a contract template lookup scoped to this account. The selection arrives in
        /// accountLookup_SearchCompleted, which builds the contract and shows it.
        /// </summary>
        private void OnNewContract()
        {
            Lookup accountLookup = new Lookup(
              MessageManager.getMessageCatalogWithDefault("SELECT_CONTRACT_TEMPLATE",
                                                          MessageCatalogConstants.MSG_CAT_CONTRACTS,
                                                          "Select Contract Template"),
              "contract__v", true);
            accountLookup.SearchCompleted += accountLookup_SearchCompleted;
            accountLookup.VMLinkLabel = new VMLinkLabel("contract__v", Model?.id, null, null);
            accountLookup.open();
        }

        /// <summary>
        /// The first picked template supplies both the record id and, from Column5, the record type
        /// name passed to the view model builder. For a VMContract, template attachments are
        /// awaited before navigation, so the page opens with them already loaded.
        /// </summary>
        private async void accountLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection does nothing.
            if (e.AddedItems.Count > 0)
            {
                var itemPicked = e.AddedItems[0] as GenericObjectSummary;
                if (itemPicked != null)
                {
                    var initParams = GetCommandNewParameters("contract__v");
                    // The code uses the display string of Column5 as the record type developer
                    // name for the new contract.
                    string rtDevName = itemPicked.Column5.DisplayString;
                    initParams.Add("ContractId", itemPicked.Id);

                    VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(itemPicked.Id,
                                                                                                        "contract__v",
                                                                                                        rtDevName,
                                                                                                        eObjectState.Create,
                                                                                                        initParams);

                    if (vm is VMContract vmContract)
                    {
                        await vmContract.LoadTemplateAttachments();
                    }

                    ServiceLocator.Current.GetInstance<INavigationService>().Navigate("contract__v", vm);
                }
            }
        }
        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _act_Sample_Opt_In = null;
        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ACT_Sample_Opt_In
        {
            get
            {
                if (_act_Sample_Opt_In == null)
                    _act_Sample_Opt_In = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnSample_Opt_In);
                return _act_Sample_Opt_In;
            }
        }

        /// <summary>
        /// With a valid opt-in already on file, this only shows the message built by
        /// InitSampleOptInStatus beside the button. Otherwise it opens the opt-in page, but only
        /// when the user can create multichannel_consent__v and the sample_consent__v type is
        /// active. This active-only check is stricter than the All filter used when the status is
        /// computed.
        /// </summary>
        private void OnSample_Opt_In(Microsoft.UI.Xaml.Controls.Button btn)
        {
            bool flag = MetadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v", global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Active) is not null;
            if (!HasValidSampleOptIn)
            {
                if (!MetadataProvider.CanCreateWithoutLayable("multichannel_consent__v") || !flag)
                {
                    return;
                }
            }

            if (HasValidSampleOptIn)
            {
                TortenexMessageOK tortenexMessageOK = new TortenexMessageOK(ValidSampleOptInMessage);
                tortenexMessageOK.Show(btn);
            }
            else
            {
                VMSampleOptInPage vm = new VMSampleOptInPage(this.Model?.id, null);
                NavigationService.Navigate("SamplesOptInPage", vm);
            }
        }

        /// <summary>
        /// Set by InitSampleOptInStatus: the valid-consent text, plus the localized expiration date
        /// on a second line when the record has one.
        /// </summary>
        public string ValidSampleOptInMessage { get; set; }

        /// <summary>
        /// Number of acknowledgements still to sign: not completed, and either undated or due on or
        /// before today. It is computed in PostInitInstance (view mode) and
        /// UpdateAOCButtonAndChild, and no change notification is raised.
        /// </summary>
        public int AOCCount { get; set; }

        //Pending DCRs
        Dictionary<string, List<Tortenex.CrmDesktop.Common.Models.Database.data_change_request_line__v>>
            _pendingDCRLinesByField = new Dictionary<string, List<Tortenex.CrmDesktop.Common.Models.Database.data_change_request_line__v>>();

        /// <summary>
        /// Default text for the header overview button, read and updated through ExtraButtonLabel.
        /// </summary>
        private string _extraButtonLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW_OVERVIEW, MessageCatalogConstants.MSG_CAT_COMMON, "View Overview");
        /// <summary>
        /// Subscribes to merge notifications for the whole life of the view model. Cleanup must run
        /// to detach the handler, because the sync manager's event keeps a reference to this
        /// instance.
        /// </summary>
        public VMAccountDetail() 
        {
            this.SObjectName = "account__v";
            IAutoSyncMergeManager syncManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            if (syncManager != null)
            {
                syncManager.OnDataMergeOccurred += OnDataMergeOccurred;
            }
        }

        /// <summary>
        /// obj holds the names of the objects that were merged. Only view mode reacts, and the work
        /// is marshalled to the UI thread at high priority because it changes bound state. Opt-in
        /// status is recomputed only when the action menu has a sample_opt_in__v item and no valid
        /// opt-in is known yet. A change to acknowledgements refreshes the AOC count.
        /// </summary>
        public void OnDataMergeOccurred(HashSet<string> obj)
        {
            if (Model != null && IsViewMode())
            {
                ThreadingUtil.RunOnUIHigh(() =>
                {
                    if (obj.Contains("multichannel_consent__v"))
                    {
                        var item = this.ActionFlyoutVM?.ActionItems?.FirstOrDefault(x => x.Key == "sample_opt_in__v");
                        if(item != null && this.HasValidSampleOptIn == false)
                        {
                            this.InitSampleOptInStatus();
                        }
                    }

                    if (obj.Contains("content_acknowledgement__v"))
                    {
                        UpdateAOCButtonAndChild();
                    }
                });
            }
        }

        /// <summary>
        /// Re-executes the child data service to refetch acknowledgements, replaces the cached
        /// child list and recounts. When nothing is left to sign, the sign_aoc__v action is removed
        /// from the flyout; this method only ever removes it, never adds it.
        /// </summary>
        private void UpdateAOCButtonAndChild()
        {
            if (Model.HasChild("content_acknowledgements__vr"))
            {
                IDataService dataService = this.DataSvc.GetChild("content_acknowledgements__vr");
                if (dataService != null)
                {
                    dataService.Execute(true);
                    var list = dataService.GetSObjects()?.ToList();
                    Model.Children["content_acknowledgements__vr"] = list;
                    // Example: of three records, one is completed, one is pending and due
                    // tomorrow, and one is pending with no due date. Only the last is counted, so
                    // AOCCount is 1.
                    AOCCount = this.Model.Children["content_acknowledgements__vr"].Count(
                        x =>
                        {
                            var ack = (x as MContentAcknowledgement);
                            if (ack.content_acknowledgement_status__v != "completed__v")
                            {
                                if (ack.aoc_due_date__v.HasValue)
                                {
                                    return ack.aoc_due_date__v <= DateTime.Today;
                                }
                                return true;
                            }


                            return false;
                        });

                    if (AOCCount == 0)
                    {
                        var item = ActionFlyoutVM?.ActionItems?.FirstOrDefault(x => x.Key == "sign_aoc__v");
                        if (item != null)
                        {
                            ActionFlyoutVM.ActionItems.Remove(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Widens the base select list with name, search, territory and parent fields plus
        /// ConstantsAPI.AccountFields, so the record loads what later code reads, such as
        /// formatted_name__v in GetTitle and primary_parent__v in DoSave.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();

            // Add special data service 
            if (DataSvc.SelectFields != null)
            {
                DataSvc.SelectFields.Add("formatted_name__v");
                DataSvc.SelectFields.Add("ispersonaccount__v");
                DataSvc.SelectFields.Add("territory__v");
                DataSvc.SelectFields.Add("territory__v");
                DataSvc.SelectFields.Add("account_search_firstlast__v");
                DataSvc.SelectFields.Add("account_search_lastfirst__v");
                DataSvc.SelectFields.Add("primary_parent__v");
                DataSvc.SelectFields.UnionWith(ConstantsAPI.AccountFields);
                // The salutation field is an account__v defined field and shouldn't be included for non-person accounts
                if (!string.IsNullOrEmpty(this.RecordTypeId) && !AccountUtils.isPersonType(this.RecordTypeId))
                {
                    // This removal runs after UnionWith, so salutation__v is also stripped when
                    // the shared field list contributes it.
                    DataSvc.SelectFields.Remove("salutation__v");
                }
            }

            // for account we need aoc_due_date__v for Sort on navigate to sigantureAOC
            IDataService dataService = this.DataSvc.GetChild("content_acknowledgements__vr");
            if (dataService != null)
            {
                // If the child service has no select list, nothing is added.
                dataService.SelectFields?.Add("aoc_due_date__v");
            }
        }

        /// <summary>
        /// A new command is built on every read. When the required call channel picker applies and
        /// no formula sets the channel, the command does not create a call itself. It builds a
        /// flyout of channel options and attaches it to the button stored by OnRecordACall, and the
        /// call is created once an option is chosen. Otherwise it creates a call2__v for this
        /// account with the default call record type and navigates to it.
        /// </summary>
        public RelayCommand Commandrecord_call__v
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled)
                    {
                        // Without a stored button there is nothing to anchor the picker to, so
                        // executing the command from anywhere else does nothing in this mode.
                        if (_callChannelTargetBtn is null)
                        {
                            return;
                        }

                        Flyout flyout = new Flyout
                        {
                            FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                            Placement = _callChannelPlacementMode,
                            ShouldConstrainToRootBounds = false,
                            AreOpenCloseAnimationsEnabled = false
                        };
                        CallChannelOptionsCtrl callChannelOptionsCtrl = new CallChannelOptionsCtrl();
                        // The options view model and its handler are created once per instance, so
                        // repeated clicks do not stack extra handlers.
                        if (_callChannelVM is null)
                        {
                            _callChannelVM = new CallChannelActionItem();
                            _callChannelVM.CallChannelOptionSelected += (object sender, object e) =>
                            {
                                var initParams = new Dictionary<string, object>();
                                // Model.id is read when an option is picked, not when the flyout
                                // is built.
                                initParams.Add("account__v", Model.id);

                                if (_callChannelVM.SelectedOption is not null)
                                {
                                    initParams.Add("call_channel__v", _callChannelVM.SelectedOption.Value);
                                    // The choice is cleared after it is copied, so the next flyout
                                    // starts with nothing selected. The stored anchor is then
                                    // released, so a later execution needs a fresh button.
                                    _callChannelVM.SelectedOption = null;
                                }

                                _callChannelTargetBtn = null;

                                var vmCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", DefaultCallRecordTypeId, eObjectState.Create, initParams);
                                NavigationService.Navigate("call2__v", vmCall);
                            };
                        }

                        callChannelOptionsCtrl.DataContext = CallChannelVM;
                        flyout.Content = callChannelOptionsCtrl;
                        // The flyout is attached as the button's Flyout rather than being opened
                        // from this code.
                        _callChannelTargetBtn.Flyout = flyout;
                    }
                    else
                    {
                        var initParams = new Dictionary<string, object>();
                        initParams.Add("account__v", Model.id);

                        var vmCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", DefaultCallRecordTypeId, eObjectState.Create,
                                                                                                            initParams);

                        NavigationService.Navigate("call2__v", vmCall);
                    }
                });
            }
        }

        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _commandNew_Key_Medical_Insight = null;
        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> CommandNew_Key_Medical_Insight
        {
            get
            {
                if (this._commandNew_Key_Medical_Insight == null)
                    this._commandNew_Key_Medical_Insight = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnNewMedicalInsightClicked);
                return this._commandNew_Key_Medical_Insight;
            }
        }

        /// <summary>
        /// The parameters come from GetCommandNewParameters, so they include account references and
        /// today's date. The picker lists active record types and uses the default placement.
        /// </summary>
        private void OnNewMedicalInsightClicked(Microsoft.UI.Xaml.Controls.Button btn)
        {
            Dictionary<string, object> initParams = GetCommandNewParameters("medical_insight__v");
            
            TortenexFlyout flyout = new TortenexFlyout
            {
                IsOpen = false,
                PlacementTarget = btn
            };
            flyout.Content = new RecordTypeSelector(flyout, initParams, global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Active);
        }

        public RelayCommand Commandsign_aoc__v
        {
            get
            {
                return new RelayCommand(() =>
                {
                    OpenAOCSignaturePage();
                });
            }
        }

        /// <summary>
        /// Builds one VMAOC for each acknowledgement that is still due, using the same rule as
        /// AOCCount and the order from SortByAOCDueDate. The account is attached to each before its
        /// PostInitInstance runs, and then the signature page opens. Nothing happens when the
        /// account has no acknowledgement child list, but a list with nothing due still navigates
        /// with an empty set.
        /// </summary>
        private void OpenAOCSignaturePage()
        {
            if (this.Model.Children.ContainsKey("content_acknowledgements__vr"))
            {
                List<MContentAcknowledgement> aocList = this.Model.Children["content_acknowledgements__vr"].Cast<MContentAcknowledgement>().ToList();
                aocList.Sort(MContentAcknowledgement.SortByAOCDueDate);
                List<VMAOC> vmList = new List<VMAOC>();
                foreach (MContentAcknowledgement m in aocList)
                {
                    if (m.content_acknowledgement_status__v != "completed__v" && (!m.aoc_due_date__v.HasValue || m.aoc_due_date__v <= DateTime.Today))
                    {
                        VMAOC vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(m.id, "content_acknowledgement__v", m.object_type__v, eObjectState.Edit, null) as VMAOC;
                        vm.Account = this.Model as MAccount;
                        vm.PostInitInstance();
                        vmList.Add(vm);
                    }
                }
                NavigationService.Navigate(typeof(AOCSignaturePage), new VMAOCSignature(vmList, 1));
            }
        }

        public RelayCommand Command_email_optin
        {
            get
            {
                return new RelayCommand(() =>
                {
                    NaviagateEmailOptinSignaturePage();
                });
            }
        }

        public RelayCommand Commandconsent_capture__v
        {
            get
            {
                return new RelayCommand(() =>
                {
                    NavigateConsentCapture();
                });
            }
        }

        /// <summary>
        /// Checks field-level access for the opt-in signature first. Without access it shows the
        /// insufficient-privileges message and stops; otherwise it opens the opt-in signature page
        /// for this account.
        /// </summary>
        private void NaviagateEmailOptinSignaturePage()
        {
            if (!ApprovedEmailUtils.CheckFLSForEmailOptinSignature())
            {
                string title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_INSUFFICIENT_PRIVILEGES_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Insufficient Privileges");
                string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_INSUFFICIENT_PRIVILEGES, MessageCatalogConstants.MSG_CAT_COMMON, "Insufficient Privileges: You do not have the level of access necessary to perform the operation you requested. Please contact the owner of the record or your administrator if access is necessary.");
                TortenexMessageOK tortenexMessageOK = new TortenexMessageOK(title, message);
                tortenexMessageOK.Show();
                return;
            }

            var emailOptinSignaturePage = new OptInSignature(new VMOptInSignature(Model as MAccount, true, null, true, null), null);
            NavigationService.Navigate("EmailOptinSignaturePage", emailOptinSignaturePage);
        }

        private void NavigateConsentCapture()
        {
            NavigationService.Navigate("VConsentCapture", new VMConsentCapture(this.Model.id, true));
        }

        /// <summary>
        /// True only when an account is loaded, its kol_cda__v flag is set, and
        /// VMKOLProfile.CheckKOLHTML(null) returns true.
        /// </summary>
        public bool ViewKolSummary
        {
            get
            {
                if (Model != null)
                {
                    var account = (MAccount)Model;
                    if (account.kol_cda__v)
                    {
                        if (VMKOLProfile.CheckKOLHTML(null))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public string KolSummaryLabel => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_COMMON_VIEW_KOL_SUMMARY,
            MessageCatalogConstants.MSG_CAT_COMMON, "View KOL Summary");

        public RelayCommand Commandaccount_summary__v
        {
            get
            {
                return new RelayCommand(() =>
                {
                    GoToAccountSummary(Model.id);
                });
            }
        }

        /// <summary>
        /// Refuses to continue for PDRP opt-out accounts. Otherwise it refreshes the session and
        /// builds the analytics URL from it. The version is the last path segment before the query:
        /// for a session value shaped like base/seg?query, ver is seg and the URL gains
        /// &amp;VER=seg. A session value with no question mark opens nothing.
        /// </summary>
        private async void GoToAccountSummary(string accountId)
        {
            // Check if Account is opted out of PDRP and return
            if (IsAccountPDRPOptedOut(accountId))
            {
                await TortenexMessageOK.ShowMessage(MessageManager.getMessageCatalogWithDefault("OptOut", MessageCatalogConstants.MSG_CAT_ANALYTICS, "Sales Data for this Account cannot be viewed due to the PDRP Opt Out program."), null);

                return;
            }

            await SeltaVo.Sync.CommFunc.getLoginSessionId();
            string vfsUrlWithSession = SeltaVo.Sync.CommFunc.SessionId;
            string ver = null;

            if (!string.IsNullOrEmpty(vfsUrlWithSession))
            {
                int sessionInd = vfsUrlWithSession.IndexOf('?', 0);
                if (sessionInd >= 0)
                {
                    string serverUrl = vfsUrlWithSession.Substring(0, sessionInd);

                    int endInd = serverUrl.LastIndexOf('/');
                    if (endInd >= 0)
                    {
                        ver = serverUrl.Substring(endInd + 1, serverUrl.Length - endInd - 1);
                    }

                    string url = vfsUrlWithSession + "&oType=analytics&analytic=Account_Summary_vod&accountId=" + accountId + (String.IsNullOrEmpty(ver) ? "" : ("&VER=" + ver));
                    var launcherOptions = new LauncherOptions();
                    launcherOptions.DesiredRemainingView = ViewSizePreference.UseNone;
                    // The launch task is discarded, so its result is never checked.
                    _ = Launcher.LaunchUriAsync(new Uri(url), launcherOptions);
                }
            }
        }

        /// <summary>
        /// Loads only the opt-out fields for the id. The account counts as opted out when the flag
        /// field exists and is true, and the date field is absent, the date is empty, or the date
        /// is on or before today. Example: flag true with a date tomorrow gives false, while
        /// today's date gives true. A missing account or a missing flag field gives false.
        /// </summary>
        private bool IsAccountPDRPOptedOut(string accountId)
        {
            var account = DataServiceUtils.GetObjectFromId("account__v", accountId, 
                new HashSet<string> { "pdrp_opt_out__v", "pdrp_opt_out_date__v", "id" }) as MAccount;

            if (account is not null)
            {
                if (MetadataProvider.DoesFieldExist("account__v", "pdrp_opt_out__v"))
                {
                    if (account.pdrp_opt_out__v)
                    {
                        if (MetadataProvider.DoesFieldExist("account__v", "pdrp_opt_out_date__v"))
                        {
                            if (account.pdrp_opt_out_date__v is not null)
                            {
                                var pdrpOptOutDate = account.pdrp_opt_out_date__v.Value;
                                pdrpOptOutDate = pdrpOptOutDate.Date;
                                // Both sides are cut to the day, so the time of day plays no part.
                                return pdrpOptOutDate.CompareTo(DateTime.Now.Date) <= 0;
                            }
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        public RelayCommand Commandsend_approved_email__v
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Does nothing until a record is loaded.
                    if (Model != null)
                        new AccountsSendEmail(Model as MAccount).ToApprovedEmailPage();
                });
            }
        }

        /// <summary>
        /// The extra header button opens the account overview timeline. ShowExtraHeaderButton shows
        /// it only when account_overview_layout__v is described in metadata.
        /// </summary>
        public override RelayCommand ExtraHeaderCommand
        {
            get { return new RelayCommand(ViewTimeline); }
        }

        public override bool ShowExtraHeaderButton
        {
            get { return MetadataProvider.GetDescribeObjectResult("account_overview_layout__v") != null; }
        }

        public override Microsoft.UI.Xaml.Style ExtraHeaderStyle
        {
            get { return Microsoft.UI.Xaml.Application.Current.Resources["AccountOverviewButtonStyle"] as Microsoft.UI.Xaml.Style; }
        }

        public override string ExtraButtonLabel
        {
            get { return _extraButtonLabel; }

            set
            {
                // Change notification is raised only when the label actually changes.
                if (_extraButtonLabel != value)
                {
                    _extraButtonLabel = value;
                    RaisePropertyChanged("ExtraButtonLabel");
                }
            }
        }

        protected virtual void ViewTimeline()
        {
            var vm = new VMAccountOverview(Model.id);
            NavigationService.Navigate("TimelinePage", vm);
        }

        /// <summary>
        /// Prefers formatted_name__v, falls back to name__v, and returns empty text when no account
        /// is loaded.
        /// </summary>
        public override string GetTitle()
        {
            if (Model == null)
                return string.Empty;
            MAccount account = Model as MAccount;
            if (account == null)
                return string.Empty;
            if (!string.IsNullOrEmpty(account.formatted_name__v))
                return account.formatted_name__v;
            return account.name__v;
        }

        /// <summary>
        /// Adds account context to the base parameters: the account id, and a References map whose
        /// account__vr entry is the account freshly loaded by id. For orders and inventory
        /// monitoring it also presets the object type, which lets OnCreateOtherNewObject skip the
        /// picker. Child accounts and addresses get a DCR country code, and medical insights get
        /// today's date.
        /// </summary>
        public override Dictionary<string, object> GetCommandNewParameters(string childObj)
        {
            Dictionary<string, object> commandNewParameters = base.GetCommandNewParameters(childObj);

            if (Model != null)
            {
                Dictionary<string, SObject> references = new Dictionary<string, SObject>();
                commandNewParameters.Add("account__v", Model.id);

                var account = DataServiceUtils.GetObjectFromId("account__v", Model.id);
                references.Add("account__vr", account);
                commandNewParameters.Add("References", references);

                if (childObj == "order__v")
                {
                    commandNewParameters.Add("object_type__v", (Model as MAccount).DefaultOrderType.id);
                }
                else if (childObj == "inventory_monitoring__v")
                {
                    var acc = Model as MAccount;
                    if (acc?.DefaultImType != null)
                        commandNewParameters.Add("object_type__v", acc.DefaultImType.id);
                }
            }

            if (childObj == "child_account__v" || childObj == "address__v")
            {
                // The country code comes from the network mapping, with no fallback code passed
                // in.
                string countryCode = NetworkCRMMappingUtil.GetCountryCodeBasedOnMapping(Model.SObjName, Model.id, IsPerson(), null);
                commandNewParameters.Add("DCRCountryCode", countryCode);
            }
            else if (childObj == "medical_insight__v")
            {
                commandNewParameters.Add("date__v", DateTime.Today.Date);
            }

            return commandNewParameters;
        }


        /// <summary>
        /// Opens the same record in edit mode, passing the mapped DCR country code. OnSaveSucceeded
        /// is handed to the new view model so this one is told when the save succeeds.
        /// </summary>
        public override void Edit()
        {
            Dictionary<string, object> initParams = new Dictionary<string, object>();

            if (Model == null)
                return;

            string countryCode = NetworkCRMMappingUtil.GetCountryCodeBasedOnMapping(Model.SObjName, Model.id, IsPerson(), CountryCode);
            initParams.Add("DCRCountryCode", countryCode);

            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(Model.id,
                                                                                               this.SObjectName,
                                                                                               this.RecordTypeId,
                                                                                               eObjectState.Edit,
                                                                                               initParams);
            vm.OnSaveSucceeded = OnSaveSucceeded;

            NavigationService.Navigate(SObjectName, vm);
        }

        /// <summary>
        /// Uses the same rule as the overflow menu variant in IsCallEnabledFromMoreBtn.
        /// </summary>
        private bool IsCallEnabled(Microsoft.UI.Xaml.Controls.Button btn)
        {
            return IsCallEnabledFromMoreBtn(btn);
        }

        /// <summary>
        /// Calls are disabled when no record is loaded, when do_not_call__v is yes__v, or when the
        /// account has an object type but no default call record type maps to it. An account with
        /// no object type stays enabled.
        /// </summary>
        private bool IsCallEnabledFromMoreBtn(Microsoft.UI.Xaml.Controls.Button btn)
        {
            bool enabled = true;

            if (Model == null)
            {
                enabled = false;
            }
            else
            {
                MAccount acc = Model as MAccount;
                if (acc.do_not_call__v == "yes__v")
                {
                    enabled = false;
                }
                else if (acc.object_type__v != null)
                {
                    if (DefaultCallRecordTypeId == null)
                    {
                        enabled = false;
                    }
                }
            }

            return enabled;
        }

        /// <summary>
        /// Media requires CLM to be enabled and also passes the call rule.
        /// </summary>
        private bool IsMediaEabled()
        {
            return VMCLM.IsClmEnabled() && IsCallEnabled(null);
        }

        /// <summary>
        /// Recomputed from metadata on every read. It is null when no account is loaded or when no
        /// call type is mapped.
        /// </summary>
        public string DefaultCallRecordTypeId
        {
            get
            {
                MAccount acc = Model as MAccount;
                if (acc == null)
                {
                    return null;
                }
                return MetadataProvider.GetDefaultCallObjectTypeId(acc.object_type__v);
            }
        }

        /// <summary>
        /// True when any child_account__vr row points back to an account through
        /// parent_account__vr, or any parent_account__vr row points to one through
        /// child_account__vr. The second list is checked only if the first finds nothing. False
        /// when the record or its children are missing.
        /// </summary>
        public bool HasHierarchyData()
        {
            bool result = false;
            if (Model != null && Model.Children != null && Model.Children.Count > 0)
            {
                // Child Account
                List<SObject> childAccountChildren = Model.GetChild("child_account__vr");
                if (childAccountChildren != null && childAccountChildren.Count > 0)
                {
                    foreach (var child in childAccountChildren)
                    {
                        var parentAccount = child.GetParent("parent_account__vr");
                        if (parentAccount != null && parentAccount is MAccount)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                if (!result)
                {
                    List<SObject> parentAccountChildren = Model.GetChild("parent_account__vr");
                    if (parentAccountChildren != null && parentAccountChildren.Count > 0)
                    {
                        foreach (var child in parentAccountChildren)
                        {
                            var childAccount = child.GetParent("child_account__vr");
                            if (childAccount != null && childAccount is MAccount)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An account with any call2__vr children cannot be deleted; otherwise the base rule
        /// decides.
        /// </summary>
        public override bool IsDeleteable()
        {
            if (Model != null && Model.GetChild("call2__vr").Count > 0)
            {
                return false;
            }
            return base.IsDeleteable();
        }

        /// <summary>
        /// Edit mode hooks name recomputation and takes a snapshot of the primary parent so DoSave
        /// can tell whether it changed. View mode counts acknowledgements still to sign and points
        /// the sunrise bar at this account. Both modes then load territory info when it is enabled,
        /// gather pending DCR lines by field, and compute sample opt-in status when the layout has
        /// that action.
        /// </summary>
        internal override void PostInitInstance()
        {
            base.PostInitInstance();

            if (Model == null)
                return;
            if (IsEditMode())
            {
                // Need to listen to changes of field values
                Model.PropertyChanged += Model_PropertyChanged;
                // We need to get the current primary parent in order to determine if we need to
                // update the child Primary Parents, store it seperately
                MAccount account = Model as MAccount;
                if (account.primary_parent__v != null)
                {
                    // DoSave compares against this copy to decide whether child accounts need
                    // their primary parent rewritten.
                    account.OriginalPrimaryParent = account.primary_parent__v;
                }
            }
            else
            {
                AOCCount = 0;
                if (this.Model.Children.ContainsKey("content_acknowledgements__vr"))
                {
                    AOCCount = Model.Children["content_acknowledgements__vr"].Count(
                    x =>
                    {
                        if ((x as MContentAcknowledgement).content_acknowledgement_status__v != "completed__v")
                        {
                                if ((x as MContentAcknowledgement).aoc_due_date__v.HasValue)
                                {
                                    return (x as MContentAcknowledgement).aoc_due_date__v <= DateTime.Today;
                                }
                            return true;
                        }
                        return false;
                    });
                }
                
                AccountSunrisebar.AccountId = this.Model.id;
            }

            // Get Terr Acct Info
            if (MetadataProvider.GetDescribeObjectResult("tsf__v") != null && this.HasTSF)
            {
                InitVMAcctTerrInfo();
            }

            // Cleared first so lines from an earlier load never survive. New records skip the DCR
            // lookup entirely.
            _pendingDCRLinesByField.Clear();
            var dcrService = ServiceLocator.Current.GetInstance<IDataChangeRequestService>();
            if (!this.Model.IsNew_vod && dcrService.HasDCRMetadata())
            {
                _pendingDCRLinesByField = dcrService.GetDCRLinesByApiName(dcrService.GetPendingDCRIds(VObjectName.Account, this.Model.id).ToArray());
            }

            if (DescrPageControl.DescribeLayoutActions.FirstOrDefault(x => x.Name == "sample_opt_in__v") is not null &&
                MetadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v", global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.All) is not null)
            {
               InitSampleOptInStatus();
            }

        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside the quoted literals of the where clauses
        /// below; for example a'b becomes a''b. A null value stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Fetches opt-in consents of the sample_consent__v type for this account, also matching
        /// mobile_id__v when the account has that field, and checks them with the latest expiry
        /// first. The first record that has no expiry, or expires today or later, sets the flag and
        /// the message and ends the loop. If no record qualifies, the flag keeps its previous
        /// value.
        /// </summary>
        private void InitSampleOptInStatus()
        {
            var objectType = MetadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v", global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.All);
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "multichannel_consent__v";
            ds.SelectFields = new HashSet<string>() { "opt_expiration_date__v" };
            if (MetadataProvider.GetObjectField("mobile_id__v", "account__v", true) is not null)
            {
                ds.WhereClause = $"object_type__v = '{EscapeSqlValue(objectType.id)}' and ( account__v = '{EscapeSqlValue(Model.id)}' OR account__v = '{EscapeSqlValue(Model.mobile_id__v)}' ) and opt_type__v = '{"opt_in__v"}'";
            }
            else
            {
                ds.WhereClause = $"object_type__v = '{EscapeSqlValue(objectType.id)}' and account__v = '{EscapeSqlValue(Model.id)}' and opt_type__v = '{"opt_in__v"}'";
            }
            
            ds.Execute(true);
            var records = ds.GetSObjects();
            // In a descending sort on a nullable date, undated records come after all dated ones.
            var orderedRecords = records.OrderByDescending(x => (x as MMultiChannelConsent).opt_expiration_date__v);
            foreach (var item in orderedRecords)
            {
                var optRecord = item as MMultiChannelConsent;
                if (optRecord.opt_expiration_date__v.HasValue)
                {
                    DateTime currentDate = DateTime.Today;
                    currentDate = currentDate.Date;
                    // Taken together the two comparisons mean strictly before today. An expiry of
                    // yesterday is skipped, while an expiry of today still counts as valid.
                    if (optRecord.opt_expiration_date__v.Value.Date.CompareTo(currentDate) <= 0
                        && optRecord.opt_expiration_date__v.Value.Date.CompareTo(currentDate) != 0)
                    {
                        continue;
                    }

                    HasValidSampleOptIn = true;

                    ValidSampleOptInMessage = MessageManager.getMessageCatalogWithDefault("SAMPLE_OPT_IN_VALID",
                                                                                          "Sample_Opt_In", "Sample Opt In Consent is Valid.") 
                                              + Environment.NewLine 
                                              + MessageManager.getMessageCatalogWithDefault("SAMPLE_OPT_IN_EXPIRATION", 
                                                                                             "Sample_Opt_In", 
                                                                                             "Expiration Date is {0}", 
                                                                                             new string[] { optRecord.opt_expiration_date__v.Value.ToString("d", LocalizationUtils.Culture) });
                    break;
                }
                else
                {
                    HasValidSampleOptIn = true;
                    ValidSampleOptInMessage = MessageManager.getMessageCatalogWithDefault("SAMPLE_OPT_IN_VALID",
                                                                                          "Sample_Opt_In", "Sample Opt In Consent is Valid.");
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the first of the user's territories for this account. When the page was not opened
        /// from NAW, it loads the existing TSF row for that territory in this page's state. If
        /// there is none and the user may create TSF, it prepares a new one preset with owner,
        /// account and territory, plus a TSF record type whose API name matches the account's. With
        /// no territory nothing is loaded.
        /// </summary>
        private void InitVMAcctTerrInfo()
        {
            string recordTypeId = null;
            string proposedAcctTerrName = null;
            string proposedAcctTerrID = null;
            List<ITerritoryObject> lstAcctTerr = RepoTerritory.GetAccountTerritoriesForUser(Model.id, false);
            if (lstAcctTerr.Count > 0)
            {
                proposedAcctTerrName = lstAcctTerr[0].Name;
                proposedAcctTerrID = lstAcctTerr[0].id;
            }

            // find the account proposal record
            if (proposedAcctTerrName != null && NAWDetail == null)
            {
                MTSF tsf = RepoTSF.GetTSFRow(proposedAcctTerrName, Model.id);
                if (tsf != null)
                {
                    // recordTypeId is still null on this path, so the builder gets no record type
                    // for an existing TSF.
                    VMTerrAccountInfo = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(tsf.id,
                                                                                                                "tsf__v",
                                                                                                                recordTypeId,
                                                                                                                this.VMState,
                                                                                                                null) as VMTSF;
                }
                else
                {
                    // there is no proposal, meaning we can create new
                    if (MetadataProvider.CanCreate("tsf__v", true))
                    {
                        Dictionary<string, object> initParams = new Dictionary<string, object>();
                        initParams.Add("ownerid__v", MetadataProvider.GetUserInfo().userId);
                        initParams.Add("name__v", proposedAcctTerrName);
                        initParams.Add("account__v", Model.id);
                        initParams.Add("territory__v", proposedAcctTerrID);
                        initParams.Add("territory_name__v", proposedAcctTerrName);
                        if (RecordTypeId != null)
                        {
                            //Get the TSF recordtype ID while matching with its DeveloperName
                            var accRecordTypeID = RecordTypeId;

                            var accObjectApiName = MetadataProvider.GetObjectTypeApiNameById(accRecordTypeID, "account__v", global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.All);
                            var tsfRecordType = MetadataProvider.GetObjectTypeByApiName(accObjectApiName, "tsf__v", global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Active);
                            if (tsfRecordType is not null)
                            {
                                recordTypeId = tsfRecordType.Id;
                            }
                        }

                        VMTerrAccountInfo = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null,
                                                                                                                    "tsf__v",
                                                                                                                    recordTypeId,
                                                                                                                    eObjectState.Create,
                                                                                                                    initParams) as VMTSF;
                    }
                }

                // Post-initialisation runs for whichever TSF was obtained, whether loaded or newly
                // prepared.
                if (VMTerrAccountInfo != null)
                    VMTerrAccountInfo.PostInitInstance();
            }
        }

        /// <summary>
        /// Recomputes the formatted name whenever one of its inputs changes, so the displayed name
        /// stays current while editing.
        /// </summary>
        void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;
            if (propName == "first_name_cda__v" ||
                propName == "last_name_cda__v" ||
                propName == "primary_parent__v" ||
                propName == "name__v")
            {
                ((MAccount)Model).UpdateFormattedName();
            }
        }

        /// <summary>
        /// The order matters. Validation runs first, then the NAW hand-off, which replaces the
        /// normal save entirely, then the account save. Territory and auto-send run only after the
        /// account save succeeds, and navigation goes to ReturnState when one is set, otherwise
        /// back.
        /// </summary>
        public override void Save(bool validate = true, bool allowAutoSend = true)
        {
            if (validate && !Validate(false, true))
                return;

            if (DoSaveWhenComeFromNAW())
                return;

            if (DoSave(false) == false)
            {
                return;
            }

            // Save Terr Acct Info
            if (VMTerrAccountInfo != null)
                VMTerrAccountInfo.DoSave(false);

            base.AutoSendSave();

            if (ReturnState != null)
                NavigationService.NavigateTo(ReturnState);
            else
                NavigationService.GoBack();
        }

        /// <summary>
        /// Override this function for accounts, save related field info as well as account
        /// </summary>
        /// <param name="allowAutoSend">Indicates whether we should allow the auto send functionality to kick in</param>
        /// <returns></returns>
        public override bool DoSave(bool allowAutoSend = true)
        {
            // New records get derived names and restricted products, and their default-value
            // fields are added to the select list so those values are written. For existing
            // records, a changed primary parent is pushed to child accounts and dynamic attributes
            // are saved before the base save. A failed dynamic attribute save returns false before
            // the account itself is saved.
            MAccount account = Model as MAccount;
            if (Model.IsNew_vod)
            {
                UpdateAccountNames();
                account.restricted_products__v = AccountUtils.getAllRestrictedProducts();
                // add fields with default value, only for create
                foreach (Field field in this.FieldsWithDefaultValue)
                {
                    if (!field.Name.EndsWith("_pc"))//excludes cde
                    {
                        // The salutation field is an account__v field that has a default value.  The problem is that
                        // picklist fields that have a default value for create will automatically set the field to true for
                        // blank records, so the field is getting set to an empty value for a bunch of person accounts.  Let's
                        // make sure we skip the salutation for non-person accounts
                        if (account.ispersonaccount__v || !field.Name.Equals("salutation__v"))
                        {
                            DataSvc.SelectFields.Add(field.Name);
                        }
                    }
                }
                return base.DoSave(allowAutoSend);
            }
            else
            {
                string primaryAccountField = "primary_parent__v";
                // Validate if user has access to Primary Parent field
                Field field = MetadataProvider.GetObjectField(primaryAccountField, "account__v", true);
                // Propagation needs an editable field, a non-null value different from the
                // snapshot taken in PostInitInstance, and a record that is not a shadow new.
                if (field != null && field.Editable && account.primary_parent__v != null &&
                        !account.primary_parent__v.Equals(account.OriginalPrimaryParent) &&
                        this.Model.IsShadowNew_vod == false)
                {
                    RepoAccounts.UpdateChildAccountsPrimary(account.id, account.primary_parent__v);
                }

                // Dynamic attributes are not saved while clone validation is running.
                if (InCloneValidation == false)
                {
                    bool isSuccess = RepoDynamicAttribute.SaveDynamicAttributes(account);
                    if (isSuccess == false)
                    {
                        return isSuccess;
                    }
                }
                
                return base.DoSave(allowAutoSend);
            }
        }

        /// <summary>
        /// For a person account, builds both search keys by joining the trimmed names with no
        /// separator (first A and last B give AB and BA), then sets the formatted and proper names.
        /// A missing first name counts as empty. For a business account, formatted_name__v simply
        /// copies name__v.
        /// </summary>
        public void UpdateAccountNames()
        {
            MAccount account = Model as MAccount;
            if (account is not null)
            {
                if (account.ispersonaccount__v)
                {
                    string firstName = account.first_name_cda__v ?? string.Empty;
                    account.account_search_firstlast__v = firstName.Trim() + account.last_name_cda__v.Trim();
                    account.account_search_lastfirst__v = account.last_name_cda__v.Trim() + firstName.Trim();
                    account.formatted_name__v = AccountUtils.getProperFormattedName(firstName, account.last_name_cda__v, account.IsBussinesProfessional, account.primary_parent__v);
                    account.name__v = AccountNameHelpers.GetProperName(firstName, account.last_name_cda__v);
                }
                else
                {
                    account.formatted_name__v = account.name__v;
                }
            }
        }

        /// <summary>
        /// Runs the base rules, then the territory record's rules, and copies its errors into this
        /// record so a single list decides the result. True means no errors.
        /// </summary>
        public override bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            base.RunOfflineValidationRules(usePageLayout);

            if (VMTerrAccountInfo != null)
            {
                VMTerrAccountInfo.RunOfflineValidationRules(false);

                foreach (string error in VMTerrAccountInfo.RecordErrors)
                    this.RecordErrors.Add(error);
            }

            return this.RecordErrors.Count == 0;
        }

        /// <summary>
        /// Clears any pending DCR state and rejects a person account as primary parent unless this
        /// account is a business professional. It then merges territory errors without duplicates,
        /// and builds DCR objects only when no errors remain and DCR creation is allowed.
        /// </summary>
        public override void CustomValidations()
        {
            base.CustomValidations();

            DCRTobeSaved = null;
            DCRSubmitNotes = null;

            // Cascade validation messages from vmTerrAccountInfo
            MAccount account = Model as MAccount;

            if (!string.IsNullOrEmpty(account.primary_parent__v) && AccountUtils.isPersonAccount(account.primary_parent__v) && !account.IsBussinesProfessional)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("PARENT_MUST_BE_BUSINESS", "CHILD_ACCOUNT", "The parent account must be a business account."));
                // The invalid parent is cleared as well as reported.
                account.primary_parent__v = string.Empty;
            }
            if (VMTerrAccountInfo != null)
            {
                VMTerrAccountInfo.CustomValidations();

                foreach (string message in VMTerrAccountInfo.RecordErrors)
                {
                    if (!RecordErrors.Contains(message))
                        RecordErrors.Add(message);
                }
            }
            if ( (RecordErrors.Count == 0) && ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Account) )
            {
                CreateDCRObjects();
            }
        }

        /// <summary>
        /// Removes the property handler added in PostInitInstance and the merge handler added in
        /// the constructor before base cleanup. The edit-mode check matches the condition under
        /// which the property handler was added.
        /// </summary>
        public override void Cleanup()
        {
            if (Model != null && IsEditMode())
            {
                Model.PropertyChanged -= Model_PropertyChanged;
            }
            IAutoSyncMergeManager syncManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            if (syncManager != null)
            {
                syncManager.OnDataMergeOccurred -= OnDataMergeOccurred;
            }
            base.Cleanup();
        }

        /// <summary>
        /// After base initialisation, resolves the country code and builds picklist options for the
        /// picklist and multi-select dynamic attributes of this record type.
        /// </summary>
        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);

            CountryCode = GetAccountCountryCode();

            var dynamicAttributs = RepoDynamicAttribute.GetDynamicAttributeConfigurations(RecordTypeId, null);
            if (dynamicAttributs != null && dynamicAttributs.Count > 0)
            {
                List<SeltaVo.Model.MDynamicAttributeConfiguration> picklistConfigList = dynamicAttributs.Where(x => x.RecordTypeDeveloperName == "picklist__v" || x.RecordTypeDeveloperName == "multi_select_picklist__v")?.ToList();
                if (picklistConfigList != null && picklistConfigList.Count > 0)
                {
                    foreach (var item in picklistConfigList)
                    {
                        if (!string.IsNullOrEmpty(item.available_values__v))
                        {
                            // Values are separated by double semicolons and empty entries are
                            // dropped, so a;;;;b gives a and b.
                            var picklistValues = item.available_values__v.Split(";;", StringSplitOptions.RemoveEmptyEntries);
                            ObservableCollection<TortenexPicklistEntry> picklistEntries = null;
                            // The first configuration wins for a given attribute name. Both
                            // branches skip duplicates.
                            if (!_pickListDictionary.TryGetValue(item.attribute_name__v, out picklistEntries))
                            {
                                picklistEntries = new ObservableCollection<TortenexPicklistEntry>();
                                if (picklistValues != null && picklistValues.Length > 0)
                                {
                                    // When values exist, a none entry with an empty value always
                                    // comes first, and each value marks itself as default when it
                                    // equals default_value__v.
                                    picklistEntries.Add(new TortenexPicklistEntry(MessageManager.StringNone, string.Empty));
                                    for (int i = 0; i < picklistValues.Length; i++)
                                    {
                                        TortenexPicklistEntry tortenexPicklistEntry = new TortenexPicklistEntry
                                        {
                                            Label = picklistValues[i],
                                            Value = picklistValues[i],
                                            DefaultValue = picklistValues[i] == item.default_value__v
                                        };
                                        picklistEntries.Add(tortenexPicklistEntry);
                                    }
                                }
                                _pickListDictionary.Add(item.attribute_name__v, picklistEntries);
                            }
                        }
                        else
                        {
                            // A configuration with no values still gets a list that holds only the
                            // none entry.
                            var picklistEntries = new ObservableCollection<TortenexPicklistEntry>
                            {
                                new TortenexPicklistEntry(MessageManager.StringNone, string.Empty)
                            };
                            if (!_pickListDictionary.ContainsKey(item.attribute_name__v))
                                _pickListDictionary.Add(item.attribute_name__v, picklistEntries);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps an explicit country code unless it is empty or equals the login user's. In that
        /// case it takes the first available of country_code__v (through its picklist label),
        /// primary_country__v, country__v and vcountry__v, then passes the result through the
        /// network mapping. Example: with CountryCode empty, country_code__v empty and
        /// primary_country__v set, the code comes from that id and then the mapping.
        /// </summary>
        public string GetAccountCountryCode()
        {
            string countryCode = CountryCode;
            // For local languages auto pick up based on user language setting
            bool pickDynamicCountryCode = string.IsNullOrEmpty(countryCode) || (countryCode == MUser.LoginUser.country_code__v);
            MAccount account = Model as MAccount;
            if (account is not null && pickDynamicCountryCode)
            {
                string acctCountry_CountryCode = account.GetValue("country_code__v") as string;
                if (acctCountry_CountryCode != null && acctCountry_CountryCode.Length > 0)
                {
                    countryCode = AccountUtils.GetCountryPicklistEntry(acctCountry_CountryCode).Label;
                }
                else
                {
                    string acctCountry_PrimaryCountry = account.GetValue("primary_country__v") as string;
                    if (acctCountry_PrimaryCountry != null && acctCountry_PrimaryCountry.Length > 0)
                    {
                        countryCode = AccountUtils.GetCountryCodeFromId(acctCountry_PrimaryCountry);
                    }
                    else if (!string.IsNullOrWhiteSpace((Model as MAccount).country__v))
                    {
                        countryCode = AccountUtils.GetCountryCodeFromId((Model as MAccount).country__v);
                    }
                    else if (!string.IsNullOrWhiteSpace((Model as MAccount).vcountry__v))
                    {
                        countryCode = AccountUtils.GetCountryCodeFromId((Model as MAccount).vcountry__v);
                    }
                }
                countryCode = NetworkCRMMappingUtil.GetCountryCodeBasedOnMapping(Model.SObjName, Model.id, IsPerson(), countryCode);
            }
            return countryCode;
        }

        // This function is to determine if there is pending DCR for specific field
        public override bool HasPendingDRC(string field)
        {
            // True when PostInitInstance loaded at least one pending DCR line for the field.
            return (_pendingDCRLinesByField.ContainsKey(field));
        }

        /// <summary>
        /// Fills the DCR header: the account DCR object type, the account link, the customer master
        /// mode (0 for third-party record types, otherwise taken from network settings with 0 as
        /// default) and the country mapping. If the account DCR object type is not found, nothing
        /// is set.
        /// </summary>
        internal override void InitDCR(MDataChangeRequest dcr)
        {
            var dcrObject = MetadataProvider.GetObjectTypeByApiName("account__v", "data_change_request__v", global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.All);
            if (dcrObject != null)
            {
                dcr.object_type__v = dcrObject.Id;
                // The account id is left off only when it is longer than 18 characters and the
                // mode is RequestForExist.
                if (Model.id.Length <= 18 || RecordTypeManageMode != global::Metadata.RTManageMode.RequestForExist)
                {
                    dcr.account__v = Model.id;
                }
                if (TortenexSettingsHelper.IsThirdPartyRecordType(Model.object_type__v, CountryCode))
                {
                    dcr.network_customer_master_mode__v = 0;
                }
                else
                {
                    dcr.network_customer_master_mode__v = ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().NetworkSettings?.network_customer_master_mode__v ?? 0;
                } 
                dcr.country_mapping__v = CountryCode;
            }
        }

        internal override global::Metadata.RTManageMode GetRTManagedMode()
        {
            return TortenexSettingsHelper.GetAccountDCRModeByRecordType(RecordTypeId, CountryCode);
        }

        internal override bool IsPerson()
        {
            MAccount account = Model as MAccount;
            return account != null && account.ispersonaccount__v;
        }

        /// <summary>
        /// When the name inputs for this kind of account are DCR-only, formatted_name__v is dropped
        /// from the select list.
        /// </summary>
        protected override void RemoveSpecialDCROnlyFields()
        {
            if ((this.IsPerson() && (this.DCROnlyFields.Contains("first_name_cda__v") || this.DCROnlyFields.Contains("last_name_cda__v"))) ||
                (!this.IsPerson() && this.DCROnlyFields.Contains("name__v")))
            {
                if (this.DataSvc.SelectFields != null && this.DataSvc.SelectFields.Contains("formatted_name__v"))
                {
                    this.DataSvc.SelectFields.Remove("formatted_name__v");
                }
            }
        }

        /// <summary>
        /// Set when the page is opened from a NAW detail. Together with SaveActionforNAWwithDCRs it
        /// redirects Save in create mode.
        /// </summary>
        public VMNAWDetail NAWDetail { get; set; }
        public Action<VMNAWDetail> SaveActionforNAWwithDCRs;

        /// <summary>
        /// In create mode, with both values set, the callback and the detail are cleared before the
        /// callback runs. It therefore fires once, and a later Save takes the normal path.
        /// </summary>
        private bool DoSaveWhenComeFromNAW()
        {
            if (SaveActionforNAWwithDCRs != null && NAWDetail != null && this.VMState == eObjectState.Create)
            {
                var actionNeedToRun = SaveActionforNAWwithDCRs;
                SaveActionforNAWwithDCRs = null;
                var currenNAWDetailWhichWantsToSave = NAWDetail;
                NAWDetail = null;
                actionNeedToRun(currenNAWDetailWhichWantsToSave);
                return true;
            }
            return false;
        }

        /// <summary>
        /// When creating from NAW with DCR field names, this locks the parent fields and marks the
        /// NAW fields as changed so they are submitted.
        /// </summary>
        internal override void SetVMFields(IDictionary<string, VMField> fields, bool keepErrors = false)
        {
            base.SetVMFields(fields, false);

            if(this.SaveActionforNAWwithDCRs != null && this.NAWDetail != null && NAWDetail.ToBeSavedDCRnamesInAccountObj.Count > 0 && this.VMState == eObjectState.Create)
            {
                MarkSpecificFieldsAsReadOnly(this.VMFields);
                MarkFieldsAsChanged(this.VMFields);
            }
        }

        /// <summary>
        /// A field counts as changed when its DCR definition names one of the NAW fields. Failing
        /// that, it counts when it is required and editable and its own definition name is listed.
        /// BeforeChangeValue is cleared so the whole value is treated as new.
        /// </summary>
        private void MarkFieldsAsChanged(Dictionary<string, VMField> vmFields)
        {
            foreach (var item in vmFields)
            {
                var vmField = item.Value;
                if(vmField.DCRFieldTypeDefn != null && NAWDetail.ToBeSavedDCRnamesInAccountObj.Contains(vmField.DCRFieldTypeDefn.field_api_name__v))
                {
                    vmField.IsChanged = true;
                    vmField.BeforeChangeValue = null;
                }
                else
                {
                    if (vmField.IsRequired && vmField.ReadOnly == false && 
                        NAWDetail.ToBeSavedDCRnamesInAccountObj.Contains(vmField.DescribeControl.DefnField.Name))
                    {
                        vmField.IsChanged = true;
                        vmField.BeforeChangeValue = null;
                    }
                }
            }
        }

        /// <summary>
        /// Locks primary_parent__v when it already had a value. Locks ParentId when either ParentId
        /// or the primary parent had one.
        /// </summary>
        private void MarkSpecificFieldsAsReadOnly(Dictionary<string, VMField> vmFields)
        {
            bool primParentHasValue = false;
            bool parentIdHasValue = false;
            VMField fieldForParentId = null;
            foreach (var item in vmFields)
            {
                var vmField = item.Value;
                if (vmField.DescribeControl.DefnField.Name == "primary_parent__v"
                        && vmField.BeforeChangeValue != null)
                {
                    primParentHasValue = true;
                    vmField.ReadOnly = true;
                }
                if (vmField.DescribeControl.DefnField.Name == "ParentId")
                {
                    fieldForParentId = vmField;
                    if (vmField.BeforeChangeValue != null)
                    {
                        parentIdHasValue = true;
                    }
                }
            }
            if((primParentHasValue || parentIdHasValue) && fieldForParentId != null) //Insted of Parent Account field, Primanr parent Field should be read only.
            {
                fieldForParentId.ReadOnly = true;
            }
        }

        /// <summary>
        /// Does nothing when the layout has no primary_parent__v field.
        /// </summary>
        public void SetPrimaryParentAccountFieldAsReadOnly()
        {
            if (this.VMFields.ContainsKey("primary_parent__v"))
            {
                this.VMFields["primary_parent__v"].ReadOnly = true;
            }
        }

        /// <summary>
        /// Loads stored dynamic attributes by id and mobile id into the model. This runs only when
        /// both dynamic attribute objects are described, a record is loaded and it is not being
        /// created.
        /// </summary>
        public void SetDynamicAttributeData()
        {
            if (MetadataProvider.GetDescribeObjectResult("dynamic_attribute_configuration__v") != null
                && MetadataProvider.GetDescribeObjectResult("dynamic_attribute__v") != null
                && this.Model != null
                && this.VMState != eObjectState.Create)
            {
                List<MDynamicAttribute> lstDynamicAttribute = RepoDynamicAttribute.GetDynamicAttributes(this.Model.id,this.Model.mobile_id__v);
                RepoDynamicAttribute.SetDynamicAttributeData(this.Model, lstDynamicAttribute, true);
            }
        }
    }
}
