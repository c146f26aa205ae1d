using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.MySchedule;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.Controls.Scheduler;
public sealed partial class DeleteCallReportDialog : ContentDialog
{
    /// <summary>
    /// Stays at its default unless a button handler sets it; dismissing without a button may leave
    /// it unset.
    /// </summary>
    public DialogResult Result { get; set; }

    public DeleteCallReportDialog()
    {
        InitializeComponent();
        // Set before showing, because a ContentDialog needs a XamlRoot to display.
        XamlRoot = App.XamlRoot;
    }

    private void DeleteCallReportDialog_OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        Result = DialogResult.Yes;
    }

    private void DeleteCallReportDialog_OnSecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The XAML wires this to CloseButtonClick, so closing records Cancel.
        Result = DialogResult.Cancel;
    }
}
