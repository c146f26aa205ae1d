/*
 * Shows the current slide's notes as HTML in a WebView2 inside a popup, sized to the content grid
 * minus 14. On the first Loaded it creates the CoreWebView2 from an environment supplied by
 * IWebView2Helper and turns off dev tools, context menus, dialogs and zoom. It then hooks the
 * navigation and new-window events and subscribes to the notes view model's PropertyChanged. Each
 * Loaded loads the current notes, and every later SlideNotes change loads them again. Http and
 * https links never open inside the WebView; they go to the default browser instead. Dispose
 * removes the size and view model subscriptions.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prism.Mvvm;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;

namespace ClmPlayer.View.Controls; 

[SuppressMessage("ReSharper", "ArrangeModifiersOrder", Justification = "Generated class")]
public sealed partial class SlideNotesUserControl : IDisposable
{
    /// <summary>
    /// Kept so that Dispose can unsubscribe; it is set only during the one-time WebView setup.
    /// </summary>
    private VmSlideNotes? _vmSlideNotes;    
    public SlideNotesUserControl()
    {
        this.InitializeComponent();
    }

    private void ContentGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Heights under 14 are skipped so the subtraction never gives a negative height; for
        // example, 300 gives 286.
        if (e.NewSize.Height >= 14)
        {
            this.SlideNotesPopup.Height = e.NewSize.Height - 14;
            this.PopupGrid.Height = e.NewSize.Height - 14;
        }
    }

    public void Dispose()
    {
        this.ContentGrid.SizeChanged -= ContentGrid_OnSizeChanged;
        if (this._vmSlideNotes != null)
        {
            this._vmSlideNotes.PropertyChanged -= this.VmSlideNotes_PropertyChanged;
        }
    }

    /// <summary>
    /// Hides the notes by clearing IsShowingNaviNotes on the player view model.
    /// </summary>
    private void CloseNaviNotes_Click(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is VMClmPlayer controller)
        {
            controller.IsShowingNaviNotes = false;
        }
    }

    private async void Notes_Loaded(object sender, RoutedEventArgs e)
    {
        object dataContext = this.DataContext;
        if (dataContext is VMClmPlayer controller)
        {
            // The setup runs only once per WebView, so reloading does not attach the handlers or
            // the subscription a second time.
            if (this.Notes.CoreWebView2 == null)
            {
                WebView2 notes = this.Notes;
                Microsoft.Web.WebView2.Core.CoreWebView2Environment environment = await ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment();
                // CoreWebView2 is null until this await completes, which is why the settings are
                // applied only after it.
                await notes.EnsureCoreWebView2Async(environment);

                this.Notes.CoreWebView2.Settings.AreDevToolsEnabled = false;
                this.Notes.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                this.Notes.CoreWebView2.Settings.AreHostObjectsAllowed = false;
                this.Notes.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
                this.Notes.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                this.Notes.CoreWebView2.Settings.IsStatusBarEnabled = false;
                this.Notes.CoreWebView2.Settings.IsZoomControlEnabled = false;
                this.Notes.CoreWebView2.NewWindowRequested += this.CoreWebView2_NewWindowRequested;
                this.Notes.CoreWebView2.NavigationStarting += this.CoreWebView2_NavigationStarting;
            
                this._vmSlideNotes = controller.VmSlideNotes;
                this._vmSlideNotes.PropertyChanged += this.VmSlideNotes_PropertyChanged;
            }
            
            // This runs on every Loaded, so a reloaded control shows the current notes even when
            // no property change was raised.
            this.Notes.NavigateToString(controller.VmSlideNotes.SlideNotes);
        }
    }

    private void VmSlideNotes_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(VmSlideNotes.SlideNotes))
        {
            if (sender is VmSlideNotes vmSlideNotes)
            {
                // A change that arrives before the WebView is set up is skipped; the next Loaded
                // shows those notes.
                if (this.Notes.CoreWebView2 != null)
                {
                    this.Notes.NavigateToString(vmSlideNotes.SlideNotes);
                }
            }
        }
    }

    private void CoreWebView2_NewWindowRequested(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Prevent the WebView from opening a native window when a target=_blank or window.open call
        // attempts to launch a link. We instead pass the link to the default browser via Process.Start
        e.Handled = true;
        // A non-web URI is dropped: Handled already stops the new window, and nothing else opens.
        if (IsWebLink(e.Uri))
        {
            this.LaunchExternalLink(e.Uri);
        }
    }

    private static bool IsWebLink(string? uri)
    {
        return uri is not null &&
               (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Only http and https navigations are redirected; navigations with other schemes go ahead
    /// inside the WebView.
    /// </summary>
    private void CoreWebView2_NavigationStarting(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
    {
        // We check for http/https manually to prevent false positives
        if (IsWebLink(e.Uri))
        {
            // Cancelling first keeps the notes page in place while the link opens in the browser.
            e.Cancel = true;
            this.LaunchExternalLink(e.Uri);
        }
    }

    /// <summary>
    /// Hands the URI to the shell so that it opens in the user's default browser.
    /// </summary>
    private void LaunchExternalLink(string uri)
    {
        try
        {
            // UseShellExecute is required for .NET Core / .NET 5+ to open the default browser for URLs
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // A failure to start the browser is logged and not rethrown, and the in-WebView
            // navigation stays cancelled.
            ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
        }
    }
}
