/*
 * Hosts a WebView2 page whose view model supplies the source to load when the page is navigated
 * to. It keeps the bottom app bar open and sticky for as long as the page is loaded. The web
 * view's navigation events drive the view model's IsNavigating and IsErrorState flags.
 */
using System;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service;
using Microsoft.Web.WebView2.Core;
using SeltaVo.ViewModel.Align;
using CommonServiceLocator;

namespace SeltaVo.View.Align
{
    public sealed partial class AlignWebView : Page
    {
        private Service.INavigationService _navigationService;
        public VMAlignWebView ViewModel { get; private set; }
        public AlignWebView()
        {
            _navigationService = ServiceLocator.Current.GetInstance<Service.INavigationService>();
            this.InitializeComponent();
        }

        /// <summary>
        /// The app bar is opened before the view model exists. If creating the view model or
        /// assigning the source throws, only the message is logged.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            OpenBottomAppBar();
            try
            {
                DataContext = ViewModel = new VMAlignWebView();
                // The web view navigates to the feedback page's address.
                WebViewer.Source = ViewModel.HttpRequestMessage;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in AlignWebView", ex.Message);
            }
        }

        /// <summary>
        /// The Closing handler is attached on load and detached on unload, so a page that has left
        /// the tree no longer reopens the bar.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (BottomAppBar != null)
            {
                BottomAppBar.Closing += BottomAppBar_Closing;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (BottomAppBar != null)
            {
                BottomAppBar.Closing -= BottomAppBar_Closing;
            }
        }

        /// <summary>
        /// Reopens the bar each time it starts closing, which keeps it on screen.
        /// </summary>
        private void BottomAppBar_Closing(object sender, object e)
        {
            OpenBottomAppBar();
        }

        private void OpenBottomAppBar()
        {
            if (BottomAppBar != null)
            {
                BottomAppBar.IsOpen = true;
                BottomAppBar.IsSticky = true;
            }
        }

        private void WebViewer_NavigationStarting(WebView2 sender, CoreWebView2NavigationStartingEventArgs args)
        {
            ViewModel.IsNavigating = true;
        }

        /// <summary>
        /// A failed navigation sets the error flag, but a later successful one leaves it as it is.
        /// IsNavigating is reset in both cases.
        /// </summary>
        private void WebViewer_NavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
        {
            if (!args.IsSuccess)
            {
                ViewModel.IsErrorState = true;
            }
            ViewModel.IsNavigating = false;
        }
    }
}
