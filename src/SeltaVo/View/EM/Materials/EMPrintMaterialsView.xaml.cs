/*
 * Dialog for choosing a materials template, previewing its attachment in a WebView2 and generating
 * a PDF for the selected template. Loading initializes the view model's templates and fits the
 * dialog to the XamlRoot, refitting whenever the root changes. Clicking a template selects it and,
 * when online and the template has an attachment, opens the document-view page with vault auth
 * cookies. The primary button rechecks connectivity and either generates the PDF or keeps the
 * dialog open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using SeltaVo.ViewModel.EM.Materials;

namespace SeltaVo.View.EM.Materials
{
    public sealed partial class EMPrintMaterialsView : ContentDialog
    {
        private VMEMPrintMaterials ViewModel => (VMEMPrintMaterials)DataContext;

        public EMPrintMaterialsView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.InitializeTemplates();
            UpdateDialogSize();
            XamlRoot.Changed += XamlRootChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            XamlRoot.Changed -= XamlRootChanged;
        }

        private void XamlRootChanged(XamlRoot sender, XamlRootChangedEventArgs e)
        {
            UpdateDialogSize();
        }

        private void UpdateDialogSize()
        {
            // Example: an 800 by 1200 root gives MaxHeight 768 and maxWidth 768 × 1.05 − 48 =
            // 758.4, so width is min(758.4, 1168) = 758.4.
            MaxHeight = XamlRoot.Size.Height - 32;
            var maxWidth = ((XamlRoot.Size.Height - 32) * 1.05) - 48;
            ContentGrid.Width = Math.Min(maxWidth, XamlRoot.Size.Width - 32);
        }

        private async void TemplateClicked(object sender, ItemClickEventArgs e)
        {
            // Clicks on items that are not MaterialTemplate are ignored.
            if (e.ClickedItem is not MaterialTemplate template)
                return;

            ViewModel.TemplateSelected(template);

            if (ViewModel.HasInternetConnection && template.HasAttachment)
            {
                await RenderDocViewer(template);
            }
        }

        private async void PrimaryButton_Clicked(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The deferral holds the dialog open while the connectivity check is awaited.
            var deferral = args.GetDeferral();
            await ViewModel.RefreshInternetConnection();
            if (ViewModel.HasInternetConnection)
            {
                ViewModel.GeneratePDFForSelectedTemplate();
            }
            else
            {
                // Cancelling keeps the dialog open when offline, so no PDF is generated.
                args.Cancel = true;
            }
            deferral.Complete();
        }

        private async Task RenderDocViewer(MaterialTemplate template)
        {
            var webView2Helper = ServiceLocator.Current.GetInstance<IWebView2Helper>();
            var userDataFolderAgnosticEnvironment =
                await webView2Helper.GetUserDataFolderAgnosticEnvironment();
            // CoreWebView2 must exist before cookies can be added or navigation started.
            await DocViewer.EnsureCoreWebView2Async(userDataFolderAgnosticEnvironment);
            
            var authProvider= ServiceLocator.Current.GetInstance<IAuthProvider>();
            var domain = authProvider.Vault.Host;
            // Major version is fixed at 0, and the template's AttachmentVersion is used as the
            // minor version.
            var fullUrl = $"https://{domain}/ui/#app/page/doc-view?docId={template.AttachmentId}&major=0&minor={template.AttachmentVersion}";
            // Cookies are set before Navigate so the first request carries the session.
            SeltaVo.Utils.WebView2CookieExtensions.AddVaultAuthCookies(DocViewer.CoreWebView2, authProvider.SessionId, domain);

            DocViewer.CoreWebView2.Navigate(fullUrl);
        }
    }
}
