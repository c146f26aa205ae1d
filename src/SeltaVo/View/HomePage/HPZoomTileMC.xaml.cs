/*
 * Hosts a multi-channel zoom tile. The view model passed in, or a new one, becomes the
 * DataContext, and unloading the control calls its Cleanup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPZoomTileMultiChannel : UserControl
    {
        private HPDataMultiChannel _vm;

        /// <summary>
        /// Parameterless form that builds its own view model and hands it to the other constructor.
        /// </summary>
        public HPZoomTileMultiChannel() : this(new HPDataMultiChannel())
        {
        }

        public HPZoomTileMultiChannel(HPDataMultiChannel mc)
        {
            this.InitializeComponent();

            _vm = mc;
            this.DataContext = _vm;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.Cleanup();
            }
        }
    }
}
