/*
 * Tracks which CLM key messages are viewed during a call, a preview session or a Save For Later
 * session, and decides where those views are stored. Call mode is entered through
 * StartFullClienCallMode, CompanionStartCallMode or StartCallModeOffline; the latter two load or
 * build the parent call and its child calls and derive the product and segment caches that
 * IsKeyMessageAllowed reads. AddCallKeyMessage then collects key messages in memory. EndCallMode
 * and EndPreviewMode publish an event and wait for the matching final-write event to come back.
 * They then either replay the key messages onto the call report, or write them as multichannel
 * activity (MCA) and activity line (MCAL) records and trigger an auto-send. _callModeLock
 * serializes the call-mode start methods, _endCallLock acts as a latch for the final call write,
 * and cleanUp resets the shared call state between sessions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Prism.Events;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Models.Configuration;
using Tortenex.CrmDesktop.Common.Models.Extensions;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Server;
using MelneDor.Common.Applications.Services.Sync;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using SeltaVo.Extensions;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Derives from NotifyBase so that ParentCall, IsPreviewMode and IsCallModeEnabled can raise
    /// property-change notifications through RaisePropertyChanged when they are assigned.
    /// </summary>
    public class CallReportService : NotifyBase, ICallReportService
    {
        private ILogWrapper _logger;
        private IMetadataProvider _metadata;
        /// <summary>
        /// Used as a one-shot latch rather than a mutex. EndCallMode takes it before publishing
        /// CallModeEndedEvent, OnFinalCallWrite releases it, and WaitForCallModeToEnd waits on it
        /// and hands it straight back. A count of 0 therefore means a final call write is still
        /// pending.
        /// </summary>
        private readonly SemaphoreSlim _endCallLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serializes EndPreviewMode so that two overlapping ends do not create competing
        /// completion sources or flush the same key messages twice.
        /// </summary>
        private readonly SemaphoreSlim _endPreviewLock = new SemaphoreSlim(1, 1);

        private MCall _parentCall;
        /// <summary>
        /// Each entry pairs a sent message with the call id it belongs to. _sentMessagesLock guards
        /// every access. The call id is only stamped onto the message at upload time in
        /// UploadCachedSentMessages.
        /// </summary>
        private List<(sent_message__v, string)> _sentMessages = new();
        private readonly object _sentMessagesLock = new object();

        /// <summary>
        /// Child calls of a group call. CompanionStartCallMode fills this list from the database,
        /// and StartCallModeOffline builds it from ClmCallReportInfo. The list is cleared in place,
        /// so the ChildCalls wrapper stays valid.
        /// </summary>
        private List<MCall> _childCalls = new();
        private List<MCallDetail> _callDetails = new();
        /// <summary>
        /// Key messages viewed in the current session, each paired with the thumbnail path of its
        /// slide. The start methods replace the list with a new instance, and cleanUp and
        /// cleanUpPreview clear it in place.
        /// </summary>
        private List<(MCallKeyMessage, string)> _CallKeyMessages = new ();
        private bool _isPreviewMode;
        private bool _isMediaPageFromAccounts;
        private bool _IsCallModeEnabled;
        /// <summary>
        /// Held by each call-mode start method for its whole run. A second start therefore waits
        /// until the first has finished checking and setting IsCallModeEnabled.
        /// </summary>
        private SemaphoreSlim _callModeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Object type ids for the clm__v record type of MCA and MCAL. They are assigned only
        /// inside the IsSave4LaterPreviewAllowed getter, so new MCA and MCAL rows use whatever that
        /// getter last found.
        /// </summary>
        private string _mcaRecType;
        private string _mcalRecType;
        /// <summary>
        /// Every field in this list must exist on multichannel_activity__v and be creatable before
        /// MCA tracking is allowed.
        /// </summary>
        private readonly string[] MIN_MCA_FIELD_LIST = new string[] { "start_datetime__v", "media_preview__v", "object_type__v", "mobile_id__v" };
        /// <summary>
        /// Base MCAL fields required for tracking. IsSave4LaterPreviewAllowed adds
        /// slide_document__v or key_message__v to this list, depending on whether the CLM document
        /// model is enabled.
        /// </summary>
        private readonly string[] MIN_MCAL_FIELD_LIST = new string[] { "clm_presentation__v", "datetime__v", "duration__v", "event_type__v", "key_message_vexternal_id__v", "multichannel_activity__v", "view_order__v", "object_type__v","mobile_id__v" };
        /// <summary>
        /// The MCA that tracked key messages are written under as lines. It is created by
        /// StartSaveForLater or by CompanionStartCallMode in save-for-later mode, or lazily by
        /// SaveMCATrackingInfo. A non-empty id makes IsSave4LaterCallActive true.
        /// </summary>
        private MMultiChannelActivity _save4LaterMca;

        /// <summary>
        /// Created fresh by EndPreviewMode just before it publishes PreviewModeEndedEvent, and
        /// completed by OnPreviewFinalWrite.
        /// </summary>
        private TaskCompletionSource<bool> _previewCompletionSource;

        /// <summary>
        /// StartFullClienCallMode navigates to the media library on its own only from these pages.
        /// From any other page that is not the media library, it returns
        /// MediaLibraryNotCurrentlySelectedFail.
        /// </summary>
        private NavigationTab[] _callModeAutoNavigateAwayPages = new[] { NavigationTab.Home, NavigationTab.MyDashboard };
        private List<string> _allowedProd = new List<string>();
        private List<string> _restrictedProd = new List<string>();
        private List<string> _segments = new List<string>();
        /// <summary>
        /// Separates "no allowed-product list has been seen" from "the allowed lists intersected to
        /// nothing". In the second case _allowedProd is empty, yet every key message that has a
        /// product is still blocked.
        /// </summary>
        private bool _hasAllowedProduct = false;
        /// <summary>
        /// Sent messages recorded during a remote CLM session. OnFinalCallWrite hands them to
        /// AssignMCAIdToSentMessagesAndSave, and cleanUp empties the list.
        /// </summary>
        private List<sent_message__v> _remoteClmSentMessages = new List<sent_message__v>();
        private const string EXTERNAL_ID_FIELD = "vexternal_id__v";
        private IRemoteClmService _remoteClmService;
        private bool _appIsQuitting;

        /// <summary>
        /// The two event subscriptions made here are what complete the end sequences. Without them,
        /// EndCallMode and EndPreviewMode would wait forever for their final-write signal.
        /// </summary>
        public CallReportService(ILogWrapper logger, IMetadataProvider metadata)
        {
            _logger = logger;
            _metadata = metadata;
            ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallFinalWriteCompleteEvent>().Subscribe(OnFinalCallWrite);
            ServiceLocator.Current.GetInstance<IEventAggregator>()
                       .GetEvent<PreviewFinalWriteCompleteEvent>()
                       .Subscribe(OnPreviewFinalWrite);
        }

        /// <summary>
        /// Set by StartCallModeOffline after a successful setup, and reset to 0 by
        /// CompanionStartCallMode and EndCallMode.
        /// </summary>
        public int MinimumDisplayOrder { get; private set; } = 0;

        public MCall ParentCall
        {
            get
            {
                return _parentCall;
            }

            set
            {
                _parentCall = value;
                this.RaisePropertyChanged(nameof(ParentCall));
            }
        }

        /// <summary>
        /// A read-only view over the same list, so later Clear and Add calls on _childCalls show
        /// through it.
        /// </summary>
        public IReadOnlyList<MCall> ChildCalls => _childCalls.AsReadOnly();

        /// <summary>
        /// Returns the live list. CompanionStartCallMode replaces it with a new query result, so a
        /// reference taken before a new call starts keeps the old rows.
        /// </summary>
        public List<MCallDetail> CallDetails => _callDetails;

        public List<(MCallKeyMessage, string)> CallKeyMessages => _CallKeyMessages;

        /// <summary>
        /// May briefly hold the caller's id, which can be a mobile id, until CompanionStartCallMode
        /// swaps in the server id of the call it found. cleanUp sets it to null.
        /// </summary>
        public string CallId { get; private set; }
        public string MobileCallId { get; private set; }

        /// <summary>
        /// True while a presentation is open in preview mode, i.e. viewed key messages are
        /// tracked without a call association.
        /// </summary>
        public bool IsPreviewMode
        {
            get => _isPreviewMode;
            set
            {
                _isPreviewMode = value;
                RaisePropertyChanged(nameof(IsPreviewMode));
            }
        }

        public bool IsMediaPageFromAccounts => _isMediaPageFromAccounts;
        /// <summary>
        /// Cleared only here or by a later StartCallModeOffline. cleanUp does not reset it.
        /// </summary>
        public void ClearMediaPageFromAccountsFlag() => _isMediaPageFromAccounts = false;

        public bool IsCallModeEnabled
        { 
            get
            {
                return _IsCallModeEnabled;
            }
            set
            {
                _IsCallModeEnabled = value;
                RaisePropertyChanged(nameof(IsCallModeEnabled));
            }

        }

        /// <summary>
        /// True while EndCallMode holds _endCallLock, i.e. until the final write of the ending call
        /// is complete.
        /// </summary>
        public bool IsCallModeEnding => _endCallLock.CurrentCount == 0;

        /// <summary>
        /// With no call mode, or with call mode but no parent call, as in a save-for-later session,
        /// no product or segment restriction is applied at all.
        /// </summary>
        public bool AreAllKeyMessagesAllowed => !IsCallModeEnabled || ParentCall == null;

        // Save For Later (MCA-only tracking) is gated by the track_clm_media_preview__v setting and
        // requires the presentation-related MCA/MCAL fields to be present (see
        // IsSave4LaterPreviewAllowed).
        public bool IsSave4LaterAllowed
        {
            get
            {
                // 0 = off, 1 = all activity (always captures preview), 2 = training only.
                int setting = ServiceLocator.Current.GetInstance<ISettingsService>().GetIntegerWithDefault("track_clm_media_preview__v", null, null, TrackClmMediaPreview.Disabled, "multichannel_settings__v");
                // Only AllActivity passes. Both Disabled and TrainingOnly make Save For Later
                // unavailable.
                if (setting != TrackClmMediaPreview.AllActivity)
                    return false;

                // Evaluating IsSave4LaterPreviewAllowed also refreshes _mcaRecType and
                // _mcalRecType as a side effect.
                if (IsSave4LaterPreviewAllowed)
                {
                    Field fldMCA = _metadata.GetFieldDefn("multichannel_activity__v", "saved_for_later__v", true);
                    if (fldMCA != null && fldMCA.Creatable)
                        return true;
                }

                return false;
            }
        }

        public bool IsSave4LaterCallActive => _save4LaterMca != null && !string.IsNullOrWhiteSpace(_save4LaterMca.id);

        /// <summary>
        /// Returns true only when all three objects are described, both objects have a clm__v
        /// object type, and every required MCA and MCAL field exists and is creatable. Any
        /// exception is logged and reported as false. The recorded object type ids are reused later
        /// when MCA and MCAL rows are created.
        /// </summary>
        private bool IsSave4LaterPreviewAllowed
        {
            get
            {
                try
                {
                    if (_metadata.GetDescribeObjectResult("multichannel_activity__v") == null ||
                         _metadata.GetDescribeObjectResult("multichannel_activity_line__v") == null ||
                         _metadata.GetDescribeObjectResult("object_type__v") == null)
                        return false;

                    _mcaRecType = _metadata.GetObjectTypeIdByApi("clm__v", "multichannel_activity__v", ObjectTypeFilter.All);
                    _mcalRecType = _metadata.GetObjectTypeIdByApi("clm__v", "multichannel_activity_line__v", ObjectTypeFilter.All);
                    if (string.IsNullOrEmpty(_mcaRecType) || string.IsNullOrEmpty(_mcalRecType))
                        return false;

					// Check MCA field
					foreach (string strFieldApi in MIN_MCA_FIELD_LIST)
					{
						Field fldMCA = _metadata.GetFieldDefn("multichannel_activity__v", strFieldApi, true);
						if (fldMCA == null || !fldMCA.Creatable)
							return false;
					}
					// Checking MCAL fields
					List<string> listMCAL_FIELD_LIST = new List<string>(MIN_MCAL_FIELD_LIST);
					// The key message reference field on the MCAL depends on the content model.
					// Document-model orgs link slide documents, and the others link key messages.
					if (ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
						listMCAL_FIELD_LIST.Add("slide_document__v");
					else
						listMCAL_FIELD_LIST.Add("key_message__v");
					foreach (string strFieldApi in listMCAL_FIELD_LIST)
					{

						Field fldMCAL = _metadata.GetFieldDefn("multichannel_activity_line__v", strFieldApi, true);
						if (fldMCAL == null || !fldMCAL.Creatable)
							return false;
					}
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Error("Error checking for ");
                    _logger.Error(ex);
                }

                return false;
            }
        }

        public MMultiChannelActivity Save4LaterMCA => _save4LaterMca;

        /// <summary>
        /// Both parameters are ignored. The full client always starts a call without a call id and
        /// delegates to StartFullClienCallMode.
        /// </summary>
        public async Task<StartCallModeResult> StartCallMode(string callId, bool save4Later = false)
        {
            return await StartFullClienCallMode();
        }

        /// <summary>
        /// Because of the finally block, every return path, including the early successes and
        /// failures, releases _callModeLock. Calling it while call mode is already on is treated as
        /// success and changes nothing.
        /// </summary>
        private async Task<StartCallModeResult> StartFullClienCallMode()
        {
            try
            {
                await _callModeLock.WaitAsync();
                // Preview mode ends here so MCALs won't be marked as preview
                if (IsPreviewMode)
                {
                    await EndPreviewMode();
                }

                if (IsCallModeEnabled)
                {
                    return StartCallModeResult.Success;
                }

                // Automatically preview media page if not already on page
                INavigationServiceBase navService = ServiceLocator.Current.GetInstance<INavigationServiceBase>();
                // In the single-window layout, or when the media library is already showing, no
                // navigation check is made.
                if (!IClmWindowingLayout.IsSingleWindow && !navService.IsCurrentPageMediaLibrary)
                {
                    if (_callModeAutoNavigateAwayPages.Contains(navService.CurrentPage))
                    {
                        ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().NavigateToMediaLibrary(false);
                    }
                    else
                    {
                        return StartCallModeResult.MediaLibraryNotCurrentlySelectedFail;
                    }
                }

                IsCallModeEnabled = false;

                // Clean up old data before start a new call
                if (_parentCall != null || _save4LaterMca != null) 
                    cleanUp();

                _CallKeyMessages = new List<(MCallKeyMessage, string)>();
                // Enable callmode last so CallKeyMessages are empty
                IsCallModeEnabled = true;
                // The event carries no CallId, because the full client starts call mode without a
                // call.
                ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallModeStartedEvent>().Publish(new CallModeStatus());

                // Clear cached messages from previous calls before starting a new one
                ClearCachedSentMessages(CallId);
                return StartCallModeResult.Success;
            }
            catch (Exception ex)
            {
                _logger.Error("Error triggering call mode event");
                _logger.Error(ex);
                cleanUp();
                return StartCallModeResult.GeneralFail;
            }
            finally
            {
                _callModeLock.Release();
            }
        }

        /// <summary>
        /// Has two paths. With save4Later set, it creates or reuses a Save For Later MCA and needs
        /// no call id. Otherwise it looks up the call by id or mobile id, loads its child calls and
        /// details, builds the restriction caches and enables call mode. MinimumDisplayOrder is
        /// reset before the lock is taken.
        /// </summary>
        public async Task<bool> CompanionStartCallMode(string callId, bool save4Later = false)
        {
            try
            {
                MinimumDisplayOrder = 0;
                await _callModeLock.WaitAsync();
                // Preview mode ends here so MCAL (or the fallback Save For Later MCA) won't be marked as preview
                if (IsPreviewMode)
                {
                    await EndPreviewMode();
                }

                if (save4Later)
                {
                    if (!IsSave4LaterAllowed)
                        return false;
                    // Save For Later cannot begin while a call is already in call mode.
                    if (IsCallModeEnabled)
                        return false;

                    if (_save4LaterMca != null)
                    {
                        // An MCA flagged media_preview__v came from preview tracking. Call mode is
                        // off at this point, so EndCallMode skips its flush blocks. It only waits
                        // for any pending final write, clears the meeting ids and runs cleanUp,
                        // which drops that MCA. A fresh Save For Later MCA is then created.
                        if (_save4LaterMca.media_preview__v)
                        {
                            _logger.Info("Saving Previous MCA Records");
                            // EndCallMode does not take _callModeLock, so calling it while this
                            // method holds that lock does not block on it.
                            await EndCallMode();
                            // The arguments mean a non-preview (saved_for_later__v = true) and
                            // non-training MCA, which is saved at once as an insert.
                            _save4LaterMca = createNewMMultiChannelActivity(false, false);
                        }
                        else
                        {
                            // Already in save to later mode so return true;
                            return true;
                        }
                    }
                    else
                    {
                        _logger.Info("Creating new call MCA Record");
                        _save4LaterMca = createNewMMultiChannelActivity(false, false);
                    }

                    if (_save4LaterMca != null)
                    {
                        ServiceLocator.Current.GetInstance<ICallModeVM>().PrepForSave4Later();

                        IsCallModeEnabled = true;
                        ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallModeStartedEvent>().Publish(new CallModeStatus() { CallId = callId });
                        return true;
                    }
                    return false;
                }

                if (string.IsNullOrEmpty(callId))
                {
                    _logger.Error("No Call id specified");
                    return false;
                }
                
                // When call mode is on, the result reports whether callId matches the active
                // call's server id or mobile id. Nothing is reloaded.
                if (IsCallModeEnabled)
                {
                    bool bIsSameCall = IsSameCallId(callId);
                    _logger.Info($"Call mode already specified. Is the Same Call:{bIsSameCall}");
                    return bIsSameCall;
                }

                IsCallModeEnabled = false;

                // Clean up old data and set to the new call

                // Clean up remnants of bad session
                if (_parentCall != null && _parentCall.id != callId)
                    cleanUp(); //cleanUp handles nulling parentCall out

                // Look up call so they can be sent a track call attribute
                IDataBaseService service = ServiceLocator.Current.GetInstance<IDataBaseService>();
                try
                {
                    CallId = callId;
                    // Single quotes are doubled so the id stays inside the SQL string literal. For
                    // example, ab'c becomes ab''c.
                    string safeCallId = callId.Replace("'", "''");
                    string query = string.Empty;
                    // The mobile_id__v match is added only when that field is described on
                    // call2__v, which lets a caller pass either form of id.
                    if (_metadata.GetFieldDefn("call2__v", "mobile_id__v", true) == null)
                    {
                        query = $"SELECT * FROM call2__v Where id = '{safeCallId}'";
                    }
                    else
                    {
                        query = $"SELECT * FROM call2__v Where id = '{safeCallId}' OR mobile_id__v = '{safeCallId}'";
                    }
                    ParentCall = service.Query<SeltaVo.Model.MCall>(service.MainDbConn, query).FirstOrDefault();
                    if (_parentCall == null)
                    {
                        _logger.Info($"Call not found. Query was :{query}");
                        cleanUp();
                        return false;
                    }
                    // From here on, CallId holds the server id even when the caller passed the
                    // mobile id. IsSameCallId accepts both.
                    CallId = _parentCall.id;
                    MobileCallId = _parentCall.mobile_id__v;

                    _childCalls.Clear();
                    List<MCall> lsChildCalls = service.Query<SeltaVo.Model.MCall>(service.MainDbConn, $"SELECT * FROM call2__v Where parent_call__v = '{_parentCall.id}'")
                                       .ToList();
                    if (lsChildCalls.Count() > 0)
                    {
                        _childCalls.AddRange(lsChildCalls);
                    }
                    // Called without CleanRestrictProdCache first, so the caches are only empty
                    // here when cleanUp ran above.
                    buildAllowedProductCache();

                    HashSet<string> hCallIds = new HashSet<string>();
                    hCallIds.Add(_parentCall.id);
                    // The set merges the parent and child ids and drops duplicates before the IN
                    // list for the call detail query is built.
                    hCallIds.UnionWith((from x in _childCalls select x.id));

                    _callDetails = service.Query<MCallDetail>(service.MainDbConn, "SELECT * FROM call2_detail__v WHERE call2__v IN " + hCallIds.ToCommaSeperated(false)).ToList();
                    _CallKeyMessages = new List<(MCallKeyMessage, string)>();
                }
                catch (Exception ex)
                {
                    _logger.Error("Error entering Call mode");
                    _logger.Error(ex);
                    cleanUp();
                    return false;
                }

                // Enable callmode last so CallKeyMessages are empty
                IsCallModeEnabled = true;
                ClearCachedSentMessages(_parentCall.id);
                ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallModeStartedEvent>().Publish(new CallModeStatus() { CallId = _parentCall.id });
                return true;

            }
            finally
            {
                _callModeLock.Release();
            }
        }

        /// <summary>
        /// Does not take _callModeLock and does not enable call mode itself. It runs on the UI
        /// thread and collects the call object type, either from a modal or from
        /// defaultCallRecType. It then resolves a location account and asks IHpcrService to create
        /// the call report and open the media. It returns false on missing ids, a cancelled type
        /// selection, or an exception reaching this await.
        /// </summary>
        public async Task<bool> StartAccountModeOffline(string accountId, string accountObjectTypeId, string defaultCallRecType, Dictionary<string, object> parameters)
        {
            try
            {
                if (accountId.IsNothing() || accountObjectTypeId.IsNothing())
                {
                    _logger.Error("No account id or object type id included");
                    return false;
                }

                _isMediaPageFromAccounts = true;
                // Set inside the UI-thread lambda and read after it finishes, because a return
                // inside the lambda cannot end this method.
                bool isCancelled = false;

                // Ensure we're on the UI thread
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
                {
                    // Automatically preview media page if not already on page
                    IMediaLibraryRootVMCommon commonRoot = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();

                    var accountCallInfo = new ClmAccountInformation()
                    {
                        AccountId = accountId,
                        AccountObjectTypeId = accountObjectTypeId,
                        InitParameters = parameters
                    };

                    // Get Call Report Object Type
                    if (TortenexSettings.GetBooleanWithDefault("select_clm_call_record_type__v", false, "multichannel_settings__v"))
                    {
                        // Show modal to select record type
                        IClmObjectTypeSelectorVm objTypeVM = ServiceLocator.Current.GetInstance<IClmObjectTypeSelectorVm>();
                        objTypeVM.InitVm(accountId, accountObjectTypeId, defaultCallRecType);

                        ExecResult modalResult = await commonRoot.ShowModal(objTypeVM);
                        if (modalResult == ExecResult.Success)
                        {
                            accountCallInfo.CallObjectTypeId = objTypeVM.SelectedObjectType?.id!;
                        }
                        else
                        {
                            isCancelled = true;
                            return;
                        }
                    }
                    else
                    {
                        accountCallInfo.CallObjectTypeId = defaultCallRecType;
                    }

                    // Update location account if enabled
                    await CheckChildAccountAndUpdateParams(accountId, accountCallInfo.InitParameters, commonRoot);

                    // Create call report and navigate to new presentation
                    await ServiceLocator.Current.GetInstance<IHpcrService>().CreateCallReportAndLaunchMedia(accountCallInfo.CallObjectTypeId, accountCallInfo.InitParameters, true);
                });

                if (isCancelled)
                    return false;
            }
            catch (Exception ex)
            {
                _logger.Error("Error triggering call mode event");
                _logger.Error(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the account is a child account and updated the parameters accordingly. 
        /// The user may have to choose a child account
        /// </summary>
        public async Task CheckChildAccountAndUpdateParams(string accountId, Dictionary<string, object> parameters, IModalHost? modalHost)
        {
            if (TortenexSettings.GetBooleanWithDefault("enable_child_account__v", false, "tortenex_settings__v"))
            {
                // confirm that the account is a person account (which can have multiple parents)
                var account = DataServiceUtils.GetObjectFromId("account__v", accountId) as MAccount;
                if (account != null && account.ispersonaccount__v)
                {
                    var parentAccountIds = new HashSet<String>();
                    RepoCallReports.LoadParentAccounts(accountId, parentAccountIds, true);
                    if (account.IsBussinesProfessional) //filter parentAccounts to only be Primary Parent
                        parentAccountIds.IntersectWith(new HashSet<String>() { account.primary_parent__v });

                    // An empty set, for instance when the primary parent is not among the loaded
                    // parents, leaves the parameters unchanged.
                    if (parentAccountIds.Count > 0)
                    {
                        if (parentAccountIds.Count > 1)
                        {
                            IAccountSelectorModalVM selectorVm = ServiceLocator.Current.GetInstance<IAccountSelectorModalVM>();
                            selectorVm.IAccountVM.FilterAccounts(parentAccountIds);
                            selectorVm.IAccountVM.IsMultiSelect = false;
                            selectorVm.IAccountVM.AccountLabelSelection = AccountLabelSelection.Location;
                            selectorVm.IAccountVM.ShowCancel = false;
                            await selectorVm.Init(new List<LogicalKeyMessage>());
                            var result = await modalHost?.ShowModal(selectorVm);
                            // If the picker does not return Success or no account was chosen, the
                            // location key stays unset.
                            if (result == ExecResult.Success && selectorVm.IAccountVM.SelectedAccount != null) 
                                parameters["Default_Location_Account"] = selectorVm.IAccountVM.SelectedAccount.Id;
                        }
                        else
                        {
                            parameters["Default_Location_Account"] = parentAccountIds.First();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// With triggerNavigation true, it validates the call id, returns early if call mode is
        /// already on, clears the previous state, builds the call from the supplied info and
        /// navigates to the media library. With false, it rebuilds the in-memory call, children and
        /// caches over the current state without cleanUp, navigation or the start event, and keeps
        /// the tracked key messages.
        /// </summary>
        public async Task<bool> StartCallModeOffline(string accountName, ClmCallReportInfo parentCallInfo, int minimumDisplayOrder, string restricted_Product_Names_vod__x, string segmentations_vod__x, string tsf_Allowed_Products_vod__x, string allowed_Products_vod__c, List<ClmCallReportInfo> childCallInfo, bool triggerNavigation)
        {
            try
            {
                await _callModeLock.WaitAsync();
                // Preview mode ends here so MCAL (or the fallback Save For Later MCA) won't be marked as preview
                if (IsPreviewMode)
                {
                    await EndPreviewMode();
                }
                if (triggerNavigation)
                {
                    // This check runs only on the navigating path. On the other path, a null
                    // parentCallInfo or childCallInfo throws inside the inner try, which logs the
                    // error and returns false without clearing state.
                    if (parentCallInfo == null || string.IsNullOrEmpty(parentCallInfo.CallId))
                    {
                        _logger.Error("No Call id specified");
                        return false;
                    }

                    if (IsCallModeEnabled)
                    {
                        // Offline calls compare only the server CallId. IsSameCallId is not used
                        // here, so a mobile id does not match.
                        bool bIsSameCall = parentCallInfo.CallId == CallId;
                        _logger.Info($"Call mode already specified. Is the Same Call:{bIsSameCall}");
                        return parentCallInfo.CallId == CallId;
                    }

                    IsCallModeEnabled = false;
                    cleanUp();
                }

                _isMediaPageFromAccounts = triggerNavigation;

                try
                {
                    // Set the parentcall and childcall parts of the Call object with Ids from parentCallInfo/childCallInfo
                    CallId = parentCallInfo.CallId;
                    // The call is built in memory from the passed values rather than read from the
                    // database. The product and segment strings given here are what
                    // buildAllowedProductCache splits.
                    ParentCall = new MCall
                        {
                            id = parentCallInfo.CallId,
                            account__v = parentCallInfo.AccountId,
                            remote_meeting_type__v = parentCallInfo.RemoteMeetingType,
                            entity_display_name__v = accountName,
                            Restricted_Product_Names_vod__x = restricted_Product_Names_vod__x,
                            Segmentations_vod__x = segmentations_vod__x,
                            Tsf_Allowed_Products_vod__x = tsf_Allowed_Products_vod__x,
                            allowed_products__v = allowed_Products_vod__c,
                            zvod_unique_group_activities__v = parentCallInfo.IsUniqueActivitiesCall,
                            IsClmSelectedCall = parentCallInfo.IsSelectedCall
                        };

                    _childCalls.Clear();
                    foreach (ClmCallReportInfo childCall in childCallInfo)
                    {
                        _childCalls.Add(new MCall
                        {
                            id = childCall.CallId,
                            account__v = childCall.AccountId,
                            IsClmSelectedCall = childCall.IsSelectedCall
                        });
                    }
                    // buildAllowedProductCache appends to the caches, so they are emptied first to
                    // avoid merging with the previous call's lists.
                    CleanRestrictProdCache();
                    buildAllowedProductCache();
                    if (triggerNavigation)
                    {
                        _CallKeyMessages = new List<(MCallKeyMessage, string)>();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Error entering offline Call mode");
                    _logger.Error(ex);
                    if (triggerNavigation)
                    {
                        cleanUp();
                    }
                    return false;
                }

                this.MinimumDisplayOrder = minimumDisplayOrder;
                IsCallModeEnabled = true;

                if (triggerNavigation)
                {
                    TriggerMediaLibraryNavigation();
                }

                return true;

            }
            catch (Exception ex)
            {
                _logger.Error("Error triggering call mode event");
                _logger.Error(ex);
                cleanUp();
                return false;
            } finally
            {
                _callModeLock.Release();
            }
        }

        /// <summary>
        /// Also sets the accounts flag and empties the key message list. The start event carries
        /// the offline CallId, and only cached sent messages stamped with that id are discarded.
        /// </summary>
        private void TriggerMediaLibraryNavigation()
        {
            _isMediaPageFromAccounts = true;

            _CallKeyMessages = new List<(MCallKeyMessage, string)>();
            ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().NavigateToMediaLibrary(false);
            ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallModeStartedEvent>().Publish(new CallModeStatus() { CallId = CallId });

            // Clear cached messages from previous calls before starting a new one
            ClearCachedSentMessages(CallId);
        }

        /// <summary>
        /// Refuses while call mode is on. An active preview is ended first, which may save its
        /// tracking. Preview needs the MCA and MCAL fields and any tracking setting other than
        /// Disabled. Whether a TrainingOnly preview is kept is decided only in EndPreviewMode.
        /// </summary>
        public async Task<bool> StartPreviewMode()
        {
            try
            {
                if (IsCallModeEnabled)
                {
                    _logger.Info("Cannot start preview mode when call mode is active.");
                    return false;
                }

                // End preview mode if it's already active
                if (IsPreviewMode)
                {
                    _logger.Info("Ending existing preview mode before starting a new one.");
                    await EndPreviewMode();
                }

                if (!IsSave4LaterPreviewAllowed)
                {
                    _logger.Info("Preview mode (MCA tracking) is not allowed.");
                    return false;
                }

                int iSaveClmTrackSetting = ServiceLocator.Current.GetInstance<ISettingsService>().GetIntegerWithDefault("track_clm_media_preview__v", null, null, TrackClmMediaPreview.Disabled, "multichannel_settings__v");
                if (iSaveClmTrackSetting == TrackClmMediaPreview.Disabled)
                {
                    _logger.Info("Preview mode tracking disabled by track_clm_media_preview setting.");
                    return false;
                }

                IsPreviewMode = true;
                // Cleared in place rather than replaced, so holders of the CallKeyMessages list
                // see the reset.
                _CallKeyMessages.Clear();

                _logger.Info("Started preview mode.");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error starting preview mode");
                _logger.WriteException(ex);
                cleanUpPreview();
                return false;
            }
        }

        /// <summary>
        /// Returns false without waiting when preview mode is off. There is no catch block. An
        /// exception while waiting or saving is passed to the caller after the lock is released,
        /// and cleanUpPreview is skipped.
        /// </summary>
        public async Task<bool> EndPreviewMode()
        {
            if (!IsPreviewMode) return false;

            try
            {
                await _endPreviewLock.WaitAsync();

                // Signal L2 to fire the final Write and wait for it before reading
                // the accumulated key messages below.
                _previewCompletionSource = new TaskCompletionSource<bool>();
                // The completion source is created before publishing, so a handler that completes
                // synchronously finds the new source. If it were created after publishing, the
                // signal would be lost and the await below would not return.
                ServiceLocator.Current.GetInstance<IEventAggregator>()
                    .GetEvent<PreviewModeEndedEvent>()
                    .Publish();
                await _previewCompletionSource.Task;

                _logger.Info("Ending preview mode.");

                // Optionally keep the MCA for sync based on the track_clm_media_preview__v setting
                // (0=disabled, 1=all activity, 2=training only). The first tracked key message
                // decides the training case.
                int iSaveClmTrackSetting = ServiceLocator.Current.GetInstance<ISettingsService>()
                    .GetIntegerWithDefault("track_clm_media_preview__v", null, null, TrackClmMediaPreview.Disabled, "multichannel_settings__v");
                bool bShouldSafePreview = false;
                // Example with setting 2 (TrainingOnly): if the first tracked key message belongs
                // to a training presentation, every key message is saved. If the first is not
                // training, none are. Setting 1 saves whenever something was tracked.
                if (_CallKeyMessages.Count > 0 && IsSave4LaterPreviewAllowed)
                {
                    bool bIsTrainingPreview = _metadata.DoesFieldExist("multichannel_activity__v", "training__v")
                                              && IsPresentationTraining(_CallKeyMessages[0].Item1);
                    if (iSaveClmTrackSetting == TrackClmMediaPreview.AllActivity
                        || (iSaveClmTrackSetting == TrackClmMediaPreview.TrainingOnly && bIsTrainingPreview))
                    {
                        bShouldSafePreview = true;
                    }
                }

                if (bShouldSafePreview)
                {
                    _logger.Info("Saving tracked key messages from preview mode.");
                    // The first SaveMCATrackingInfo call creates the preview MCA if none exists.
                    // Every later call adds its line and duration to that same MCA.
                    foreach ((MCallKeyMessage keyMessage, string callThumbnailPath) in _CallKeyMessages)
                    {
                        MCallKeyMessage mCallKeyMessage = keyMessage;
                        SaveMCATrackingInfo(mCallKeyMessage);
                    }
                    ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();
                }

                // Runs whether or not anything was saved, so unsaved preview key messages are
                // discarded here.
                cleanUpPreview();

                return true;
            }
            finally
            {
                _endPreviewLock.Release();
            }
        }

        /// <summary>
        /// Also drops the reference to the Save For Later MCA, without deleting any rows already
        /// saved.
        /// </summary>
        private void cleanUpPreview()
        {
            IsPreviewMode = false;
            _save4LaterMca = null;
            _CallKeyMessages.Clear();
        }

        /// <summary>
        /// TrySetResult makes a repeated event harmless. With no source yet created, the event has
        /// no effect.
        /// </summary>
        private void OnPreviewFinalWrite()
        {
            _previewCompletionSource?.TrySetResult(true);
        }

        /// <summary>
        /// Fails while a parent call is loaded or an MCA already exists. Otherwise it creates and
        /// saves a non-preview MCA at once, flagged as training when the presentation is a training
        /// one.
        /// </summary>
        public bool StartSaveForLater(string presentationId)
        {
            if (ParentCall != null)
                return false;

            if (_save4LaterMca != null)
                return false;

            // Create new mca
            _save4LaterMca = createNewMMultiChannelActivity(false, IsPresentationTraining(presentationId));
            return true;
        }

        /// <summary>
        /// Returns whether the presentation of the key message is a training presentation.
        /// </summary>
        private bool IsPresentationTraining(MCallKeyMessage callKey)
        {
            if (callKey == null) return false;
            string presentationId = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled()
                ? callKey.presentation_binder__v
                : callKey.clm_presentation__v;
            return IsPresentationTraining(presentationId);
        }

        private bool IsPresentationTraining(string presentationId)
        {
            if (presentationId.IsNothing())
                return false;
            return ServiceLocator.Current.GetInstance<IClmConfigService>().IsPresentationTraining(presentationId);
        }

        #region MCA/MCAL Getter/Creator
        /// <summary>
        /// Creates and saves a new multichannel activity with the base parameters for the full client
        /// </summary>
        
        private MMultiChannelActivity createNewMMultiChannelActivity(bool isPreview, bool isTraining)
        {
            MMultiChannelActivity mCA = new MMultiChannelActivity
            {
                object_type__v = _mcaRecType,
                name__v = "New",
                start_datetime__v = DateTime.Now,
                total_duration__v = 0,
                client_name__v = "windows_full_client__v",
                icon__v = "call__v",
                saved_for_later__v = !isPreview,
                media_preview__v = isPreview,
                training__v = isTraining
            };
            mCA.id = mCA.mobile_id__v = SObject.GetNewMobileID();

            // Update Remote CLM fields
            UpdateRemoteClmInfo(mCA);

            SaveMCA(mCA, false);

            return mCA;
        }

        /// <summary>
        /// Failures are logged and not thrown, so callers continue with an MCA that may not be
        /// stored. isUpdate tells PrepareSObjectForSave whether this is an insert or an update.
        /// </summary>
        private void SaveMCA(MMultiChannelActivity mca, bool isUpdate)
        {
            try
            {
                mca.PrepareSObjectForSave(isUpdate);
                IDataService svcMCA = DataServiceFactory.GetInstance("multichannel_activity__v");
                svcMCA.ObjectName = "multichannel_activity__v";
                svcMCA.SelectFields = MobileTransactionBuilder.MCA_FIELD_LIST.ToHashSet();
                svcMCA.Save(mca);

            }
            catch (Exception ex)
            {
                _logger.Error("Error in saving MCA activity");
                _logger.Error(ex);

            }
        }

        /// <summary>
        /// Mirrors SaveMCA for lines: errors are logged and not thrown, and the
        /// MobileTransactionBuilder MCAL field list limits the saved fields.
        /// </summary>
        private void SaveMCAL(MMultiChannelActivityLine mcal, bool isUpdate)
        {
            try
            {
                mcal.PrepareSObjectForSave(isUpdate);
                IDataService svMCAL = DataServiceFactory.GetInstance("multichannel_activity_line__v");
                svMCAL.ObjectName = "multichannel_activity_line__v";
                svMCAL.SelectFields = MobileTransactionBuilder.MCAL_FIELD_LIST.ToHashSet();
                svMCAL.Save(mcal);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in saving MCAL activity");
                _logger.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// Appends to the caches rather than resetting them. Both allowed_products__v and
        /// Tsf_Allowed_Products_vod__x from every call feed one allowed list: the first non-empty
        /// list seeds it and each later one intersects with it. Restricted names are gathered from
        /// all calls, and segments only from the parent. For example, parent allowed A;;B, child
        /// TSF B;;C and child restricted B give allowed [B], then [] after B is removed, with
        /// _hasAllowedProduct true.
        /// </summary>
        private void buildAllowedProductCache()
        {
            if (_parentCall == null) return;

            List<MCall> allCalls = new List<MCall> { _parentCall };
            if (_childCalls != null && _childCalls.Count > 0)
            {
                allCalls.AddRange(_childCalls);
            }

            foreach (MCall call in allCalls)
            {
                if (!string.IsNullOrEmpty(call.allowed_products__v))
                {
                    // Values are separated by ";;", trimmed, and empty pieces dropped. For
                    // example, A;;;;B yields [A, B].
                    List<string> callAllowedProds = call.allowed_products__v
                                            .Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(x => x.Trim())
                                            .ToList();
                    
                    if (callAllowedProds.Count > 0)
                    {
                        bool firstAllowed = !_hasAllowedProduct;
                        _hasAllowedProduct = true;
                        if (firstAllowed)
                        {
                            _allowedProd.AddRange(callAllowedProds);
                        }
                        else
                        {
                            // Intersection of all allowed products
                            _allowedProd = _allowedProd.Intersect(callAllowedProds).ToList();
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(call.Tsf_Allowed_Products_vod__x))
                {
                    List<string> callTsfAllowedProds = call.Tsf_Allowed_Products_vod__x
                                            .Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(x => x.Trim())
                                            .ToList();

                    if (callTsfAllowedProds.Count > 0)
                    {
                        bool firstTsfAllowed = !_hasAllowedProduct;
                        _hasAllowedProduct = true;
                        if (firstTsfAllowed)
                        {
                            _allowedProd.AddRange(callTsfAllowedProds);
                        }
                        else
                        {
                            // Intersection of all allowed products
                            _allowedProd = _allowedProd.Intersect(callTsfAllowedProds).ToList();
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(call.Restricted_Product_Names_vod__x))
                {
                    List<string> callRestrictedProds = call.Restricted_Product_Names_vod__x
                                            .Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(x => x.Trim())
                                            .ToList();
                    _restrictedProd.AddRange(callRestrictedProds);
                }
            }

            // Restricted names are subtracted from the allowed list. Because the list is only
            // cleared when the allowed list was non-empty, the restricted list is kept only when
            // no allowed list was found.
            if (_allowedProd.Count > 0)
            {
                foreach (string restrictedProd in _restrictedProd)
                {
                    if (_allowedProd.Contains(restrictedProd))
                    {
                        _allowedProd.Remove(restrictedProd);
                    }
                }
                _restrictedProd.Clear(); // Only allowed products matter when there are allowed products
            }

            // Segments come only from the parent call. Segment strings written onto child calls
            // are not read here.
            if (!string.IsNullOrWhiteSpace(_parentCall.Segmentations_vod__x))
            {
                List<string> parentSegments = _parentCall.Segmentations_vod__x
                                        .Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries)
                                        .Select(x => x.Trim())
                                        .ToList();
                _segments.AddRange(parentSegments);
            }
        }
        /// <summary>
        /// For each selected child call with an account, it asks ISendPresentationDataService to
        /// compute that account's products and segments. The results are joined with ";;" so
        /// buildAllowedProductCache can split them back. The service's lists are read straight
        /// after each build, so the builds run one at a time. Afterwards the caches are rebuilt
        /// from scratch and CallRestrictProdUpdated is published.
        /// </summary>
        public async Task UpdateRestrictedProducts()
        {
            ISendPresentationDataService presSendDS = ServiceLocator.Current.GetInstance<ISendPresentationDataService>();
            foreach (MCall call in _childCalls)
            {
                if (call.IsClmSelectedCall && !call.account__v.IsNothing())
                {
                    await presSendDS.BuildAllowedProductCache(call.account__v);
                    call.Tsf_Allowed_Products_vod__x = string.Join(";;", presSendDS.AllowedProducts);
                    call.Segmentations_vod__x = string.Join(";;", presSendDS.Segments);
                    call.Restricted_Product_Names_vod__x = string.Join(";;", presSendDS.RestrictedProducts);
                }
            }
            CleanRestrictProdCache();
            buildAllowedProductCache();
            ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallRestrictProdUpdated>().Publish();
        }

        /// <summary>
        /// Outside call mode, or with no parent call, every key message is allowed. Otherwise the
        /// static overload is applied to the cached lists.
        /// </summary>
        public bool IsKeyMessageAllowed(LogicalKeyMessage keyMessage)
        {
            if (AreAllKeyMessagesAllowed)
                return true;

            return IsKeyMessageAllowed(keyMessage, _hasAllowedProduct, _allowedProd,_restrictedProd,_segments) == KeyMessageRestriction.NoRestriction;
        }

        /// <summary>
        /// Checks if a key message is allowed based on product or segment restrictions.
        /// </summary>
        /// <param name="keyMessage">The key message to check.</param>
        /// <returns>The type of restriction found, or NoRestriction if allowed.</returns>
        public static KeyMessageRestriction IsKeyMessageAllowed(LogicalKeyMessage keyMessage, bool hasAllowedProduct, List<string> allowedProd,
                                                                List<string> restrictedProd, List<string> segments)
        {
            // Check product restrictions first
            List<string> prodNames = keyMessage.GetProductNames();
            // Key messages without products skip the product check entirely. An allowed list, even
            // an emptied one that _hasAllowedProduct marks as present, takes priority over the
            // restricted list. Example: allowed [A, B] with products [A, C] gives
            // ProductRestriction, because C is not allowed.
            if (prodNames != null && prodNames.Count > 0)
            {
                if (hasAllowedProduct || allowedProd.Count > 0)
                {
                    // If there are allowed products, every product of the key message must be allowed
                    if (!prodNames.All(allowedProd.Contains))
                    {
                        return KeyMessageRestriction.ProductRestriction;
                    }
                }
                else if (restrictedProd.Count > 0)
                {
                    // Otherwise, check if any product is restricted
                    if (prodNames.Any(restrictedProd.Contains))
                    {
                        return KeyMessageRestriction.ProductRestriction;
                    }
                }
            }

            // Then check segment restrictions (if applicable)
            if (!string.IsNullOrEmpty(keyMessage.Segment))
            {
                if (!segments.Contains(keyMessage.Segment))
                {
                    return KeyMessageRestriction.SegmentRestriction;
                }
            }

            return KeyMessageRestriction.NoRestriction;
        }

        /// <summary>
        /// Returns null when the message is allowed. Otherwise it builds a localized message naming
        /// the account and, for product restrictions, the offending products and the presentation
        /// title.
        /// </summary>
        public string GetKeyMessageRestrictionMessage(LogicalKeyMessage keyMessage, LogicalPresentation presentation)
        {
            if (AreAllKeyMessagesAllowed)
                return null;

            KeyMessageRestriction restriction = IsKeyMessageAllowed(keyMessage, _hasAllowedProduct, _allowedProd, _restrictedProd, _segments);
            if (restriction == KeyMessageRestriction.NoRestriction)
            {
                return null;
            }

            string accName = ParentCall?.entity_display_name__v;

            switch (restriction)
            {
                case KeyMessageRestriction.ProductRestriction:
                    var restricted = keyMessage.GetProductNames()?
                        .Where(n => !string.IsNullOrEmpty(n))
                        .Distinct() ?? Enumerable.Empty<string>();
                    // Lists the products outside a non-empty allowed list, or else those in the
                    // restricted list, or else every product. The last case covers an allowed list
                    // that intersected to nothing. For example, with products [X, X, Y] and an
                    // empty allowed list, the text is "X, Y".
                    var prod = string.Join(", ", _allowedProd.Count > 0 ? restricted.Where(p => !_allowedProd.Contains(p))
                                                                        : _restrictedProd.Count > 0 ? restricted.Where(p => _restrictedProd.Contains(p))
                                                                                                    : restricted);
                    // Without a presentation, the title falls back to the first tracked key
                    // message. With none tracked, ElementAtOrDefault returns a default tuple whose
                    // null Item1 makes the title null.
                    string presTitle = presentation != null ? presentation.Name : CallKeyMessages.ElementAtOrDefault(0).Item1?.clm_presentation_name__v;
                    return CallReportMessageManager.FormatRestrictPresentationMessage(accName, prod, presTitle);

                case KeyMessageRestriction.SegmentRestriction:
                    return ClmMessageManager.FormatRestrictedSegmentPresentationMessage(accName);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds the call key message and its thumbnail path to the in-memory list while call mode
        /// or preview mode is active.
        /// </summary>
        public async Task AddCallKeyMessage(MCallKeyMessage callKeyMessage, string thumbnailPath)
        {
            _logger.Info($"Add Call Key Message Called:{callKeyMessage}");
            if (callKeyMessage == null)
                return;

            // Key messages added while neither call mode nor preview mode is active, nor the final
            // write of an ending call is pending, are dropped.
            if (IsCallModeEnabled || IsCallModeEnding || IsPreviewMode)
            {
                _CallKeyMessages.Add((callKeyMessage, thumbnailPath));
            }
        }

        /// <summary>
        /// Reads IsSave4LaterPreviewAllowed first, which both checks the fields and refreshes the
        /// MCA and MCAL object type ids that SaveMCATrackingInfo uses for new rows.
        /// </summary>
        private bool SaveCallTrackingDetails(MCallKeyMessage callKeyMessage)
        {
            if (callKeyMessage == null)
                return false;

            _logger.Info($"Saving Call Key Message Id:{callKeyMessage}");

            // Only save as MCA when the MCA/MCAL tracking fields are available.
            if (!IsSave4LaterPreviewAllowed)
                return false;

            return SaveMCATrackingInfo(callKeyMessage);
        }

        /// <summary>
        /// Saves Save For Later (or saved to MCAL parent MCA) data
        /// </summary>
        /// <param name="callKeyMessage"></param>
        private bool SaveMCATrackingInfo(MCallKeyMessage callKeyMessage)
        {
            try
            {
                if (_save4LaterMca == null)
                {
                    _save4LaterMca = createNewMMultiChannelActivity(true, IsPresentationTraining(callKeyMessage));
                }

                IDataBaseService dbSvc = ServiceLocator.Current.GetInstance<IDataBaseService>();
                _save4LaterMca.total_duration__v += callKeyMessage.duration__v;
                SaveMCA(_save4LaterMca, true);


                MMultiChannelActivityLine mcal = new MMultiChannelActivityLine
                {
                    object_type__v = _mcalRecType,
                    name__v = "new",
                    clm_presentation__v = callKeyMessage.clm_presentation__v,
                    datetime__v = callKeyMessage.start_time__v,
                    detail_group__v = callKeyMessage.detail_group__v,
                    duration__v = callKeyMessage.duration__v,
                    entity_reference_km_id__v = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled() ? callKeyMessage.slide_document__v : callKeyMessage.key_message__v,
                    event_type__v = "slide_view__v",
                    key_message__v = callKeyMessage.key_message__v,
                    key_message_version__v = callKeyMessage.slide_version__v,
                    multichannel_activity__v = _save4LaterMca.id,
                    product__v = callKeyMessage.product__v,
                    share_channel__v = callKeyMessage.share_channel__v,
                    segment__v = callKeyMessage.segment__v,
                    view_order__v = callKeyMessage.display_order__v,
                    reaction__v = callKeyMessage.reaction__v,
                    presentation_binder__v = callKeyMessage.presentation_binder__v,
                    slide_document__v = callKeyMessage.slide_document__v,
                    products_on_slide_document__v = callKeyMessage.products_on_slide_document__v,
                    user_products_on_slide_document__v = callKeyMessage.user_products_on_slide_document__v
                };

                var shareChannel = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetPicklistEntries("multichannel_activity_line__v", "share_channel__v");

                // A share channel that is not a picklist entry is blanked. With an empty picklist,
                // All returns true, so any value is blanked.
                if (shareChannel.All(x => x.Name != mcal.share_channel__v))
                {
                    mcal.share_channel__v = string.Empty;
                }

                mcal.id = mcal.mobile_id__v = SObject.GetNewMobileID();
                if (!string.IsNullOrEmpty(mcal.key_message__v) && _metadata.GetFieldDefn("key_message__v", EXTERNAL_ID_FIELD, false) != null)
                {
                    mcal.key_message_vexternal_id__v = dbSvc.QueryScalar<string>(dbSvc.MainDbConn, $"Select {EXTERNAL_ID_FIELD} FROM key_message__v WHERE id = '{mcal.key_message__v.Replace("'", "''")}'");
                }

                // Runs after the key message lookup, so when both references are set, the slide
                // document's external id overwrites the key message's.
                if (!string.IsNullOrEmpty(mcal.slide_document__v) && _metadata.GetFieldDefn("documents", EXTERNAL_ID_FIELD, false) != null)
                {
                    mcal.key_message_vexternal_id__v = dbSvc.QueryScalar<string>(dbSvc.MainDbConn, $"Select {EXTERNAL_ID_FIELD} FROM documents WHERE id = '{mcal.slide_document__v.Replace("'", "''")}'");
                }

                if (!string.IsNullOrEmpty(mcal.product__v) && _metadata.GetFieldDefn("product__v", EXTERNAL_ID_FIELD, false) != null)
                {
                    mcal.product_vexternal_id__v = dbSvc.QueryScalar<string>(dbSvc.MainDbConn, $"Select {EXTERNAL_ID_FIELD} FROM product__v WHERE id = '{mcal.product__v.Replace("'", "''")}'");
                }

                // Detail groups are looked up in the product__v table, so the same external id
                // field check gates this lookup.
                if (!string.IsNullOrEmpty(mcal.detail_group__v) && _metadata.GetFieldDefn("product__v", EXTERNAL_ID_FIELD, false) != null)
                {
                    mcal.detail_group_vexternal_id__v = dbSvc.QueryScalar<string>(dbSvc.MainDbConn, $"Select {EXTERNAL_ID_FIELD} FROM product__v WHERE id = '{mcal.detail_group__v.Replace("'", "''")}'");
                }

                SaveMCAL(mcal, false);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        private bool isGroupUniqueCall(MCall call)
        {
            return call.zvod_unique_group_activities__v;
        }

        /// <summary>
        /// A group call is one whose parent has an account and at least one child call.
        /// </summary>
        private bool isGroupCall(MCall call, IEnumerable<MCall> childCalls)
        {
            return call.account__v != null &&
                    childCalls != null &&
                    childCalls.Count() > 0;
        }

        /// <summary>
        /// Returns no calls without a parent call, and only the children for a unique-group call.
        /// Otherwise it returns the parent, plus the children when it is a group call. For example,
        /// a non-unique parent with an account and two children gives three calls.
        /// </summary>
        private List<MCall> GetCallsForRemoteCLMStamping()
        {
            List<MCall> calls = new List<MCall>();

            if (ParentCall == null)
                return calls;

            if (isGroupUniqueCall(ParentCall))
            {
                calls.AddRange(ChildCalls);
            }
            else
            {
                calls = new List<MCall> { ParentCall };
                if (isGroupCall(ParentCall, ChildCalls))
                {
                    calls.AddRange(ChildCalls);
                }
            }

            return calls;
        }

        /// <summary>
        /// Runs entirely on the UI thread and returns true once the sequence completes. When call
        /// mode was on, it clears the flag, takes the latch and publishes CallModeEndedEvent. It
        /// then waits for OnFinalCallWrite to release the latch, so key messages from that final
        /// write are already collected. If call mode was off, the wait only covers an end already
        /// in progress.
        /// </summary>
        public async Task<bool> EndCallMode()
        {
            bool retVal = false;
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {

                bool wasCallEnabled = IsCallModeEnabled;

                // Set this flag to false to make sure the ParentCall is no longer editable
                if (IsCallModeEnabled)
                {
                    // Cleared before the lock is taken so nothing can edit ParentCall while the
                    // final write is pending; IsCallModeEnding still lets that write be recorded.
                    IsCallModeEnabled = false;

                    // Take lock to ensure any final writes are complete
                    await _endCallLock.WaitAsync();

                    ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallModeEndedEvent>().Publish(new CallModeStatus() { CallId = _parentCall?.id });
                }
                await WaitForCallModeToEnd();

                // Clear Meeting encoded ID on SessionContext
                ServiceLocator.Current.GetInstance<SessionContextProvider>()?.MeetingContext?.ClearMeetingAndCallIds();

                MinimumDisplayOrder = 0;
                if (wasCallEnabled)
                {
                    if (_parentCall != null)
                    {
                        // Navigate to previously created call report and populate result
                        HashSet<string> entityIds = new HashSet<string>();
                        // Only child calls marked as CLM-selected contribute accounts. Their ids
                        // are passed with each replayed key message.
                        foreach (MCall call in ChildCalls)
                        {
                            if (call.IsClmSelectedCall)
                            {
                                entityIds.Add(call.account__v);
                            }
                        }
                        await ServiceLocator.Current.GetInstance<IHpcrService>().NavigateToCallReport(_parentCall.id);
                        foreach ((var metrics, var Slide) in _CallKeyMessages)
                        {
                            await ServiceLocator.Current.GetInstance<IHpcrService>().AddCallKeyMessageAsync(metrics, Slide, entityIds);
                        }
                        // The child entity is opened only when exactly one account was selected.
                        // With two or more, the call report stays on the parent.
                        string entityId = entityIds.Count == 1 ? entityIds.FirstOrDefault() : null;
                        if (entityId.IsSomething())
                        {
                            await ServiceLocator.Current.GetInstance<IHpcrService>().NavigateToChildEntity(entityId);
                        }
                    }
                    if (_save4LaterMca != null)
                    {
                        // The track_clm_media_preview setting (0/1/2) controls whether the Save For Later
                        // MCA and MCAL tracking rows are written.
                        int iSaveClmTrackSetting = ServiceLocator.Current.GetInstance<ISettingsService>()
                            .GetIntegerWithDefault("track_clm_media_preview__v", null, null, TrackClmMediaPreview.Disabled, "multichannel_settings__v");
                        // Example: setting 1 saves every tracked key message into the Save For
                        // Later MCA. Setting 2 does so only when the training field exists and the
                        // first key message is from a training presentation. Setting 0 saves
                        // nothing.
                        bool bShouldSaveTracking = iSaveClmTrackSetting == TrackClmMediaPreview.AllActivity
                                                   || (iSaveClmTrackSetting == TrackClmMediaPreview.TrainingOnly
                                                       && _metadata.DoesFieldExist("multichannel_activity__v", "training__v")
                                                       && _CallKeyMessages.Count > 0 && IsPresentationTraining(_CallKeyMessages[0].Item1));
                        if (bShouldSaveTracking)
                        {
                            foreach (var item in _CallKeyMessages)
                                SaveMCATrackingInfo(item.Item1);

                            ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();
                        }

                        if (ServiceLocator.Current.GetInstance<ISettingsService>().GetBooleanWithDefault("clm_enable_auto_launch__v", false, "tortenex_settings__v"))
                        {
                            // Navigate to media
                            ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().NavigateToMediaLibrary(false);
                        }
                    }
                    // Neither a call nor a Save For Later MCA is loaded here. The same setting
                    // rules then decide whether the key messages become a new preview MCA, created
                    // on the first SaveMCATrackingInfo call.
                    if (_parentCall == null && _save4LaterMca == null)
                    {
                        // No call and no Save For Later MCA: if the setting is on, persist the
                        // tracked key messages as MCA + MCALs for sync.
                        var settingsSvc = ServiceLocator.Current.GetInstance<ISettingsService>();
                        if (_CallKeyMessages.Count > 0 && IsSave4LaterPreviewAllowed)
                        {
                            int iPrevSaveSetting = settingsSvc.GetIntegerWithDefault("track_clm_media_preview__v", null, null, TrackClmMediaPreview.Disabled, "multichannel_settings__v");
                            if (iPrevSaveSetting == TrackClmMediaPreview.AllActivity
                                || (iPrevSaveSetting == TrackClmMediaPreview.TrainingOnly
                                    && _metadata.DoesFieldExist("multichannel_activity__v", "training__v")
                                    && IsPresentationTraining(_CallKeyMessages[0].Item1)))
                            {
                                foreach (var item in _CallKeyMessages)
                                    SaveMCATrackingInfo(item.Item1);

                                ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();
                            }
                        }

                        if (settingsSvc.GetBooleanWithDefault("clm_enable_auto_launch__v", false, "tortenex_settings__v"))
                        {
                            // Navigate to media
                            ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().NavigateToMediaLibrary(false);
                        }
                    }
                }
                // Clean up
                cleanUp();
                retVal = true;
            });
            return retVal;
        }

        /// <summary>
        /// Cached messages are uploaded only now, so a message is stamped with its call id after
        /// the call report exists.
        /// </summary>
        public void AfterCallReportSave()
        {
            // Send any cached messages now that the call report has been saved
            UploadCachedSentMessages();
        }

        public void CacheSentMessageForLocalCall(sent_message__v sentMessage, string callId)
        {
            lock (_sentMessagesLock)
            {
                _sentMessages.Add((sentMessage, callId));
            }  
        }

        /// <summary>
        /// The subscription is stored for disposal. Setting AppIsQuitting disposes it.
        /// </summary>
        public void InitRemoteClmService(IRemoteClmService remoteClmService)
        {
            _remoteClmService = remoteClmService;
            AddRxDisposable(_remoteClmService.IsRemoteClmSessionOpenObservable.Subscribe(OnRemoteClmSessionOpen));
        }

        /// <summary>
        /// Ignores the pushed value and checks the service's current state. Calls are stamped in
        /// memory only. The Save For Later MCA is also written back with an update save.
        /// </summary>
        private void OnRemoteClmSessionOpen(bool obj)
        {
            if (_remoteClmService != null && _remoteClmService.IsRemoteClmSessionOpen)
            {
                // Update remote CLM calls
                List<MCall> calls = GetCallsForRemoteCLMStamping();
                foreach (MCall call in calls)
                {
                    UpdateRemoteClmInfo(call);
                }

                // Update save4later mca
                if (_save4LaterMca != null)
                {
                    UpdateRemoteClmInfo(_save4LaterMca);
                    SaveMCA(_save4LaterMca, true);
                }
            }
        }

        /// <summary>
        /// Copies the presenter and participant URLs, the pin and the session UUID, but only while
        /// a session is open. Otherwise the call is left unchanged.
        /// </summary>
        private void UpdateRemoteClmInfo(MCall call)
        {
            if (call != null && _remoteClmService != null)
            {
                IRemoteClmSession? remoteClmSession = _remoteClmService.GetSession();
                if (remoteClmSession != null && remoteClmSession.IsOpen)
                {
                    call.remote_clm_presenter_url__v = remoteClmSession.SessionInfo.presenterUrl;
                    call.remote_clm_participant_url__v = remoteClmSession.SessionInfo.participantUrl;
                    call.remote_clm_id__v = remoteClmSession.SessionInfo.pin;
                    call.remote_clm_uuid__v = remoteClmSession.SessionInfo.sessionUUID;
                }
            }
        }

        private void UpdateRemoteClmInfo(MMultiChannelActivity mca)
        {
            if (mca != null && _remoteClmService != null)
            {
                IRemoteClmSession? remoteClmSession = _remoteClmService.GetSession();
                if (remoteClmSession != null && remoteClmSession.IsOpen)
                {
                    mca.remote_clm_presenter_url__v = remoteClmSession.SessionInfo.presenterUrl;
                    mca.remote_clm_participant_url__v = remoteClmSession.SessionInfo.participantUrl;
                    mca.remote_clm_id__v = remoteClmSession.SessionInfo.pin;
                    mca.remote_clm_uuid__v = remoteClmSession.SessionInfo.sessionUUID;
                }
            }
        }

        /// <summary>
        /// Not guarded by _sentMessagesLock. The list is read in OnFinalCallWrite and emptied by
        /// cleanUp.
        /// </summary>
        public void AddRemoteClmSentMessage(sent_message__v sentMessage)
        {
            _remoteClmSentMessages.Add(sentMessage);
        }

        /// <summary>
        /// Stamps each cached message with its call id, uploads it, then clears the whole cache.
        /// The nested lock in ClearCachedSentMessages does not block, because a C# lock can be
        /// re-entered by the thread that holds it.
        /// </summary>
        private void UploadCachedSentMessages()
        {
            lock (_sentMessagesLock)
            {
                if (_sentMessages == null || !_sentMessages.Any())
                    return;

                ISendPresentationDataService sendPresSvc = ServiceLocator.Current.GetInstance<ISendPresentationDataService>();

                foreach (var (sentMessage, callId) in _sentMessages)
                {
                    sentMessage.call__v = callId;
                    sendPresSvc.UploadCachedSentMessage(sentMessage);
                }

                sendPresSvc?.CleanUp();
                ClearCachedSentMessages();
            }
           
        }

        /// <summary>
        /// An empty or null callId clears every cached message. Otherwise only entries whose stored
        /// call id matches exactly are removed.
        /// </summary>
        public void ClearCachedSentMessages(string callId = "")
        {
            lock (_sentMessagesLock)
            {
                if (string.IsNullOrEmpty(callId))
                {
                    _sentMessages.Clear();
                    return;
                }

                _sentMessages.RemoveAll(x => x.Item2 == callId);
            }
        }

        /// <summary>
        /// This will wait until the _endCallLock is released, which will indicate that the FinalWrite on L2 is complete
        /// </summary>
        private async Task WaitForCallModeToEnd()
        {
            // Takes the latch and gives it back at once. If no final-write event ever releases an
            // outstanding take, this wait does not return.
            try
            {
                // This will wait if the latch is not set
                await _endCallLock.WaitAsync();
            }
            finally
            {
                _endCallLock.Release();
            }
        }

        /// <summary>
        /// Assigns the current MCA id, which is null when there is no MCA, to the remote CLM sent
        /// messages before releasing the latch. The waiting EndCallMode therefore only continues
        /// with those ids in place.
        /// </summary>
        private void OnFinalCallWrite()
        {
            try
            {
                // Before releasing the lock, update the sent messages with the final MCA id. We do this to ensure the MCA
                // id is set before any uploads happen.
                ServiceLocator.Current.GetInstance<ISendPresentationDataService>().AssignMCAIdToSentMessagesAndSave(_save4LaterMca?.id, _remoteClmSentMessages);
            }
            finally
            {
                // Typically we would not want to wrap a lock release in a try/catch since we may be
                // releasing a lock which we didn't acquire, however in this case we want to
                // ensure that the lock is always released even if an exception is thrown.
                try
                {
                    // With a maximum count of 1, a release while the latch is free throws
                    // SemaphoreFullException, for example when this event arrives with no end in
                    // progress. The empty catch absorbs it.
                    _endCallLock.Release();
                }
                catch { }  
            }
        }

        public bool AppIsQuitting
        {
            get => _appIsQuitting;
            // Any assignment, true or false, disposes the Rx subscriptions.
            set
            {
                _appIsQuitting = value;
                CleanupRxDisposables();
            }
        }

        /// <summary>
        /// Resets the call-related state shared by the start and end methods. It leaves
        /// IsCallModeEnabled, IsPreviewMode, MinimumDisplayOrder, the accounts flag and the
        /// sent-message cache as they are.
        /// </summary>
        private void cleanUp()
        {
            CallId = null;
            MobileCallId = null;
            ParentCall = null;
            _childCalls.Clear();
            _callDetails.Clear();
            _CallKeyMessages.Clear();
            CleanRestrictProdCache();
            _save4LaterMca = null;
            _remoteClmSentMessages.Clear();
        }

        private void CleanRestrictProdCache()
        {
            _allowedProd.Clear();
            _restrictedProd.Clear();
            _segments.Clear();
            // Resetting the flag is needed so the next buildAllowedProductCache seeds the allowed
            // list instead of intersecting with an empty one.
            _hasAllowedProduct = false;
        }

        public int GetNextCallKeyMessageOrder()
        {
            // Max over nullable display orders ignores nulls and returns null for an empty list,
            // so the first key message gets 1. Orders 1, 3 and 2 give 4.
            return (CallKeyMessages.Max(t => t.Item1.display_order__v) ?? 0) + 1;
        }

        public bool IsSameCallId(string callId)
        {
            // Matches either the server id or the mobile id. A null argument matches when no call
            // is loaded, because both ids are then null.
            return CallId == callId || MobileCallId == callId;
        }

        /// <summary>
        /// True only for a loaded call that uses unique group activities and is marked as the
        /// CLM-selected call.
        /// </summary>
        public bool NeedsSelectAccount()
        {
            if (_parentCall == null)
            {
                return false;
            }
            if (!_parentCall.zvod_unique_group_activities__v)
            {
                return false;
            }
            if (!_parentCall.IsClmSelectedCall)
            {
                return false;
            }
            return true;
        }

        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x => x.Dispose());
            _rxDisposables.Clear();
        }

        private readonly List<IDisposable> _rxDisposables = new();

        /// <summary>
        /// Names for the values of the track_clm_media_preview__v setting. The default when unset
        /// is Disabled.
        /// </summary>
        private static class TrackClmMediaPreview
        {
            public const int Disabled = 0;
            public const int AllActivity = 1;
            public const int TrainingOnly = 2;
        }
    }
}
