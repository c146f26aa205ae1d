/*
 * Specialises the event related list for attachments. The view model decides whether attachments
 * can be created and supplies the add-attachment actions. Rows use attachment-specific icon and
 * text bindings. Initialising the data context wires view-model callbacks, so completing or
 * deleting an attachment refreshes the parent page's Attachments lists. The new button opens a
 * flyout of add actions. Clicking a row launches that attachment instead of selecting it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System.Xml.Linq;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM.Attachments;

namespace SeltaVo.View.EM
{
    class EMEventAttachmentRelatedList : EMEventRelatedList
    {
        /// <summary>
        /// The property re-casts DataContext on every read. It throws InvalidCastException if the
        /// data context holds any other type.
        /// </summary>
        VMEMAttachmentRelatedList _emAttachmentVM => (VMEMAttachmentRelatedList)DataContext;

        internal override void InitDataContext(TortenexObservableObject vmbase)
        {
            base.InitDataContext(vmbase);
            // Both callbacks ignore their argument and trigger the same refresh, so adding or
            // removing an attachment reloads the Attachments lists on the parent page.
            _emAttachmentVM.AttachmentComplete = (_) =>
                {
                    ParentPage.RefreshRelatedLists("Attachments", replaceMobileId: true);
                };

            _emAttachmentVM.AttachmentDeleted = (_) =>
            {
                ParentPage.RefreshRelatedLists("Attachments", replaceMobileId: true);
            };
        }

        public override string RelationshipName => DescribeControl.Name;

        public override bool IsCreateableFromRelatedList()
        {
            return _emAttachmentVM.AreAttachmentsCreatable;
        }

        /// <summary>
        /// A new view model, list control and flyout are built on every click. The list control
        /// receives the clicked button as its placement target.
        /// </summary>
        protected override void newButton_Click(object sender, RoutedEventArgs e)
        {
            var bu = (Button)sender;
            var createVM = _emAttachmentVM.CreateAddAttachmentActionFlyoutVM();
            var itemsControl = new ActionItemListCtrl { PlacementTargetButton = bu, DataContext = createVM };

            var fo = new Flyout
            {
                AreOpenCloseAnimationsEnabled = false,
                FlyoutPresenterStyle = Application.Current.Resources["MoreButtonFlyoutStyle"] as Style,
                Content = itemsControl
            };

            // The flyout is attached to the button before it is shown, so it opens anchored to
            // that button. Each later click replaces it with a new flyout.
            FlyoutBase.SetAttachedFlyout(bu, fo);
            FlyoutBase.ShowAttachedFlyout(bu);
        }

        protected override TortenexListView PrepareDataListView()
        {
            var theListView = base.PrepareDataListView();
            // Selection is switched off and item clicks are switched on, so a tap reaches
            // OnAttachmentItemClick rather than the selection handler.
            theListView.SelectionChanged -= new SelectionChangedEventHandler(this.RelatedList_SelectionChanged);
            theListView.SelectionMode = ListViewSelectionMode.None;
            theListView.IsItemClickEnabled = true;
            theListView.ItemClick += OnAttachmentItemClick;
            return theListView;
        }

        /// <summary>
        /// Rows whose item is not an MAttachment are ignored.
        /// </summary>
        async void OnAttachmentItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is MAttachment attachment)
                await attachment.Launch();
        }

        public override string DefaultRowHeight
        {
            get { return "52"; }
        }

        /// <summary>
        /// Row icons bind to the item's FileTypeIconOrDownload property instead of using the base
        /// icon attribute.
        /// </summary>
        protected override XAttribute CreateIconUriAttribute()
        {
            return new XAttribute("IconUri", "{Binding FileTypeIconOrDownload}");
        }

        /// <summary>
        /// Every other field keeps the binding name chosen by the base class.
        /// </summary>
        protected override string GetTextBindingPropertyName(DescribeFieldConfig field)
        {
            // Special-cases the binding for the format__sys field only
            if (field.DefnField.Name == "format__sys")
                return "FileTypeAndSizeText";

            return base.GetTextBindingPropertyName(field);
        }
    }
}
