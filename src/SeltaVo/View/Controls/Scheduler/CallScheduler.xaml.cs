#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.MySchedule;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.MyAccounts;
using SeltaVo.ViewModel.MySchedule;

#endregion

namespace SeltaVo.View.Controls.Scheduler;

using AccountDetail = SeltaVo.ViewModel.MyAccounts.AccountDetail;

/// <summary>
/// Call scheduler modal dialog used in call planning.
/// </summary>
public sealed partial class CallScheduler
{
	#region Members
	private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
	private Popup _parentPopup;
	private INavigationService _navigationService;
	private DateTime _stDate = DateTime.Today;
	private int _callsPerDayValue = 8;
	private readonly IPreferencesProvider _preferences = ServiceLocator.Current.GetInstance<IPreferencesProvider>();
	private int _numAccounts = 1;
	private IList<AccountDetail> _accountList = new List<AccountDetail>();
	#endregion
    
	public IList<AccountDetail> AccountList
	{
		set { _accountList = value; }
		get { return _accountList; }
	}

	// At this time the accounts are being loaded before the window opens so the process
	// isn't asynchronous.
	private List<MAccount> getAccountsFromIds(List<String> acctIds)
	{
		IDataService dataService = DataServiceFactory.GetInstance();
		String activeBusinessProfessionalObjectTypeId =
			_metadataProvider.GetActiveBusinessProfessionalObjectTypeId();
		List<MAccount> accounts = [];
		dataService.ObjectName = "account__v";
		dataService.SelectFields = new HashSet<String>
		{
			"id",
			"formatted_name__v",
			"furigana__v",
			//To support parent account display
			"primary_parent__v",
			"object_type__v",
			"ispersonaccount__v"
		};
		// When the mobile_id__v field exists and some ids are longer than 20 characters, those ids
		// may be mobile ids, so they are matched against mobile_id__v as well as id.
		if (_metadataProvider.GetObjectField("mobile_id__v",
			    "account__v", true) != null && acctIds.Any(x => x is { Length: > 20 }))
		{
			var ids = acctIds.ToCommaSeperated();
			var mids = acctIds.Where(x => x is { Length: > 20 }).ToCommaSeperated();
			dataService.WhereClause =
				$"id IN {ids} OR mobile_id__v IN {mids}";
		}
		else
		{
			dataService.WhereClause = "id IN " + acctIds.ToCommaSeperated();
		}

		var dataServiceChild = DataServiceFactory.GetInstance();
		dataServiceChild.ObjectName = "tsf__v";
		dataServiceChild.SelectFields = new HashSet<String>
		{
			"preferred_account__v",
		};

		dataService.AddChild("tsf__vr", dataServiceChild);

		HashSet<string> territoriesNames = new();
		var userTerritories = RepoTerritory.GetUserTerritories(
			_metadataProvider.IsFieldOnEditLayout("call2__v",
				String.Empty, "territory__v"));
		foreach (var iTerritory in userTerritories)
			territoriesNames.Add(iTerritory.Name);

		// With no user territories the child query keeps no territory filter. One territory uses
		// equality with single quotes doubled, and several use an IN list.
		if (territoriesNames.Count == 1)
			dataServiceChild.WhereClause =
				"territory_name__v = '" + territoriesNames.ElementAt(0)?.Replace("'", "''") + "'";
		else if (territoriesNames.Count > 1)
			dataServiceChild.WhereClause = "territory_name__v in " + territoriesNames.ToCommaSeperated();

		dataService.Execute();
		// The results are ordered by LookupSortName, so AccountList follows that order and not the
		// order of the ids passed in.
		foreach (MAccount account in dataService.GetSObjects().OrderBy(x => (x as MAccount).LookupSortName))
		{
			String preferredAccountName = "";
			MAccount acc = account;
			var tsfs = (account.GetChild("tsf__vr")).OrderBy(x => (x as MTSF).territory_name__v);
			//Sort address based on id descending
			account.GetChild("address__vr")
				.Sort(SObject.CompareByIdDesc);
			MTSF tsfr = null;
			// Only the first territory record by territory_name__v supplies the preferred account.
			// When that record gives no name, the code falls back to the primary parent.
			if (tsfs.Count() > 0)
			{
				tsfr = tsfs.ElementAt(0) as MTSF;
				var preferredAccount =
					DataServiceUtils.GetObjectFromId("account__v", tsfr.preferred_account__v,
						new[] { "formatted_name__v" });
				if (preferredAccount != null)
				{
					preferredAccountName = (preferredAccount as MAccount).formatted_name__v;
				}
			}

			if (String.IsNullOrEmpty(preferredAccountName))
			{
				var primaryParentAccount =
					DataServiceUtils.GetObjectFromId("account__v", acc.primary_parent__v,
						new[] { "formatted_name__v" });
				if (primaryParentAccount != null)
				{
					preferredAccountName = (primaryParentAccount as MAccount).formatted_name__v;
				}
			}

			// The " @ parent" suffix is added only when the setting is on, a name was found, and
			// the account is a person account that is not of the active business professional
			// object type.
			if (TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false) &&
			    !String.IsNullOrEmpty(preferredAccountName) &&
			    acc.ispersonaccount__v && !acc.object_type__v.Equals(
				    activeBusinessProfessionalObjectTypeId))
			{
				acc.DisplayName = acc.formatted_name__v + " @ " + preferredAccountName;
			}

			accounts.Add(acc);
		}

		return accounts;
	}

	#region Constructor

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="acctDetails"></param>
	/// <param name="parentPopup"></param>
	internal CallScheduler(List<AccountDetail> acctDetails, Popup parentPopup)
	{
		InitializeComponent();
		_navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
		// Ids missing from the query result never reach AccountList. The warning check still
		// counts every selected detail through _numAccounts.
		var accountIds = acctDetails.Select(x => x.Account.id).ToList();
		this._numAccounts = acctDetails.Count;
		var accounts = getAccountsFromIds(accountIds);
		foreach (var item in accounts)
		{
			// Several details can share one account id, for example with different child accounts.
			// Each of them, whether it carries the id or the mobile id, gets the loaded account and
			// is listed once.
			foreach (var accountDetail in acctDetails.Where(x => x.Account.id == item.id || x.Account.id == item.mobile_id__v))
			{
				accountDetail.Account = item;
				AccountList.Add(accountDetail);
			}
		}

		Title.Text = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SCHEDULE_CALLS, MessageCatalogConstants.MSG_CAT_TABLET);
		callsPerDayLabel.Text = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_CALLS_PER_DAY, MessageCatalogConstants.MSG_CAT_TABLET);
		startDateLabel.Text = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_START_DATE, MessageCatalogConstants.MSG_CAT_TABLET);
		_callsPerDayValue = _preferences.CallsPerDay;
		_parentPopup = parentPopup;
		DialogButtons.PositiveButtonText = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SCHEDULE, MessageCatalogConstants.MSG_CAT_TABLET);
		DialogButtons.PositiveCmd = new RelayCommand(OnScheduleButtonClick);
		DialogButtons.NegativeCmd = new RelayCommand(OnCancelButtonClick);

		for (var index = 1; index <= 50; index++)
		{
			callsPerDay.Items.Add(index.ToString());
		}

		// The stored preference maps to combo index value-1, so a value of 8 selects item "8". A
		// preference of 0 falls back to index 0 ("1"). A value above 50 or below 0 gives an index
		// outside the list.
		callsPerDay.SelectedIndex = (_callsPerDayValue - 1) == -1 ? 0 : (_callsPerDayValue - 1);
		startDate.Date = DateTime.Today;
		startDate.DateTimeEntryMode = DateTimeEntryMode.Date;
		startDate.Date_Changed += startDate_Date_Changed;

		// This runs once at open so the warning reflects today's existing calls before the user
		// changes anything.
		checkCallsPerDay();

		// set the data context
		this.DataContext = this;

		//550563 - Enhancement: Standardize Window and Page Layout
		this.Height = App.Window.Bounds.Height;
		this.Width = App.Window.Bounds.Width;
	}

	/// <summary>
	/// Method that will be hit when the Date is changed and will check Calls per day.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void startDate_Date_Changed(object sender, EventArgs e)
	{
		checkCallsPerDay();
	}
	#endregion

	/// <summary>
	/// Method that will check the Calls per day and popup and warning if exceeded.
	/// </summary>
	private void checkCallsPerDay()
	{
		// The check reads a one-day calendar for the start date and sums the calls already booked
		// in its slots.
		var callPlan = new MCallCalendar(this.StartDate, 1);
		int count = 0;
		foreach (var slot in callPlan.Days[0].Slots)
		{
			count += slot.NumberOfCalls;
		}
		WarningText.Title = string.Empty;

		// The warning shows when the free capacity is smaller than the number of accounts. For
		// example, 8 per day with 5 booked and 4 accounts gives 8-5=3, and 3<4 raises the warning.
		if (CallsPerDay - count < this._numAccounts)
		{
			this.WarningText.Title = MessageManager.getMessageCatalogWithDefault("SCHEDULE_NOTE", MessageCatalogConstants.MSG_CAT_TABLET,
				"The selected Date currently has {0} calls scheduled. By scheduling calls for the selected Accounts, the selected Calls per Day will be exceeded resulting in some Calls being scheduled on business day(s) after the Start Date.", count.ToString());
		}
	}

	#region Event Handlers/Overrides

	/// <summary>
	/// Method that will be hit when Schedule button is clicked on the Call Scheduler popup.   
	/// </summary>
	private void OnScheduleButtonClick()
	{
		// The combo selection is saved to preferences before validation, so it persists even when
		// the backdate check fails.
		int.TryParse(callsPerDay.SelectedItem.ToString(), out _callsPerDayValue);
		_preferences.CallsPerDay = _callsPerDayValue;
		_stDate = this.StartDate;

		WarningText.Title = string.Empty;
		// Dates further back than the backdate threshold block scheduling and show the threshold
		// warning instead.
		if (VMCallUtils.IsCallBackDatingValid(_stDate))
		{
			List<string> selectedAccountList = [];
			// Keys are account ids and values are the parent_account__v of each child account.
			// Accounts without a child account are still scheduled but get no entry here.
			var ChildAccounts = new Dictionary<string, List<string>>();
			foreach (var acctr in _accountList)
			{
				if (acctr.ChildAccount != null)
				{
					if (!ChildAccounts.ContainsKey(acctr.Account.id))
					{
						ChildAccounts[acctr.Account.id] = new List<string>();

					}

					ChildAccounts[acctr.Account.id].Add(acctr.ChildAccount.parent_account__v);
				}

				selectedAccountList.Add(acctr.Account.id);
			}

			DateTime firstDate;
			// The last argument, 30, is passed through unchanged. The returned date is used as the
			// week to open in the schedule view.
			firstDate = MCallPlanning.scheduleCalls(selectedAccountList, this.StartDate, this.CallsPerDay,
				ChildAccounts, 30);

			MyScheduleView.OpenMySchedule(CalendarViewType.Week, firstDate, this, null);
			// The popup closes after navigation starts, then subscribers are notified.
			this._parentPopup.IsOpen = false;
			ScheduleButtonClicked?.Invoke();
		}
		else
			WarningText.Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CALL_BACKDATE_WARNING,
				MessageCatalogConstants.MSG_CAT_CALLREPORT, "You may not save a call more than {0} days in the past.", VMCallUtils.CALL_BACKDATE_THRESHOLD.ToString());
	}

	/// <summary>
	/// Method that closes the Call Scheduler popup when Cancel is clicked.
	/// </summary>
	private void OnCancelButtonClick()
	{
		_parentPopup.IsOpen = false;
	}

	/// <summary>
	/// This is raised only after a successful schedule, never on cancel or when the backdate check
	/// fails.
	/// </summary>
	public System.Action ScheduleButtonClicked;

	/// <summary>
	/// Method that supplies the Date selected from the popup date picker.
	/// </summary>
	public DateTime StartDate
	{
		get
		{
			// When the picker is cleared, the last known date is returned.
			if (this.startDate.Date.HasValue)
				this._stDate = this.startDate.Date.Value;
			return this._stDate;
		}
	}

	/// <summary>
	/// Method that supplies the Calles per day selected from the ComboBox.
	/// </summary>
	public int CallsPerDay
	{
		get
		{
			// This overwrites the cached value on every read. A parse failure yields 0.
			int.TryParse(callsPerDay.SelectedItem.ToString(), out _callsPerDayValue);
			return _callsPerDayValue;
		}
	}

	/// <summary>
	/// Method that Checks the Calls per day for over scheduling.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void callsPerDay_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		checkCallsPerDay();
	}
	#endregion
}
