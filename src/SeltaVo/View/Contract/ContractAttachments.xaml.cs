/*
 * Code-behind for the contract attachments view, which labels the name and description column
 * headers from attachment metadata and opens an attachment when its link is tapped.
 */
using System.Runtime.CompilerServices;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.NotesAndAttachments;
using Windows.Foundation;
using SeltaVo.View.Controls;
using SeltaVo.Settings;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Contract
{
    public sealed partial class ContractAttachments
    {
        public ContractAttachments()
        {
            this.InitializeComponent();

            // The field initializer for _metadataProvider runs before this constructor body, so it
            // is already set here; a missing field definition leaves the header text from the
            // markup in place.
            Field hdrField = _metadataProvider.GetFieldDefn("attachment__sys", "file_name__sys", true);
            if (hdrField != null) 
            {
                HeaderName.Text = hdrField.Label;
            }
            hdrField = _metadataProvider.GetFieldDefn("attachment__sys", "description__sys", true);
            if (hdrField != null) 
            {
                HeaderDescription.Text = hdrField.Label;
            }
        }        

        private void HyperlinkButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // The tapped element's data context is the row's attachment view model; any other
            // context is ignored.
            var item = (sender as Microsoft.UI.Xaml.FrameworkElement).DataContext as VMAttachment;
            if (item != null)
            {
                item.Attachment.Launch();
            }
        }

        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
    }
}
