/*
 * Loads, filters, groups and sorts account and child-account rows for a data list view, and keeps
 * the zoom (jump-to-group) header in step with the sort column. Init resolves the navigation
 * service, builds commands and awaits Initialize. Initialize loads territories and views, picks
 * the selected territory and view from the arguments or stored preferences, pushes both to the
 * navigation service as filters and sets IsChildAccount. GetChildAccountsData loads child-account
 * rows and keeps those in the territory set built by ProcessAccountsInTerritoryForView, which
 * caches results per territory id in _currTerrId and _acctsInTerritory. It then narrows the rows
 * with each criteria filter in turn, while GetGroupData and FindFirstMatchingItemInList read
 * HeaderData to build and search zoom groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using SQLite;
using ReactiveUI;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.MyAccounts;
using System.Data;
using SeltaVo.Model;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using SeltaVo.ViewModel.Shared;
using SeltaVo.View.Call;
using SeltaVo.View.Call.Payloads;
using SeltaVo.ViewModel.Call.Payloads;
using SeltaVoNavController;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Model.MyDayPlanning;
using SeltaVo.View.Main;
using SeltaVo.ViewModel.Main;
using SeltaVo.Views;

namespace SeltaVo.ViewModel
{
	public partial class VMAccounts : Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase
	{
    /// <summary>
    /// Returns true when the search text is empty or whitespace; otherwise true only if a name,
    /// formatted name, furigana, identifier or first/last search field of the child or parent
    /// account, or the relationship's parent_child_name__v, contains the text ignoring case.
    /// </summary>
    private bool IsMatchingSearchCriteria(ChildAccountDetail c)
    {
      string search = SearchText;
      if (!string.IsNullOrWhiteSpace(search))
      {
        // When a related record or field is null, the ?. chain yields null and the lifted
        // comparison null >= 0 is false, so that field simply counts as no match.
        if ((c.child_account__vr?.Account.name__v.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.child_account__vr?.Account.formatted_name__v.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.child_account__vr?.Account.furigana__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.child_account__vr?.Account.account_identifier__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.child_account__vr?.Account.account_search_firstlast__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.child_account__vr?.Account.account_search_lastfirst__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.parent_account__vr?.Account.name__v.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.parent_account__vr?.Account.formatted_name__v.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.parent_account__vr?.Account.furigana__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.parent_account__vr?.Account.account_identifier__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.parent_account__vr?.Account.account_search_firstlast__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.parent_account__vr?.Account.account_search_lastfirst__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) ||
               (c.child_account__v?.parent_child_name__v?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
        {
          return true;
        }
        return false;
      }
      return true;
    }
    // Zoom Header of the DataList View
		public DataListViewHeader HeaderData
		{
			get => _headerData;
			// The same header is handed to MyAccountValueConverter before change notification, so
			// the converter reads the same sort-column state as this view model.
			set { _headerData = value;
				MyAccountValueConverter.HeaderData = value;
			this.RaisePropertyChanged();
			}
		}

		private bool IsSortColumnTextType
		{
			get
			{
				// Yields false when HeaderData, its primary sort column or that column's field
				// info is missing; true only for a String field.
				return HeaderData != null && HeaderData.SortColumnPrimary != null && HeaderData.SortColumnPrimary.FieldInfo != null && HeaderData.SortColumnPrimary.FieldInfo.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.String;
			}
		}

		public bool ResetZoomSortColumn
		{
			get
			{
				// True when sorting has moved off the default column onto a non-text column;
				// ZoomTitle then falls back to the default column's title.
				return HeaderData.SortColumnPrimary != HeaderData.SortColumnDefault && !IsSortColumnTextType;
			}
		}
		public Visibility ShowExportButton
		{
			get
			{
				// The setting defaults to false, so the export button is visible unless the
				// setting disables downloads.
				if (SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault("disable_account_download_csv_excel__v", false))
					return Visibility.Collapsed;

				return Visibility.Visible;
			}
		}

		public string ZoomTitle
		{
			get
			{
				// Child-account views and non-text custom sorts both title the zoom with the
				// default column; only the remaining cases show the primary sort column's text.
				if (IsChildAccount)
					return HeaderData.SortColumnDefault.TextOriginal;

				if (ResetZoomSortColumn)
					return HeaderData.SortColumnDefault.TextOriginal;

				return HeaderData.SortColumnPrimary.TextOriginal;
			}
		}

		public int Count {
			get => _count;
			private set
			{
				_count = value;
				this.RaisePropertyChanged();
				// CountText is derived from Count, so it must be re-announced whenever Count
				// changes.
				this.RaisePropertyChanged("CountText");
			}
		}

		/// <summary>
		/// Property that displays the text indicating how many rows are being displayed
		/// </summary>
		public string CountText
		{
			get
			{
				// Only exactly one row takes the singular text; for example Count 5 formats "{0}
				// rows" with "5", and Count 0 also uses the plural form.
				return Count == 1 ?
					MessageManager.getMessageCatalogWithDefault("ONE_ROW", MessageCatalogConstants.MSG_CAT_TABLET, "1 row") :
					MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows", Count.ToString());
			}
		}
		private bool DISABLE_ALL_ACCOUNTS
		{
			// Reads the setting with a message catalog fallback and defaults to false when neither
			// supplies a value.
			get => SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault("disable_all_accounts__v", MessageCatalogConstants.MSG_MYACCOUNTS_DISABLE_ALL_ACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, false);
		}
		public bool SkipSavePreferences { get;  internal set; }
		public async Task Init(MyKeyValue territory, MyAccountsView view, bool setGetAccountsMode = true)
		{
			// GetAccounts returns nothing unless this flag was set here, so callers that skip it
			// get empty lists from GetAccounts.
			if (setGetAccountsMode)
			{
				_getAccountsMode = true;
				_selectedDataView = view;
			}
			_navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();
			// Commands exist before Initialize runs, and InitSunrisebar waits until territories,
			// views and data are loaded.
			InitializeCommands();
			await Initialize(territory, view);
			InitSunrisebar();
		}

		public List<AccountDetail> GetAccounts(bool loadDependencies, CancellationToken? cancelToken = null)
		{
			// Without get-accounts mode the call returns an empty list and prepares nothing.
			if (!_getAccountsMode)
				return new List<AccountDetail>();

			PrepareView();
			UpdateAllTerrList();

			MyKeyValue allTer = DataTerritories.FirstOrDefault(x => x.Key == "all");
			// The flag is raised only around this assignment and lowered right after, the same
			// pattern Initialize uses when it picks a territory.
			_isUpdateTerAllKeyValue = true;
			// Reuses the existing "all" entry when present, otherwise builds a new pair with
			// _allTerrValue as its text.
			SelectedDataTerritory = allTer != null ? allTer : new MyKeyValue("all", _allTerrValue);
			_isUpdateTerAllKeyValue = false;
			return GetAccountsData(loadDependencies, cancelToken).ToList();
		}

		public List<ChildAccountDetail> GetChildAccountsData(bool noDisplayColumns, AccountViewDefn acctViewDefn = null, CancellationToken? cancelToken = null)// Get the Accounts list
		{
			List<ChildAccountDetail> list = new List<ChildAccountDetail>();
			bool isAlternateView = false;
			// A null definition means the current _viewDefn; a supplied one marks an alternate
			// view, whose rows get no HeaderData.
			if (acctViewDefn == null)
			{
				acctViewDefn = _viewDefn;
			}
			else
			{
				isAlternateView = true;
			}
			try
			{
				var accounts = GetAccounts(acctViewDefn, loadDependencies: true, cancelToken);
				// If _viewDefn was still null at entry, it is read again after the load.
				if (acctViewDefn == null)
				{
					acctViewDefn = _viewDefn;
				}
				// Retrieve all accounts in territory for the new _viewDefn
				ProcessAccountsInTerritoryForView(acctViewDefn);

				foreach (var sobject in accounts)
				{
					if (cancelToken != null)
					{
						if (cancelToken.Value.IsCancellationRequested)
						{
							// Cancellation only stops adding rows; the partial list still goes
							// through the filters below and is returned.
							break;
						}
					}
					var si = new ChildAccountDetail(sobject as MChildAccount, acctViewDefn, _userOwnedTerritories, isAlternateView ? null : HeaderData, _acctsInTerritory);
					// Rows whose IsInTerritory is false are dropped before any criteria filtering.
					if (si.IsInTerritory)
					{
						list.Add(si);
					}
				}
				// process and build the filter
				if (list.Count > 0)
				{
					if (acctViewDefn != null && acctViewDefn.CFilters != null && acctViewDefn.CFilters.Count > 0)
					{
						// Each criterion builds its own filter and is applied to the rows left by
						// the previous one, so criteria combine as AND.
						foreach (var f in acctViewDefn.CFilters)
						{
							if (cancelToken != null)
							{
								if (cancelToken.Value.IsCancellationRequested)
								{
									break;
								}
							}
							var filter = new MyAccountsGenericFilters<ChildAccountDetail>();
							var newKey = GetColumnKey(f.FieldName); // can have duplicated key
							if (noDisplayColumns)
							{
								// With noDisplayColumns every criterion is marked as a hidden
								// criteria column.
								f.IsHiddenCriteriaColumn = true;
							}
							switch (f.ComparisonOperator)
							{
								case MyAccountsExpressionType.Equal:
									filter.Add(newKey, f.FieldName, System.Linq.Expressions.ExpressionType.Equal, f.ComparisonValue, f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.NotEqual:
									// NotEqual is always forced hidden, so the null-merging branch
									// below runs for every NotEqual criterion.
									f.IsHiddenCriteriaColumn = true;
									filter.Add(newKey, f.FieldName, System.Linq.Expressions.ExpressionType.NotEqual, f.ComparisonValue, f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.GreaterThan:
									filter.Add(newKey, f.FieldName, System.Linq.Expressions.ExpressionType.GreaterThan, f.ComparisonValue, f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.GreaterThanOrEqual:
									filter.Add(newKey, f.FieldName, System.Linq.Expressions.ExpressionType.GreaterThanOrEqual, f.ComparisonValue, f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.LessThan:
									filter.Add(newKey, f.FieldName, System.Linq.Expressions.ExpressionType.LessThan, f.ComparisonValue, f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.LessThanOrEqual:
									filter.Add(newKey, f.FieldName, System.Linq.Expressions.ExpressionType.LessThanOrEqual, f.ComparisonValue, f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.Contains:
									// String-matching operators use the Add overload that takes
									// the operator name instead of an expression type.
									filter.Add(newKey, f.FieldName, f.ComparisonValue, "Contains", f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.NotContain:
									filter.Add(newKey, f.FieldName, f.ComparisonValue, "NotContain", f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.StartsWith:
									filter.Add(newKey, f.FieldName, f.ComparisonValue, "StartsWith", f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.Excludes:
									filter.Add(newKey, f.FieldName, f.ComparisonValue, "Excludes", f.IsHiddenCriteriaColumn);
									break;
								case MyAccountsExpressionType.Includes:
									filter.Add(newKey, f.FieldName, f.ComparisonValue, "Includes", f.IsHiddenCriteriaColumn);
									break;
								default: break;
							}

							// An unknown operator adds nothing to the filter; if GetExpression
							// then returns null, this criterion leaves the list unchanged.
							var iFiltersExpr = filter.GetExpression()?.Compile();
							if (iFiltersExpr != null)
							{
								List<ChildAccountDetail> iFilters2 = null;
								// Matching runs on the current list, so with 100 rows, a first
								// criterion keeping 40 means the second tests only those 40.
								List<ChildAccountDetail> iFilters = list.AsQueryable().Where(iFiltersExpr).ToList();

								if (f.ComparisonOperator == MyAccountsExpressionType.NotEqual && f.IsHiddenCriteriaColumn)
								{
									try
									{
										// Rows matching GetEqualNullExpression are added to the
										// NotEqual matches unless already present, so an account
										// with no value for the field also counts as not equal;
										// any exception here is ignored and the plain matches are
										// kept.
										iFilters2 = list.AsQueryable().Where(filter.GetEqualNullExpression()).ToList();
										if (iFilters2 != null && iFilters2.Count > 0)
										{
											foreach (var ig in iFilters2)
											{
												if (cancelToken != null)
												{
													if (cancelToken.Value.IsCancellationRequested)
													{
														break;
													}
												}
												if (!iFilters.Contains(ig))
												{
													iFilters.Add(ig);
												}
											}
										}
									}
									catch
									{
									}
								}
								// The list is replaced by this criterion's matches; zero matches
								// empties it, and later criteria then run on nothing.
								list.Clear();
								if (iFilters != null && iFilters.Count > 0)
								{
									list.AddRange(iFilters);
								}
							}
						}
					}
				}

			}
			catch (Exception e)
			{
				// Only the message is logged, and the method returns whatever rows the list held
				// when the failure occurred.
				Service.Logger.Critical("GetChildAccountsData method in VMAccounts", e.Message);
			}

			return list;
		}
		public bool HasHierarchData(string acctId)
		{
			return _mapHierarchyIndicator.ContainsKey(acctId);
		}

		public void ResetColumnSort()
		{
			// Re-sorts the current rows by the default column's field.
			DataAccounts = SortList(DataAccounts, HeaderData.SortColumnDefault.Field, false);
		}

		public void ResetColumnSortForChildAccount()
		{
			// Does nothing when no default child-account sort column has been recorded.
			if (!string.IsNullOrEmpty(_childAccountDefaultSortCol))
			{
				ProcessSortForChildAccount(_childAccountDefaultSortCol, false);
			}
		}

		public List<string> GetGroupData()
		{
			List<string> groups = null;

			try
			{
				// Groups are built from the current rows in one of three ways: a text sort column
				// gives its distinct zoom values, alternate name sorting gives the upper-cased
				// first letter of the alternate sort name, and otherwise the first letter of the
				// formatted name is used; for example "anna", "Bob", "alan" give ["A", "B"].
				if (!IsChildAccount)
				{
					var accounts = Accounts.Cast<AccountDetail>();

					if (IsSortColumnTextType)
					{
						groups = accounts.Select(d => HeaderData.GetZoomValue(d))
							.Distinct().Where(d => !string.IsNullOrEmpty(d))
							.OrderBy(d => d).ToList();
					}
					else if (HeaderColumn.UseAlternateNameSort)
					{
						groups = accounts.Select(d => string.IsNullOrEmpty(d.Account.AlternateSortName(false)) ? "" : d.Account.AlternateSortName(false).Substring(0, 1).ToUpper())
							.Distinct().Where(d => !string.IsNullOrEmpty(d))
							.OrderBy(d => d).ToList();
					}
					else
					{
						groups = accounts.Select(d => string.IsNullOrEmpty(d.Account.formatted_name__v) ? "" : d.Account.formatted_name__v.Substring(0, 1).ToUpper())
							.Distinct().Where(d => !string.IsNullOrEmpty(d)).
							OrderBy(d => d).ToList();
					}
				}
				else
				{
					var accounts = Accounts.Cast<ChildAccountDetail>();
					// Child rows group by the first letter of the account or related-account
					// display name, depending on the page.
					if (!IsForRelatedAccountsPage)
					{
						groups = accounts.Select(d => string.IsNullOrEmpty(d.AccountDisplayNameZoom) ? "" : d.AccountDisplayNameZoom.Substring(0, 1).ToUpper())
							.Distinct().Where(d => !string.IsNullOrEmpty(d))
							.OrderBy(d => d).ToList();
					}
					else
					{
						groups = accounts.Select(d => string.IsNullOrEmpty(d.RelatedAccountDisplayNameZoom) ? "" : d.RelatedAccountDisplayNameZoom.Substring(0, 1).ToUpper())
						   .Distinct().Where(d => !string.IsNullOrEmpty(d))
						   .OrderBy(d => d).ToList();
					}

				}
			}
			catch
			{
			}

			// Empty values are dropped from every branch; an exception leaves groups null, which
			// is what callers receive.
			return groups;
		}

		public object FindFirstMatchingItemInList(string startString)
		{
			object firstItem = null;
			string group;

			string target = "";
			// An empty start string finds nothing; "#" matches any digit, and any other text
			// matches its first letter in either case, so "b" builds the target "bB".
			if (startString.Length < 1)
			{
				return null;
			}
			else if (startString[0] == '#')
			{
				target += "0123456789";
			}
			else
			{
				target = target + startString.Substring(0, 1).ToLower()
								 + startString.Substring(0, 1).ToUpper();
			}

			if (!IsChildAccount)
			{
				foreach (AccountDetail acct in (Accounts.Cast<AccountDetail>()))
				{
					if (acct != null)
					{
						// Items are checked in list order and the first whose primary sort text
						// starts with a target character wins; null is returned when none match.
						group = HeaderData.GetSortValueStringPrimary(acct);
						if (group.Length > 0 && target.Contains(group.Substring(0, 1)))
						{
							firstItem = acct;
							break;
						}
					}
				}
			}
			else
			{
				foreach (ChildAccountDetail acct in (Accounts.Cast<ChildAccountDetail>()))
				{
					if (acct != null)
					{
						if (!IsForRelatedAccountsPage)
						{
							group = acct.AccountDisplayNameZoom;
						}
						else
						{
							group = acct.RelatedAccountDisplayNameZoom;
						}

						if (group.Length > 0 && target.Contains(group.Substring(0, 1)))
						{
							firstItem = acct;
							break;
						}
					}
				}
			}

			return firstItem;
		}

		public void Cleanup()
		{
			// Releases header state and rows, cancels the shared cancellation token source and
			// detaches from the call-channel view model.
			_headerData.Cleanup();
			DataAccounts.Clear();
			GroupNameStartObject = null;
			_cancellationTokenSource.Cancel();
			CleanupCallChannelVM();
		}

		public void CleanupCallChannelVM()
		{
			if (_callChannelVM != null)
			{
				// Unsubscribes before dropping the reference so the call-channel view model stops
				// invoking this handler; a second call does nothing.
				_callChannelVM.CallChannelOptionSelected -= OnCallChannelOptionSelected;
				_callChannelVM = null;
			}
		}

		public CommunityToolkit.Mvvm.Input.RelayCommand<AccountDetail> ItemSelectedCommand { get; set; }

		public CommunityToolkit.Mvvm.Input.RelayCommand<object> ListViewHeaderClickCommand { get; set; }

		public CommunityToolkit.Mvvm.Input.RelayCommand<string> NameClickedCommand { get; set; }

		public CommunityToolkit.Mvvm.Input.RelayCommand GoBack { get; set; }

		public CommunityToolkit.Mvvm.Input.RelayCommand<TextBox> SearchTextChangedCommand
		{
			get
			{
				// Created once on first access; each text change stores the box's text as
				// SearchText and then calls Refresh.
				if (_SearchTextChangedCommand == null)
				{
					_SearchTextChangedCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<TextBox>(textBox =>
					{
						SearchText = textBox.Text;
						Refresh();
					});
				}
				return _SearchTextChangedCommand;
			}
		}

		private void ProcessAccountsInTerritoryForView(AccountViewDefn acctViewDefn)
		{
			// Internal Method to process accounts in territory. Parameter passed to the method is the AccountViewDefn the want to evaluate
			// if _viewDefn is passed, it will process and build the cache for the latest view
			// if null is passed, it will use the cache to build the list of accounts. Used with the criteria-based view
			string queryTerrId = acctViewDefn.QueryTerrId ?? (acctViewDefn.QueryTerrId = "all");
			// The cache is keyed only by territory id, so a repeat request for the same territory
			// reuses _acctsInTerritory without querying.
			if (queryTerrId.Equals(_currTerrId)) return; // nothing more to do

			_currTerrId = queryTerrId;
			List<string> ids = new List<string>(); // all child territories
			// add acctsInTerritory, cache this with territory id
			if (queryTerrId.Equals("all"))
			{
				foreach (string tId in _userOwnedTerritories.Select(x => x.Key))
				{
					// For "all", each owned territory is added with its descendants, skipping any
					// already collected as a descendant of an earlier one.
					if (!ids.Contains(tId))
					{
						ids.Add(tId);
						getChildTerritories(tId, ref ids);
					}
				}
			}
			else
			{
				getChildTerritories(queryTerrId, ref ids);
			}

			// build IN query and remove dups
			StringBuilder id_inStr = new StringBuilder("'");
			// Single quotes are doubled for SQL string literals; the queried id comes first, so
			// "all" with children T1 and T2 gives 'all','T1','T2'.
			id_inStr.Append(queryTerrId.Replace("'", "''")).Append("'");

			foreach (var childTerrId in ids)
			{
				id_inStr.Append(",'").Append(childTerrId?.Replace("'", "''")).Append("'");
			}

			SQLiteCommand command = DbFunc.NewPooledConn.CreateCommand();
			// A new set replaces the old one before the query runs, and a HashSet also absorbs any
			// repeated account ids.
			_acctsInTerritory = new HashSet<string>();
			// this query can return dup if an account is dual alignment
			command.CommandText = $"Select DISTINCT account__v from account_territory__v Where territory__v in ({id_inStr})";
			SeltaVo.Service.Logger.Debug("SQL", command.CommandText);
			SQLiteDataReader r = null;
			try
			{

				// Read errors are logged rather than thrown, and the reader is closed and disposed
				// in the finally block either way.
				r = command.ExecuteReader();
				while (r.Read())
				{
					_acctsInTerritory.Add(r.VGetString(0));
				}
			}
			catch (Exception e) { SeltaVo.Service.Logger.Error("rebuildView", e.Message); }
			finally
			{
				if (r != null)
				{
					r.Close();
					r.Dispose();
				}

			}
			command.Dispose();
		}

		private MyKeyValue GetLastTerritoryPreference()
		{
			var lastPref = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.IPreferencesProvider>().LastTerrId;
			var item = DataTerritories.FirstOrDefault(x => !string.IsNullOrEmpty(lastPref) && x.Key == lastPref);
			// Falls back to the first territory when no preference is stored or it matches no
			// entry; callers check that the list is not empty first.
			return item ?? DataTerritories[0];
		}

		private void InitializePreferencesLastUsedView()
		{
			// Passes each view's id and title flag so the preferences provider can validate the
			// stored last view against the views now available.
			CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.IPreferencesProvider>().ValidLastViewIfPossible(DataViews.Select(v => (v.ViewId, v.IsTitle)).ToList());
		}

		private async Task Initialize(MyKeyValue territory, MyAccountsView view)
		{
			AccountUtility.InitAccountFieldDefinition();
			InitUserTerritories();
			await InitAccountViews();
			InitializePreferencesLastUsedView();
			// An argument territory is used only when it is in the list; otherwise the stored
			// preference decides.
			if (DataTerritories.Count > 0)
			{
				if (territory != null && DataTerritories.Contains(territory))
				{
					_isUpdateTerAllKeyValue = true;
					SelectedDataTerritory = territory;
					_isUpdateTerAllKeyValue = false;
				}
				else
				{
					// get from preferences
					_isUpdateTerAllKeyValue = true;
					SelectedDataTerritory = GetLastTerritoryPreference();
					_isUpdateTerAllKeyValue = false;
				}
			}

			// A valid argument view is set before InitAccountData so the initial load uses it.
			if (DataViews.Count > 0 && view != null && DataViews.Contains(view))
			{
				_selectedDataView = view;
			}

			InitAccountData(true); // Load All Accounts

			if (DataViews.Count > 0)
			{
				if (view == null || !DataViews.Contains(view))
				{
					// Without a valid argument view, the first non-title view is used, then
					// overridden by the stored LastViewId, or by "My Accounts" when none is
					// stored, if such a view exists.
					_selectedDataView = DataViews.FirstOrDefault(x => x.IsTitle == false);
					// Init from preferences, Child Account not supported
					var viewId = _acctData.Data.Preference.LastViewId;
					if (string.IsNullOrEmpty(viewId))
					{
						viewId = "My Accounts";
					}
					var temp = DataViews.Where<MyAccountsView>(d => d.ViewId == viewId);
					if (temp.Count() > 0)
					{
						_selectedDataView = temp.First<MyAccountsView>();
					}
				}
				else if (view != null)
				{
					// The argument view is resolved to the first list entry with the same ViewId.
					var temp = DataViews.Where<MyAccountsView>(d => d.ViewId == view.ViewId);
					if (temp.Count() > 0)
					{
						_selectedDataView = temp.First<MyAccountsView>();
					}
				}
			}
			if (_selectedDataView != null)
			{
				// Both the chosen view and the chosen territory are pushed to the navigation
				// service as filters.
				_navigationService.ApplyFilter("View", _selectedDataView);
			}
			if (_selectedDataTerritory != null)
			{
				_navigationService.ApplyFilter("Territory", _selectedDataTerritory);
			}
			// Child-account mode follows the chosen view's definition and is false when there is
			// no view or no definition.
			if (_selectedDataView != null && _selectedDataView.ViewDefn != null && _selectedDataView.ViewDefn.IsChildAccountView)
			{
				IsChildAccount = true;
			}
			else
			{
				IsChildAccount = false;
			}
		}
	}

}
