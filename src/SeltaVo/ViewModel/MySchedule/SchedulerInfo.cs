/*
 * Holds process-wide scheduler state and configuration as static members: localized labels,
 * feature flags, per-object allowed operations, picklist lookup maps, the active and month-view
 * dates, and cached sidebar account lists. LoadConfig must run before most readers, because it
 * fills the labels, operations and maps from the metadata provider, the settings and the message
 * catalog, and it ends by calling LoadLookupValues and LoadOutlookCalendarConfig. Views then call
 * SyncViewsInScheduler to move ActiveDate or to recompute the month grid bounds. They compare
 * dates against VMLoadedDataStartDate and VMLoadedDataEndDate to decide whether the loaded data
 * covers them. Cycle-week helpers count whole weeks from BaseCycleDate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.MySchedule;
using static SeltaVo.Repository.RepoMCCP;
using CommonServiceLocator;
using SeltaVo.Repository;
using System.Collections.ObjectModel;
using SeltaVo.Platform;

namespace SeltaVo.ViewModel.MySchedule
{
	/// <summary>
	/// Static, so every field is shared by all scheduler screens for the life of the process; the
	/// string labels stay null until LoadConfig assigns them.
	/// </summary>
	public static class SchedulerInfo
	{
		public const int CALL_CYCLE_COUNT = 12;
		public const String CALL_STATUS_CLOSED = "Closed_vod";

		/// <summary>
		/// Localized call status captions, filled by LoadConfig from the message catalog with the
		/// given English text as the default.
		/// </summary>
		public static string CALL_STATUS_SUBMITTED_TEXT;
		public static string CALL_STATUS_PLANNED_TEXT;
		public static string CALL_STATUS_SAVED_TEXT;
		public static string CALL_STATUS_CLOSED_TEXT;

		/// <summary>
		/// Extended status captions, loaded the same way as the status texts above.
		/// </summary>
		public static string CALL_STATUS_EXTENDED_SIGNED;
		public static string CALL_STATUS_EXTENDED_SAMPLE_CARD;
		public static string CALL_STATUS_EXTENDED_PAST;
		public static string CALL_STATUS_EXTENDED_HIGHLIGHTED;

		/// <summary>
		/// Calendar item and week-view captions; TEXT_ALL_DAY and LABEL_ALL_DAY read the same
		/// catalog key and category.
		/// </summary>
		public static string TEXT_MAP;
		public static string TEXT_NEW;
		public static string TEXT_ALL_DAY;
		public static string LABEL_WEEK;
		public static string WEEKVIEW_THIS_WEEK;
		public static string WEEKVIEW_LAST_WEEK;
		public static string WEEKVIEW_NEXT_WEEK;

		/// <summary>
		/// Several defaults here carry {0} or {1} placeholders, such as MULTI_DAY_ALL_DAY and
		/// LABEL_MORE_ACTIVITIES_LINK, for callers to fill in.
		/// </summary>
		public static string LABEL_ALL_DAY;
		public static string LABEL_MORE_ACTIVITIES_LINK;
		public static string LABEL_TOTAL;
		public static string MULTI_DAY_ALL_DAY;
		public static string MULTI_DAY_EVENT_STARTS;
		public static string MULTI_DAY_EVENT_ENDS;
		public static string LABEL_MENU_COLOR;
		public static string LABEL_View;
		public static string LABEL_Edit;
		public static string LABEL_DELETE;
		public static string LABEL_RECORD_A_CALL;
		public static string LABEL_Media;
		public static string LABEL_SAVE;
		public static string LABEL_OK;
		public static string LABEL_CANCEL;
		public static string LABEL_COPY;
		public static string LABEL_YES;
		public static string LABEL_NO;
		public static string LABEL_DONE;
		public static string LABEL_AgendaView;
		public static string LABEL_WeekView;
		public static string LABEL_MonthView;
		public static string LABEL_CycleView;
		public static string LABEL_SchedulerView;

		public static string LABEL_WorkWeek;

		public static string LABEL_Today;
		public static string LABEL_Close;
		public static string LABEL_SchedulerSidebarView;
		public static string LABEL_SingleCall;
		public static string LABEL_PluralCalls;
		public static string LABEL_CYCLE_TITLE;
		public static string LABEL_CYCLE_DURATION;
		public static string LABEL_AddLabel;
		public static string LABEL_CYCLE_DELETE_MESSAGE;
		public static string LABEL_CALL_CYCLES;
		public static string LABEL_APPLY_CALL_CYCLE;
		public static string LABEL_VIEW_CALL_CYCLES;
		public static string LABEL_CONFIRM_COPY_TO_CYCLE;
		public static string LABEL_COPY_TO_CYCLE;
		public static string LABEL_ADDING_DATA_PLEASE_WAIT;
		public static string Label_SelectAcct;
		public static string Label_SelectCall;
		public static string Label_Discard;
		public static string LABEL_OPTIONS;
		public static string LABEL_APPLY;
		public static string LABEL_WEEKEND;
		public static string LABEL_SHOW_WEEKEND;
		public static string LABEL_SCHEDULER_GRID;
		public static string LABEL_ONE_WEEK;
		public static string LABEL_TWO_WEEKS;
		public static string LABEL_EXTERNAL_CALENDARS;
		public static string LABEL_NONE_NO_DASH;
		public static string LABEL_INTERNAL_CALENDARS;


		/// <summary>
		/// Labels for Microsoft 365 Sign In
		/// </summary>
		public static string LABEL_SIGN_IN_TO_MICROSOFT;
		public static string LABEL_SIGN_IN_TO_MICROSOFT_BODY;
		public static string LABEL_MICROSOFT_OUTLOOK;
		public static string LABEL_CRM_CALENDARS;
		public static string LABEL_SIGN_IN_MICROSOFT_365;
		public static string LABEL_UPDATE_MICROSOFT_CREDENTIALS;
		public static string LABEL_SIGN_IN;
		public static string LABEL_LATER;

		/// <summary>
		/// These captions are filled by LoadOutlookCalendarConfig, which LoadConfig calls last.
		/// </summary>
		public static string LABEL_REFRESH_TO_VIEW_MICROSOFT_OUTLOOK;
		public static string LABEL_REFRESH;
		public static string LABEL_MY_TEAM;
		public static string LABEL_MY_CALENDARS;
		public static string LABEL_MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW;
		public static string LABEL_MICROSOFT_OUTLOOK_CALENDAR_ADDED;
		public static string LABEL_MICROSOFT_AUTH_FAILED_TITLE;
		public static string LABEL_NOT_NOW;
		public static string LABEL_ACCOUNTS;
		public static string LABEL_UNAVAILABLE_FOR_ENGAGE_SCHEDULING;
		public static string LABEL_MICROSOFT_OUTLOOK_OBJECT;

		/// <summary>
		/// Reset to null by LoadConfig when the signed-in user changes, so it has to be built again
		/// for the new user.
		/// </summary>
		public static MCCPTargetSidebarInfo MCCPTargetSidebarInfo;

		/// <summary>
		/// These initializers are only defaults until LoadConfig overwrites them;
		/// enable_calendar_week_view__v is never reassigned by LoadConfig, so it stays true unless
		/// some other assignment changes it.
		/// </summary>
		public static bool enable_child_account__v = false;
		public static bool enable_copy_to_call_cycle_button__v = false;
		public static bool enable_calendar_agenda_view__v = true;
		public static bool enable_calendar_week_view__v = true;
		public static bool enable_calendar_month_view__v = false;
		/// <summary>
		/// Cycle view needs both a defined call cycle entry object and a preference that does not
		/// disable call cycles; see LoadConfig.
		/// </summary>
		public static bool ENABLE_CALENDAR_CYCLE_VIEW_vod__c = false;
		public static bool ENABLE_CALENDAR_SCHEDULER_VIEW_vod__c = false;

		/// <summary>
		/// Per-key caches of sidebar and list-scheduler items, emptied by LoadConfig on a user
		/// switch so the previous user's items are dropped.
		/// </summary>
		public static Dictionary<string, ObservableCollection<SchedulerSidebarItem>> MCCPTargetSidebarItemAccounts = new();
		public static Dictionary<string, ObservableCollection<ListSchedulerItem>> MCCPTargetListSchedulerItemAccounts = new();

		/// <summary>
		/// None means no saved view; ClearForPreferences puts it back to None, and
		/// IsOverDateRangeInSchedulerMode treats a saved Cycle view as never out of range.
		/// </summary>
		private static CalendarViewType _saveViewMode = CalendarViewType.None;
		public static CalendarViewType SaveViewMode { get { return _saveViewMode; } set { _saveViewMode = value; } }

		public static MUser SaveSelectedEmployee;

		// Hide Call Cycles button for certain employee selections.
		public static bool IsCallCyclesVisible { get; set; } = false;

		//store last selected list item because it is destroyed when navigating out
		public static string LastSidebarAccountListSelected = string.Empty;
		public static string LastListSchedulerAccountListSelected = string.Empty;

		#region variables that get locally saved
		/// <summary>
		/// Fixed anchor for cycle-week numbering; BaseCycleDate snaps it to the start of its week
		/// in the current locale, so week boundaries follow the locale's first weekday.
		/// </summary>
		private static DateTime _baseCycleDate = new DateTime(2000, 4, 15);
		public static DateTime BaseCycleDate { get { return LocalizationUtils.LocaleGetFirstDayOfWeekDate(_baseCycleDate); } }
		/// <summary>
		/// Zero-based count of whole weeks since BaseCycleDate: a date 20 days after it gives 20 /
		/// 7 = 2. Integer division truncates toward zero, so dates up to 6 days before the base
		/// also give 0.
		/// </summary>
		public static int GetCycleWeekIndex(DateTime date) { return (date.Subtract(BaseCycleDate).Days) / 7; }
		/// <summary>
		/// Same count but one-based: 20 days after the base gives week 3.
		/// </summary>
		public static int GetCycleWeek(DateTime date) { return (date.Subtract(BaseCycleDate).Days) / 7 + 1; }
		/// <summary>
		/// Day offset inside the cycle week: 20 days gives 20 % 7 = 6. For dates before the base
		/// the remainder is negative, for example -3.
		/// </summary>
		public static int GetCycleWeekDowIndex(DateTime date) { return (date.Subtract(BaseCycleDate).Days) % 7; }
		/// <summary>
		/// Builds text such as "Week 3" from the localized LABEL_WEEK; before LoadConfig sets that
		/// label, the result is only a space and the number.
		/// </summary>
		public static string GetCycleWeekTitle(DateTime date) { int week = GetCycleWeek(date);  return LABEL_WEEK + " " + week.ToString(); }
		/// <summary>
		/// Captured once when the type initializes, so it does not move past midnight on its own.
		/// </summary>
		private static DateTime _activeDate = DateTime.Today.Date;
		/// <summary>
		/// Initialized from BaseCycleDate, which works because _baseCycleDate is declared above and
		/// static field initializers run in textual order.
		/// </summary>
		public static DateTime CycleViewDate = BaseCycleDate.Date;
		public static int CycleWeekNumber = 1;
		public static bool SchedulerDisplayTwoWeeks = false;
		/// <summary>
		/// Main selected date; in scheduler mode it also drives the month view through
		/// _MonthViewDate.
		/// </summary>
		public static DateTime ActiveDate
		{
			get { return _activeDate; }
			set { _activeDate = value; }
		}
		/// <summary>
		/// Resolved from the service locator on every access rather than cached, so the locator
		/// must be configured before LoadConfig or any member that reads these providers runs.
		/// </summary>
		private static IMetadataProvider MetadataProvider { get => ServiceLocator.Current.GetInstance<IMetadataProvider>(); }

		private static IPreferencesProvider PreferencesProvider { get => ServiceLocator.Current.GetInstance<IPreferencesProvider>(); }

		/// <summary>
		/// Kept in the preferences provider rather than in this class, so reads and writes go
		/// straight to it and NumVisibleDays follows at once.
		/// </summary>
		public static bool EnabledWeekend
		{
			get { return PreferencesProvider.SchedulerShowWeekends; }
			set { PreferencesProvider.SchedulerShowWeekends = value; }
		}
		#endregion

		#region Month View

		/// <summary>
		/// Grid bounds computed by UpdateMonthViewOrMulitiChannelView; until that runs they hold
		/// DateTime.MinValue and 0.
		/// </summary>
		public static DateTime MonthViewDateStart { get { return _MonthViewDateStart; } }
		public static DateTime MonthViewDateEnd { get { return _MonthViewDateEnd; } }
		public static int MonthViewNumWeeks { get { return _MonthViewNumWeeks; } }

		private static DateTime _MonthViewDateStart;
		private static DateTime _MonthViewDateEnd;
		private static int _MonthViewNumWeeks;
		// If isScheduleMode then use ActiveDate and this field is Ignored
		// Else ignore ActiveDate and use this field
		private static DateTime _MonthViewDateMultiChannel = DateTime.Today;
		/// <summary>
		/// Backing date for the month view, with two sources. In scheduler mode a read gives the
		/// first day of ActiveDate's month and a write replaces ActiveDate as given. Otherwise it
		/// reads and writes _MonthViewDateMultiChannel, and writes are normalized to the first of
		/// the month.
		/// </summary>
		private static DateTime _MonthViewDate
		{
			get { if (IsSchedulerMode) { return LocalizationUtils.LocaleGetFirstDayOfMonth(ActiveDate); } else { return _MonthViewDateMultiChannel; } }
			set { if (IsSchedulerMode) { ActiveDate = value; } else { _MonthViewDateMultiChannel = LocalizationUtils.LocaleGetFirstDayOfMonth(value); } }
		}
		public static DateTime MonthViewDate { get { return _MonthViewDate; } }
		/// <summary>
		/// True only when the month view date equals DateTime.MinValue.
		/// </summary>
		public static bool IsMonthViewMinDate { get { return _MonthViewDate.Equals(DateTime.MinValue); } }
		private static bool _isSchedulerMode = true;
		public static bool IsSchedulerMode
		{
			get { return _isSchedulerMode; }
			set { _isSchedulerMode = value; }
		}

		#endregion

		/// <summary>
		/// Allowed operations per calendar object, filled by LoadConfig; they stay null before
		/// that, and GetOperations passes the null on.
		/// </summary>
		public static ObjectOperation OperationsCall;
		public static ObjectOperation OperationsToT;
		public static ObjectOperation OperationsMedicalEvent;
		public static ObjectOperation OperationsCallCycle;
		public static ObjectOperation OperationsMultiChannelActivity;

		public static bool EnableSamplesOnSave = false;
		public static bool Enable_Group_Call_Attendee_Display = false;
		public static bool Call_Field_Defined_Call_Color_vod__c = false;

		/// <summary>
		/// Define the value of Disable_ToT_Weekends based on the tortenex_settings__v table.
		/// </summary>
		private static bool Disable_ToT_Weekends = false;
		/// <summary>
		/// True unless the disable_tot_weekends__v setting loaded by LoadConfig is true.
		/// </summary>
		public static bool EXCLUDE_WEEKENDS_FOR_TOT { get { return !Disable_ToT_Weekends; } }
		/// <summary>
		/// User id seen by the last LoadConfig; empty or whitespace means no user yet, which
		/// LoadConfig treats as first startup.
		/// </summary>
		public static string CurrentUser = "";
		/// <summary>
		/// 5 when weekends are hidden, 7 when shown; the preference is read on each access.
		/// </summary>
		public static int NumVisibleDays { get { if (EnabledWeekend == false) { return 5; } else { return 7; } } }

		/// <summary>
		/// Resets SaveViewMode only; labels, flags and caches stay loaded.
		/// </summary>
		public static void ClearForPreferences()
		{
			SaveViewMode = CalendarViewType.None;
		}

		/// <summary>
		/// Loads all scheduler configuration for the current user. Order matters: the mode is set
		/// first, and the user-switch check runs before CurrentUser is overwritten. The allowed
		/// operations are loaded before the cycle-view flag reads OperationsCallCycle.Defined, and
		/// the picklist maps and Outlook labels come last.
		/// </summary>
		public static void LoadConfig(bool isSchedulerMode)
		{
			IsSchedulerMode = isSchedulerMode;

			// if there is an existing user (not initial startup)
			if (!string.IsNullOrWhiteSpace(CurrentUser))
			{
				// clear the sidebar and listscheduler account list whenever a new user is detected after login (such as in multi-employee case)
				if (CurrentUser != MetadataProvider.GetUserInfo()?.userId)
				{
					// The sidebar data and the target cache belong to the previous user, so all of
					// them are dropped together before the new id is stored.
					SidebarFilterConstants.RefetchLocalizedStrings();
					SchedulerInfo.MCCPTargetSidebarInfo = null;
					MCCPTargetListSchedulerItemAccounts.Clear();
					MCCPTargetSidebarItemAccounts.Clear();
					RepoMCCP.ClearTargetByAccountAndPlanCache();
				}
			}
			// If user info is null this stores null, and the next call then skips the switch check
			// as on first startup.
			CurrentUser = MetadataProvider.GetUserInfo()?.userId;

			// Cleared first so that, when sent_email__v has no description, the result is an empty
			// name and not the previous label.
			ObjName_SentEmail = "";
			var SentEmail = MetadataProvider.GetDescribeObjectResult("sent_email__v", null);
			if (SentEmail != null)
			{
				ObjName_SentEmail = SentEmail.Label;
			}

			// Each object type gets its own allowed-operation set; GetOperations maps calendar
			// data types back to these fields.
			OperationsCall = ObjectOperation.GetAllowedOperations(MetadataConstants.CALL2__V);
			OperationsToT = ObjectOperation.GetAllowedOperations(MetadataConstants.TIME_OFF_TERRITORY__V);
			OperationsMedicalEvent = ObjectOperation.GetAllowedOperations(MetadataConstants.MEDICAL_EVENT__V);
			OperationsCallCycle = ObjectOperation.GetAllowedOperations(MetadataConstants.CALL_CYCLE_ENTRY__V);
			OperationsMultiChannelActivity = ObjectOperation.GetAllowedOperations(MetadataConstants.MULTICHANNEL_ACTIVITY__V);

			// Each setting is read from tortenex_settings__v, with the given default used when the
			// setting yields no value.
			EnableSamplesOnSave = TortenexSettings.GetBooleanWithDefault("enable_samples_on_save__v", false, "tortenex_settings__v");
			Enable_Group_Call_Attendee_Display = TortenexSettings.GetBooleanWithDefault("enable_group_call_attendee_display__v", false, "tortenex_settings__v");
			// True whenever the call object has a color__v field; the field's values are not
			// consulted here.
			Call_Field_Defined_Call_Color_vod__c = (MetadataProvider.GetObjectField("color__v", MetadataConstants.CALL2__V, true) != null);

			// This overload also takes a message catalog key and category besides the setting name
			// and table.
			Disable_ToT_Weekends = TortenexSettings.GetBooleanWithDefault
																("disable_tot_weekends__v", "DISABLE_TOT_WEEKENDS", MessageCatalogConstants.MSG_CAT_CALLREPORT,
																	false, "tortenex_settings__v");

			CALL_STATUS_SUBMITTED_TEXT = MessageManager.getMessageCatalogWithDefault("SUBMITTED", MessageCatalogConstants.MSG_CAT_TABLET, "Submitted");
			CALL_STATUS_PLANNED_TEXT = MessageManager.getMessageCatalogWithDefault("PLANNED", MessageCatalogConstants.MSG_CAT_TABLET, "Planned");
			CALL_STATUS_SAVED_TEXT = MessageManager.getMessageCatalogWithDefault("SAVED", MessageCatalogConstants.MSG_CAT_TABLET, "Saved");
			CALL_STATUS_CLOSED_TEXT = MessageManager.getMessageCatalogWithDefault("CLOSED", MessageCatalogConstants.MSG_CAT_TABLET, "Closed");

			CALL_STATUS_EXTENDED_SIGNED = MessageManager.getMessageCatalogWithDefault("SIGNED", MessageCatalogConstants.MSG_CAT_TABLET, "Signed");
			CALL_STATUS_EXTENDED_SAMPLE_CARD = MessageManager.getMessageCatalogWithDefault("SAMPLE_CARD", MessageCatalogConstants.MSG_CAT_TABLET, "Sample Card");
			CALL_STATUS_EXTENDED_PAST = MessageManager.getMessageCatalogWithDefault("PAST", MessageCatalogConstants.MSG_CAT_TABLET, "Past");
			CALL_STATUS_EXTENDED_HIGHLIGHTED = MessageManager.getMessageCatalogWithDefault("HIGHLIGHTED", MessageCatalogConstants.MSG_CAT_TABLET, "Highlighted");

			// LABEL_WEEK feeds GetCycleWeekTitle; LABEL_PluralCalls keeps a {0} count placeholder
			// in its default text.
			LABEL_WEEK = MessageManager.getMessageCatalogWithDefault("WEEK", MessageCatalogConstants.MSG_CAT_TABLET, "Week");
			LABEL_SingleCall = MessageManager.getMessageCatalogWithDefault("SINGLE_CALL", MessageCatalogConstants.MSG_CAT_COMMON, "1 Call");
			LABEL_PluralCalls = MessageManager.getMessageCatalogWithDefault("CALLS", MessageCatalogConstants.MSG_CAT_COMMON, "{0} Calls");
			LABEL_AddLabel = MessageManager.getMessageCatalogWithDefault("ADD_LABEL", MessageCatalogConstants.MSG_CAT_TABLET, "Add label...");

			// Child account support comes from a dedicated TortenexSettings property rather than
			// from a named setting lookup.
			enable_child_account__v = TortenexSettings.EnableChildAccount;
			enable_copy_to_call_cycle_button__v = TortenexSettings.GetBooleanWithDefault("enable_copy_to_call_cycle_button__v", false, "tortenex_settings__v");
			enable_calendar_agenda_view__v = TortenexSettings.GetBooleanWithDefault("enable_calendar_agenda_view__v", true, "tortenex_settings__v");
			enable_calendar_month_view__v = TortenexSettings.GetBooleanWithDefault("enable_calendar_month_view__v", false, "tortenex_settings__v");

			// The scheduler view is gated by the enable_list_scheduler__v setting.
			ENABLE_CALENDAR_SCHEDULER_VIEW_vod__c = TortenexSettings.GetBooleanWithDefault("enable_list_scheduler__v", false, "tortenex_settings__v");
			// Cycle view starts from whether the call cycle entry object is defined, and only then
			// checks the DisableCallCycle preference, so the preference can switch it off but
			// never on.
			ENABLE_CALENDAR_CYCLE_VIEW_vod__c = OperationsCallCycle.Defined;
			if (ENABLE_CALENDAR_CYCLE_VIEW_vod__c) {
				// Takes a fresh locator lookup, just as the PreferencesProvider property does.
				ENABLE_CALENDAR_CYCLE_VIEW_vod__c = !ServiceLocator.Current.GetInstance<IPreferencesProvider>().DisableCallCycle;
			}

			// Map, New, All Day translated strings are used in calendar items 
			TEXT_MAP = MessageManager.getMessageCatalogWithDefault("MAP", MessageCatalogConstants.MSG_CAT_TABLET, "Map");
			TEXT_NEW = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NEW, MessageCatalogConstants.MSG_CAT_COMMON, "New");
			TEXT_ALL_DAY = MessageManager.getMessageCatalogWithDefault("ALL_DAY", MessageCatalogConstants.MSG_CAT_TABLET, "All Day");

			// Week View
			WEEKVIEW_THIS_WEEK = MessageManager.getMessageCatalogWithDefault("THIS_WEEK", MessageCatalogConstants.MSG_CAT_COMMON, "This Week");
			WEEKVIEW_LAST_WEEK = MessageManager.getMessageCatalogWithDefault("LAST_WEEK", MessageCatalogConstants.MSG_CAT_COMMON, "Last Week");
			WEEKVIEW_NEXT_WEEK = MessageManager.getMessageCatalogWithDefault("NEXT_WEEK", MessageCatalogConstants.MSG_CAT_COMMON, "Next Week");

			// Day View
			LABEL_ALL_DAY = MessageManager.getMessageCatalogWithDefault("ALL_DAY", MessageCatalogConstants.MSG_CAT_TABLET, "All Day");

			// Multi-day OOO events
			MULTI_DAY_ALL_DAY = MessageManager.getMessageCatalogWithDefault("MULTI_DAY_ALL_DAY", MessageCatalogConstants.MSG_CAT_SCHEDULER, "All Day (Day {0}/{1})");
			MULTI_DAY_EVENT_STARTS = MessageManager.getMessageCatalogWithDefault("MULTI_DAY_EVENT_STARTS", MessageCatalogConstants.MSG_CAT_SCHEDULER, "Starts: {0}");
			MULTI_DAY_EVENT_ENDS = MessageManager.getMessageCatalogWithDefault("MULTI_DAY_EVENT_ENDS", MessageCatalogConstants.MSG_CAT_SCHEDULER, "Ends: {0}");

			// Month View
			LABEL_MORE_ACTIVITIES_LINK = MessageManager.getMessageCatalogWithDefault("MORE_ACTIVITIES_LINK", MessageCatalogConstants.MSG_CAT_COMMON, "+{0} more");
			LABEL_TOTAL = MessageManager.getMessageCatalogWithDefault("TOTAL", MessageCatalogConstants.MSG_CAT_TABLET, "Total");

			// Calendar Context menu
			LABEL_MENU_COLOR = MessageManager.getMessageCatalogWithDefault("MENU_COLOR", MessageCatalogConstants.MSG_CAT_TABLET, "Color");
			LABEL_View = MessageManager.getMessageCatalogWithDefault("View", MessageCatalogConstants.MSG_CAT_COMMON, "View");
			LABEL_Edit = MessageManager.getMessageCatalogWithDefault("Edit", MessageCatalogConstants.MSG_CAT_COMMON, "Edit");
			LABEL_DELETE = MessageManager.getMessageCatalogWithDefault("DELETE", MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
			
			LABEL_RECORD_A_CALL = MessageManager.getMessageCatalogWithDefault("RECORD_CALL", MessageCatalogConstants.MSG_CAT_TABLET, "Record a Call");
			LABEL_Media = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_START_MEDIA, MessageCatalogConstants.MSG_CAT_COMMON, "Start Media");

			// View menu
			LABEL_AgendaView = MessageManager.getMessageCatalogWithDefault("AGENDA", MessageCatalogConstants.MSG_CAT_COMMON, "Agenda");
			LABEL_WeekView = MessageManager.getMessageCatalogWithDefault("WEEK", MessageCatalogConstants.MSG_CAT_TABLET, "Week");
			LABEL_MonthView = MessageManager.getMessageCatalogWithDefault("MONTH", MessageCatalogConstants.MSG_CAT_TABLET, "Month");
			LABEL_CycleView = MessageManager.getMessageCatalogWithDefault("CYCLE", MessageCatalogConstants.MSG_CAT_TABLET, "Cycle");
			LABEL_SchedulerView = MessageManager.getMessageCatalogWithDefault("SCHEDULER", MessageCatalogConstants.MSG_CAT_TABLET, "Scheduler");
			LABEL_WorkWeek = MessageManager.getMessageCatalogWithDefault("WORK_WEEK", MessageCatalogConstants.MSG_CAT_COMMON, "Work Week");
			LABEL_Today = MessageManager.getMessageCatalogWithDefault("Today", MessageCatalogConstants.MSG_CAT_COMMON, "Today");

			LABEL_Close = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");
			
			// Sidebar
			LABEL_SchedulerSidebarView = MessageManager.getMessageCatalogWithDefault("SCHEDULE_CALLS", MessageCatalogConstants.MSG_CAT_TABLET, "Schedule Calls");

			LABEL_OPTIONS = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OPTIONS, MessageCatalogConstants.MSG_CAT_COMMON, "Options");
			LABEL_APPLY = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");
			LABEL_WEEKEND = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_WEEKEND, MessageCatalogConstants.MSG_CAT_COMMON, "Weekend");
			LABEL_SHOW_WEEKEND = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SHOW_WEEKEND, MessageCatalogConstants.MSG_CAT_COMMON, "Show Weekend");
			LABEL_SCHEDULER_GRID = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SCHEDULER_GRID, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Scheduler Grid");
			LABEL_ONE_WEEK = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_ONE_WEEK, MessageCatalogConstants.MSG_CAT_SCHEDULER, "1 Week");
			LABEL_TWO_WEEKS = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_TWO_WEEKS, MessageCatalogConstants.MSG_CAT_SCHEDULER, "2 Weeks");
			LABEL_EXTERNAL_CALENDARS = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_EXTERNAL_CALENDARS, MessageCatalogConstants.MSG_CAT_SCHEDULER, "External Calendars");
			LABEL_NONE_NO_DASH = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NONE_NO_DASH, MessageCatalogConstants.MSG_CAT_COMMON, "None");
			LABEL_INTERNAL_CALENDARS = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_INTERNAL_CALENDARS, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Internal Calendars");
			LABEL_DONE = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
			LABEL_SAVE = MessageManager.getMessageCatalogWithDefault("SAVE", MessageCatalogConstants.MSG_CAT_COMMON, "Save");
			LABEL_OK = MessageManager.getMessageCatalogWithDefault("OK", MessageCatalogConstants.MSG_CAT_COMMON, "OK");
			LABEL_CANCEL = MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
			LABEL_COPY = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLPLAN_COPY, MessageCatalogConstants.MSG_CAT_CALLPLAN, "Copy");
			LABEL_YES = MessageManager.getMessageCatalogWithDefault("YES", MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
			LABEL_NO = MessageManager.getMessageCatalogWithDefault("NO", MessageCatalogConstants.MSG_CAT_COMMON, "No");
			// The default text has a {0} placeholder for the number of planned calls;
			// LABEL_CONFIRM_COPY_TO_CYCLE below uses three placeholders.
			LABEL_CYCLE_DELETE_MESSAGE = MessageManager.getMessageCatalogWithDefault("CLICK_OK_TO_DELETE_0_PLANNED_CALLS", MessageCatalogConstants.MSG_CAT_TABLET, "Click OK to delete {0} planned calls.");
			LABEL_CALL_CYCLES = MessageManager.getMessageCatalogWithDefault("CALL_CYCLES", MessageCatalogConstants.MSG_CAT_COMMON, "Call Cycles");
			LABEL_APPLY_CALL_CYCLE = MessageManager.getMessageCatalogWithDefault("APPLY_CALL_CYCLE", MessageCatalogConstants.MSG_CAT_IPAD, "Apply Call Cycle");
			LABEL_VIEW_CALL_CYCLES = MessageManager.getMessageCatalogWithDefault("VIEW_CALL_CYCLES", MessageCatalogConstants.MSG_CAT_COMMON, "View Call Cycles");
			LABEL_CONFIRM_COPY_TO_CYCLE = MessageManager.getMessageCatalogWithDefault("CONFIRM_COPY_TO_CYCLE", MessageCatalogConstants.MSG_CAT_CALLPLAN, "Week {0} already has {1} call cycle entries.  Are you sure you want to add {2} more?");
			LABEL_COPY_TO_CYCLE = MessageManager.getMessageCatalogWithDefault("COPY_TO_CYCLE", MessageCatalogConstants.MSG_CAT_CALLPLAN, "Copy to Call Cycle");
			LABEL_ADDING_DATA_PLEASE_WAIT = MessageManager.getMessageCatalogWithDefault("ADDING_DATA_PLEASE_WAIT", MessageCatalogConstants.MSG_CAT_TABLET, "Adding data. Please wait...");

			// CLM Navigation
			Label_SelectAcct = MessageManager.getMessageCatalogWithDefault("SELECT_ACCOUNT", MessageCatalogConstants.MSG_CAT_CLM, "Select Account");
			Label_SelectCall = MessageManager.getMessageCatalogWithDefault("SELECT_CALL", MessageCatalogConstants.MSG_CAT_CLM, "Select Call");
			Label_Discard = MessageManager.getMessageCatalogWithDefault("CLM_EXIT_DISCARD_ACTION", MessageCatalogConstants.MSG_CAT_CLM, "Discard");

			// Cycle title and duration captions come from field labels on the call cycle entry
			// object, with English text used when a field is not found.
			var CycleTitleField = MetadataProvider.GetObjectField("day_title__v", MetadataConstants.CALL_CYCLE_ENTRY__V);
			LABEL_CYCLE_TITLE = CycleTitleField != null ? CycleTitleField.Label : "Title";
			var CycleDurationField = MetadataProvider.GetObjectField("duration__v", MetadataConstants.CALL_CYCLE_ENTRY__V);
			LABEL_CYCLE_DURATION = CycleDurationField != null ? CycleDurationField.Label : "Duration";

			// Runs last, so the maps and Outlook labels are rebuilt on every LoadConfig, including
			// after a user switch.
			LoadLookupValues();
			LoadOutlookCalendarConfig();
		}

		/// <summary>
		/// Fills the Microsoft 365 and calendar-source captions, then takes object and field labels
		/// from metadata, each with English text when the description is missing.
		/// </summary>
		private static void LoadOutlookCalendarConfig()
		{
			LABEL_SIGN_IN_TO_MICROSOFT = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON2, "Sign in to Microsoft 365");
			LABEL_SIGN_IN_TO_MICROSOFT_BODY = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT_BODY, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON2, "Sign in to your Microsoft 365 account to access Microsoft features integrated in Vault CRM.");
			LABEL_SIGN_IN = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN, MessageCatalogConstants.MSG_CAT_COMMON, "Sign In");
			LABEL_NOT_NOW = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_NOT_NOW, MessageCatalogConstants.MSG_CAT_COMMON, "Not Now");
			LABEL_MICROSOFT_OUTLOOK_CALENDAR_ADDED = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_MICROSOFT_OUTLOOK_CALENDAR_ADDED, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Microsoft Outlook calendar added");
			LABEL_REFRESH_TO_VIEW_MICROSOFT_OUTLOOK = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_REFRESH_TO_VIEW_MICROSOFT_OUTLOOK, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Calendar will update on next refresh.");
			LABEL_MICROSOFT_AUTH_FAILED_TITLE = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_MICROSOFT_AUTH_FAILED_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Authentication Failed");
			LABEL_MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Authentication failed. Please close this window and try again.");
			LABEL_CRM_CALENDARS = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_CRM_CALENDARS, MessageCatalogConstants.MSG_CAT_CORE2, "CRM Calendars");
			LABEL_MY_CALENDARS = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_MY_CALENDARS, MessageCatalogConstants.MSG_CAT_SCHEDULER, "My Calendars");
			LABEL_MICROSOFT_OUTLOOK = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_MICROSOFT_OUTLOOK, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Microsoft Outlook");
			LABEL_MY_TEAM = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_MY_TEAM, MessageCatalogConstants.MSG_CAT_SCHEDULER, "My Team");
			LABEL_REFRESH = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_REFRESH, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Refresh");
			LABEL_SIGN_IN_MICROSOFT_365 = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN_MICROSOFT_365, MessageCatalogConstants.MSG_CAT_COMMON, "Sign In to Microsoft 365");
			LABEL_UPDATE_MICROSOFT_CREDENTIALS = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_UPDATE_MICROSOFT_CREDENTIALS, MessageCatalogConstants.MSG_CAT_COMMON, "You are signed out of Microsoft 365. Sign back in to access Microsoft features.");
			LABEL_LATER = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_LATER, MessageCatalogConstants.MSG_CAT_COMMON, "Later");
			var AccountsObject = MetadataProvider.GetDescribeObjectResult(MetadataConstants.ACCOUNT__V, null);
			// Uses the plural label of the account object.
			LABEL_ACCOUNTS = AccountsObject != null ? AccountsObject.LabelPlural : "Accounts";
			var UnavailableField = MetadataProvider.GetObjectField("unavailable_for_engage_scheduling__v", MetadataConstants.EXTERNAL_CALENDAR_EVENT__V);
			LABEL_UNAVAILABLE_FOR_ENGAGE_SCHEDULING = UnavailableField is not null ? UnavailableField.Label : "Unavailable";
			var MicrosoftOutlook = MetadataProvider.GetDescribeObjectResult(MetadataConstants.MICROSOFT_OUTLOOK__V, null);
			LABEL_MICROSOFT_OUTLOOK_OBJECT = MicrosoftOutlook is not null ? MicrosoftOutlook.Label : "Microsoft Outlook";
		}

		#region lookups


		/// <summary>
		/// Picklist maps from value name to display label, rebuilt on every LoadLookupValues call
		/// and read by the GetLookupValue methods.
		/// </summary>
		public static Dictionary<string, string> mapToT_Reason_vod__c;
		public static Dictionary<string, string> mapSentEmail_Status;
		public static Dictionary<string, string> mapMedInq_Delivery_Method;
		public static Dictionary<string, string> mapMedInq_Status;

		/// <summary>
		/// Builds each map from a field's active picklist values; a missing field or value list
		/// leaves that map empty, not null. Every Name must be unique within a field, since
		/// Dictionary.Add throws on a repeated key.
		/// </summary>
		private static void LoadLookupValues()
		{
			mapToT_Reason_vod__c = new Dictionary<string, string>();
			{
				// Resolved once into a local so all four lookups use the same provider instance.
				Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider metadataProvider = MetadataProvider;
				var toReason = metadataProvider.GetObjectField("reason__v", MetadataConstants.TIME_OFF_TERRITORY__V);
				if (toReason != null && toReason.ActivePicklistValues != null)
				{
					foreach (var picklistVal in toReason.ActivePicklistValues)
					{
						mapToT_Reason_vod__c.Add(picklistVal.Name, picklistVal.Label);
					}
				}

				// The sent email object is addressed by its literal name here, as in LoadConfig.
				mapSentEmail_Status = new Dictionary<string, string>();
				var CurStatus = metadataProvider.GetObjectField("sent_email_status__v", "sent_email__v");
				if (CurStatus != null && CurStatus.ActivePicklistValues != null)
				{
					foreach (var picklistVal in CurStatus.ActivePicklistValues)
					{
						mapSentEmail_Status.Add(picklistVal.Name, picklistVal.Label);
					}
				}

				mapMedInq_Status = new Dictionary<string, string>();
				var ObjField = metadataProvider.GetObjectField("medical_inquiry_status__v", MetadataConstants.MEDICAL_INQUIRY__V);
				if (ObjField != null && ObjField.ActivePicklistValues != null)
				{
					foreach (var picklistVal in ObjField.ActivePicklistValues)
					{
						mapMedInq_Status.Add(picklistVal.Name, picklistVal.Label);
					}
				}

				mapMedInq_Delivery_Method = new Dictionary<string, string>();
				// ObjField is reused for the second medical inquiry field.
				ObjField = metadataProvider.GetObjectField("delivery_method__v", MetadataConstants.MEDICAL_INQUIRY__V);
				if (ObjField != null && ObjField.ActivePicklistValues != null)
				{
					foreach (var picklistVal in ObjField.ActivePicklistValues)
					{
						mapMedInq_Delivery_Method.Add(picklistVal.Name, picklistVal.Label);
					}
				}
				}
		}

		/// <summary>
		/// Returns the display label for a reason value, or the raw value when no non-empty label
		/// is found; for example, an unmapped "X" returns "X". A null value returns an empty
		/// string, and so does an empty value unless the map holds an entry for it.
		/// </summary>
		public static string GetLookupValue_Reason_vod__c(string value)
		{
			string retVal = "";
			if (mapToT_Reason_vod__c != null && value != null)
			{
				// TryGetValue sets retVal to null on a miss, which is why the fallback and the
				// final null check follow.
				mapToT_Reason_vod__c.TryGetValue(value, out retVal);
			}
			if (String.IsNullOrEmpty(retVal) && !string.IsNullOrEmpty(value))
			{
				retVal = value;
			}
			return (retVal == null) ? string.Empty : retVal;
		}

		/// <summary>
		/// Same lookup and fallback rules as GetLookupValue_Reason_vod__c, over the sent email
		/// status map.
		/// </summary>
		public static string GetLookupValue_SentEmail_Status(string value)
		{
			string retVal = "";
			if (mapSentEmail_Status != null && value != null)
			{
				mapSentEmail_Status.TryGetValue(value, out retVal);
			}
			if (String.IsNullOrEmpty(retVal) && !string.IsNullOrEmpty(value))
			{
				retVal = value;
			}
			return (retVal == null) ? string.Empty : retVal;
		}

		/// <summary>
		/// Same lookup and fallback rules as GetLookupValue_Reason_vod__c, over the medical inquiry
		/// status map.
		/// </summary>
		public static string GetLookupValue_MedInq_Status(string value)
		{
			string retVal = "";
			if (mapMedInq_Status != null && value != null)
			{
				mapMedInq_Status.TryGetValue(value, out retVal);
			}
			if (String.IsNullOrEmpty(retVal) && !string.IsNullOrEmpty(value))
			{
				retVal = value;
			}
			return (retVal == null) ? string.Empty : retVal;
		}

		/// <summary>
		/// Same lookup and fallback rules as GetLookupValue_Reason_vod__c, over the delivery method
		/// map.
		/// </summary>
		public static string GetLookupValue_MedInq_Delivery_Method(string value)
		{
			string retVal = "";
			if (mapMedInq_Delivery_Method != null && value != null)
			{
				mapMedInq_Delivery_Method.TryGetValue(value, out retVal);
			}
			if (String.IsNullOrEmpty(retVal) && !string.IsNullOrEmpty(value))
			{
				retVal = value;
			}
			return (retVal == null) ? string.Empty : retVal;
		}

		#endregion

		/// <summary>
		/// Gets the allowed operations for the given calendar object type, or null if the type has none.
		/// </summary>
		/// <param name="objType">Schedulable Event SObject type</param>
		/// <returns></returns>
		public static ObjectOperation GetOperations(EnumCalendarDataType objType)
		{
			// Unknown types give null, and so does every type until LoadConfig has filled the
			// fields.
			switch (objType)
			{
				case EnumCalendarDataType.call2__v:
					return OperationsCall;
				case EnumCalendarDataType.call_cycle_entry__v:
					return OperationsCallCycle;
				case EnumCalendarDataType.time_off_territory__v:
					return OperationsToT;
				case EnumCalendarDataType.medical_event__v:
					return OperationsMedicalEvent;
				case EnumCalendarDataType.multichannel_activity__v:
					return OperationsMultiChannelActivity;
				default:
					return null;
			}
		}

		/// <summary>
		/// True only when the type has an operations object and that object allows opType; a null
		/// operations object counts as not allowed.
		/// </summary>
		public static bool GetOperations(EnumCalendarDataType objType, EnumOperationType opType)
		{
			var operations = GetOperations(objType);
			return operations != null && operations.GetAllowed(opType);
		}

		/// <summary>
		/// Culture month-day pattern with full month names shortened; an en-US pattern "MMMM d"
		/// becomes "ddd, MMM d".
		/// </summary>
		public static string TortenexDateFormatDowMonDate {
			get {
				return "ddd, " + LocalizationUtils.Culture.DateTimeFormat.MonthDayPattern.Replace("MMMM", "MMM");
			}
		}
		/// <summary>
		/// Drops the month from the culture pattern entirely; "MMMM d" becomes "ddd  d" with two
		/// spaces, since only the month token is removed.
		/// </summary>
		public static string TortenexSunriseDateFormat {
			get { return "ddd " + LocalizationUtils.Culture.DateTimeFormat.MonthDayPattern.Replace("MMMM", ""); }
		}

		public static string TortenexSunriseDayName {
			get { return "ddd"; }
		}

		/// <summary>
		/// Decides whether a view may be offered. Month is always allowed outside scheduler mode
		/// and otherwise follows enable_calendar_month_view__v; any other type, such as None, is
		/// invalid.
		/// </summary>
		public static bool IsValidCalendarType(CalendarViewType calType)
		{
			bool isValid = false;
			switch (calType)
			{
				case CalendarViewType.Day:
					isValid = enable_calendar_agenda_view__v; break;
				case CalendarViewType.Week:
					isValid = enable_calendar_week_view__v; break;
				case CalendarViewType.Month:
					if (IsSchedulerMode)
					{
						isValid = enable_calendar_month_view__v; break;
					} else {
						isValid = true; break;
					}
				case CalendarViewType.Cycle:
					isValid = ENABLE_CALENDAR_CYCLE_VIEW_vod__c; break;
				case CalendarViewType.Scheduler:
					isValid = ENABLE_CALENDAR_SCHEDULER_VIEW_vod__c; break;
				default:
					break;
			}
			return isValid;
		}

		/// <summary>
		/// Moves the shared dates to match a view that now shows dateTime. Invalid views and Cycle
		/// leave every date as it is, and Day adopts dateTime as ActiveDate. Week and Scheduler
		/// keep ActiveDate if it already lies within the seven days from dateTime, and Month
		/// recomputes the grid.
		/// </summary>
		public static void SyncViewsInScheduler(DateTime dateTime, CalendarViewType view)
		{
			if (!IsValidCalendarType(view)) { return; }

			if (view == CalendarViewType.Cycle) { return; }

			if (view == CalendarViewType.Day)
			{
				SchedulerInfo.ActiveDate = dateTime;
			}
			else if (view == CalendarViewType.Week || view == CalendarViewType.Scheduler)
			{
				// Upper bound of the seven-day window starting at dateTime's date. Example: with
				// dateTime on day 10 and ActiveDate on day 18, ActiveDate is past day 16, so it is
				// reset through LocaleSkipWeekends(dateTime).
				var activeStart = dateTime.Date.AddDays(6);
				if (SchedulerInfo.ActiveDate < dateTime.Date || SchedulerInfo.ActiveDate > activeStart)
				{
					SchedulerInfo.ActiveDate = LocalizationUtils.LocaleSkipWeekends(dateTime);
				}
			}
			else if (view == CalendarViewType.Month)
			{
				UpdateMonthViewOrMulitiChannelView(dateTime);
			}
		}

		/// <summary>
		/// Sets the month view date, then derives the grid from it: the number of weeks, the week
		/// start that LocaleGetFirstDayOfWeekDate gives for the month's first day, and the end of
		/// the week holding the month's last day.
		/// </summary>
		private static void UpdateMonthViewOrMulitiChannelView(DateTime dateTime)
		{
			if (!IsSchedulerMode)
			{
				// Outside scheduler mode the setter stores the first of dateTime's month.
				SchedulerInfo._MonthViewDate = dateTime;
			}
			else
			{
				// in scheduler mode, only update month view date if selected active date falls out of displayed range
				DateTime monthStart = LocalizationUtils.LocaleGetFirstDayOfMonth(dateTime);
				DateTime monthEnd = LocalizationUtils.LocaleGetLastDayOfMonth(dateTime);

				// While ActiveDate lies inside dateTime's month it is kept; otherwise ActiveDate
				// moves into that month through MakeMonthDayAsTodaysDay.
				if (SchedulerInfo.ActiveDate < monthStart || SchedulerInfo.ActiveDate > monthEnd)
				{
					SchedulerInfo._MonthViewDate = MakeMonthDayAsTodaysDay(dateTime);
				}
			}

			// Read back through the getter, so in scheduler mode this is the first of ActiveDate's
			// month.
			SchedulerInfo._MonthViewNumWeeks = LocalizationUtils.LocaleGetNumberOfWeeksInMonth(SchedulerInfo._MonthViewDate);

			SchedulerInfo._MonthViewDateStart = LocalizationUtils.LocaleGetFirstDayOfWeekDate(LocalizationUtils.LocaleGetFirstDayOfMonth(SchedulerInfo._MonthViewDate));

			// End calculation: the first of the month plus one month, minus one day, gives the
			// month's last day, and its week start plus 6 days ends the grid. With a 30-day month
			// whose last day is a Thursday and weeks starting on Sunday, the grid ends two days
			// into the next month.
			DateTime monthEndDate = LocalizationUtils.LocaleGetFirstDayOfMonth(SchedulerInfo.MonthViewDate);
			monthEndDate = monthEndDate.AddMonths(1);

			monthEndDate = LocalizationUtils.LocaleGetFirstDayOfWeekDate(monthEndDate.AddDays(-1));

			SchedulerInfo._MonthViewDateEnd = monthEndDate.AddDays(6);
		}

		/// <summary>
		/// Returns dt's month with today's day number, held to the month's last day: if today is
		/// the 31st and dt's month has 30 days, the result is the 30th, and on the 15th it is the
		/// 15th. DateTime.MaxValue is returned as is.
		/// </summary>
		private static DateTime MakeMonthDayAsTodaysDay(DateTime dt)
		{
			if (dt == DateTime.MaxValue || dt == DateTime.MaxValue)
				return dt;

			DateTime today = DateTime.Today.Date;

			// Make it at the same day in the month as today if possible 
			DateTime last = LocalizationUtils.LocaleGetLastDayOfMonth(dt);
			if (today.Day <= last.Day)
			{
				return new DateTime(last.Year, last.Month, today.Day);
			}

			return last;
		}
		/// <summary>
		/// True only when the saved view is not Cycle, scheduler mode is on, both loaded bounds are
		/// set, and dt falls outside them; a missing bound means not out of range.
		/// </summary>
		public static bool IsOverDateRangeInSchedulerMode(DateTime dt)
		{
			if (SchedulerInfo.SaveViewMode == CalendarViewType.Cycle)
				return false;
			if (!IsSchedulerMode)
				return false;
			if (!VMLoadedDataEndDate.HasValue || !VMLoadedDataStartDate.HasValue)
				return false;

			// The bounds are cut to midnight before the comparison.
			DateTime start = VMLoadedDataStartDate.Value.Date;
			DateTime end = VMLoadedDataEndDate.Value.Date;
			if (dt < start || dt > end)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares the whole month grid against the loaded data: true if the grid starts before
		/// the loaded start or ends after the loaded end. Before the grid is computed its start is
		/// DateTime.MinValue, so with both bounds set this returns true.
		/// </summary>
		public static bool IsOverDateRangeForMonthView()
		{
			if (!VMLoadedDataEndDate.HasValue || !VMLoadedDataStartDate.HasValue)
				return false;

			if (SchedulerInfo.MonthViewDateStart < VMLoadedDataStartDate.Value.Date)
			{
				return true;
			}

			if (SchedulerInfo.MonthViewDateEnd > VMLoadedDataEndDate.Value.Date)
			{
				return true;
			}

			return false;
		}

		// Returns true if item was successfully validated

		public static async Task<bool> ValidateCalendarItemAsync(VMCalendarItem item)
		{
			// During manual reconcile the call may exist but not be loaded into current view
			if (item.CallData != null && DataServiceUtils.GetObjectFromId(item.CallData.SObjName, item.CallData.id, new List<string> { "id" }) == null)
			{
				// Only the id field is requested, which is enough to show the record exists; a
				// null result means it is absent, so a page refresh is requested and the tap is
				// rejected.
				await MessageUtils.DisplayPageRefreshNeeded("Tapped on calendar item");
				return false;
			}

			// Items without CallData skip the check and pass.
			return true;
		}

		/// <summary>
		/// Object names treated as calendar objects; the default string comparer makes membership
		/// checks exact and case-sensitive.
		/// </summary>
		public static readonly HashSet<string> CalendarObjectTypes = new HashSet<string> {
			"call2__v",
			"time_off_territory__v",
			"sent_email__v",
			"medical_event__v",
			"medical_inquiry__v",
			"multichannel_activity__v"
		};

		/// <summary>
		/// this track the last uploaded metadata version, check if need to reload appointment view
		/// </summary>
		public static DateTime? VMLoadedDataStartDate;
		/// <summary>
		/// A null start or end means no loaded range, which makes both range checks return false.
		/// </summary>
		public static DateTime? VMLoadedDataEndDate;

		/// <summary>
		/// Label of the sent_email__v object, set by LoadConfig and left empty when that object has
		/// no description.
		/// </summary>
		public static string ObjName_SentEmail = "";
		public static VMMultiChannelCalendar vmMultiChannel = null;

	}
}
