/*
 * Shows a speaker's profile details in a content dialog with tabs. On load it builds the details
 * section, sizes the dialog to the window and keeps that size in step with window changes until
 * unload, when it also closes the web view. Choosing the CV tab loads the CV through the view
 * model if needed, then shows it in one of three ways picked by the view model's mode: a local
 * file in the web view, a remote viewer page opened with session cookies, or read-only text in a
 * rich edit box.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using MelneDor.Common.Applications.Interfaces;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.EM;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM;

public sealed partial class EMSpeakerModalDetailDialog : ContentDialog
{
    /// <summary>
    /// Subtracted from the window height, so an 800 px tall window caps the dialog at 768 px.
    /// </summary>
    private const double DialogHeightMargin = 32d;
    private const string PdfViewerFragment = "#toolbar=0&view=FitH";
    private const string RtfExtension = ".rtf";
    private const string VaultViewerPath = "/ui/#app/page/doc-view";
    private const string VaultDocIdParam = "docId";
    private const string VaultMajorMinorParams = "&major=0&minor=";

    public VMEMSpeakerModalDetail ViewModel { get; }

    public EMSpeakerModalDetailDialog(EMSpeakerManager.SpeakerItem item, MEMEvent @event)
    {
        ViewModel = new VMEMSpeakerModalDetail(item, @event);
        this.InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ProfileView.BuildDetailsSection(DetailsContainer);
        // The dialog asks for full size only when the view model shows tabs.
        FullSizeDesired = ViewModel.ShowTabs;
        UpdateDialogSize();
        // Every window resize recomputes the height; the handler is removed again on unload.
        XamlRoot.Changed += XamlRoot_Changed;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        XamlRoot.Changed -= XamlRoot_Changed;
        CVWebView.Close();
    }

    private void XamlRoot_Changed(XamlRoot sender, XamlRootChangedEventArgs args)
    {
        UpdateDialogSize();
    }

    private void UpdateDialogSize()
    {
        MaxHeight = XamlRoot.Size.Height - DialogHeightMargin;
    }

    private void TabSelector_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        // The tab's position is cast straight to the tab enum, so the order of the bar's items
        // must match the order of the enum values.
        var selectedIndex = sender.Items.IndexOf(sender.SelectedItem);
        // IndexOf returns -1 when nothing is selected, which leaves the current tab unchanged.
        if (selectedIndex < 0)
        {
            return;
        }

        var selectedTab = (VMEMSpeakerModalDetail.ProfileTabType)selectedIndex;
        ViewModel.SelectedTab = selectedTab;

        var isCV = selectedTab == VMEMSpeakerModalDetail.ProfileTabType.CV;
        // Outer scrolling is off while the CV tab is shown and back on for the other tabs.
        ProfileView.IsScrollEnabled = !isCV;

        // The CV loads only on first view or after an error, so returning to the tab after a
        // successful load reuses what is already shown.
        if (isCV && ViewModel.CVMode is VMEMSpeakerModalDetail.CVDisplayMode.NotLoaded or VMEMSpeakerModalDetail.CVDisplayMode.Error)
        {
            SetupCVContent();
        }
    }

    /// <summary>
    /// Started from the selection handler without awaiting; the display is chosen only after the
    /// load has set the mode.
    /// </summary>
    private async void SetupCVContent()
    {
        await ViewModel.LoadCVAsync();

        // Any other mode leaves the CV area untouched.
        switch (ViewModel.CVMode)
        {
            case VMEMSpeakerModalDetail.CVDisplayMode.LocalWebView:
                await CVWebView.EnsureCoreWebView2Async(await ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment());
                CVWebView.Source = new Uri($"{ViewModel.CVLocalFilePath}{PdfViewerFragment}");
                break;
            case VMEMSpeakerModalDetail.CVDisplayMode.VaultRenderer:
                await RenderCVVaultViewerAsync();
                break;
            case VMEMSpeakerModalDetail.CVDisplayMode.RichEditBox:
                await LoadCVRichEditContentAsync();
                break;
        }
    }

    private async Task LoadCVRichEditContentAsync()
    {
        var content = await System.IO.File.ReadAllTextAsync(ViewModel.CVLocalFilePath);
        // Only the exact extension ".rtf" loads as formatted RTF; the match is case-sensitive, and
        // anything else is shown as plain text.
        var options = ViewModel.CVAttachment!.ContentExtension == RtfExtension
            ? TextSetOptions.FormatRtf
            : TextSetOptions.None;
        CVRichEditBox.Document.SetText(options, content);
        CVRichEditBox.IsReadOnly = true;
    }

    private async Task RenderCVVaultViewerAsync()
    {
        await CVWebView.EnsureCoreWebView2Async(await ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment());
        var authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
        var host = authProvider.Vault.Host;
        var documentId = ViewModel.CVAttachment.id;
        var minorVersion = ViewModel.CVAttachment.attachment_version__sys;
        var cvUri = $"https://{host}{VaultViewerPath}?{VaultDocIdParam}={documentId}{VaultMajorMinorParams}{minorVersion}";
        // Cookies are set before navigation so the first request already carries the session.
        CVWebView.CoreWebView2.AddVaultAuthCookies(authProvider.SessionId, host);
        CVWebView.CoreWebView2.Navigate(cvUri);
    }

}
