/*
 * Builds the photo attachments section: after loading the layout, it binds only the add-attachment
 * button to the parent view model passed in, and fills the empty-state text with the shared
 * no-records message.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using Windows.Foundation;
using Microsoft.UI.Dispatching;
using SeltaVoBase;
using Microsoft.UI;
using SeltaVo.ViewModel.NotesAndAttachments;
using Tortenex.CrmDesktop.ValroNor;
using Windows.Storage;
using Windows.System;
using SeltaVo.Utils;
using SeltaVo.Localization;

namespace SeltaVo.View.Controls.NotesAndAttachments
{
    public sealed partial class PhotoAttachmentSectionView : UserControl
    {
        public PhotoAttachmentSectionView(VMBase parentVm)
        {
            InitializeComponent();
            // Set on the button alone, so the rest of the view keeps the DataContext it inherits.
            AddAttachmentButton.DataContext = parentVm;
            NoRecords.Text = CommonMessageManager.NoRecordsMessage;
        }
    }
}
