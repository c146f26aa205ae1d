/*
 * Code-behind for editing documented interests on a call. Clicking a grid item flips its
 * IsSelected flag. The add button builds a context dictionary and a flyout, then places a
 * RecordTypeSelector in the flyout, passing the call report, the button and the flyout.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using WinRT;

namespace SeltaVo.View.Controls.Call {
    public sealed partial class VCallDocumentedInterestEdit : UserControl {
        public VCallDocumentedInterestEdit() {
            InitializeComponent();
        }

        private void DocumentedInterestsGridView_ItemClick(object sender, ItemClickEventArgs e) {
            // Clicked items that are not VMCallDocumentedInterest are ignored.
            if (e.ClickedItem is VMCallDocumentedInterest vmCallDocumentedInterest)
                vmCallDocumentedInterest.IsSelected = !vmCallDocumentedInterest.IsSelected;
        }
        
        private void AddInterestButton_OnClick(object sender, RoutedEventArgs e) {
                // The context gives the selector the parent call report, a popover flag and the
                // object name documented_interest__v.
                Dictionary<String, Object> context = new Dictionary<string, Object>()
                {
                    { "ParentCallReport", this.DataContext },
                    { "ContainsPopover", true },
                    {"SObjName",  "documented_interest__v" }
                };
                var flyout = new Flyout() { 
                    AreOpenCloseAnimationsEnabled = false,
                    FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                    Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedLeft,
                };
                
                // The DataContext is cast with as, so anything other than a VMCallReport reaches
                // the selector as null.
                flyout.Content = new RecordTypeSelector(DataContext as VMCallReport, AddInterestButton, flyout, context);
        }
    }
}
