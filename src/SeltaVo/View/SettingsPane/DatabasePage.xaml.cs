/*
 * Settings page that lists database objects from its view model, sorts them by column, and starts
 * incremental or full syncs. The constructor binds the list to VM.ObjInfo and registers the two
 * sortable headers. Both sync handlers go through CheckInternetConnectionWithErrorMessage before
 * calling VMSyncWindow.Instance.InvokeSync. A full sync is also refused while a sync is running or
 * auto sync is being entered, and it asks for confirmation first. Sort state (_sortCol, _isAscend)
 * persists between header clicks, so clicking the same header again flips the direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.SettingsPane;
using SeltaVo.View.Controls;
using SeltaVo.Sync;
using System.Threading.Tasks;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.View.SettingsPane
{
    public sealed partial class DatabasePage : UserControl
    {
        public VMDatabasePage VM { get; private set; } = new VMDatabasePage();
        // Objects for ListBox Sort
        private List<TortenexSunriseHeader> _headers;
        /// <summary>
        /// Header last sorted on; null until the first sort. It is compared by reference to decide
        /// whether to toggle the direction or reset it.
        /// </summary>
        private TortenexSunriseHeader _sortCol;
        /// <summary>
        /// Current sort direction; it only has meaning once _sortCol is set.
        /// </summary>
        private bool _isAscend;

        public DatabasePage()
        {
            // This is set before InitializeComponent, so the page's bindings resolve against VM
            // from the start.
            DataContext = VM;
            this.InitializeComponent();
            objectListView.ItemsSource = VM.ObjInfo;
            // Only these headers have their arrows cleared in SortColumnMethod; a header missing
            // from this list would keep stale arrows.
            _headers = new List<TortenexSunriseHeader>() { RecordCount, ObjectName };
        }

        async Task IncrementalSync_Clicked()
        {
            if (await CheckInternetConnectionWithErrorMessage())
            {
                // This runs only when the connection check passed; otherwise the check has already
                // shown its error.
                VMSyncWindow.Instance.InvokeSync(true, SyncCommand.Incremental, true, false);
            }
        }

        async Task FullSync_Clicked()
        {
            // A second sync is not started while one is running or auto sync is starting; the user
            // is told and the method returns.
            if (CommFunc.IsSyncing || CommFunc.EnteringAutoSync)
            {
                string syncInProgressMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SYNC_IN_PROGRESS, MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.DEFAULT_SYNC_IN_PROGRESS);
                await new TortenexMessageOK(syncInProgressMessage).Show(this);
                return;
            }

            string refreshPromptMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_DB_REFRESH_PROMPT, MessageCatalogConstants.MSG_CAT_TABLET, "This will refresh all data from the database. Are you sure?");
            await new TortenexWarningYesNo(refreshPromptMessage,
                async (s, a) => {
                    // Connectivity is checked only after the user confirms; the No action is null,
                    // so declining does nothing.
                    if (await CheckInternetConnectionWithErrorMessage())
                    {
                        VMSyncWindow.Instance.InvokeSync(true, SyncCommand.FullRefresh, true, false);
                    }
                }, null).Show(this);
        }

        async Task<bool> CheckInternetConnectionWithErrorMessage()
        {
            // When online this returns true without any UI; otherwise it shows a two-part message
            // and returns false, and the callers just skip the sync.
            if (CommFunc.IsInternet()) return true;

            string failedMessage = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REFRESH_FAILED,MessageCatalogConstants.MSG_CAT_SYNC, "Refresh Failed");
            string noConnectionMessage = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_CONNECTION3, MessageCatalogConstants.MSG_CAT_TABLET,"You are not connected to the internet or the server couldn't be reached. Please try again when you are connected.");
            await new TortenexMessageOK(failedMessage, noConnectionMessage).Show();
            return false;
        }

        /// <summary>
        /// Provides the sort routine for the objects being listed on this UserControl.
        /// We need to actually define action other than simple event delegate, because we need to set 'ShowSortUp/Down' property
        /// </summary>
        public RoutedEventHandler SortColumn
        {
            // Exposes the method as a delegate so the header buttons' click can be bound to it
            // from XAML.
            get { return SortColumnMethod; }
        }

        public void SortColumnMethod(object sender, RoutedEventArgs e)
        {
            var col = (sender as Button).Parent as TortenexSunriseHeader;
            // Clicks whose button parent is not a header are ignored.
            if (col == null) return;

            // Example: the first click on RecordCount sorts ascending, a second click sorts
            // descending, and then a click on ObjectName resets to ascending.
            if (_sortCol == null || _sortCol != col)
            {
                _isAscend = true;
            }
            else
            {
                _isAscend = !_isAscend;
            }

            foreach (var header in _headers)
            {
                if (header == col)
                {
                    header.ShowSortUp = _isAscend;
                    header.ShowSortDown = !_isAscend;
                }
                else
                {
                    header.ShowSortUp = false;
                    header.ShowSortDown = false;
                }
            }

            // The list is replaced with VM.Sort's result on each click. _sortCol is updated
            // afterwards, so the comparison above sees the previous column.
            objectListView.ItemsSource = VM.Sort(_isAscend, col.HeaderName);
            _sortCol = col;
        }
    }
}
