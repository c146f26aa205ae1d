/*
 * Displays an activity log in a list that can be sorted by clicking column headers. When the
 * control loads, it waits for the view model to initialize and then binds the list to its
 * activities. Each header click picks a sort column and direction, updates the arrow on every
 * header, and replaces the list's source with the view model's sorted result.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.SettingsPane;

namespace SeltaVo.View.SettingsPane
{
    public sealed partial class ActivityLogPage : UserControl
    {
        public ActivityLogPage()
        {
            // VM is already created by its property initializer, so the context is non-null here.
            this.DataContext = VM;
            InitializeComponent();

            // Built after InitializeComponent, which creates the named header elements.
            _headers = new List<TortenexSunriseHeader>
            {
                Time, Process, Description
            };
        }

        public VMActivityLogPage VM { get; private set; } = new VMActivityLogPage();

        #region UserEvents
        public RoutedEventHandler SortColumn
        {
            get
            {
                return SortColumnMethod;
            }
        }

        private void SortColumnMethod(object sender, RoutedEventArgs e)
        {
            Button col = sender as Button;
            // Only buttons inside a header trigger a sort.
            TortenexSunriseHeader header = col.Parent as TortenexSunriseHeader;
            if (header == null)
                return;

            // Clicking Time, then Time again, then Process gives ascending, then descending, then
            // ascending.
            if (_sortCol == null || _sortCol != header) _isAscend = true;
            else _isAscend = !_isAscend;
            foreach (TortenexSunriseHeader vsh in _headers)
            {
                if (vsh == header)
                {
                    vsh.ShowSortUp = _isAscend;
                    vsh.ShowSortDown = !_isAscend;
                    continue;
                }

                vsh.ShowSortUp = false;
                vsh.ShowSortDown = false;
            }

            //sort
            activityLogListView.ItemsSource = VM.sort(_isAscend, header.HeaderName);
            // Recorded after sorting so that the next click on the same header toggles the
            // direction.
            _sortCol = header;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Activities is read only after initialization finishes.
            await VM.InitializeAsync();
            activityLogListView.ItemsSource = VM.Activities;
        }
        #endregion
        #region Private
        private TortenexSunriseHeader _sortCol;
        private bool _isAscend = true;
        private List<TortenexSunriseHeader> _headers;
        #endregion
    }
}
