/*
 * Closes the drop-down button's flyout whenever an item in the filter list is clicked.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.EM;

public sealed partial class EMTimelineDropDown
{
    private bool _ignoreSelection = true;
    
    public EMTimelineDropDown()
    {
        InitializeComponent();
    }

    private void FilterListView_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (RootDropDownButton.Flyout != null)
        {
            // Hiding is queued on the dispatcher, so it runs after the click handler has returned.
            DispatcherQueue.TryEnqueue(() =>
            {
                RootDropDownButton.Flyout.Hide();
            });   
        }
    }
}
