/*
 * Shows one window-capture thumbnail inside a grid item and tells the screen-sharing window where
 * to draw it. GetDrawingArea measures the DrawingArea element against the enclosing GridView and
 * the screen-sharing window, giving a placement for the thumbnail. The Loaded and LayoutUpdated
 * handlers forward to commands on the item's capture view model. They act only when the data
 * context is an ApplicationWindowItemViewModel whose capture view model is a
 * DvmWindowCaptureViewModel.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.Views;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Views.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Models;
using Windows.Foundation;

namespace MelneDor.HostApp.Presentation.Views
{
    public sealed partial class DvmWindowCaptureView : UserControl, IDwmWindowCaptureView
    {
        GridView _containerListView;

        public DvmWindowCaptureView()
        {
            InitializeComponent();
        }

        public RectItem GetDrawingArea()
        { 
            // If the located view is not an AppScreenSharingWindow, the cast gives null and a
            // default Rect is returned instead of a placement.
            var view = ServiceLocator.Current.GetInstance<IAppScreenSharingView>() as AppScreenSharingWindow;

            if (view == null)
            {
                return new RectItemAdapter(new Windows.Foundation.Rect());
            }

            return new RectItemAdapter(DrawingArea.GetDwmThumbnailPlacement(ContainerListView, view));
        }

        public GridView ContainerListView
        {
            get
            {
                // The ancestor lookup result is cached; if no GridView is found it stays null and
                // the lookup repeats on the next access.
                if (_containerListView == null)
                {
                    _containerListView = PositionExtension.GetAncestorOfType<GridView>(this.DrawingArea);
                }
                
                return _containerListView;
            }
        }

        private void DvmWindowCaptureViewBase_Loaded(object sender, RoutedEventArgs e)
        {
            var applicationWindowItemViewModel = this.DataContext as ApplicationWindowItemViewModel;

            if (applicationWindowItemViewModel == null)
            {
                return;
            }

            var dvmWindowCaptureViewModel =
                applicationWindowItemViewModel.WindowCaptureViewModel as DvmWindowCaptureViewModel;

            if (dvmWindowCaptureViewModel == null)
            {
                return;
            }

            dvmWindowCaptureViewModel.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// LayoutUpdated can fire many times per layout pass, so the command may run repeatedly.
        /// </summary>
        private void DvmWindowCaptureViewBase_LayoutUpdated(object sender, object e)
        {
            try
            {
                var applicationWindowItemViewModel = this.DataContext as ApplicationWindowItemViewModel;

                if (applicationWindowItemViewModel == null)
                {
                    return;
                }

                var dvmWindowCaptureViewModel =
                    applicationWindowItemViewModel.WindowCaptureViewModel as DvmWindowCaptureViewModel;

                if (dvmWindowCaptureViewModel == null)
                {
                    return;
                }

                dvmWindowCaptureViewModel.LayoutUpdatedCommand.Execute(null);
            }
            // ok to not log, obj disposed
            catch
            {}
        }
    }
}
