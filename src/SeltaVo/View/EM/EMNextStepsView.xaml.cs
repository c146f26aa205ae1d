/*
 * Shows help HTML from the data context inside a WebView2 and hands clicked links to the system's
 * launcher. On load, the control creates the core with an environment from the service locator. It
 * then forces a light color scheme, hooks the navigation and new-window events, and loads the help
 * text wrapped in a styled HTML shell. On unload, it detaches those two handlers. The close button
 * asks the view model to toggle the panel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommonServiceLocator;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using System;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM;
using WinRT;
using WinUIEx;

using Windows.System;
using Tortenex.CrmDesktop.Views.Features;
using Microsoft.UI;
using System.Drawing;
using SeltaVo.Utils.JavaScriptHandler;

namespace SeltaVo.View.EM;

public sealed partial class EMNextStepsView : UserControl
{
    public EMNextStepsView()
    {
        this.InitializeComponent();
    }

    private string BuildHTML(string helpText)
    {
        // The page background comes from the app's CardBackgroundFillColorDefault theme resource,
        // so the page matches the surrounding card.
        string colorString = ((Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["CardBackgroundFillColorDefault"]).ToRgbaCssString();

        // CSS braces are doubled because the string is interpolated; helpText is inserted
        // unchanged, so it must already be HTML markup.
        return $@"    <html>
        <head>
            <style>
                body {{
                    background: {colorString};
                    padding: 16px;
                    margin: 0;
                    font-family: ""Segoe UI Variable Text"", ""Segoe UI"", sans-serif;
                    font-size: 14;
                    font-style: normal;
                    font-weight: 400;
                    line-height: 20px
                }}
            </style>
        </head>
        <body>
            {helpText}
        </body>
    </html>";
    }

    private async void NextStepsWebView_Loaded(object sender, RoutedEventArgs e)
    {
        var webView = NextStepsWebView;
        var userDataEnv = await CommonServiceLocator.ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment();
        // The core must exist before CoreWebView2 is used below, so the remaining lines run only
        // after creation completes.
        await webView.EnsureCoreWebView2Async(userDataEnv);
        webView = null;          //Remove local reference, we CANNOT clean up after ourselves in the Unloaded event!

        NextStepsWebView.CoreWebView2.Profile.PreferredColorScheme = CoreWebView2PreferredColorScheme.Light;
        NextStepsWebView.CoreWebView2.NavigationStarting += NextStepsWebView_NavigationStarting;
        NextStepsWebView.CoreWebView2.NewWindowRequested += WebView2Extensions.HandleNewWindowInBrowser;

        // If the DataContext is not a VMEMNextSteps or has no help text, nothing is loaded and the
        // view stays blank.
        string helpText = (this.DataContext as VMEMNextSteps)?.HelpTextHtml;
        if (helpText != null)
        {
            NextStepsWebView.NavigateToString(BuildHTML(helpText));
        }
    }

    private void NextStepsWebView_Unloaded(object sender, RoutedEventArgs e)
    {
        // CoreWebView2 stays null until the Loaded handler's creation finishes, and then there is
        // nothing to detach.
        if (NextStepsWebView.CoreWebView2 != null)
        {
            NextStepsWebView.CoreWebView2.NavigationStarting -= NextStepsWebView_NavigationStarting;
            NextStepsWebView.CoreWebView2.NewWindowRequested -= WebView2Extensions.HandleNewWindowInBrowser;
        }
    }

    private async void NextStepsWebView_NavigationStarting(CoreWebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // The blank start page and data:text/html content may load in place, while every other
        // navigation is canceled.
        if (args.Uri == "about:blank" ||
            args.Uri.StartsWith("data:text/html", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        args.Cancel = true;   // stop WebView2 navigation

        // Relative or malformed addresses fail TryCreate, so they are dropped without launching
        // anything.
        if (Uri.TryCreate(args.Uri, UriKind.Absolute, out Uri uri))
        {
            await Launcher.LaunchUriAsync(uri);
        }
    }

    /// <summary>
    /// The view keeps no visibility state of its own; hiding is left to the view model's toggle.
    /// </summary>
    private void CloseButton_Clicked(object sender, RoutedEventArgs e)
    {
        (this.DataContext as VMEMNextSteps).ToggleNextSteps();
    }
}
