using Microsoft.UI.Xaml.Controls;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.Controls.Scheduler;

public sealed partial class ListSchedulerCallFlyout : UserControl
{
    /// <summary>
    /// Loads only the layout; no data or handlers are attached here.
    /// </summary>
    public ListSchedulerCallFlyout()
    {
        InitializeComponent();
    }
}
