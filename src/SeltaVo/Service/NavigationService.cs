/*
 * Drives page navigation in the application's root frame and keeps a history stack that mirrors
 * what the frame has shown. Navigate(Type, object) asks the frame to show a page, and
 * OnFrameNavigated then pushes a navigation-state entry, records the parameter as
 * NavigatedViewModel and attaches a bottom app bar. Before a forward navigation, NeedRefreshPage
 * and its helpers reload the records the target page depends on. If a sync merge has removed or
 * changed them, the current page is rebuilt through NavigateToCurrent instead of the target being
 * shown. GoBack, NavigateTo and NavigateToCurrent pop entries and rebuild view models from them. A
 * shared merge-status field and a deferred media-update flag are set around each navigation.
 */
using CommonServiceLocator;
using Prism;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.AOC;
using SeltaVo.Model.MCCP;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.AccountPlan;
using SeltaVo.ViewModel.AOC;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement;


namespace SeltaVo.Service
{
    public partial class NavigationService : INavigationService, Tortenex.CrmDesktop.ValroNor.INavigationServiceBase
    {
        /// <summary>
        /// Backing field for ApplicationTapHandlingService. The property resolves the service from
        /// the service locator on first use and keeps it. Navigate calls Show before it starts and
        /// Hide in its finally block.
        /// </summary>
        private IApplicationTapHandlingService _applicationTapHandlingService;
        private IApplicationTapHandlingService ApplicationTapHandlingService => _applicationTapHandlingService ??
            (_applicationTapHandlingService = ServiceLocator.Current.GetInstance<IApplicationTapHandlingService>());

        /// <summary>
        /// Backing field for PreferencesProvider, resolved on first use like the tap handler.
        /// OnFrameNavigated uses it to start an upload after each navigation it records.
        /// </summary>
        private IPreferencesProvider _preferencesProvider;
        private IPreferencesProvider PreferencesProvider => _preferencesProvider ??
            (_preferencesProvider = ServiceLocator.Current.GetInstance<IPreferencesProvider>());

        /// <summary>
        /// Assigned only through the Frame setter. Navigate and NavigateToCurrent call it directly,
        /// so the setter must have run with the root frame before any navigation, or those calls
        /// throw a NullReferenceException.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.Frame frame;
        private object _viewModel;
        /// <summary>
        /// The three values held in _inProgressNavigationMergeStatus: -1 while no Navigate call is
        /// running, 0 while merges are blocked, 1 while they are allowed. The
        /// InProgressNavigationMergeStatus getter maps them to null, false and true.
        /// </summary>
        private const int NoNavigationInProgress = -1;
        private const int NavigationBlocksMerge = 0;
        private const int NavigationAllowsMerge = 1;
        /// <summary>
        /// Set by TriggerMediaUpdateIfSafe when the current page is one that IsClmPageType reports.
        /// Navigate clears it and runs the deferred update on the first later navigation to a page
        /// that IsClmPageType does not report.
        /// </summary>
        private bool _triggerMediaUpdateOnNextNav;

        /// <summary>
        /// Pages that never get a new bottom app bar from OnFrameNavigated; includeBottomAppBar
        /// checks this list before anything else. The list is static, so every instance of the
        /// service shares it.
        /// </summary>
        private static IList<Type> _noBottomAppBarPages = new List<Type>() {
            typeof(PageLogin), typeof(View.Call.SignaturePage), typeof(View.Call.RemoteSignaturePage), typeof(View.MedicalInquiry.MISignaturePage), typeof(View.OrderManagement.OrderSignaturePage), typeof(View.MedicalEvent.MedicalEventSignInPage),
            typeof(View.OrderManagement.DeliverySplitPage), typeof(View.AOC.AOCSignaturePage), typeof(View.ConsentCapture.VConsentCapture), typeof(View.MasterDetailSectionPage), 
            typeof(View.SOI), typeof(View.AccountHierarchy), typeof(View.AccountDetail.AccountCustomReports), typeof(View.ProductRatings), typeof(View.AccountDetail.MyInsightsCustomAccountProfile), typeof(View.TimelinePage), typeof(View.MySchedule.MultiChannelCalendar), typeof(KOLProfile),
            typeof(View.Email.EmailOptinSignaturePage), typeof(VHomePage), typeof(Errors), typeof(View.Call.SamplesOptInPage), typeof(CallObjectivesPage),
            typeof(SeltaVo.View.StakeholderNavigator.VStakeholderNavigator)
            };
        
        /// <summary>
        /// Maps each sunrisebar group to the page types that belong to it. SameSunrisebarGoBack
        /// collapses history only when the current page type is listed under the group set by
        /// SetCurrentSunrisebarType. While this is null, InitSunrisebarGroupDict has not run and no
        /// collapsing happens.
        /// </summary>
        private static Dictionary<CachedSunrisebarType, List<Type>> _dictSunrisebarGroup = null;
        private static CachedSunrisebarType _currentSunrisebarGroup = CachedSunrisebarType.None;
        /// <summary>
        /// Builds the group map on the first call. Later calls return at once, so the contents are
        /// fixed after that first call.
        /// </summary>
        public static void InitSunrisebarGroupDict()
        {
            if (_dictSunrisebarGroup != null)
            {
                return;
            }
            _dictSunrisebarGroup = new Dictionary<CachedSunrisebarType, List<Type>>();
            // MasterDetailSectionPage is listed in all three groups, so back navigation from that
            // page can collapse history under whichever group is current.
            _dictSunrisebarGroup.Add(CachedSunrisebarType.AccountDetail, new List<Type>(){
                    typeof(MasterDetailSectionPage), typeof(TimelinePage), typeof(AccountHierarchy), typeof(SOI), typeof(View.AccountDetail.AccountCustomReports), typeof(View.AccountDetail.MyInsightsCustomAccountProfile),
                    typeof(View.MySchedule.MultiChannelCalendar), typeof(ProductRatings), typeof(View.StakeholderNavigator.VStakeholderNavigator), typeof(KOLProfile)
                });
            _dictSunrisebarGroup.Add(CachedSunrisebarType.AccountPlanDetail, new List<Type>() {
                typeof(View.AccountPlan.AccountPlanDashboard), typeof(MasterDetailSectionPage),  typeof(SeltaVo.View.StakeholderNavigator.VStakeholderNavigator)
            });
            _dictSunrisebarGroup.Add(CachedSunrisebarType.ChildAccountDetail, new List<Type>()
            {
                typeof(MasterDetailSectionPage), typeof(AccountHierarchy), typeof(ProductRatings)
            });
        }
        /// <summary>
        /// Records the group that the next GoBack uses. None is not a key in the map, so setting it
        /// turns collapsing off.
        /// </summary>
        public static void SetCurrentSunrisebarType(CachedSunrisebarType type)
        {
            _currentSunrisebarGroup = type;
        }

        /// <summary>
        /// Empties the history stack and forgets the app bar. The frame's own back stack is not
        /// touched here.
        /// </summary>
        public virtual void ClearHistory()
        {
            History.Clear();
            BottomAppBar = null;
        }

        /// <summary>
        /// Each Lazy field resolves its service from the locator on the first access to Value, not
        /// when the service is constructed.
        /// </summary>
        private readonly Lazy<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider> _metadataProvider = new Lazy<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>(() =>
        {
            return ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        });
        private readonly Lazy<IMetadataDbService> _metadataDbService = new Lazy<IMetadataDbService>(() =>
        {
            return ServiceLocator.Current.GetInstance<IMetadataDbService>();
        });
        private readonly Lazy<IViewModelBuilder> _viewModelBuilder = new Lazy<IViewModelBuilder>(() =>
        {
            return ServiceLocator.Current.GetInstance<IViewModelBuilder>();
        });
        private NavigationHistory _history = new NavigationHistory();
        /// <summary>
        /// Starts at NoNavigationInProgress, so InProgressNavigationMergeStatus returns null
        /// outside a Navigate call.
        /// </summary>
        private int _inProgressNavigationMergeStatus = NoNavigationInProgress;
        public NavigationService()
        {
        }

        /// <summary>
        /// The setter swaps the whole stack. The Frame setter assigns History.frame, and a stack
        /// assigned here afterwards does not get that frame from this class.
        /// </summary>
        public virtual NavigationHistory History
        {
            get
            {
                return _history;
            }
            set
            {
                _history = value;
            }
        }

        /// <summary>
        /// Set by OnFrameNavigated to the parameter of the last forward navigation. It may be a
        /// VMBase, a navigation context, a dictionary, another view model or null, so callers test
        /// its type.
        /// </summary>
        public virtual object NavigatedViewModel
        {
            get
            {
                return _viewModel;
            }
            protected set
            {
                _viewModel = value;
            }
        }

        /// <summary>
        /// Get or set the Frame where the pages will be loaded
        /// </summary>
        public virtual Microsoft.UI.Xaml.Controls.Frame Frame
        {
            get
            {
                return frame;
            }
            set
            {
                // Only a frame named SunshineRootFrame is accepted. A null value or a frame with
                // any other name is ignored without error, and the current frame stays in place.
                if (string.Equals("SunshineRootFrame", value?.Name) == false)
                {
                    return;
                }

                // Assigning the same frame again returns early, so history is not wiped and the
                // Navigated handler is not attached a second time.
                if (frame == value)
                {
                    return;
                }

                // History is cleared before the switch, so no entry refers to a page shown in a
                // previous frame.
                ClearHistory();
                History.frame = value;
                frame = value;
                frame.Navigated += OnFrameNavigated;
            }
        }

        /// <summary>
        /// Indicates whether the merge status has been overridden as a result of the current navigation.
        /// </summary>
        /// <remarks>
        /// True if the merge status has been overridden to "allow merges"
        /// False if the merge status has been overridden to "block merges"
        /// Null if the merge status has not been overridden as a result of the current navigation
        /// </remarks>
        public bool? InProgressNavigationMergeStatus
        {
            get
            {
                // A volatile read makes a value written by Interlocked.Exchange or Volatile.Write
                // on another thread visible here.
                var v = Volatile.Read(in _inProgressNavigationMergeStatus);

                // For example, a stored -1 gives null, 1 gives true and 0 gives false.
                return v == NoNavigationInProgress
                    ? null
                    : v == NavigationAllowsMerge;
            }
        }

        /// <summary>
        /// Changes the InProgressNavigationMergeStatus
        /// </summary>
        /// <param name="allowMerge">
        /// True to set the status to "allow merges" until further notice
        /// False to set the status to "block merges" until further notice
        /// </param>
        /// <returns>A value to pass to End to restore the previous value</returns>
        private int BeginNavigationMergeStatus(bool allowMerge)
        {
            // Interlocked.Exchange returns the old value, which the caller hands back to
            // EndNavigationMergeStatus. Nested calls therefore unwind in order. For example, an
            // outer Navigate swaps -1 for 1, then a nested Navigate from NavigateToCurrent swaps 1
            // for 0. The inner end writes 1 back, and the outer end writes -1.
            return Interlocked.Exchange(
                ref _inProgressNavigationMergeStatus,
                allowMerge ? NavigationAllowsMerge : NavigationBlocksMerge);
        }

        /// <summary>
        /// Restores the InProgressNavigationMergeStatus to the previous value
        /// </summary>
        /// <param name="previousStatus">A value returned by Begin</param>
        private void EndNavigationMergeStatus(int previousStatus)
        {
            // Restores exactly the value that the matching Begin call replaced, so it must be
            // called once for each Begin, which Navigate does in its finally block.
            Volatile.Write(
                ref _inProgressNavigationMergeStatus,
                previousStatus);
        }

        /// <summary>
        /// If an update is already deferred, nothing else happens. Otherwise the update is deferred
        /// while the current page is one that IsClmPageType reports, and runs at once on any other
        /// page.
        /// </summary>
        public virtual void TriggerMediaUpdateIfSafe()
        {
            if (_triggerMediaUpdateOnNextNav)
            {
                return;
            }

            if (ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().IsClmPageType(GetCurrentPageType()))
            {
                _triggerMediaUpdateOnNextNav = true;
            }
            else
            {
                ServiceLocator.Current.GetInstance<IMediaUpdateTrigger>().UpdatePresentationsAfterDataChange();
            }
        }

        /// <summary>
        /// Returns true when the requested target is no longer valid after a sync merge, and
        /// Navigate then rebuilds the current page instead. The checks run in a fixed order and the
        /// first one that returns true decides. Checks that read stored records first call
        /// SetMergeStatus(false) on the merge manager.
        /// </summary>
        public virtual bool NeedRefreshPage(Type pageType, object parameter)
        {
            if (NeedRefreshPage_Delete(parameter))
            {
                return true;
            }
            if (NeedRefreshPage_DoNotCall(pageType, parameter))
            {
                return true;
            }
            var mergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            // Only VMBase parameters in the Edit or Copy state are examined here. Other states and
            // other parameter types fall through to the shared checks below.
            if (pageType == typeof(VerticalSectionPage))
            {
                if (parameter is VMBase vmBase)
                {
                    // This flag returns false at once, which skips every later check as well.
                    if (vmBase.SkipNavigationCheckFromErrorPage)
                    {
                        return false;
                    }
                    if (vmBase.VMState == eObjectState.Edit)
                    {
                        // A new record has nothing stored to compare against, so it is always
                        // allowed.
                        if (vmBase.Model.IsNew_vod)
                        {
                            return false;
                        }
                        // When the current page is already a VerticalSectionPage, the edit target
                        // is allowed without reloading anything.
                        if (GetCurrentPageType() == typeof(VerticalSectionPage))
                        {
                            return false;
                        }

                        mergeManager.SetMergeStatus(false);

                        // An edit target without an id cannot be reloaded, so the current page is
                        // rebuilt instead.
                        string modelId = vmBase.GetValue("id") as string;
                        if (string.IsNullOrEmpty(modelId))
                        {
                            return true;
                        }

                        // special case: aoc and quiz cynotec are not optimized
                        if (vmBase is VMAOCItem || vmBase is VMCoachReport)
                        {
                            var newVM = _viewModelBuilder.Value.CreateInstance(modelId, vmBase.SObjectName, vmBase.RecordTypeId, eObjectState.Read);
                            return !newVM.IsEditable();
                        }

                        // For other types, the stored record is reloaded. A record that is missing
                        // or no longer editable sends the user back to the current page.
                        var model = DataServiceUtils.GetObjectFromId(vmBase.SObjectName, modelId);
                        if (model == null)
                        {
                            return true;
                        }
                        return !model.IsEditable();
                    }
                    else if (vmBase.VMState == eObjectState.Copy)
                    {
                        // Unlike the Edit branch, merges are blocked before the current-page test,
                        // so they stay blocked even when a VerticalSectionPage is already showing.
                        mergeManager.SetMergeStatus(false);
                        if (GetCurrentPageType() == typeof(VerticalSectionPage))
                        {
                            return false;
                        }

                        // if the model's type of user no longer exists among the order types of their account, go back

                        var modelId = GetCurrentPageModelId();
                        if (string.IsNullOrEmpty(modelId))
                        {
                            return true;
                        }

                        if (vmBase is VMOrder)
                        {
                            // The check returns true when the source order is missing, is a
                            // delivery order or has no account. Otherwise it returns true when the
                            // account's OrderTypes no longer contain the order's object type.
                            var order = DataServiceUtils.GetObjectFromId("order__v", modelId) as MOrder;
                            if (order == null || order.delivery_order__v || string.IsNullOrEmpty(order.account__v))
                            {
                                return true;
                            }
                            var account = DataServiceUtils.GetObjectFromId("account__v", order.account__v) as MAccount;
                            if (account == null)
                            {
                                return true;
                            }
                            return !account.OrderTypes.Any(x => x.id == order.object_type__v);
                        }
                        else if (vmBase is SeltaVo.ViewModel.InventoryMonitor.VMInvMon vMInvMons)
                        {
                            var invMon = DataServiceUtils.GetObjectFromId("inventory_monitoring__v", modelId) as MInventoryMonitoring;
                            if (invMon == null || string.IsNullOrEmpty(invMon.account__v))
                            {
                                return true;
                            }

                            var account = DataServiceUtils.GetObjectFromId("account__v", invMon.account__v) as MAccount;
                            if (account == null)
                            {
                                return true;
                            }

                            // An empty object type, or the literal type id tested here, counts as
                            // valid only when the account has no inventory-monitoring types. For
                            // example, an account with two IMTypes gives Count != 0, which is
                            // true, so the page is rebuilt.
                            if (string.IsNullOrEmpty(invMon.object_type__v) || invMon.object_type__v == "012000000000000AAA")
                            {
                                return account.IMTypes.Count != 0;
                            }
                            return !account.IMTypes.Any(x => x.id == invMon.object_type__v);
                        }
                        else
                        {
                            var model = DataServiceUtils.GetObjectFromId(vmBase.SObjectName, modelId);
                            if (model == null)
                            {
                                return true;
                            }

                            // Other objects are checked against the object types that metadata
                            // offers for new records, using the same rule as inventory monitoring.
                            var objTypes = _metadataProvider.Value.GetObjectTypes(model.SObjName, ObjectTypeFilter.GetObjectTypesForNewRecordsOnly);

                            if (string.IsNullOrEmpty(model.object_type__v) || model.object_type__v == "012000000000000AAA")
                            {
                                return objTypes.Count() != 0;
                            }

                            // FirstOrDefault returns null when no offered type matches the
                            // record's type, and that makes the result true.
                            return objTypes.FirstOrDefault(x => x.Id == model.object_type__v) == null;
                        }
                    }
                }
            }
            else if (GetCurrentPageType() == typeof(MasterDetailSectionPage))
            {
                if (pageType == typeof(View.OrderManagement.OrderSignaturePage) || pageType == typeof(View.OrderManagement.DeliverySplitPage))
                {
                    mergeManager.SetMergeStatus(false);

                    // The order is taken from the current history entry. The current page's order
                    // is reloaded whatever the parameter holds.
                    string modelId = GetCurrentPageModelId();
                    var model = DataServiceUtils.GetObjectFromId("order__v", modelId) as MOrder;
                    if (model == null)
                    {
                        return true;
                    }
                    // A locked order or a delivery order cannot go to either target.
                    // DeliverySplitPage also needs an order date.
                    if (model.IsOrderLocked() || model.delivery_order__v)
                    {
                        return true;
                    }
                    if (pageType == typeof(View.OrderManagement.DeliverySplitPage))
                    {
                        if(!model.order_date__v.HasValue)
                        {
                            return true;
                        }
                    }
                }
            }

            // Every path through the Edit and Copy branches above returns, so these shared checks
            // run only for other states and for other targets.
            if (NeedToRefresh_CP_Signature(pageType, parameter))
            {
                return true;
            }
            if (NeedRefreshPage_AOC(pageType, parameter))
            {
                return true;
            }
            if (NeedRefreshPage_SampleOptIn(pageType, parameter))
            {
                return true;
            }
            if(NeedRefreshPage_MedicalInquiry(pageType, parameter))
            {
                return true;
            }
            if(NeedRefreshPage_Order(pageType, parameter))
            {
                return true;
            }
            if(NeedRefreshPage_InvMon(pageType, parameter))
            {
                return true;
            }
            if(NeedRefreshPage_MedInsights(pageType, parameter))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Creating a medical insight for an account: the page is rebuilt when the account no
        /// longer exists. Only the id column is loaded, because only the record's existence
        /// matters.
        /// </summary>
        private bool NeedRefreshPage_MedInsights(Type pageType, object parameter)
        {
            if (pageType == typeof(VerticalSectionPage))
            {
                if (parameter is ViewModel.MedicalInsights.VMMedicalInsight vm && vm.VMState == eObjectState.Create)
                {
                    var model = vm.Model as MMedicalInsight;
                    if (model != null && !string.IsNullOrEmpty(model.account__v))
                    {
                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                        var account = DataServiceUtils.GetObjectFromId("account__v", model.account__v, new List<string> { "id" }) as MAccount;
                        if (account == null)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// When a new order is created, the account it is tied to must still exist and still yield
        /// a default order type.
        /// </summary>
        private bool NeedRefreshPage_Order(Type pageType, object parameter)
        {
            if (pageType == typeof(VerticalSectionPage))
            {
                //if user is creating new order from account page, orders on account might be changed in sync merge
                //if user is creating new order, order to be created should fit with the restrictions of the account
                if (parameter is VMOrder vm && vm.VMState == eObjectState.Create)
                {
                    var model = vm.Model as MOrder;
                    if (model != null && !string.IsNullOrEmpty(model.account__v))
                    {
                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                        // Only the columns that DefaultOrderType relies on are loaded.
                        var account = DataServiceUtils.GetObjectFromId("account__v", model.account__v, new List<string> { "id", "no_orders__v", "order_type__v", "default_order_type__v" }) as MAccount;
                        if (account == null || (account != null && account.DefaultOrderType == null))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// When a new inventory monitoring record is created, the page is rebuilt when the account
        /// is gone or CanNewInventoryMonitoring no longer allows one. Only the two type columns and
        /// the id are loaded.
        /// </summary>
        private bool NeedRefreshPage_InvMon(Type pageType, object parameter)
        {
            if (pageType == typeof(VerticalSectionPage))
            {
                if (parameter is SeltaVo.ViewModel.InventoryMonitor.VMInvMon vm && vm.VMState == eObjectState.Create)
                {
                    var model = vm.Model as MInventoryMonitoring;
                    if (model != null && !string.IsNullOrEmpty(model.account__v))
                    {
                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                        var account = DataServiceUtils.GetObjectFromId("account__v", model.account__v, new List<string>
                        {
                            "id",
                            "default_inventory_monitoring_type__v",
                            "inventory_monitoring_type__v"
                        }) as MAccount;
                        if (account == null || (account != null && !account.CanNewInventoryMonitoring()))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Unlike the order and inventory checks, this check applies to a VMMedicalInquiry in any
        /// state, not only Create. The page is rebuilt when the inquiry's account no longer exists.
        /// </summary>
        private bool NeedRefreshPage_MedicalInquiry(Type pageType, object parameter)
        {
            if(pageType == typeof(VerticalSectionPage))
            {
                //if user is creating new medical inquiry from account page, medical inquiries on account might be changed in sync merge
                if (parameter is View.MedicalInquiry.VMMedicalInquiry vm)
                {
                    var model = vm.Model as MMedicalInquiry;
                    if(model != null && !string.IsNullOrEmpty(model.account__v))
                    {
                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                        var q = DataServiceUtils.GetObjectFromId("account__v", model.account__v, new List<string> { "id" }) as MAccount;
                        if(q == null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// This check reads nothing from storage. A sample opt-in view model without an account
        /// cannot show the page.
        /// </summary>
        private bool NeedRefreshPage_SampleOptIn(Type pageType, object parameter)
        {
            if (pageType == typeof(View.Call.SamplesOptInPage))
            {
                // if we don't have an account, this page is not valid
                if (parameter is ViewModel.Call.VMSampleOptInPage vmoptin && vmoptin.Account == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reloads the acknowledgements listed in the signature view model and rebuilds the page
        /// when any of them can no longer be signed.
        /// </summary>
        private bool NeedRefreshPage_AOC(Type pageType, object parameter)
        {
            if (pageType == typeof(View.AOC.AOCSignaturePage))
            {
                if (parameter is VMAOCSignature vmAOCSig)
                {
                    //skip aoc check when back from aoc content deep link
                    if (vmAOCSig?.SkipNavigationCheck == true)
                    {
                        return false;
                    }

                    if (null != vmAOCSig.VMAOCList && vmAOCSig.VMAOCList.Count > 0)
                    {
                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                        // get the latest from the database for each one
                        var idList = vmAOCSig.VMAOCList.Select(x => x.Model?.id).ToList();
                        // Only the id, status and due-date columns are fetched, for all the listed
                        // ids in one query.
                        var objList = DataServiceUtils.GetObjectsByQuery("content_acknowledgement__v", new HashSet<string>(new[] { "id", "content_acknowledgement_status__v", "aoc_due_date__v" }), String.Format("id in {0}", StringUtils.ToCommaSeperated(idList))).Cast<MContentAcknowledgement>().ToList(); ;
                        if (null != objList && objList.Count > 0)
                        {
                            // if one has been completed or its due date is after today, refresh
                            foreach (var aocItem in objList)
                            {
                                // A single completed acknowledgement is enough to reject the
                                // target.
                                if (aocItem.content_acknowledgement_status__v == "completed__v")
                                {
                                    return true;
                                }
                                // The due date must be strictly greater than DateTime.Today, which
                                // is today's midnight value. A due date equal to that value does
                                // not trigger a rebuild, and any later value does, unless
                                // SkipNavigationDateCheck is set.
                                if (!vmAOCSig.SkipNavigationDateCheck &&
                                    aocItem.aoc_due_date__v != null &&
                                    aocItem.aoc_due_date__v > DateTime.Today)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies to the contract partner signature page and checks whether the contract, or its
        /// partner, can still be signed.
        /// </summary>
        private bool NeedToRefresh_CP_Signature(Type pageType, object parameter)
        {
            if (pageType == typeof(SeltaVo.View.Contract.ContractPartnerSignaturePage) && parameter != null)
            {
                // special case, if the user logs in with signature page active, we don't get a state selected
                if (GetCurrentPageType() == typeof(VerticalSectionPage))
                {
                    return false;
                }

                var mergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
                if (parameter is SeltaVo.ViewModel.VMContract)
                {
                    mergeManager.SetMergeStatus(false);
                    var vmc = (SeltaVo.ViewModel.VMContract)parameter;
                    var contract = DataServiceUtils.GetObjectFromId("contract__v", vmc.Contract.id) as Model.MContract;
                    // A contract that can still sign its template agreement is accepted regardless
                    // of its partner.
                    if (contract != null && contract.CanSignTemplateAgreement())
                    {
                        return false;
                    }

                    // check for cp
                    if (vmc.ContractPartner != null)
                    {
                        var cp = DataServiceUtils.GetObjectFromId("contract_partner__v", vmc.ContractPartner.id) as Model.MContractPartner;
                        if (cp == null || cp.IsLocked() || !cp.canSign())
                        {
                            return true;
                        }
                    }
                }
                else if (parameter is SeltaVo.ViewModel.Contracts.VMContractPartner)
                {
                    mergeManager.SetMergeStatus(false);
                    var vmcp = (SeltaVo.ViewModel.Contracts.VMContractPartner)parameter;
                    // The same partner rules apply when the parameter is the partner's own view
                    // model.
                    var model = DataServiceUtils.GetObjectFromId("contract_partner__v", vmcp.ContractPartnerModel.id) as Model.MContractPartner;
                    if (model == null || model.IsLocked() || !model.canSign())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool NeedRefreshPage_Delete(object parameter)
        {
            return false;
        }

        /// <summary>
        /// Also has a side effect: it runs whenever NeedRefreshPage runs, and it clears the account
        /// title caches whenever the target is not one of the listed account-detail pages.
        /// </summary>
        private bool NeedRefreshPage_DoNotCall(Type pageType, object parameter)
        {
            // clear page title base if we are not on overview or related list
            if (!(new[] { typeof(MasterDetailSectionPage), typeof(TimelinePage), typeof(AccountHierarchy), typeof(SOI), typeof(View.AccountDetail.AccountCustomReports), typeof(View.MySchedule.MultiChannelCalendar), typeof(ProductRatings), typeof(KOLProfile) }.Contains(pageType)))
            {
                SeltaVo.View.Utility.TitlebarUtils.Clear(CachedTitlebarType.AccountDetail);
                SeltaVo.View.Utility.TitlebarUtils.Clear(CachedTitlebarType.ChildAccountDetail);
            }

            if (pageType == typeof(SeltaVo.View.VerticalSectionPage) && parameter is SeltaVo.ViewModel.VMBase vmBase)
            {
                //if user is confirming new call from do not call account page, account may have do not call flag changed in sync merge
                if (vmBase.SObjectName == "call2__v" && vmBase.Model is MCall callModel &&
                    !string.IsNullOrEmpty(callModel.account__v))
                {
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                    var account = DataServiceUtils.GetObjectFromId("account__v", callModel.account__v, new List<string> { "id", "do_not_call__v" }) as MAccount;
                    return account == null || account.DoNotCall();
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the selection in the shared bottom bar view model to the new page type. It does so
        /// only when an item is already selected and that item differs from the new page type.
        /// </summary>
        private void UpdateBottomAppBarOnNavigate(Type sourcePageType)
        {
            var vmbottomBar = SeltaVo.ViewModel.VmTortenexSunriseBottomBar.GetInstance();
            Type lastPageType = vmbottomBar.GetSelectedItemType();
            if (vmbottomBar != null && lastPageType != null && lastPageType != sourcePageType)
            {
                vmbottomBar.UpdateSelectedItem(sourcePageType);
            }
        }

        /// <summary>
        /// This method go to the specified page based on the page type.
        /// </summary>
        /// <param name="vm">The pageType that we are going to.</param>
        public void Navigate(string pageType, object parameter)
        {
            // Maps a page or object name to a page type through ToNavigationPageType. Account and
            // account plan names in the Read state first try special destinations.
            VMBase vm = parameter as VMBase;
            if (pageType == "account__v" && vm != null)
            {
                //if the account overview is configured, navigate to it instead of the mastery detail page
                if (vm is not null && vm.Model is not null && vm.VMState == eObjectState.Read)
                {
                    var accountId = vm.Model.id;
                    var account = DataServiceUtils.GetObjectFromId("account__v", accountId) as MAccount;
                    // The profile setting is read as bit flags. On Spectrum the overview is
                    // reachable when bit 2 is clear, and elsewhere when bit 1 is set; both cases
                    // also need the overview layout to be described. For example, a value of 3
                    // allows the overview off Spectrum (3 & 1 = 1) but not on Spectrum (3 & 2 =
                    // 2).
                    var defaultProfileLayout = TortenexSettings.GetIntegerWithDefault("default_account_profile__v");
                    var isDefaultKOLProfilePref = TortenexSettings.GetIntegerWithDefault("default_kol_profile__v") == 1;
                    var isSpectrum = Tortenex.CrmDesktop.Common.Features.LegacySupport.LegacyApplicationType == LegacyApplicationType.Spectrum;
                    var hasOverviewLayout = _metadataProvider.Value.GetDescribeObjectResult("account_overview_layout__v") != null;
                    var isOverviewAccessible = isSpectrum ? (defaultProfileLayout & 2) == 0 && hasOverviewLayout :
                        (defaultProfileLayout & 1) > 0 && hasOverviewLayout;

                    if (isSpectrum && isOverviewAccessible)
                    {
                        Navigate(nameof(TimelinePage), new ViewModel.Account.Overview.VMAccountOverview(accountId));
                        return;
                    }
                    else if (isOverviewAccessible && (account == null || !account.kol_cda__v || !isDefaultKOLProfilePref))
                    {
                        Navigate(nameof(TimelinePage), new ViewModel.Account.Overview.VMAccountOverview(accountId));
                        return;
                    }
                    else if (account != null)
                    {
                        // Otherwise the first sunrisebar item decides. Only the KOL profile and
                        // custom profile commands redirect here, and any other item falls through
                        // to the default mapping.
                        var menuItem = SeltaVo.View.Utility.SunrisebarUtils.GetApoKolSunrisebarItems(account.object_type__v, account, defaultProfileLayout,
                            isSpectrum,
                            isOverviewAccessible).FirstOrDefault();

                        if (menuItem != null)
                        {
                            if (menuItem.CommandPath == "AccountSunrisebar.Commandkolprofile__v")
                            {
                                Navigate("KOLProfile", new ViewModel.Account.KOLProfile.VMKOLProfile(accountId, (OrderReport)menuItem.CommandParameter));
                                return;
                            }
                            else if (menuItem.CommandPath == "AccountSunrisebar.Commandviewaccountprofileoverride__v")
                            {
                                Navigate("MyInsightsCustomAccountProfile", new ViewModel.Account.VMMyInsightsCustomAccountProfile(accountId, (OrderReport)menuItem.CommandParameter));
                                return;
                            }
                        }
                    }
                }
                   
                // Reached for accounts not in the Read state and for read-only accounts that no
                // rule above redirected. It uses the name mapping, which gives
                // MasterDetailSectionPage for Read.
                Type pageType1 = ToNavigationPageType(pageType, vm?.VMState ?? eObjectState.Read);
                Navigate(pageType1, parameter);
                return;
            }
            // An account plan view model that already carries DefaultTab skips the dashboard and
            // goes straight to the mapped page.
            if(pageType == "account_plan__v" && vm != null && !vm.Parameters.ContainsKey("DefaultTab")) 
            {
                //accountplan instantiated vm have no parameter, only the model and defaulttab
                if(vm.VMState == eObjectState.Read && RepoHTMLReports.IsAccountPlanReportConfigured)
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    if(vm is VMAccountPlan && vm.Model != null)
                    {
                        SeltaVo.Model.MAccountPlan accountPlanModel = vm.Model as SeltaVo.Model.MAccountPlan;
                        if (accountPlanModel != null)
                        {
                            // The dashboard is used only when a default account plan report exists
                            // for the plan's object type. The first report after SortByXPageOrder
                            // supplies the report id.
                            string id = HTMLReportsUtils.SortByXPageOrder(RepoHTMLReports.GetReportsForType(HTMLReportTypes.account_plan_default__v, accountPlanModel.object_type__v)).FirstOrDefault()?.id;
                            if (!string.IsNullOrEmpty(id))
                            {
                                dict.Add("AccountId", accountPlanModel.account__v);
                                dict.Add("AccountPlanId", accountPlanModel.id);
                                dict.Add("ReportId", id);

                                Navigate(typeof(View.AccountPlan.AccountPlanDashboard), dict);
                                return;
                            }
                        }
                    }

                }
                Type defaultDestInfo = ToNavigationPageType(pageType, vm?.VMState ?? eObjectState.Read);
                Navigate(defaultDestInfo, parameter);
                return;
            }
            Type destInfo = ToNavigationPageType(pageType, vm?.VMState ?? eObjectState.Read);
            Navigate(destInfo, parameter);
        }

        /// <summary>
        /// Fixed names map to fixed pages, and call2__v depends on the state. Any other name is
        /// mapped by state alone: Unknown gives RelatedListPage, Read gives
        /// MasterDetailSectionPage, and anything else gives VerticalSectionPage. For example,
        /// "account__v" in Edit gives VerticalSectionPage, and "KeyMsgInfo" gives
        /// VerticalSectionPage in every state.
        /// </summary>
        internal static Type ToNavigationPageType(string pageType, eObjectState state)
        {
            Type defaultPageType = null;
            switch (pageType)
            {
                case "call2__v":
                    if (state == eObjectState.Read)
                    {
                        defaultPageType = typeof(MasterDetailSectionPage);
                    }
                    else
                    {
                        defaultPageType = typeof(VerticalSectionPage);
                    }
                    break;
                case "SOI":
                    defaultPageType = typeof(SOI);
                    break;
                case "MultiChannelCalendar":
                    defaultPageType = typeof(View.MySchedule.MultiChannelCalendar);
                    break;
                case "CallSignaturePage":
                    defaultPageType = typeof(View.Call.SignaturePage);
                    break;
                case "CallRemoteSignaturePage":
                    defaultPageType = typeof(View.Call.RemoteSignaturePage);
                    break;
                case "MIRemoteSignaturePage":
                    defaultPageType = typeof(SeltaVo.View.Call.MIRemoteSignaturePage);
                    break;
                case "AccountHierarchy":
                    defaultPageType = typeof(AccountHierarchy);
                    break;
                case "ProductRatings":
                    defaultPageType = typeof(ProductRatings);
                    break;
                case "MISignaturePage":
                    defaultPageType = typeof(SeltaVo.View.MedicalInquiry.MISignaturePage);
                    break;
                case "OrderSignaturePage":
                    defaultPageType = typeof(SeltaVo.View.OrderManagement.OrderSignaturePage);
                    break;
                case "MedicalEventSignInPage":
                    defaultPageType = typeof(SeltaVo.View.MedicalEvent.MedicalEventSignInPage);
                    break;
                case "DeliverySplitPage":
                    defaultPageType = typeof(View.OrderManagement.DeliverySplitPage);
                    break;
                case "ManageAttendeesPage": 
                    defaultPageType = typeof(View.MedicalEvent.ManageAttendeesPage);
                    break;
                case "ContractPartnerSignaturePage":
                    defaultPageType = typeof(SeltaVo.View.Contract.ContractPartnerSignaturePage);
                    break;
                case "ApprovedEmailPage":
                    defaultPageType = typeof(SeltaVo.View.Email.ApprovedEmailPage);
                    break;
                case "SurveyTargetExecutionPage":
                    defaultPageType = typeof(SeltaVo.View.Surveys.SurveyTargetExecutionPage);
                    break;
                case "TimelinePage":
                    defaultPageType = typeof(SeltaVo.View.TimelinePage);
                    break;
                case "AccountCustomReports":
                    defaultPageType = typeof(SeltaVo.View.AccountDetail.AccountCustomReports);
                    break;
                case "MyInsightsCustomAccountProfile":
                    defaultPageType = typeof(SeltaVo.View.AccountDetail.MyInsightsCustomAccountProfile);
                    break;
                case "KOLProfile":
                    defaultPageType = typeof(SeltaVo.View.KOLProfile);
                    break;
                case "NativeXPageSuggestionsPage":
                    defaultPageType = typeof(SeltaVo.View.Suggestions.NativeXPageSuggestionsPage);
                    break;
                case "CustomXPageSuggestionsPage":
                    defaultPageType = typeof(SeltaVo.View.Suggestions.CustomXPageSuggestionsPage);
                    break;
                case "KeyMsgInfo":
                    defaultPageType = typeof(VerticalSectionPage);
                    break;
                case "MCCPPage":
                    defaultPageType = typeof(View.MCCP.MCCPPage);
                    break;
                case "AdvCoachingReportSurveyPage":
                    defaultPageType = typeof(View.CoachReporting.AdvCoachingReportSurveyPage);
                    break;
                case "SamplesOptInPage":
                    defaultPageType = typeof(View.Call.SamplesOptInPage);
                    break;
                case "VStakeholderNavigator":
                    defaultPageType = typeof(View.StakeholderNavigator.VStakeholderNavigator);
                    break;
                case "VTerritoryTreePage":
                    defaultPageType = typeof(View.Align.VTerritoryTreePage);
                    break;
                case "VTerritoryDetailPage":
                    defaultPageType = typeof(View.Align.VTerritoryDetailPage);
                    break;
                case "VConsentCapture":
                    defaultPageType = typeof(View.ConsentCapture.VConsentCapture);
                    break;
                case "EmailOptinSignaturePage":
                    defaultPageType = typeof(View.Email.EmailOptinSignaturePage);
                    break;
                case "MasterDetailSectionPage":
                    defaultPageType = typeof(MasterDetailSectionPage);
                    break;
                case "RelatedAccounts":
                    defaultPageType = typeof(RelatedAccountsPage);
                    break;
                case "CallObjectivesPage":
                    defaultPageType = typeof(CallObjectivesPage);
                    break;
                case "MyProfilePage":
                    defaultPageType = typeof(View.SettingsPane.MyProfilePage);
                    break;
            }
            // Reached for every name not matched in the switch, including object names such as
            // account__v.
            if (defaultPageType == null)
            {
                if (state == eObjectState.Unknown)
                {
                    //unknown state for related list since we dont wanna refresh the rewlated list xpage
                    defaultPageType = typeof(View.RelatedListPage);
                }
                else if (state == eObjectState.Read)
                {
                    defaultPageType = typeof(MasterDetailSectionPage);
                }
                else
                {
                    defaultPageType = typeof(VerticalSectionPage);
                }
            }

            return defaultPageType;
        }

        /// <summary>
        /// This method will navigate to the given index in history. Everything after the index will be removed.
        /// </summary>
        /// <param name="index">The index in the history to navigate to.</param>
        public void NavigateTo(int index)
        {
            if (index == 0)
            {
                NavigateToCurrent();
            }
            else
            {
                for (int ctr = 0; CanGoBack() && ctr < (index - 1); ctr++)
                {
                    History.Pop();
                }

                if (index > 0)
                {
                    GoBack();
                }
            }
        }

        /// <summary>
        /// Changes the filters stored on the current entry, which apply the next time that entry is
        /// rebuilt. On an empty history this does nothing.
        /// </summary>
        public void ApplyFilter(string filter, object value)
        {
            if (History.Count > 0)
            {
                History.Peek().ApplyFilter(filter, value);
            }
        }

        /// <summary>
        /// Adds to the parameters stored on the current entry; like ApplyFilter, it does nothing
        /// when the history is empty.
        /// </summary>
        public void AddParameter(string name, object value)
        {
            if (History.Count > 0)
            {
                History.Peek().AddParameter(name, value);
            }
        }

        /// <summary>
        /// Navigates back in the navigation fram if it can, otherwise directs to the home page.
        /// VMBase parameters should always call MarkForRefresh() before clicking back if they want to trigger a refresh of the previous page, unless required fields are not populated.
        /// The one case that does not apply is that important non-heading fields that would affect the pseudo display values of the VMBase's model
        /// (such as the CurrentAccount of a VMCall) are changed and such pseudo display values are got as part of the GetValueDependentOn method of the base VM,
        /// in which case the MarkForRefresh() call is likely not needed because the base VM will cause the previous VM to refresh through the VMBase PseudoValues parameter update and not
        /// doing so may save some VM instantiations. However, platform below does not have that method, so conservatively use MarkForRefresh() if not sure.
        /// </summary>
        public virtual void GoBack()
        {
            // Pages for which NavigationHistory.ShouldExclude holds go through ExcludedPageGoBack,
            // which pops one entry instead of two.
            if(Frame != null && Frame.SourcePageType != null && NavigationHistory.ShouldExclude(Frame.SourcePageType))
            {
                ExcludedPageGoBack();
            }
            else
            {
                // Collapses entries for the same record first, so the two pops below skip every
                // page of the current record.
                SameSunrisebarGoBack(Frame.SourcePageType);

                if (this.CanGoBack())
                {
                    // The top entry is the current page, pushed by OnFrameNavigated, so it is
                    // dropped first. The second pop removes the target, which OnFrameNavigated
                    // pushes again when NavigateTo shows it.
                    History.Pop();
                    var state = History.Pop();
                    if (state.PageType == typeof(View.StakeholderNavigator.VStakeholderNavigator))
                    {
                        // The key is removed from the stored parameters before the stakeholder
                        // navigator is rebuilt from them.
                        state.Parameters.Remove("ForceReloadSN");
                    }
                    NavigateTo(state);
                }
                else
                {
                    // With one entry or none there is no previous page, so history is reset and
                    // the home page is shown.
                    History.Clear();
                    Navigate(typeof(SeltaVo.View.VHomePage));
                }
            }
        }

        /// <summary>
        /// if history top few pages are same "model", clear them from stack,
        /// so the go back will always based on difference "model".
        /// </summary>
        private void SameSunrisebarGoBack(Type currentType)
        {
            // Nothing is collapsed before InitSunrisebarGroupDict has run or while the current
            // group has no entry in the map.
            if(_dictSunrisebarGroup == null || 
                (_dictSunrisebarGroup != null && !_dictSunrisebarGroup.ContainsKey(_currentSunrisebarGroup)))
            {
                return;
            }
            if(!_dictSunrisebarGroup[_currentSunrisebarGroup].Contains(currentType))
            {
                return;
            }

            while (History.Count > 1)
            {
                var vsH = History.ToArray();
                if (vsH.Length > 1)
                {
                    var top0h = vsH[0];
                    var top1h = vsH[1];
                    if (!string.IsNullOrEmpty(top0h.ModelId) && !string.IsNullOrEmpty(top1h.ModelId)
                        && top0h.ModelId == top1h.ModelId
                        && top0h.State != eObjectState.Edit
                        && !top1h.PreserveOnGoBack)
                    {
                        History.Pop();
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        public void Pop()
        {
            History.Pop();
        }

        /// <summary>
        /// Treats the top entry as the destination and shows it again; the home page is shown when
        /// the history is empty.
        /// </summary>
        protected void ExcludedPageGoBack()
        {
            if(History.Count > 0)
            {
                var previousFormerPage = History.Pop();
                NavigateTo(previousFormerPage);
            }
            else
            {
                Navigate(typeof(SeltaVo.View.VHomePage));
            }
        }

        /// <summary>
        /// Rebuilds a stored entry. Each page kind gets the kind of parameter it was first shown
        /// with: a context holding filters and parameters, the stored OtherVM, the raw parameter
        /// dictionary, a returned view model, or a new view model from the builder.
        /// </summary>
        public void NavigateTo(TortenexNavigationState dest)
        {
            TortenexNavigationContext context = new TortenexNavigationContext();
            context.Filters = dest.Filters;
            context.Parameters = dest.Parameters;

            if (isTopLevelList(dest))
            {
                Navigate(dest.PageType, context);
            }
            else if (dest.PageType == typeof(View.TimelinePage)
                || dest.PageType == typeof(View.KOLProfile)
                || dest.PageType == typeof(View.AccountDetail.AccountCustomReports)
                || dest.PageType == typeof(View.ConsentCapture.VConsentCapture)
                || dest.PageType == typeof(View.Email.EmailOptinSignaturePage)
                || dest.PageType == typeof(View.AccountDetail.MyInsightsCustomAccountProfile)
                || dest.PageType == typeof(View.MyInsights.MyInsightsCustomReports)
                || dest.PageType == typeof(View.MyInsights.TopLevelXPageView)
                || dest.PageType == typeof(View.EM.EMManageSheetPage))
            {
                Navigate(dest.PageType, dest.OtherVM);
            }
            else if (dest.PageType == typeof(View.VHomePage) || dest.PageType == typeof(View.VHomePage))
            {
                // we do our own navigation with homepage
                Navigate(dest.PageType, context);
            }
            else if (dest.PageType == typeof(View.Suggestions.NativeXPageSuggestionsPage)
                || dest.PageType == typeof(View.Suggestions.CustomXPageSuggestionsPage)
                || dest.PageType == typeof(View.MCCP.MCCPPage)
                || dest.PageType == typeof(View.Align.VTerritoryTreePage)
                || dest.PageType == typeof(View.Align.VTerritoryDetailPage)
                || dest.PageType == typeof(View.RelatedAccountsPage)
                || dest.PageType == typeof(View.CallObjectivesPage)
                || dest.PageType == typeof(View.HomePage.HPMyTasksPage)
                || dest.PageType == typeof(View.HomePage.HPTerritoryAddsDropsPage))
            {
                Navigate(dest.PageType, dest.Parameters);
            }
            else if (dest.PageType == typeof(View.AccountPlan.AccountPlanDashboard))
            {
                // When the stored account plan no longer exists in the database, the home page is
                // shown instead of a dashboard for a deleted plan.
                if (dest.Parameters != null && dest.Parameters.ContainsKey("AccountPlanId")
                    && !string.IsNullOrEmpty(Convert.ToString(dest.Parameters["AccountPlanId"]))
                    && !_metadataDbService.Value.DoesObjectExist("account_plan__v", Convert.ToString(dest.Parameters["AccountPlanId"])))
                {
                    Navigate(typeof(View.VHomePage));
                }
                else
                {
                    Navigate(dest.PageType, dest.Parameters);
                }
            }
            else if (dest.State == eObjectState.Unknown)
            {
                // Unknown-state entries, which ToNavigationPageType maps to related lists, get a
                // view model rebuilt with that same state and the stored parameters.
                Navigate(dest.PageType, _viewModelBuilder.Value.CreateInstance(dest.ModelId, dest.SObject, dest.RecordType, dest.State, dest.Parameters));
            }
            else if (dest.PageType == typeof(View.MedicalEvent.ManageAttendeesPage) && dest.Parameters.ContainsKey("Model"))
            {
                Navigate(dest.PageType, dest.Parameters["Model"]);
            }
            else if (dest.PageType == typeof(View.MySchedule.MyScheduleView) && dest.OtherVM is SeltaVo.ViewModel.MCCP.VMMCCPTargets)
            {
                Navigate(dest.PageType, dest.OtherVM);
            }
            else if (dest.PageType == typeof(View.MasterDetailSectionPage))
            {
                // A returned view model is reused, and the stored related-list selection and
                // scroll offset are copied onto it so that the list reopens where it was left.
                if (dest.returnToVM)
                {
                    if (dest.ReturnVM != null)
                    {
                        if (dest.Parameters != null && dest.Parameters.ContainsKey("RelatedListSelectedIndex"))
                        {
                            dest.ReturnVM.PreviousRelatedListSelectedIndex = Convert.ToInt32(dest.Parameters["RelatedListSelectedIndex"]);
                        }
                        if (dest.Parameters != null && dest.Parameters.ContainsKey("RelatedListVerticalOffset"))
                        {
                            dest.ReturnVM.PreviousRelatedListVerticalOffset = Convert.ToDouble(dest.Parameters["RelatedListVerticalOffset"]);
                        }
                        Navigate(dest.PageType, dest.ReturnVM);
                        return;
                    }
                }
                // Without a returned view model, a new one is built and gets the same selection
                // and offset restoration.
                var newVM = _viewModelBuilder.Value.CreateInstance(dest.ModelId, dest.SObject, dest.RecordType, dest.State, dest.Parameters);
                // this is not the same VMMasterDetailPage instance as returned by NavigatedViewModel
                if (dest.Parameters != null && dest.Parameters.ContainsKey("RelatedListSelectedIndex"))
                {
                    newVM.PreviousRelatedListSelectedIndex = Convert.ToInt32(dest.Parameters["RelatedListSelectedIndex"]);
                }
                if (dest.Parameters != null && dest.Parameters.ContainsKey("RelatedListVerticalOffset"))
                {
                    newVM.PreviousRelatedListVerticalOffset = Convert.ToDouble(dest.Parameters["RelatedListVerticalOffset"]);
                }
                Navigate(dest.PageType, newVM);
            }
            else
            {
                // Other pages prefer the returned VMBase, then the other returned view model, and
                // build a new view model from the stored id, object, record type, state and
                // parameters only when neither is set.
                if (dest.returnToVM && dest.ReturnVM != null)
                {
                    Navigate(dest.PageType, dest.ReturnVM);
                }
                else if (dest.returnToVM && dest.ReturnViewModelBase != null)
                {
                    Navigate(dest.PageType, dest.ReturnViewModelBase);
                }
                else
                {
                    VMBase vm = _viewModelBuilder.Value.CreateInstance(dest.ModelId, dest.SObject, dest.RecordType, dest.State, dest.Parameters);
                    Navigate(dest.PageType, vm);
                }
            }
        }

        /// <summary>
        /// Navigates with a null parameter, so the parameter-based checks in NeedRefreshPage do not
        /// match and the target is shown unless a page-based check rejects it.
        /// </summary>
        public virtual void Navigate(Type sourcePageType)
        {
            Navigate(sourcePageType, null);
        }

        /// <summary>
        /// Shows the page in the frame; OnFrameNavigated then pushes it onto the history. While the
        /// navigation runs, merges follow the target page (InProgressNavigationMergeStatus). When a
        /// merge changed or removed what the target page needs (NeedRefreshPage), the current page
        /// is rebuilt instead. A media update deferred on a CLM page runs once the target is not one.
        /// </summary>
        public virtual void Navigate(Type sourcePageType, object parameter)
        {
            var navigationHelpers = ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>();
            // Merges are allowed during this navigation unless ShouldBlockMerge holds for the
            // target. The finally block restores the previous status and hides the tap handler on
            // every exit, including an early return or an exception.
            int previousStatus = BeginNavigationMergeStatus(!navigationHelpers.ShouldBlockMerge(sourcePageType));
            ApplicationTapHandlingService.Show();
            try
            {
                // The first navigation, with an empty history, is never checked. A rejected target
                // is not shown; NavigateToCurrent rebuilds the current page through another
                // Navigate call, which runs its own checks.
                if (History.Count > 0 && NeedRefreshPage(sourcePageType, parameter))
                {
                    NavigateToCurrent();
                    return;
                }

                // The deferred media update runs once the target is not one that IsClmPageType
                // reports, before the frame shows it.
                if (_triggerMediaUpdateOnNextNav && !navigationHelpers.IsClmPageType(sourcePageType))
                {
                    _triggerMediaUpdateOnNextNav = false;
                    ServiceLocator.Current.GetInstance<IMediaUpdateTrigger>().UpdatePresentationsAfterDataChange();
                }

                // The frame's Navigated event drives OnFrameNavigated, which records the entry in
                // history.
                frame.Navigate(sourcePageType, parameter);
            }
            finally
            {
                ApplicationTapHandlingService.Hide();
                EndNavigationMergeStatus(previousStatus);
            }
        }

        /// <summary>
        /// A null view model is ignored, and any other view model always opens on
        /// VerticalSectionPage.
        /// </summary>
        public void NavigateTo(VMBase vm)
        {
            if (vm != null)
            {
                Navigate(typeof(VerticalSectionPage), vm);
            }
        }

        public bool CanGoBack()
        {
            // At least two entries are needed, because the top entry is the page currently shown.
            return History.Count > 1;
        }

        /// <summary>
        /// Get the page name of latest navigation history.
        /// </summary>
        /// <returns>The page name of the chosen object.</returns>
        public string GetCurrentPageName()
        {
            return History.GetCurrentPageName();
        }

        /// <summary>
        /// Get the model id of latest navigation history.
        /// </summary>
        /// <returns>The model id of the chosen object.</returns>
        public string GetCurrentPageModelId()
        {
            return History.GetCurrentPageModelId();
        }

        /// <summary>
        /// Gets the type of the current page.
        /// </summary>
        /// <returns>The type of the page.</returns>
        public System.Type GetCurrentPageType()
        {
            return History.GetCurrentPageType();
        }

        /// <summary>
        /// Gets the name of the third to latest page.
        /// </summary>
        /// <returns></returns>
        public string GetPreviousPageName()
        {
            //if on Vertical page, skip over the prepareMergeCommit back
            if (NavigatedViewModel is VMBase vmBase && vmBase.ReturnState != null)
            {
                return vmBase.ReturnState.GetPageName();
            }
            else if (History.Count > 1)
            {
                var vs = History.ToArray();
                if (vs.Length > 1)
                {
                    int ctr = 0;
                    // The bound Length - 2 keeps ctr + 1 inside the array. For example, with
                    // X(id1), Y(id1), Z(id2) the pair X,Y is skipped and Z is returned; with
                    // X(id1), Y(id2), Z the loop breaks at once and Y is returned.
                    for (; ctr < vs.Length - 2; ctr++)
                    {
                        var top0 = vs[ctr];
                        var top1 = vs[ctr + 1];
                        if (!string.IsNullOrEmpty(top0.ModelId)
                            && !string.IsNullOrEmpty(top1.ModelId)
                            && top0.ModelId == top1.ModelId
                            && !top1.PreserveOnGoBack)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    return vs[ctr + 1].GetPageName();
                }
            }
            else if (History.Count == 1)
            {
                // With a single entry, that entry's own name is returned.
                var vs = History.ToArray();

                if (vs.Length != 0)
                {
                    int ctr = 0;

                    return vs[ctr].GetPageName();
                }
            }
            return string.Empty;
        }

        public Microsoft.UI.Xaml.Controls.AppBar BottomAppBar
        {
            get;
            set;
        }

        /// <summary>
        /// Only MyAccounts and Errors count as top-level lists, which are rebuilt from a navigation
        /// context and not from a view model.
        /// </summary>
        protected bool isTopLevelList(TortenexNavigationState state)
        {
            return typeof(MyAccounts) == state.PageType || typeof(Errors) == state.PageType;
        }

        protected virtual void OnFrameNavigated(object sender, Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // Back navigations of the frame are not recorded. The frame.GoBack loops in
            // NavigateToCurrent therefore leave the history alone, and the service's own back
            // navigation always moves forward through Navigate.
            if (e.NavigationMode == Microsoft.UI.Xaml.Navigation.NavigationMode.Back)
            {
                return;
            }
            // Frame content that is not a Page is not recorded in history.
            Microsoft.UI.Xaml.Controls.Page page = e.Content as Microsoft.UI.Xaml.Controls.Page;
            if (page == null)
            {
                // We only support pages in the frame
                return;
            }
            NavigatedViewModel = e.Parameter;

            TortenexNavigationState state = new TortenexNavigationState(e.Parameter, e.SourcePageType);
            History.Push(state);

            // A page that already has a bar and has caching disabled keeps that bar. Pages without
            // a bar, or with caching, get a new one when includeBottomAppBar allows it.
            if ((page.BottomAppBar == null) || (page.NavigationCacheMode != Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Disabled))
            {
                if (includeBottomAppBar(state))
                {
                    // Each new page needs its own app bar instance.  Also, we don't want to create one unless we use it.
                    page.BottomAppBar = new View.AppBar().BottomAppBar;
                    page.BottomAppBar.IsOpen = false;
                    UpdateBottomAppBarOnNavigate(state.PageType);
                }
            }
            // Points at whatever bar the page now has, which is null when the page got none.
            BottomAppBar = page.BottomAppBar;
            //for ios there has a scenario: login use button to local sign in, but if pco still need realtime checking, there will automatic sync upload and go back to login page, user need to re-enter pwd
            //right now only do auto sync upload when navigation, there are some scenarios missing: scan barcode, user only do keyboard exit (no tap),don't do any navigation after modification,...
            //onvalueselected also a small missing (of tap something in detail page which triggers pco, then back to list and just need synchronize, other than that tap similar situation should be covered)
            this.PreferencesProvider.AutoUploadIfChangesMade();
        }

        /// <summary>
        /// Verify and if needed create the bottom app bar.
        /// </summary>
        /// <param name="e">The page navigate event args.</param>
        private static bool includeBottomAppBar(TortenexNavigationState e)
        {
            if (_noBottomAppBarPages.Contains(e.PageType))
            {
                return false;
            }
            if (e.PageType == typeof(View.CallObjectivesPage))
            {
                if (SeltaVo.Utils.CallObjectiveUtils.HasCallObjectiveHomeWidget())
                {
                    return false;
                }
                return true;
            }
            if (e.PageType == typeof(View.MySchedule.MyScheduleView) && e.OtherVM != null)
            {
                if(e.OtherVM is SeltaVo.ViewModel.MCCP.VMMCCPTargets || e.OtherVM is SeltaVo.ViewModel.Suggestions.VMSuggestionBlock)
                {
                    return false;
                }
            }
            if(e.State == eObjectState.Edit || e.State == eObjectState.Copy || e.State == eObjectState.Create)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Navigate to the latest page.
        /// </summary>
        public virtual void NavigateToCurrent()
        {
            // With an empty history, the frame's back stack is unwound and the home page is shown
            // directly, with no transition. This bypasses Navigate, so no refresh check or
            // merge-status change happens.
            if (History.Count == 0)
            {
                while (frame.CanGoBack)
                {
                    frame.GoBack();
                }
                frame.Navigate(typeof(SeltaVo.View.VHomePage), null, new Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo());
            }
            else
            {
                // The entry is popped and then rebuilt; OnFrameNavigated pushes it again, so the
                // history depth stays the same.
                TortenexNavigationState state = History.Pop();

                TortenexNavigationContext context = new TortenexNavigationContext();
                context.Filters = state.Filters;
                context.Parameters = state.Parameters;

                if (isTopLevelList(state))
                {
                    Navigate(state.PageType, context);
                }
                else if (state.State == eObjectState.Unknown)
                {
                    // An Unknown-state entry is rebuilt with its parameters, keeping Unknown so
                    // that the related-list page is used again.
                    Navigate(state.PageType, _viewModelBuilder.Value.CreateInstance(state.ModelId, state.SObject, state.RecordType, eObjectState.Unknown, state.Parameters));
                }
                else if (state.PageType == typeof(View.TimelinePage)
                    || state.PageType == typeof(View.KOLProfile)
                    || state.PageType == typeof(View.AccountDetail.AccountCustomReports)
                || state.PageType == typeof(View.ConsentCapture.VConsentCapture)
                || state.PageType == typeof(View.Email.EmailOptinSignaturePage))
                {
                    Navigate(state.PageType, state.OtherVM);
                }
                else if (state.PageType == typeof(View.MyInsights.TopLevelXPageView)
                    || state.PageType == typeof(View.EM.EMManageSheetPage))
                    {
                        Navigate(state.PageType, state.OtherVM);
                    }
                else if (state.State == eObjectState.Create || state.State == eObjectState.Copy)
                {
                    while (frame.CanGoBack)
                    {
                        frame.GoBack();
                    }

                    frame.Navigate(typeof(SeltaVo.View.VHomePage), null, new Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo());
                }
                else
                {
                    // Unlike NavigateTo, this rebuild passes no stored parameters to the builder.
                    VMBase vm = _viewModelBuilder.Value.CreateInstance(state.ModelId, state.SObject, state.RecordType, state.State);
                    Navigate(state.PageType, vm);
                }
            }
        }

        public List<string> GetNavigationHistory()
        {
            return History.GetNavigationHistory();
        }

        public TortenexNavigationState Peek()
        {
            return History.Peek();
        }

        public void NavigateToNewObject(Dictionary<string, object> args)
        {
            // Without an args dictionary holding SObjName, nothing happens. A missing or
            // non-string object_type__v leaves the record type null.
            object sobjName = null;
            object recordTypeIdObj = null;
            string recordTypeId = null;
            if (args == null || !args.TryGetValue("SObjName", out sobjName))
            {
                return;
            }
            if (args.TryGetValue("object_type__v", out recordTypeIdObj))
            {
                recordTypeId = recordTypeIdObj as string;
            }
            // The view model is built in the Create state, so the name mapping gives
            // VerticalSectionPage for ordinary object names, and the account special case is
            // skipped because it is not Read.
            var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, sobjName as string,
                recordTypeId, eObjectState.Create, args);
            Navigate(sobjName as string, vm);
        }

        public Type GetFrameContentType()
        {
            // Reads the frame's live content, not the history, so it throws when Frame or its
            // Content is null; GetCurrentPageOrFrameType checks for this first.
            return Frame.Content.GetType();
        }

        public bool IsNavigatedViewModelVMCallReport()
        {
            return (NavigatedViewModel is VMCallReport);
        }

        public bool IsNavigatedViewModelMediaLibaryRootVM()
        {
            return (NavigatedViewModel is Tortenex.CrmDesktop.Common.Interfaces.Core.IMediaLibraryRootVMCommon);
        }

        public bool IsCurrentPageVerticalSectionPage()
        {
            return GetCurrentPageType() == typeof(SeltaVo.View.VerticalSectionPage);
        }

        public bool IsCurrentPageLogin()
        {
            return GetCurrentPageType() == typeof(SeltaVo.View.PageLogin);
        }

        public bool IsCurrentPageHomePage()
        {
            return GetCurrentPageType() == typeof(SeltaVo.View.VHomePage);
        }

        public bool IsCurrentPageMyScheduleView()
        {
            return GetCurrentPageType() == typeof(SeltaVo.View.MySchedule.MyScheduleView);
        }

        public bool IsCurrentPageMediaLibrary
        {
            // Answers from the frame's content type, not from history, so it reflects the page
            // actually displayed.
            get { return typeof(Tortenex.CrmDesktop.Views.Interfaces.IMediaLibraryPlaceholderPage).IsAssignableFrom(GetFrameContentType()); }
        }

        public NavigationTab CurrentPage
        {
            get
            {
                // Home is tested before the media library and options checks, so a home page
                // always reports Home.
                if (IsCurrentPageHomePage())
                {
                    return NavigationTab.Home;
                }
                else if (IsNavigatedViewModelMediaLibaryRootVM())
                {
                    return NavigationTab.Media;
                }
                else if (GetCurrentPageType() == typeof(SeltaVo.View.SettingsPane.OptionsPage))
                {
                    return NavigationTab.Options;
                }

                return NavigationTab.Unknown;
            }
        }

        public Tortenex.CrmDesktop.ValroNor.IHpcrVM GetActiveHpcrVM()
        {
            return NavigatedViewModel as Tortenex.CrmDesktop.ValroNor.IHpcrVM;
        }

        public Type GetCurrentPageOrFrameType()
        {
            Type type = null;
            type = GetCurrentPageType();
            // History is preferred. The frame content is used only when history yields no type and
            // the frame has content.
            if (type == null && Frame?.Content != null)
            {
                type = GetFrameContentType();
            }
            return type;
        }

        public Task<bool> CloseApp()
        {
            // When the locator returns no window, the null-conditional call returns a null task
            // rather than a completed one.
            return ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMediaLibraryWindow>()?.CloseAppAsync();
        }
    }
}
