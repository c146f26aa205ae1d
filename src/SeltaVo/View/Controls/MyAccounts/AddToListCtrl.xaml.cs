/*
 * Shows a popup that covers the whole app window. On each opening it clears the view model's list
 * selection and sizes the popup and its grid to the current window bounds.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.MyAccounts;

public sealed partial class AddToListCtrl
{
    public AddToListCtrl()
    {
        InitializeComponent();
        popup.XamlRoot = App.XamlRoot;
    }

    private void popup_Opened(object sender, object e)
    {
        if(base.DataContext is VMAccounts vm)
            vm.SelectedAcctListInAddToListCtrl = null;
        // FindName realizes the element named mainGrid if its loading was deferred, so it exists
        // before the popup content is shown.
        FindName("mainGrid");
        double gridWidth;
        popup.Width = popupGrid.Width = gridWidth = App.Window.Bounds.Width;
        double gridHeight;
        popup.Height = popupGrid.Height = gridHeight = App.Window.Bounds.Height;
    }

    private void popup_Closed(object sender, object e)
    {
    }
}
