/*
 * Code-behind for a record lookup control that scrolls the view model's selected record into view
 * when the lookup control loads, and sizes the lookup control to the button's measured width when
 * the flyout opens. The load handler casts DataContext directly, so DataContext must be an
 * EMRecordItemLookupViewModel.
 */
using System.Reactive;
using System.Runtime.InteropServices.WindowsRuntime;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

using Tortenex.CrmDesktop.Common.Interfaces;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.Controls.EM;

public sealed partial class EMRecordItemLookUpView : UserControl
{
    public EMRecordItemLookUpView()
    {
        InitializeComponent();
    }

    private void FieldButton_Click(object sender, RoutedEventArgs e)
    {
    }

    private void LookUpControl_Loaded(object sender, RoutedEventArgs e)
    {
        // If any record is selected, scroll it into view if it is not visible.
        if (((EMRecordItemLookupViewModel)DataContext).SelectedRecordItem != null
            && LookupControl.SelectableItemListView.SelectedItem != null)
        {
            // Scrolling happens only when both the view model and the list hold a selection.
            LookupControl.SelectableItemListView.ScrollIntoView(((EMRecordItemLookupViewModel)DataContext)
                .SelectedRecordItem, ScrollIntoViewAlignment.Default);
        }
    }

    private void LookupFlyout_Opened(object sender, object e)
    {
        // DesiredSize comes from the last measure pass.
        LookupControl.Width = FieldButton.DesiredSize.Width;
    }
}
