/*
 * Tile control whose only logic runs on Unloaded: it gets the HPDataAutoSync instance from the
 * service locator and calls Cleanup on it.
 */
namespace SeltaVo.View.HomePage
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using CommonServiceLocator;
    using SeltaVo.ViewModel.HomePage;

    public sealed partial class HPTileAutoSync : UserControl
    {

        public HPTileAutoSync()
        {
            this.InitializeComponent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            HPDataAutoSync hPDataAutoSync = ServiceLocator.Current.GetInstance<HPDataAutoSync>();
            // Cleanup is skipped when the locator returns null.
            if (hPDataAutoSync != null)
            {
                hPDataAutoSync.Cleanup();
            }
        }
    }
}
