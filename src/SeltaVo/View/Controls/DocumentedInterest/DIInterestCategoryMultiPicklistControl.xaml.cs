using System.Linq;

using Tortenex.CrmDesktop.Common.Models.Visuals;
using SeltaVo.ViewModel.DocumentedInterest;


using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;


namespace SeltaVo.View.Controls.DocumentedInterest;

public sealed partial class DIInterestCategoryMultiPicklistControl : UserControl
{
    /// <summary>
    ///  Gets the VMDIInterestCategory view model if the DataContext is that type, or null if not.
    /// </summary>
    private VMDIInterestCategory? vm => DataContext as VMDIInterestCategory;

    public DIInterestCategoryMultiPicklistControl()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Initialize the ListView with the right selection when it is loaded. This is to repair selection in the event the flyout has opened
    /// and closed multiple times without proper selection synchronization.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListView_Loaded(object sender, RoutedEventArgs e)
    {
        // Without a VMDIInterestCategory DataContext the list keeps whatever selection it already
        // had.
        if (vm != null)
        {
            // Clearing first makes the list mirror the view model exactly, so items dropped from
            // the view model since the last open do not stay selected.
            ListView.SelectedItems.Clear();

            // We must add the selected item to the ListView's SelectedItems from the ViewModel's SelectedInterestCategories
            // because selection is not permitted in click handlers or you will get this exception:
            // COMException: Automatic selection cleanup failed. Please remove the Items from the Selection in
            // CollectionChanged event.

            foreach (var interestCategory in vm!.SelectedInterestCategories)
            {
                // An empty SelectedInterestCategories leaves the list with nothing selected.
                ListView.SelectedItems.Add(interestCategory);
            }
        }
    }

    /// <summary>
    /// Apply the selection to the ViewModel's SelectedInterestCategories when the button is clicked,
    /// and close the flyout.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
    {
        // With no view model, nothing is applied and the flyout stays open.
        if (vm != null)
        {
            // We need to toggle the selected state of the DI Interest Categories to match the active selection
            // in the ListView.
            vm.SelectedInterestCategories = ListView.SelectedItems.Cast<TortenexPicklistEntry>().ToList();

            
            // Close the flyout.
            // Uses the parent sequence of FlyoutPresenter -> Popup
            if ((Parent as FlyoutPresenter)?.Parent is Popup popup)
            {
                // Closing only happens when the control sits directly in a FlyoutPresenter hosted
                // by a Popup; any other parent chain leaves the flyout open after applying.
                popup.IsOpen = false;
            }


        }

    }
}
