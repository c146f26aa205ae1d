/*
 * Shows attachment UI for the EM views. Creating shows a flyout of action items anchored to a
 * button. Editing shows a description editor in a custom flyout, and the view model gets a
 * callback to close it. Opening a model launches it if it is an attachment. Requests for a cell
 * editor return null. A related-list subclass hides the add-attachment button when the EM view
 * model turns attachment actions off.
 */
namespace SeltaVo.View.EM
{
    using System.Xml.Linq;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using global::Metadata.SeltaVo.Metadata.VaultObject;

    using SeltaVo.Model;
    using SeltaVo.View.Controls;
    using SeltaVo.View.Controls.Attachments;
    using SeltaVo.ViewModel;

    public class EMAttachmentManageSheetPresenter : EMManageSheetPresenterBase
    {
        public override void ShowCreate(object createContext, object anchor)
        {
            var parentVMActionButton = createContext as VMActionItems;

            // Both the context and the anchor must have the expected types; otherwise nothing is
            // shown.
            if (parentVMActionButton == null || !(anchor is Button relatedListButton))
                return;

            Flyout flyout = new Flyout
            {
                AreOpenCloseAnimationsEnabled = false,
                FlyoutPresenterStyle = Application.Current.Resources["MoreButtonFlyoutStyle"] as Style,
                Content = new ActionItemListCtrl
                {
                    PlacementTargetButton = relatedListButton,
                    DataContext = parentVMActionButton
                }
            };

            // The flyout must be attached to the button first, because ShowAttachedFlyout opens
            // whatever flyout is attached to that element.
            Flyout.SetAttachedFlyout(relatedListButton, flyout);
            Flyout.ShowAttachedFlyout(relatedListButton);
        }

        public override void ShowEdit(object editContext, object anchor)
        {
            if (editContext is not SeltaVo.ViewModel.EM.Attachments.VMEMAttachmentRelatedList vmAttachmentRelatedList
                || anchor is not FrameworkElement relatedListButton)
                return;

            VEditDescription editDesciption = new VEditDescription
            {
                DataContext = vmAttachmentRelatedList
            };

            TortenexFlyout flyout = new TortenexFlyout
            {
                VerticalScrollMode = ScrollMode.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                Content = editDesciption,
                PlacementTarget = relatedListButton
            };
            // Lets the editor close this flyout from its view model; each ShowEdit call replaces
            // the callback with one for the newly created flyout.
            vmAttachmentRelatedList.CloseEditFlyout = () =>
            {
                flyout.IsOpen = false;
            };

            // Opened last, once content, placement target and close callback are all set.
            flyout.IsOpen = true;
        }

        public override void Open(SObject model)
        {
            // Any model that is not an MAttachment is ignored.
            if (model is not MAttachment mAttachment)
                return;
            mAttachment.Launch();
        }

        public override XElement CreateCellEditor(Field field, int cellIndex, bool isPrimaryColumn)
        {
            return null;
        }
    }

    internal class EMAttachmentViewRelatedList : AttachmentViewRelatedList
    {
        internal override bool ShowAddAttachmentButton()
        {
            var viewModel = DataContext as SeltaVo.ViewModel.EM.Attachments.VMEMAttachmentRelatedList;
            // If the DataContext is null or not the EM view model, the base rule decides; only an
            // EM view model with actions disabled forces the button hidden.
            if (viewModel != null && !viewModel.AreAttachmentActionsEnabled)
            {
                return false;
            }

            return base.ShowAddAttachmentButton();
        }
    }
}
