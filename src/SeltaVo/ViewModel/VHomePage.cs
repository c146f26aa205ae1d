/*
 * Command sources for the home and MyInsights bars. The home sunrise bar records the chosen home
 * page item in options, then navigates home or to a custom report. The account plan sunrise bar,
 * keyed by AccountPlanId, opens the plan's detail page, its stakeholder navigator or its dashboard
 * for a report. The title bar starts an incremental sync and supplies catalog labels.
 */
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using System.Collections.Generic;
using System;
using System.Web;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.MyInsights;
using SeltaVo.View.VSShelf;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel
{
    public class VMHomeMyInsightsSunrisebarBase : IHomeMyInsightsSunrisebar
    {
        /// <summary>
        /// Stored as the selected home page item when going home.
        /// </summary>
        public const string OverviewItemName = "Overview";
        

        /// <summary>
        /// A new command is built on every read, unlike CommandMyInsightReport, which is created
        /// once and cached.
        /// </summary>
        public RelayCommand CommandGoHome
        {
            get
            {
                return new RelayCommand(OnCommandGoHome);
            }
        }

         RelayCommand<OrderReport> _CommandMyInsightReport;

        public RelayCommand<OrderReport> CommandMyInsightReport
        {
            get => _CommandMyInsightReport ??= new RelayCommand<OrderReport>(OnCommandMyInsightReport);
        }

        /// <summary>
        /// A null report, or one without an HTML report, stores a null selected item but still
        /// navigates with the report passed through.
        /// </summary>
        void OnCommandMyInsightReport(OrderReport report)
        {
            TortenexOptions.updateVodOption(TortenexOptions.HOMEPAGESELECTEDITEM, report?.HTMLReport?.id);
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(MyInsightsCustomReports), report);
        }

        void OnCommandGoHome()
        {
            TortenexOptions.updateVodOption(TortenexOptions.HOMEPAGESELECTEDITEM, OverviewItemName);
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(VHomePage));
        }
    }

    public class VMMyInsightsSunrisebar
    {
        private RelayCommand _commandStakeholderNavigator;

        public string AccountPlanId { get; set; } = null;

        /// <summary>
        /// Builds a new command on every read; the command does nothing while AccountPlanId is
        /// null, and the map passed to the builder is empty.
        /// </summary>
        public RelayCommand CommandGoDetail
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (AccountPlanId != null)
                    {
                        Dictionary<string, object> crMap = new Dictionary<string, object>();
                        ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(MasterDetailSectionPage), ServiceLocator.Current.GetInstance<Interfaces.IViewModelBuilder>().CreateInstance(AccountPlanId.ToString(), "account_plan__v", null,  Metadata.eObjectState.NORMAL, crMap));
                    }
                });
            }
        }

        /// <summary>
        /// Each read builds a new command and overwrites _commandStakeholderNavigator.
        /// ForceReloadSN is set on the built view model before navigating to the page by name.
        /// </summary>
        public RelayCommand CommandStakeholderNavigator => _commandStakeholderNavigator = new RelayCommand(()=>
        {
            var objectDetailsVM = ServiceLocator.Current.GetInstance<Interfaces.IViewModelBuilder>().CreateInstance(AccountPlanId, "account_plan__v", AccountUtils.getRecordTypeId(AccountPlanId), Metadata.eObjectState.NORMAL, null);
            objectDetailsVM.Parameters["ForceReloadSN"] = true;
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate("VStakeholderNavigator", objectDetailsVM);
        });

        RelayCommand<OrderReport> _CommandMyInsightReport;

        public RelayCommand<OrderReport> CommandMyInsightReport
        {
            get => _CommandMyInsightReport ??= new RelayCommand<OrderReport>(OnCommandMyInsightReport);
        }

        /// <summary>
        /// The dashboard receives an empty AccountId, the plan id, and the report's HTML report id,
        /// which is null when the report or its HTML report is null.
        /// </summary>
        void OnCommandMyInsightReport(OrderReport report)
        {
            var parms = new Dictionary<string, object>();
            parms.Add("AccountId", "");
            parms.Add("AccountPlanId", AccountPlanId);
            parms.Add("ReportId", report?.HTMLReport?.id);
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(SeltaVo.View.AccountPlan.AccountPlanDashboard), parms);
        }
    }

    public class VMHomeMyInsightsTitlebarBase : IHomeMyInsightsTitlebarBase
    {

        /// <summary>
        /// A new command per read; each run awaits an incremental sync through the shared
        /// VMSyncWindow instance.
        /// </summary>
        public RelayCommand SyncCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    await VMSyncWindow.Instance.InvokeSync(true, SeltaVo.Sync.SyncCommand.Incremental, true, false);
                });
            }
        }

        public string AppNameLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("IPAD_APP_NAME", MessageCatalogConstants.MSG_CAT_IPAD, "Vault CRM");
            }
        }

        public string HomePageLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_HOME, MessageCatalogConstants.MSG_CAT_COMMON, "Home");
            }
        }
    }
}
