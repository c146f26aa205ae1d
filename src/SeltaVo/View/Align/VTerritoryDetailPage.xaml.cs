/*
 * Shows the detail page for one aligned territory. On navigation it builds the view model from a
 * parameter dictionary and sets it as the DataContext. The back button cancels navigation through
 * the view model, and right-tapping or holding it shows the navigation history instead. App bar
 * toggles switch the visual state between assignments and geographies. A popup drop-down lists
 * sibling territories: the view button toggles it only when siblings exist, choosing an item
 * closes it, and list size changes move it under the button.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.Foundation;
using Windows.UI.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using CommonServiceLocator;
using SeltaVo.View.Utility;
using SeltaVo.Service;
using SeltaVo.Model.Align;
using SeltaVo.Common;
using SeltaVo.ViewModel.Align;

namespace SeltaVo.View.Align
{
    public sealed partial class VTerritoryDetailPage : Page
    {
        /// <summary>
        /// Stays null until OnNavigatedTo receives a dictionary with all three keys, yet the back
        /// and view button handlers dereference it.
        /// </summary>
        private VMTerritoryDetail _vm;
        private INavigationService _navigationService;

        public VTerritoryDetailPage()
        {
            _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
            InitializeComponent();

            // Set after InitializeComponent, because the named popups exist only from that point
            // and need the window's XamlRoot to appear.
            this.WarningMessagePopup.XamlRoot = App.XamlRoot;
            this.view.XamlRoot = App.XamlRoot;
        }

        #region Events

        private void backButton_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        private void backButton_Holding(object sender, HoldingRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        private void backButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _vm.CancelNavigate(true);
        }
        private void BottomAppBar_Closed(object sender, object e)
        {
            // Reopening it on every close keeps the bottom app bar permanently open.
            BottomAppBar.IsOpen = true;
        }

        private void appBarAssignments_Checked(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "Assignments", true);
        }
        private void appBarGeographies_Checked(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "Geographies", true);
        }
        #endregion Events

        #region Nav

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            if (e != null && e.Parameter != null && e.Parameter is Dictionary<string, object>)
            {
                Dictionary<string, object> param = e.Parameter as Dictionary<string, object>;
                // All three keys are required, otherwise _vm and DataContext keep their previous
                // values. The "as" casts yield null on a type mismatch, and that null goes to the
                // view model unchanged.
                if (param.ContainsKey("CurrentProject") && param.ContainsKey("CurrentTerritory") && param.ContainsKey("SiblingTerritories"))
                {
                    var project = param["CurrentProject"] as MTerritoryProject;
                    var territory = param["CurrentTerritory"] as MAlignedTerritory;
                    var siblings = param["SiblingTerritories"] as ObservableCollection<MAlignedTerritory>;
                    DataContext = _vm = new VMTerritoryDetail(territory, project, siblings);
                }
            }
        }
        #endregion Nav

        #region Top Bar Events

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is its list item, and selecting it also raises
            // SelectionChanged, which closes the popup as well.
            if (((Button)sender).DataContext != null)
            {
                this.viewListView.SelectedItem = ((Button)sender).DataContext;
            }
            
            if (this.view != null)
            {
                this.view.IsOpen = false;
            }
        }

        private void viewListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.view != null)
            {
                this.view.IsOpen = false;
            }
        }
        private void viewListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.view != null && this.view.IsOpen)
            {
                Windows.Foundation.Rect r = ViewUtils.GetElementRect(this.viewBtn);
                // Align right-edge of view drop down and back button arrow drop down 
                double offset = (r.Width + 80) + this.backButton.ActualWidth - 5 - this.arrowDown.ActualWidth - this.viewListView.ActualWidth;
                this.view.HorizontalOffset = (offset > 0) ? offset : (this.backButton.ActualWidth - 5);
                this.view.VerticalOffset = r.Y + r.Height;
                // Limits the list to the window height below the button's top edge, less a 50 px
                // margin.
                this.viewListView.MaxHeight = App.Window.Bounds.Height - r.Y - 50;
            }
        }        
        private void viewBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no siblings, the drop-down keeps its current open state.
            if (this._vm.SiblingTerritories == null || this._vm.SiblingTerritories.Count == 0)
            {
                return;
            }

            if (this.view != null)
            {
                this.view.IsOpen = !this.view.IsOpen;
            }
        }
        #endregion Top Bar Events
    }
}
