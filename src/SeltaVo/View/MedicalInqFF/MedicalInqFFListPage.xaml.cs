/*
 * Code-behind for the medical inquiry fulfillment list page. It creates a fresh list view model on
 * forward navigation and keeps the existing one on back navigation. It holds the bottom app bar
 * open, and turns header clicks into sort requests that toggle direction. It records whether the
 * account and product texts overflow and opens an item when its name is tapped. When the list
 * loads, it sizes the columns from the main grid's width.
 */
using CommonServiceLocator;
using System;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MedicalInqFF;
using SeltaVo.Service;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using VMMIF_List = SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFFList;

namespace SeltaVo.View.MedicalInqFF
{
    public sealed partial class MedicalInqFFListPage : Page
    {
        /// <summary>
        /// Empty at start, so the first header click counts as a new column and sorts ascending.
        /// </summary>
        private string _columnSelected = "";
        private INavigationService _navigationService;
        private bool _isAscend = false;
        private VMMIF_List _vm;

        public MedicalInqFFListPage()
        {
            this.InitializeComponent();
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // On back navigation the earlier view model stays as DataContext, together with its
            // sort state.
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            _vm = new VMMIF_List();
            this.DataContext = _vm;
            this.BottomAppBar.IsOpen = true;
            this.BottomAppBar.IsSticky = true;
            AddSunrisebar();
        }

        private void AddSunrisebar()
        {
            var type = GetSunrisebarType();
            var sunrisebar = SunrisebarUtils.GetSunrisebar(type);
            // GetSunrisebarType returns None here; the null-conditional call skips adding when no
            // bar comes back.
            sunrisebar?.AddSunrisebar(this.DataContext as VMMIF_List, mainGrid, 1);
        }

        private CachedSunrisebarType GetSunrisebarType()
        {
            return CachedSunrisebarType.None;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.BottomAppBar != null)
            {
                // The handler is attached on load and removed on unload, so repeated loads do not
                // stack handlers.
                this.BottomAppBar.Closing += BottomAppBar_Closing;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.Closing -= BottomAppBar_Closing;
            }
        }

        private void BottomAppBar_Closing(object sender, object e)
        {
            if (this.BottomAppBar != null)
            {
                // Reopening the bar whenever it starts to close keeps it visible at all times.
                this.BottomAppBar.IsOpen = true;
            }
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var ctl = sender as TortenexSunriseHeader;
            if (ctl != null)
            {
                // The comparison happens before _columnSelected is overwritten. Example: clicking
                // one column twice sorts ascending, then descending; clicking a different column
                // resets to ascending.
                var sameColumn = ctl.Tag.Equals(_columnSelected);
                _columnSelected = ctl.Tag as string;
                if (sameColumn)
                {
                    _isAscend = !_isAscend;
                }
                else
                {
                    _isAscend = true;
                }
                _vm.Sort(_columnSelected, _isAscend);
            }
        }

        private void topContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The top-left grid is kept at the same height as the top content grid.
            topleftContentGrid.Height = topContentGrid.ActualHeight;
        }

        private void RichTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            var control = sender as Microsoft.UI.Xaml.Controls.RichTextBlock;
            if (control != null)
            {
                var dataContext = control.DataContext as Model.MMedicalInquiryFulfillment;
                if (dataContext != null)
                {
                    var tag = control.Tag as string;
                    if (string.IsNullOrEmpty(tag))
                    {
                        return;
                    }
                    // Only the account__v and product__v tags are recorded; other tags are
                    // ignored.
                    switch (tag)
                    {
                        case "account__v":
                            // The overflow flag is read once, when the block loads.
                            dataContext.AccountNameHasOverflow = control.HasOverflowContent;
                            break;
                        case "product__v":
                            dataContext.ProductNameHasOverflow = control.HasOverflowContent;
                            break;
                    }
                }
            }
        }

        private void NameLink_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var control = sender as Button;
            if (control != null && control.DataContext != null && _vm != null)
            {
                _vm.OnMIFItemClicked(control.DataContext as Model.MMedicalInquiryFulfillment);
            }
        }

        /// <summary>
        /// Fixed widths: 360 for the name column, and 220 as the floor for the others.
        /// </summary>
        private double GetColumnWidth(bool firstField)
        {
            if (firstField)
            {
                return 360;
            }
            return 220;
        }

        private void MedicalInqFFListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Both widths are computed from mainGrid's width at the moment the list loads.
            SetFirstColumnWidth();
            SetRestColumnWidth();
        }

        private void SetFirstColumnWidth()
        {
            if (_vm.OneColumn)
            {
                // In one-column mode the single column takes the grid width less 48.
                _vm.FirstColumnWidth = mainGrid.ActualWidth - 48;
                return;
            }

            if (_vm.ShowName)
            {
                _vm.FirstColumnWidth = GetColumnWidth(true);
                return;
            }

            // A width of 0 is used when the name is not shown.
            _vm.FirstColumnWidth = 0;
        }

        private void SetRestColumnWidth()
        {
            if (_vm.OneColumn)
            {
                return;
            }
            // Returning early here avoids dividing by zero below.
            if(_vm.RestColumnsCount == 0)
            {
                return;
            }
            // Example: with a grid width of 1208 and the name shown, 1208 − 48 − 360 = 800 is
            // left. Four columns get 200 each, which does not exceed 220, so nothing is set; two
            // columns get 400 each, which is set.
            var availableWidth = (mainGrid.ActualWidth - 48) - (_vm.ShowName ? GetColumnWidth(true) : 0);
            var width = availableWidth / _vm.RestColumnsCount;
            // Widths are only ever raised above 220 here; otherwise RestColumnWidth keeps its
            // earlier value.
            if (width > GetColumnWidth(false))
            {
                _vm.RestColumnWidth = width;
            }
        }
    }
}
