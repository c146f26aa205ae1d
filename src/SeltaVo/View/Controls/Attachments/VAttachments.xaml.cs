/*
 * Attachments related-list view: it sizes itself to the window, scrolls to a group when a group
 * button is clicked, and opens action flyouts for each attachment and for adding new ones. Each
 * More click stores the clicked attachment, rebuilds an Edit/Delete action list from that
 * attachment's permission checks (and its parent record's, for non-system attachments), and shows
 * it in a fresh flyout on that button. The add button builds a camera/photo-library action list
 * the same way. Both lists are wrapped in VMActionItems over the view's DataContext, with this
 * control as ActionObject.
 */
#nullable disable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.NotesAndAttachments;
using Tortenex.CrmDesktop.Common.Features;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using SeltaVo.Settings;
using SeltaVo.Model;

using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.View.Controls.Attachments
{
    public sealed partial class VAttachments : UserControl
    {
        /// <summary>
        /// Given by the constructor; read for the add button's visibility, the photo library option
        /// and the attachment update before Edit/Delete actions are built.
        /// </summary>
        public AttachmentViewRelatedList TortenexRelatedList {get; set;}

		/// <summary>
		/// Both view models are replaced on each button click, so they only reflect the most recent
		/// flyout.
		/// </summary>
		VMActionItems _vmMoreActionFlyout;
		VMActionItems _vmAddActionFlyout;	

		public VMActionItems VMMoreActionFlyout 
		{ 
			get { return _vmMoreActionFlyout; } 
			set{ _vmMoreActionFlyout = value;} 
		}


		public VMActionItems VMAddActionFlyout 
		{ 
			get { return _vmAddActionFlyout; } 
			set{ _vmAddActionFlyout = value;} 
		}		

		public VAttachments(AttachmentViewRelatedList vr)
        {
            this.InitializeComponent();
            this.TortenexRelatedList = vr;
        }

		private void AttachmentListLoaded(object sender, RoutedEventArgs e)
		{
			// Subscribed on load and removed on unload, so the root's resize events stop reaching
			// this control once it leaves the tree.
			XamlRoot.Changed += XamlRoot_Changed;

			addAttachmentButton.Visibility = TortenexRelatedList.ShowAddAttachmentButton()? Visibility.Visible : Visibility.Collapsed;
		}

		private void AttachmentListUnloaded(object sender, RoutedEventArgs e)
		{
			XamlRoot.Changed -= XamlRoot_Changed;
		}

		private void XamlRoot_Changed(XamlRoot sender, XamlRootChangedEventArgs args)
		{
			// Fills the root's height below the title/search bar with a 16-pixel margin; e.g. a
			// root 800 high and a bar 60 high give 800 - 60 - 16 = 724.
			this.Height = XamlRoot.Size.Height - titleAndSearchBar.Height - 16;
		}

		private void GroupButton_Click(object sender, RoutedEventArgs e)
		{
			var vmListView = DataContext as VMNotesAndAttachmentsRelatedList;
			// The group key is the string form of the clicked button's DataContext; the first list
			// item in that group is then scrolled into view.
			var group = (sender as Button)?.DataContext.ToString();
			var firstMatchingItem = vmListView.FindFirstMatchingItemInList(group);

			AttachmentsListView.ScrollIntoView(firstMatchingItem);
		}

        
        /// <summary>
        /// Holds the attachment of the most recently clicked More button; InitVMMoreActionFLyout
        /// reads it, so it must be set before that call.
        /// </summary>
        MAttachment moreButtonDatacontext;
        private void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            moreButtonDatacontext = b.DataContext as MAttachment;

            InitVMMoreActionFLyout();
            var button = sender as Button;
            // A new flyout is made on each click and attached to the button, replacing any flyout
            // attached there before, then shown at that button.
            var myFlyout = new Flyout { AreOpenCloseAnimationsEnabled = false };

            myFlyout.FlyoutPresenterStyle = App.Current.Resources["MoreButtonFlyoutStyle"] as Style;

            var contentFlyout = new ActionItemListCtrl();
            contentFlyout.PlacementTargetButton = sender as Button;
            contentFlyout.DataContext = VMMoreActionFlyout;
            myFlyout.Content = contentFlyout;
            FlyoutBase.SetAttachedFlyout(button, myFlyout);
            FlyoutBase.ShowAttachedFlyout(button);
            
        }

        private void InitVMMoreActionFLyout()
        {
            if (this.TortenexRelatedList != null && moreButtonDatacontext != null)
            {
                // Runs before IsEditable and IsDeleteable are queried below, so whatever it
                // changes on the attachment is in place for those checks.
                this.TortenexRelatedList.UpdateAttachmentEditAndDelete(moreButtonDatacontext);

            }
             
             var actionItems = new List<ActionItem>();

            VMNotesAndAttachmentsRelatedList vm = this.DataContext as VMNotesAndAttachmentsRelatedList;
            SObject parentRecord = null;
            // The parent record is looked up only when the DataContext is the
            // notes-and-attachments view model with a base model; otherwise it stays null.
            if (vm != null && vm.BaseDataContext != null && vm.BaseDataContext.Model != null)
            {
                parentRecord = SeltaVo.Repository.DataServiceUtils.GetObjectFromId(vm.BaseDataContext.Model.SObjName,
                                                vm.BaseDataContext.Model.id);
            }
             
            // System attachments are judged by their own edit/delete flags alone. Other
            // attachments also need the parent record to allow the action, and they get no actions
            // when the parent could not be loaded.
            if (moreButtonDatacontext.SObjName == "attachment__sys")
            {
                if (moreButtonDatacontext.IsEditable())
                {
                    // CommandPath and CommandParameter are given as names; ActionTag carries the
                    // attachment the chosen command acts on.
                    actionItems.Add(new ActionItem(null){   
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit"),
                        CommandPath = "EditCommand",
                        ActionTag = moreButtonDatacontext,
                        CommandParameter = "PlacementTargetButton",
                        DSButtonStyle = DSButtonStyle.Borderless,
                        DSButtonType = DSButtonType.Default});
                }
                if (moreButtonDatacontext.IsDeleteable())
                {
                    actionItems.Add(new ActionItem(null){   
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                        CommandPath = "DeleteCommand",
                        ActionTag = moreButtonDatacontext,
                        CommandParameter = "PlacementTargetButton",
                        IsRedColor = true,
                        DSButtonStyle = DSButtonStyle.Borderless,
                        DSButtonType = DSButtonType.Default});
                }
            }
            else if(parentRecord != null)
            {
                 // Both the attachment's own flag and the parent-record check must pass for the
                 // item to be added.
                 if (moreButtonDatacontext.IsEditable() && moreButtonDatacontext.CanRecordBeEditted(parentRecord))
                {
                    actionItems.Add(new ActionItem(null){   
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit"),
                        CommandPath = "EditCommand",
                        ActionTag = moreButtonDatacontext,
                        CommandParameter = "PlacementTargetButton",
                        DSButtonStyle = DSButtonStyle.Borderless,
                        DSButtonType = DSButtonType.Default});
                }
                if (moreButtonDatacontext.IsDeleteable() && moreButtonDatacontext.CanRecordBeDeleted(parentRecord))
                {
                    actionItems.Add(new ActionItem(null){   
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                        CommandPath = "DeleteCommand",
                        ActionTag = moreButtonDatacontext,
                        CommandParameter = "PlacementTargetButton",
                        IsRedColor = true,
                        DSButtonStyle = DSButtonStyle.Borderless,
                        DSButtonType = DSButtonType.Default});
                }
            }

            // Built from whatever actions passed, so with none allowed the flyout opens with an
            // empty list.
            VMMoreActionFlyout = new VMActionItems(this.DataContext as VMNotesAndAttachmentsRelatedList, actionItems) {ActionObject = this};
            
            
		}

        private void AddAttachmentButton_Click(object sender, RoutedEventArgs e)
        {            
            InitVMAddActionFLyout();
            
            var element = sender as Button;
            var myFlyout = new Flyout { AreOpenCloseAnimationsEnabled = false };

            myFlyout.FlyoutPresenterStyle = App.Current.Resources["MoreButtonFlyoutStyle"] as Style;

            var contentFlyout = new ActionItemListCtrl();
            contentFlyout.PlacementTargetButton = sender as Button;
            contentFlyout.DataContext = VMAddActionFlyout;
            myFlyout.Content = contentFlyout;
            FlyoutBase.SetAttachedFlyout(element, myFlyout);
            FlyoutBase.ShowAttachedFlyout(element);            
            
        }

		private void InitVMAddActionFLyout()
        {            
            var addActionItems = new List<ActionItem>();

            // Capture Photo is offered only when the Windows Camera app is present, and Photo
            // Library only when the related list allows it; if neither holds, the list is empty.
            if (PhotoAttachmentHelpers.IsWindowsCameraInstalled())
            {
                addActionItems.Add(new ActionItem(null){
                    DisplayName = MessageManager.getMessageCatalogWithDefault("CAPTURE_PHOTO", MessageCatalogConstants.MSG_CAT_IPAD, "Capture Photo"),
                    CommandPath = "Commandattachfromcamera__v",
                    DSButtonStyle = DSButtonStyle.Borderless,
                    DSButtonType = DSButtonType.Default});
            }
            if (this.TortenexRelatedList != null && this.TortenexRelatedList.ShowPhotoLibraryButton())
            {
                addActionItems.Add(new ActionItem(null){
                    DisplayName = MessageManager.getMessageCatalogWithDefault("PHOTO_LIBRARY", MessageCatalogConstants.MSG_CAT_IPAD, "Photo Library"),
                    CommandPath = "Commandattachfromphotolibrary__v",
                    DSButtonStyle = DSButtonStyle.Borderless,
                    DSButtonType = DSButtonType.Default});
            }
            
            
            // Same wrapping as the More flyout: the view's DataContext (null if it is not the
            // expected type) plus this control as ActionObject.
            VMAddActionFlyout = new VMActionItems(this.DataContext as VMNotesAndAttachmentsRelatedList, addActionItems){ActionObject =  this};

        }

	}
}
