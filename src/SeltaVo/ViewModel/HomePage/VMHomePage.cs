/*
 * Home page view model. Initialize builds the ordered list of section view models: the customer
 * logo first if it has data, then each enabled section in the configured order, then a sync stats
 * section when the order leaves it out. It then indexes the list by widget identifier, links
 * widgets that take notifications, and only at the end publishes the list through
 * HomePageListData. Initialize also stores the instance in the static MainData and fills the
 * static column labels from the message catalog. A sync command starts an incremental sync, and
 * SyncErrorsCount reports errors from the sync stats view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Metadata;
using Tortenex.CrmDesktop.ViewModels.UserOverride;
using SeltaVo.Settings;
using SeltaVo.Util;
using SeltaVo.View.HomePage;
using SeltaVo.View.HomePage.Grouping;
using SeltaVo.View.HomePage.MultiChannel;

namespace SeltaVo.ViewModel.HomePage
{
	public class VMHomePage : VMBase
	{
		/// <summary>
		/// These static labels stay empty until Initialize runs, and every instance shares them.
		/// </summary>
		public static string Label_HOME_TASKS_COL_DUEDATE = "";

		public static string Label_HOME_TASKS_COL_SUBJECT = "";

		public static string Label_HOME_TASKS_COL_NAME = "";

		public static string Label_HOME_TASKS_COL_RELATEDTO = "";

		public static string Label_HOME_TASKS_NOT_AVAILABLE = "";

		/// <summary>
		/// Holds whichever instance called Initialize last.
		/// </summary>
		public static VMHomePage MainData;

		private IHomeMyInsightsSunrisebar _homePageSunrisebar;

		private IHomeMyInsightsTitlebarBase _homePageTitlebar;

		private bool _IsZoomInActive;

		private ObservableCollection<IHomePageVM> _listData;

		public HPDataSalutation _dataSalutation;

		public HPDataConfig _dataConfig;

		public HPDataAlert _dataAlert;

		public IHomeMyInsightsSunrisebar HomePageSunrisebar
		{
			get {
				// Created on first access; later gets return that same object.
				return _homePageSunrisebar ?? (_homePageSunrisebar = new VMHomeMyInsightsSunrisebarBase());
			}
		}

		public IHomeMyInsightsTitlebarBase HomePageTitlebar
		{
			get {
				return _homePageTitlebar ?? (_homePageTitlebar = new VMHomeMyInsightsTitlebarBase());
			}
		}

		public bool IsZoomInActive
		{
			get {
				return _IsZoomInActive;
			}
			set {
				bool flag = _IsZoomInActive != value;
				bool flag2 = flag;
				if (flag2)
				{
					_IsZoomInActive = value;
					RaisePropertyChanged("IsZoomInActive");
				}
			}
		}

		public ObservableCollection<IHomePageVM> HomePageListData
		{
			get {
				return _listData;
			}
			set {
				bool flag = _listData != value;
				bool flag2 = flag;
				if (flag2)
				{
					_listData = value;
					// Raises the property's own name, so bindings on
					// HomePageListData are told when the list is replaced.
					RaisePropertyChanged("HomePageListData");
				}
			}
		}

		public HPDataSalutation DataSalutation
		{
			get {
				return _dataSalutation;
			}
			set {
				bool flag = _dataSalutation != value;
				bool flag2 = flag;
				if (flag2)
				{
					_dataSalutation = value;
					RaisePropertyChanged("DataSalutation");
				}
			}
		}

		public HPDataConfig DataConfig
		{
			get {
				return _dataConfig;
			}
			set {
				bool flag = _dataConfig != value;
				bool flag2 = flag;
				if (flag2)
				{
					_dataConfig = value;
					RaisePropertyChanged("DataConfig");
				}
			}
		}

		/// <summary>
		/// Plain auto-property: assigning it raises no change notification.
		/// </summary>
		public HPSectionAlert SectionAlert { get; set; }

		public HPDataAlert DataAlert
		{
			get {
				return _dataAlert;
			}
			set {
				bool flag = _dataAlert != value;
				bool flag2 = flag;
				if (flag2)
				{
					_dataAlert = value;
					RaisePropertyChanged("DataAlert");
				}
			}
		}

		public string SyncLabel
		{
			get {
				return MessageManager.getMessageCatalogWithDefault("Sync", MessageCatalogConstants.MSG_CAT_COMMON, "Sync", new string[0]);
			}
		}

		public string AppNameLabel
		{
			get {
				return MessageManager.getMessageCatalogWithDefault("IPAD_APP_NAME", MessageCatalogConstants.MSG_CAT_IPAD, "Vault CRM", new string[0]);
			}
		}

		public RelayCommand SyncCommand
		{
			get {
				// Every get creates a new RelayCommand, so each binding keeps the instance it
				// received.
				return new RelayCommand(sync);
			}
		}

		/// <summary>
		/// Filled by PrepareIdentifierLookupAndAppBottomBar and never cleared, so entries from an
		/// earlier Initialize stay unless a new VM with the same identifier replaces them.
		/// </summary>
		private Dictionary<string, IHomePageVM> IdentifierToVM = new Dictionary<string, IHomePageVM>();

		private Dictionary<string, object> _navParam = new Dictionary<string, object>();

		public Dictionary<string, object> NavParam
		{
			get {
				return _navParam;
			}
			set {
				_navParam = value;
			}
		}

		/// <summary>
		/// Returns null when the key is absent.
		/// </summary>
		public object GetNavParam(string key)
		{
			object result;
			NavParam.TryGetValue(key, out result);
			return result;
		}

		public VMHomePage()
		{
		}

		private void InitStaticValues()
		{
			Label_HOME_TASKS_COL_DUEDATE = MessageManager.getMessageCatalogWithDefault("HOME_TASKS_COL_DUEDATE", MessageCatalogConstants.MSG_CAT_TABLET, "Due Date", new string[0]);
			Label_HOME_TASKS_COL_SUBJECT = MessageManager.getMessageCatalogWithDefault("HOME_TASKS_COL_SUBJECT", MessageCatalogConstants.MSG_CAT_TABLET, "Subject", new string[0]);
			Label_HOME_TASKS_COL_NAME = MessageManager.getMessageCatalogWithDefault("HOME_TASKS_COL_NAME", MessageCatalogConstants.MSG_CAT_TABLET, "Name", new string[0]);
			Label_HOME_TASKS_COL_RELATEDTO = MessageManager.getMessageCatalogWithDefault("HOME_TASKS_COL_RELATEDTO", MessageCatalogConstants.MSG_CAT_TABLET, "Related To", new string[0]);
			Label_HOME_TASKS_NOT_AVAILABLE = MessageManager.getMessageCatalogWithDefault("NOT_AVAILABLE", MessageCatalogConstants.MSG_CAT_TABLET, "Not Available", new string[0]);
		}

		/// <summary>
		/// Order matters here: DataConfig has to exist before the loop reads its IsEnabled flags.
		/// The lookup and notification wiring run before HomePageListData is assigned, so bindings
		/// never see a half-built list.
		/// </summary>
		public virtual void Initialize()
		{
			InitStaticValues();
			MainData = this;
			DataConfig = new HPDataConfig();
			ObservableCollection<IHomePageVM> list = new ObservableCollection<IHomePageVM>();
			DataSalutation = new HPDataSalutation();
			HPCustomerLogo hPCustomerLogo = new HPCustomerLogo();
			IHomePageVM relatedVM = hPCustomerLogo.RelatedVM;
			bool flag = relatedVM != null && relatedVM.IsAnyData;
			if (flag)
			{
				list.Add(relatedVM);
			}
			// Each configured entry is checked against every section type. An entry that matches
			// none adds nothing, and a type listed twice adds two VMs.
			using (IEnumerator<ControlSectionType> enumerator = HPDataConfig._sectionsOrder.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ControlSectionType controlSectionType = enumerator.Current;
					bool flag2 = controlSectionType.Equals(ControlSectionType.alerts_section__v) && DataConfig.IsEnabledAlertSection;
					bool flag3 = flag2;
					if (flag3)
					{
						// The alert section is also kept in SectionAlert and DataAlert; the same
						// alert VM is the one added to the list.
						SectionAlert = new HPSectionAlert();
						DataAlert = (SectionAlert.RelatedVM as HPDataAlert);
						list.Add(DataAlert);
					}
					bool flag4 = controlSectionType.Equals(ControlSectionType.tasks_section__v) && DataConfig.IsEnabledTaskSection;
					bool flag5 = flag4;
					if (flag5)
					{
						HPSectionTask hPSectionTask = new HPSectionTask();
						list.Add(hPSectionTask.RelatedVM);
					}
					bool flag6 = controlSectionType.Equals(ControlSectionType.home_page_cycle_plan_section__v) && DataConfig.IsEnabledCyclePlanSection;
					bool flag7 = flag6;
					if (flag7)
					{
						HPSectionCyclePlan hPSectionCyclePlan = new HPSectionCyclePlan();
						list.Add(hPSectionCyclePlan.RelatedVM);
					}
					bool flag8 = controlSectionType.Equals(ControlSectionType.terr_changes_section__v) && DataConfig.IsEnabledAccountDeltaSection;
					bool flag9 = flag8;
					if (flag9)
					{
						HPSectionAccountDelta hPSectionAccountDelta = new HPSectionAccountDelta();
						list.Add(hPSectionAccountDelta.RelatedVM);
					}
					bool flag10 = controlSectionType.Equals(ControlSectionType.sync_stats_section__v) && DataConfig.IsEnabledSyncStatsSection;
					bool flag11 = flag10;
					if (flag11)
					{
						HPSectionSyncStat hPSectionSyncStat = new HPSectionSyncStat();
						list.Add(hPSectionSyncStat.RelatedVM);
					}
					bool flag12 = controlSectionType.Equals(ControlSectionType.home_page_surveys_section__v) && DataConfig.IsEnabledSurveysSection;
					bool flag13 = flag12;
					if (flag13)
					{
						HPSectionSurveys hPSectionSurveys = new HPSectionSurveys();
						list.Add(hPSectionSurveys.RelatedVM);
					}
					bool flag14 = controlSectionType.Equals(ControlSectionType.home_page_call_objectives_section__v) && DataConfig.IsEnabledCallObjectivesSection;
					bool flag15 = flag14;
					if (flag15)
					{
						HPSectionCallObjectives hPSectionCallObjectives = new HPSectionCallObjectives();
						list.Add(hPSectionCallObjectives.RelatedVM);
					}
					bool flag16 = controlSectionType.Equals(ControlSectionType.home_page_suggestions_section__v) && DataConfig.IsEnabledSuggestionsSection;
					bool flag17 = flag16;
					if (flag17)
					{
						HPSectionSuggestions hPSectionSuggestions = new HPSectionSuggestions();
						list.Add(hPSectionSuggestions.RelatedVM);
					}
					bool flag18 = controlSectionType.Equals(ControlSectionType.mc_activity_section__v) && DataConfig.IsEnabledMultiChannelSection;
					bool flag19 = flag18;
					if (flag19)
					{
						HPSectionMultiChannel hPSectionMultiChannel = new HPSectionMultiChannel();
						list.Add(hPSectionMultiChannel.RelatedVM);
					}
				}
			}
			// FirstOrDefault returns default(ControlSectionType) when nothing matches. In that
			// case a sync stats VM is appended at the end, even when IsEnabledSyncStatsSection is
			// false.
			bool flag20 = HPDataConfig._sectionsOrder.FirstOrDefault((ControlSectionType z) => z.Equals(ControlSectionType.sync_stats_section__v)) == default(ControlSectionType);
			bool flag21 = flag20;
			if (flag21)
			{
				HPSectionSyncStat hPSectionSyncStat2 = new HPSectionSyncStat();
				list.Add(hPSectionSyncStat2.RelatedVM);
			}
			PrepareIdentifierLookupAndAppBottomBar(list);
			InitWidgetsNotification(list);
			HomePageListData = list;
		}

		/// <summary>
		/// Null, empty or unknown identifiers all return null.
		/// </summary>
		public IHomePageVM GetVMbyIdentifier(string identifier)
		{
			bool flag = string.IsNullOrEmpty(identifier) || !IdentifierToVM.ContainsKey(identifier);
			IHomePageVM result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = IdentifierToVM[identifier];
			}
			return result;
		}

		private void PrepareIdentifierLookupAndAppBottomBar(IEnumerable<IHomePageVM> list)
		{
			foreach (IHomePageVM current in list)
			{
				IHomePageWidget homePageWidget = current.HomePageWidget;
				// The indexer assignment overwrites, so when two widgets share an identifier the
				// later VM in the list wins.
				IdentifierToVM[homePageWidget.Identifier] = current;
			}
		}

		protected void InitWidgetsNotification(IEnumerable<IHomePageVM> list)
		{
			bool flag = list != null;
			bool flag2 = flag;
			if (flag2)
			{
				// Only widgets that implement the notification interface are chosen. Each one then
				// receives the whole filtered list, itself included.
				IEnumerable<IHomePageWidgetWithNotification> enumerable = (from x in list
					where x.HomePageWidget is IHomePageWidgetWithNotification
					select x.HomePageWidget).Cast<IHomePageWidgetWithNotification>();
				List<IHomePageWidgetWithNotification> widgetList = enumerable.ToList<IHomePageWidgetWithNotification>();
				using (IEnumerator<IHomePageWidgetWithNotification> enumerator = widgetList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IHomePageWidgetWithNotification current = enumerator.Current;
						current.WidgetsWithNotification(widgetList);
					}
				}
			}
		}

		private void sync()
		{
			// Starts an incremental sync through the shared sync window instance.
			VMSyncWindow.Instance.InvokeSync(true, SeltaVo.Sync.SyncCommand.Incremental, true, false);
		}

		/// <summary>
		/// Returns (hasError, count). Example: ErrorsCount 3 gives (true, 3), and an error status
		/// with no count gives (true, 0). A missing VM, a VM of another type or a sync in progress
		/// all give (false, 0).
		/// </summary>
		public ValueTuple<bool, int> SyncErrorsCount()
		{
			HPDataAutoSync hPDataAutoSync = GetVMbyIdentifier("HPSectionSyncStat") as HPDataAutoSync;
			bool flag = hPDataAutoSync != null && !hPDataAutoSync.IsSyncing;
			bool flag2 = flag;
			if (flag2)
			{
				bool flag3 = hPDataAutoSync.ErrorsCount > 0;
				bool flag4 = flag3;
				if (flag4)
				{
					return new ValueTuple<bool, int>(item1: true, hPDataAutoSync.ErrorsCount);
				}
				bool isErrorStatus = hPDataAutoSync.IsErrorStatus;
				bool flag5 = isErrorStatus;
				if (flag5)
				{
					return new ValueTuple<bool, int>(item1: true, 0);
				}
			}
			return new ValueTuple<bool, int>(item1: false, 0);
		}
	}
}
