/*
 * When activated with a view model, the modal view clears the overlay navigation service's
 * history, gives the service its inner frame and navigates it to the page type named by the view
 * model, passing the view model's object. Without a view model, only the base activation runs.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using SeltaVo.View.Metadata;
using SeltaVo.Metadata;
using Windows.UI;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using System.Reactive.Disposables;
using SeltaVo.Service;
using Tortenex.CrmDesktop.ValroNor;


namespace SeltaVo.View
{
    public sealed partial class ObjectPageModalView : ObjectPageModalViewBase
    {
        public ObjectPageModalView()
        {
            this.InitializeComponent();
        }
        protected override void Activated(CompositeDisposable disposable)
        {
            base.Activated(disposable);

            // Activation can occur before a view model is set, so everything after this check is
            // skipped in that case.
            if (ViewModel == null)
                return;
            var _navService = ServiceLocator.Current.GetInstance<OverlayNavigationService>();
            _navService.ClearHistory();

            _navService.Frame = this.SunshineRootFrame;
            // A null page type is passed to Navigate as an empty string rather than as null.
            var pageType = ViewModel?.PageType ?? string.Empty;
            _navService.Navigate(pageType, ViewModel.ObjectVM);
        }

    }
}
