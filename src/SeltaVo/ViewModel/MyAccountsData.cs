using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using SQLite;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
	/// <summary>
	/// Holds the account list screen state: the saved views, the account lists, the active view,
	/// and the paging window over the loaded result set. Data is built lazily and dropped by Reset
	/// whenever the active view changes.
	/// </summary>
	public class MyAccountsData
	{
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
		private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
		public ObservableCollection<MyAccountsView> Views { get; } = new ObservableCollection<MyAccountsView>();

		private ObservableCollection<MyAccountsView> _acctLists = new ObservableCollection<MyAccountsView>();
		public ObservableCollection<MyAccountsView> AcctLists => _acctLists;

		private MyAccountsView activeView = new MyAccountsView("", "My Accounts", false);

		private AccountViewData data;

		private int topRow = 1;

		private int numRowsVisible = 50;


		public MyAccountsData()
		{
		}

		private void Reset()
		{
			data = null;
			topRow = 1;
		}

		/**
		 * this is called by function Data()
		 * Initialize the Accounts filter selection
		 */
		private void initialize()
		{
		     var getUserInfoResult = _metadataProvider.GetUserInfo();
		     if (getUserInfoResult == null)
		     {
		         // With no user info, neither list is repopulated and both keep their previous
		         // contents.
		         return;
		     }

		    var viewFieldExists = _metadataProvider.DoesFieldExist<view__v>("source__v");
		  
			// The view list loads asynchronously, and the continuation runs on the captured UI
			// context because Views is bound to the screen. The account lists below load
			// synchronously, so they can be filled before Views is.
			GetMyAccountsViewList.GetAccountViewList(getUserInfoResult, viewFieldExists).ContinueWith(x =>
			{
				Views.Clear();
				Views.AddAll<MyAccountsView>(x.Result.ToArray());
			},
			System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

			// populate the ListFilter part
			var listFilter = GetMyAccountsViewList.GetAcctList(getUserInfoResult);

			_acctLists.Clear();
			if (listFilter is { Count: > 0 })
			{
				foreach (MyAccountsView mva in listFilter)
				{
					_acctLists.Add(mva);
				}
			}
		}

		/// <summary>
		/// Returns true when the view lists child-account locations. Both the child account setting
		/// and the source__v field must exist. "All Locations" always counts, and any other id
		/// counts only when its view__v row has source__v set to account_location__v. A failed
		/// query is treated as not a location view.
		/// </summary>
		private bool CheckChildAccountView(string viewId)
		{
			var childSchemaEnabled = TortenexSettings.EnableChildAccount;
			var childViewFieldExists = _metadataProvider.DoesFieldExist<view__v>("source__v");

			if (childSchemaEnabled && childViewFieldExists && !string.IsNullOrEmpty(viewId))
			{
				if (viewId == "All Locations")
				{
					return true;
				}

				var conn = DbFunc.NewPooledConn;
				using (conn.Lock(false))
				{
					var cmd = conn.CreateCommand();
					cmd.CommandText = "Select source__v from view__v where id = ?";
					cmd.Bind(viewId);

					try
					{
						using (var reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								var viewSourceValue = reader.VGetString(0);
								if (!string.IsNullOrEmpty(viewSourceValue) && viewSourceValue == "account_location__v")
								{
									return true;
								}
							}
						}
					}
					catch
					{
						return false;
					}
				}
			}
			return false;
		}

		public MyAccountsView ActiveView
		{
			get => activeView;
			set
			{
				activeView = value;
				 // setting a new value requires a new data structure
				 Reset();
			}
		}

		/// <summary>
		/// Gets the id of the active territory.
		/// </summary>
		public string TerritoryId
		{
			get
			{
				if (data != null)
				{
					return data.TerrId;
				}

				return null;
			}
		}

		/**
		 * called to set and get the topRow (data reference), to be used when paging through the accounts
		 */
		public int TopRow
		{
			get => topRow;
			set
			{
				topRow = value;
				// The clamp to Count runs before the clamp to 1, so an empty result set leaves
				// topRow at 1 rather than 0. Both clamps read data, so TopRow must not be set
				// before Data has been built.
				if (topRow > data.ResultSet.Count)
				{
					topRow = data.ResultSet.Count;
				}

				if (topRow < 1)
				{
					topRow = 1;
				}
			}
		}
		/**
		 * the last row visible on the current page
		 */
		public int LastRow
		{
			get
			{
				// Example: with topRow 51 and 50 rows visible, last is 100, or the result count if
				// that is smaller.
				int last = topRow + numRowsVisible - 1;
				if (last > data.ResultSet.Count)
				{
					last = data.ResultSet.Count;
				}
				return last;
			}
		}
		/**
		 * the number of rows visible on a page (or to be accessed on a single page)
		 */
		public int NumRowsVisible => numRowsVisible;

		/**
		 * Public accessor and definition of the data. If data is empty then initialize it
		 */
		public AccountViewData Data
		{
			get
			{
				if (data == null)
				{
					IPreferencesProvider prefs = ServiceLocator.Current.GetInstance<IPreferencesProvider>();
					// This has to run before the loop below, because the loop matches against
					// Views. Views is only cleared and refilled later, when the async load
					// completes, so the loop may still see the previous list.
					initialize(); // initialize the Account View lists
					if (ActiveView != null)
					{
						data = new AccountViewData(ActiveView.ViewId, prefs.LastTerrId, "1",
							false, ActiveView.IsList, this, CheckChildAccountView(ActiveView.ViewId));
					}
					else
					{
						// With no active view, the last saved view is reused, and it counts as a
						// list only if its id exists as an account_list__v object.
						data = new AccountViewData(prefs.LastViewId, prefs.LastTerrId, "1", false,
							_metadataDbService.DoesObjectExist("account_list__v", prefs.LastViewId), this,
							CheckChildAccountView(prefs.LastViewId));
					}

					foreach (var viewFilter in Views)
					{
						// sometimes we have two views which have the null id(`filter all`, `filter with location`)
						if (viewFilter.ViewId == null)
						{
							// A null-id view matches only when the built definition also has a
							// null view id. The first such view in the list wins.
							if (data.AvDefn == null || data.AvDefn.ViewId != null) continue;
							// Assigning the field and not ActiveView avoids Reset, which would
							// discard the data just built.
							activeView = viewFilter;
							break;
						}

						if (data.AvDefn != null && viewFilter.ViewId.Equals(data.AvDefn.ViewId))
						{
							activeView = viewFilter;
							break;
						}
					}
				}
				return data;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to save our preferences.
		/// </summary>
		public bool SkipSavePreferences { get; internal set; }
	}
}
