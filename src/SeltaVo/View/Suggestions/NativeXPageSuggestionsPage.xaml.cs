/*
 * Hosts the suggestions page in a WebView2 and shows it either as a modal page or as a normal
 * page, depending on whether the navigation parameter marks a launch from the home page widget.
 * OnNavigatedTo fixes the mode, creates a fresh view model, initializes WebView2 with a shared
 * environment and then opens the page. The Initialized handler attaches the new-window handler,
 * and OnNavigatedFrom detaches it. Web messages that pass validation go to a RequestProcessor.
 * Navigation results and open failures update the view model's error message.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Web.WebView2.Core;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Suggestions;

public sealed partial class NativeXPageSuggestionsPage : Page, IModalPage
{
    public NativeXPageSuggestionsPage()
    {
        InitializeComponent();
    }
    
    private VMNativeXPageSuggestionsPage _vm;
    /// <summary>
    /// Null until the mode is first worked out; after that it caches whether the page came from the
    /// home page widget.
    /// </summary>
    private bool? _isFromHomePage;

    public bool IsModalMode(object parameter = null)
    {
        // Because of ??=, the parameter is read only while the cache is null, so later calls
        // ignore their argument.
        _isFromHomePage ??= SuggestionUtils.IsFromHomePageWidget(parameter);
        return _isFromHomePage.Value;
    }

    public string GetTitle(object parameter)
    {
        return !IsModalMode(parameter) ? string.Empty : CommonMessageManager.SuggestionsMessage;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        // Assigned directly rather than through IsModalMode, so each navigation recomputes the
        // mode instead of reusing the last one.
        _isFromHomePage = SuggestionUtils.IsFromHomePageWidget(e.Parameter);
        BackButton.Visibility = IsModalMode(e.Parameter) ? Visibility.Visible : Visibility.Collapsed;
        DataContext = _vm = new VMNativeXPageSuggestionsPage();
        var reportsWebView = ReportsWebView;
        var userDataFolderAgnosticEnvironment = await CommonServiceLocator.ServiceLocator.Current
            .GetInstance<IWebView2Helper>()
            .GetUserDataFolderAgnosticEnvironment();
        // The core is awaited first, so the page opens only after WebView2 has an environment.
        await reportsWebView.EnsureCoreWebView2Async(userDataFolderAgnosticEnvironment);
        if (!HTMLReportsUtils.OpenNativeXPage(ReportsWebView, HTMLReportsUtils.NativeXPageFolder.suggestions))
        {
            _vm.ErrorMessage = XPagesMessageManager.PageMisconfiguredMessage;
        }
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        // Only a page opened from the widget adds this parameter, with an empty value, on the way
        // out.
        if (_isFromHomePage != null && _isFromHomePage.Value)
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>()
                .AddParameter("LaunchedFromHomePageWidget", string.Empty);
        }

        base.OnNavigatingFrom(e);
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        // CoreWebView2 stays null if initialization never finished, so there may be nothing to
        // detach.
        if (ReportsWebView.CoreWebView2 != null)
        {
            ReportsWebView.CoreWebView2.NewWindowRequested -= WebView2Extensions.HandleNewWindowInBrowser;
        }

        base.OnNavigatedFrom(e);
    }

    private async void ReportsWebView_OnCoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args)
    {
        await JavaScriptHelpers.EnableWebview2(ReportsWebView);
        if (ReportsWebView.CoreWebView2 != null)
        {
            ReportsWebView.CoreWebView2.NewWindowRequested += WebView2Extensions.HandleNewWindowInBrowser;
        }
    }

    private async void ReportsWebView_OnWebMessageReceived(WebView2 sender, CoreWebView2WebMessageReceivedEventArgs args)
    {
        string request = args.TryGetWebMessageAsString();
        // Strings that fail validation are dropped without any reply.
        if (!RequestProcessor.IsValidRequest(request))
        {
            return;
        }

        // A new processor is built for each message, with the logged-in user as its current
        // object.
        var processor = new RequestProcessor(EntryPoints.Suggestions,
            CommonServiceLocator.ServiceLocator.Current.GetInstance<ICcmTranslator>(), null)
        {
            CurrentObject = MUser.LoginUser
        };

        await processor.RunApiRequest(request, ReportsWebView);
    }

    private void ReportsWebView_NavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        // A successful navigation clears any earlier error, and a failed one shows the
        // misconfigured-page message.
        _vm.ErrorMessage = args.IsSuccess ? string.Empty : XPagesMessageManager.PageMisconfiguredMessage;
    }
}
