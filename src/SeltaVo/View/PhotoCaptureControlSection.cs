/*
 * Page section that shows the attachment capture view for the parent page's view model. The page's
 * DataContext is captured when the section is constructed. Visibility depends on the live context:
 * a call report shows the section unless it is in child-call or mass-detail mode, and any other
 * context needs edit mode. The section is built as an expander whose header is the attachment
 * object's plural label, with a catalog message used when no describe result exists. Attachments
 * are made read-only while the view model is in view state.
 */
using Microsoft.UI.Xaml;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Microsoft.UI.Xaml.Controls;
using System.Collections.ObjectModel;
using SeltaVo.View.Controls;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel.NotesAndAttachments;

namespace SeltaVo.View
{
    internal class PhotoCaptureControlSection : TortenexControlSection
    {
        private VMBase _vm;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public PhotoCaptureControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
            // Captured once. ToRender and HasTortenexControl read ParentPage.DataContext live, but
            // CaptureSectionVM keeps this first value.
            _vm = ParentPage.DataContext;
        }

        /// <summary>
        /// No section config is passed here.
        /// </summary>
        public PhotoCaptureControlSection(TortenexPage parentPage) : base(parentPage, null)
        {
            _vm = ParentPage.DataContext;
        }

        internal override void InitControls()
        {
        }

        internal override Visibility ToRender()
        {
            // For a call report, only the mode flags decide visibility, whatever the edit mode.
            if (this.ParentPage.DataContext is SeltaVo.ViewModel.VMCallReport vmReport)
            {
                if (vmReport.IsChildCallMode || vmReport.IsMassDetailMode)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            else if (IsEditMode)
            {
                return Visibility.Visible;
            }
            else
                return Visibility.Collapsed;
        }

        public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null, bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.sm_text)
        {
            // Only the top margin is kept; the left, right and bottom margins are forced to zero.
            section.Margin = new Thickness(0, margin.Top, 0, 0);
            // Clearing first means calling this again replaces the capture view instead of
            // stacking a second one.
            section.Children.Clear();
            section.Children.Add(this.GetTortenexControl());
            var label = MessageManager.getMessageCatalogWithDefault("ATTACHMENTS", MessageCatalogConstants.MSG_CAT_CONTRACTS, "Attachments");
            var objDescribe = _metadataProvider.GetDescribeObjectResult("attachment__sys");
            // The plural label from metadata takes precedence; "Attachments" from the catalog is
            // used only when there is no describe result.
            if (objDescribe != null)
                label = objDescribe.LabelPlural;
            return new SeltaVo.View.Controls.Expander(
                label,
                this.section,
                null,
                datacontext: dataContext,
                showBorders: showBorders,
                headerTypographyKey: headerTypographyKey);
        }

        public virtual ObservableCollection<VMAttachment> Attachments
        {
            get
            {
                // Items are changed in place on each read while the state is View; nothing here
                // sets the flag back to false.
                if (this.CaptureSectionVM.VMState == eObjectState.View)
                {
                    foreach (var attachment in this.CaptureSectionVM.Attachments)
                    {
                        attachment.IsReadOnly = true;
                    }
                }
                return this.CaptureSectionVM.Attachments;
            }
        }
        protected VMBase CaptureSectionVM
        {
            get => _vm;
        }

        protected override FrameworkElement GetTortenexControl()
        {
            // The view receives the view model through its constructor and the attachment
            // collection as its DataContext, so reading Attachments here applies the read-only
            // rule.
            return new SeltaVo.View.Controls.NotesAndAttachments.PhotoAttachmentSectionView(CaptureSectionVM) { DataContext = this.Attachments };
        }

        protected override bool HasTortenexControl
        {
            get => IsEditMode || this.ParentPage.DataContext is SeltaVo.ViewModel.VMCallReport;
        }
    }
}
