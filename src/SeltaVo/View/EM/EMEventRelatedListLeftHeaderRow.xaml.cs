/*
 * A row in an event related list that shows injected content, reveals a more-actions button on
 * hover, and reacts when the row is tapped. Tapping an attachment launches it. Tapping any other
 * record runs its selection command, saves the enclosing event view model onto the navigation
 * state and notifies the host section. The more-actions button opens a new flyout menu each time,
 * with Edit and Delete entries built from attachment-list flags, page-layout criteria or metadata
 * permissions. Both `_flyoutOpened` and `_moreActionsFlyout` tie the hover handlers and the delete
 * path to that flyout. The row finds its section and event context by walking up the visual tree.
 */
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Views.Interfaces;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Attachments;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM;
using SeltaVo.ViewModel.EM.Attachments;
using SeltaVo.ViewModel.EM.PLE;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.EM
{
    public sealed partial class EMEventRelatedListLeftHeaderRow
    {
        /// <summary>
        /// Changes to `RowContent` are pushed straight into `RowContentPresenter.Content` by
        /// `RowContentChanged`, not through a binding.
        /// </summary>
        public static readonly DependencyProperty RowContentProperty = DependencyProperty.Register(nameof(RowContent), typeof(object), typeof(EMEventRelatedListLeftHeaderRow), new PropertyMetadata(null, RowContentChanged));
        public static readonly DependencyProperty TextToolTipProperty = DependencyProperty.Register(nameof(TextToolTip), typeof(object), typeof(EMEventRelatedListLeftHeaderRow), new PropertyMetadata(null));
        /// <summary>
        /// The double properties register with a zero default, so the getter's unboxing cast is
        /// safe before they are set.
        /// </summary>
        public static readonly DependencyProperty TotalColumnWidthProperty = DependencyProperty.Register(nameof(TotalColumnWidth), typeof(double), typeof(EMEventRelatedListLeftHeaderRow), new PropertyMetadata(0d));
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register(nameof(RowHeight), typeof(double), typeof(EMEventRelatedListLeftHeaderRow), new PropertyMetadata(0d));
        public static readonly DependencyProperty IconUriProperty = DependencyProperty.Register(nameof(IconUri), typeof(object), typeof(EMEventRelatedListLeftHeaderRow), new PropertyMetadata(null));

        private IPageLayoutEngine _layoutEngine;
        /// <summary>
        /// Resolved from the service locator on first use and then cached for the life of this row.
        /// </summary>
        private IPageLayoutEngine LayoutEngine => _layoutEngine ??= ServiceLocator.Current.GetInstance<IPageLayoutEngine>();
        /// <summary>
        /// Set when the more-actions flyout opens and cleared when it closes; `PointerExitedRow`
        /// checks it so the button stays visible while the menu is showing.
        /// </summary>
        private bool _flyoutOpened;
        /// <summary>
        /// Holds the most recently created flyout so `DeleteActionSelected` can hide it before
        /// asking for confirmation.
        /// </summary>
        private Flyout _moreActionsFlyout;
        public object RowContent
        {
            get => GetValue(RowContentProperty);
            set => SetValue(RowContentProperty, value);
        }

        private static void RowContentChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            // The callback is static and shared by all instances, so it first checks that the
            // changed object is this control type.
            if (depObj is not EMEventRelatedListLeftHeaderRow ctrl)
                return;
            ctrl.RowContentPresenter.Content = args.NewValue;
        }

        public object TextToolTip
        {
            get => GetValue(TextToolTipProperty);
            set => SetValue(TextToolTipProperty, value);
        }

        public double TotalColumnWidth
        {
            get => (double)GetValue(TotalColumnWidthProperty);
            set => SetValue(TotalColumnWidthProperty, value);
        }

        public double RowHeight
        {
            get => (double)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public object IconUri
        {
            get => GetValue(IconUriProperty);
            set => SetValue(IconUriProperty, value);
        }

        public EMEventRelatedListLeftHeaderRow()
        {
            InitializeComponent();
        }

        private void PointerEnteredRow(object sender, PointerRoutedEventArgs e)
        {
            RowMoreActionsButton.Opacity = 1;
        }

        private void PointerExitedRow(object sender, PointerRoutedEventArgs e)
        {
            if (_flyoutOpened)
                return;
            RowMoreActionsButton.Opacity = 0;
        }

        private async void OnRowSelected(object sender, RoutedEventArgs e)
        {
            // Attachments are launched and the method returns, so no selection command,
            // navigation-state update or tap notification happens for them.
            if (DataContext is not SObject relatedObject) return;
            if (relatedObject is MAttachment attachment)
            {
                await attachment.Launch();
                return;
            }

            relatedObject.RLItemSelectedCommand.Execute(null);

            // Persist the in-page ret_to event reference onto the active
            // navigation state.
            var eventVm = FindAncestorEventVm();
            if (eventVm == null)
                return;
            // Runs only when some ancestor carries a `VMEMEventDetail`; if none is found, the
            // section tap notification below is skipped as well.
            EMEventRelatedList.EnsureRetToVmOnCurrentNavState(eventVm);

            // Record that the user opened a row in this host section.
            var host = FindAncestorSectionModel();
            // Only section containers that are `EMEventRelatedList` record the tap; other
            // containers are ignored.
            if (host?.ContentContainer is EMEventRelatedList erl)
                erl.NotifyTapped();
        }

        /// <summary>
        /// Walks up from the parent toward the root and returns the first `FrameworkElement` whose
        /// `DataContext` is a `VMEMEventDetail`, so the nearest one wins; returns null at the root.
        /// </summary>
        private VMEMEventDetail FindAncestorEventVm()
        {
            for (var current = VisualTreeHelper.GetParent(this); current != null; current = VisualTreeHelper.GetParent(current))
            {
                if (current is not FrameworkElement fe)
                    continue;
                if (fe.DataContext is VMEMEventDetail vm)
                    return vm;
            }
            return null;
        }

        /// <summary>
        /// Same upward walk, but it reads the `EMSectionContext` attached value on every ancestor,
        /// not just on `FrameworkElement`s, and returns the first non-null section model.
        /// </summary>
        private EMDeferredSectionModel FindAncestorSectionModel()
        {
            for (var current = VisualTreeHelper.GetParent(this); current != null; current = VisualTreeHelper.GetParent(current))
            {
                var model = EMSectionContext.GetEMSectionModel(current);
                if (model != null)
                    return model;
            }
            return null;
        }

        private void OnMoreActionsButtonTapped(object sender, RoutedEventArgs e)
        {
            // The sender must be a `Button` because it becomes both the menu's placement target
            // and the element the flyout is attached to.
            if (sender is not Button { } srcButton) return;
            if (DataContext is not SObject relatedObject) return;

            // Set before the flyout is shown, so a pointer exit while the menu opens does not hide
            // the button.
            _flyoutOpened = true;

            // The action list is rebuilt on every tap, so it reflects the record's current
            // permissions.
            var contextMenu = new ActionItemListCtrl
            {
                PlacementTargetButton = srcButton,
                DataContext = BuildRelatedListRowMoreActions(relatedObject)
            };
            var flyout = new Flyout
            {
                FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedLeft,
                Content = contextMenu
            };
            _moreActionsFlyout = flyout;
            // Each tap creates a new flyout with its own `Closing` handler and replaces the flyout
            // attached to the button.
            flyout.Closing += OnMoreActionsFlyoutClosing;
            Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase.SetAttachedFlyout(srcButton, flyout);
            Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase.ShowAttachedFlyout(srcButton);
        }

        private void OnMoreActionsFlyoutClosing(Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase sender, Microsoft.UI.Xaml.Controls.Primitives.FlyoutBaseClosingEventArgs e)
        {
            _flyoutOpened = false;
            RowMoreActionsButton.Opacity = 0;
        }

        /// <summary>
        /// Edit and Delete come from one of three sources: the attachment related list's flags,
        /// page-layout button visibility, or metadata plus record checks. Example: for a record
        /// that is not a page-layout object, with `CanUpdate` true but `IsEditable` false, and
        /// `CanDelete` and `IsDeleteable` both true, the menu holds only Delete.
        /// </summary>
        private VMActionItems BuildRelatedListRowMoreActions(SObject relatedObject)
        {
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var objectType = relatedObject.SObjName;

            var actionItems = new List<ActionItem>();
            var metadataEditable = metadataProvider.CanUpdate(objectType, true) && relatedObject.IsEditable();
            var metadataDeletable = metadataProvider.CanDelete(objectType) && relatedObject.IsDeleteable();
            // A row counts as an attachment row when its section's container is a
            // `TortenexRelatedList` whose `DataContext` is a `VMEMAttachmentRelatedList`.
            var attachmentRL = (FindAncestorSectionModel()?.ContentContainer as TortenexRelatedList)?.DataContext as VMEMAttachmentRelatedList;
            bool isEditable;
            bool isDeletable;
            if (attachmentRL == null)
            {
                var criteria = GetPLECriteria(relatedObject);
                // When page-layout criteria exist, button visibility decides alone and the
                // metadata results are ignored.
                if (criteria is { } plecriteria)
                {
                    isEditable = LayoutEngine.IsButtonVisible(PLEButton.Edit, plecriteria);
                    isDeletable = LayoutEngine.IsButtonVisible(PLEButton.Delete, plecriteria);
                }
                else
                {
                    isEditable = metadataEditable;
                    isDeletable = metadataDeletable;
                }
            }
            else
            {
                isEditable = attachmentRL.AreAttachmentsEditable;
                isDeletable = attachmentRL.AreAttachmentsDeletable;
            }

            if (isEditable)
            {
                var editAction = new ActionItem
                {
                    DisplayName = CommonMessageManager.EditMessage,
                    ActionItemClick = attachmentRL is not null ? EditAttachmentActionSelected : EditActionSelected,
                    DSButtonStyle = DSButtonStyle.Tertiary,
                    DSButtonType = DSButtonType.Default
                };
                actionItems.Add(editAction);
            }

            if (isDeletable)
            {
                // When Edit is already present, it is flagged as a split item so it is set apart
                // from Delete.
                if (actionItems.Count > 0)
                {
                    actionItems.Last().IsSplitItem = true;
                }
                var deleteAction = new ActionItem
                {
                    DisplayName = CommonMessageManager.DeleteMessage,
                    ActionItemClick = attachmentRL is not null ? DeleteAttachmentActionSelected : DeleteActionSelected,
                    DSButtonStyle = DSButtonStyle.Tertiary,
                    DSButtonType = DSButtonType.Default
                };
                actionItems.Add(deleteAction);
            }

            // A placeholder with no click handler keeps the menu from ever being empty.
            if (actionItems.Count == 0)
            {
                var noAction = new ActionItem
                {
                    DisplayName = CommonMessageManager.NoActionsMessage,
                    DSButtonStyle = DSButtonStyle.Tertiary,
                    DSButtonType = DSButtonType.Default
                };
                actionItems.Add(noAction);
            }

            return new VMActionItems(DataContext, actionItems);
        }

        /// <summary>
        /// Returns null when the record is not an `MEMObject` or its object name is not a
        /// page-layout object; a null result makes the caller fall back to the metadata checks.
        /// </summary>
        private PLECriteria? GetPLECriteria(SObject relatedObject)
        {
            if (relatedObject is not MEMObject memObject)
                return null;
            if (!memObject.SObjName.IsPLEObject())
                return null;

            return LayoutEngine.CreatePLECriteria(memObject);
        }

        private async void EditActionSelected(object sender, RoutedEventArgs e)
        {
            if (DataContext is not SObject relatedObject) return;

            var navigationService = ServiceLocator.Current.GetInstance<Service.INavigationService>();
            // Builds an edit-state view model with empty extra arguments. It sets the current top
            // of the navigation stack as its return state so the edit page can come back here.
            var insViewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(relatedObject.id, relatedObject.SObjName, relatedObject.object_type__v, SeltaVo.Metadata.eObjectState.Edit, new Dictionary<string, object>());
            insViewModel.ReturnState = navigationService.Peek();
            navigationService.Navigate(relatedObject.SObjName, insViewModel);
        }

        private void EditAttachmentActionSelected(object sender, RoutedEventArgs e)
        {
            if (DataContext is not MAttachment attachment) return;
            var relatedList = (FindAncestorSectionModel()?.ContentContainer as TortenexRelatedList)?.DataContext as VMEMAttachmentRelatedList;
            if (relatedList == null) return;

            // The editor receives the whole related list view model, so the attachment to edit is
            // passed through `SelectedAttachment`, which is set first.
            relatedList.SelectedAttachment = attachment;
            var editDescriptionCtrl =
                new VEditDescription
                {
                    DataContext = relatedList
                };
            var flyout = new TortenexFlyout
            {
                VerticalScrollMode = ScrollMode.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                Content = editDescriptionCtrl,
                PlacementTarget = RowMoreActionsButton,
            };
            // Lets the view model close this particular flyout; each edit replaces the previous
            // callback.
            relatedList.CloseEditFlyout = () => { flyout.IsOpen = false; };
            flyout.IsOpen = true;
        }

        private async void DeleteAttachmentActionSelected(object sender, RoutedEventArgs e)
        {
            if (DataContext is not MAttachment attachment)
                return;
            if ((FindAncestorSectionModel()?.ContentContainer as TortenexRelatedList)?.DataContext is not VMEMAttachmentRelatedList attachmentVM)
                return;
            // The deletion runs only inside the delegate given to the warning dialog, never
            // directly.
            await new TortenexWarning(CommonMessageManager.ConfirmDeleteMessage, CommonMessageManager.DeleteMessage, CommonMessageManager.CancelMessage, (_, _) =>
            {
                attachmentVM.DeleteAttachment(attachment);
            }).Show();

        }

        private async void DeleteActionSelected(object sender, RoutedEventArgs e)
        {
            // Hides the more-actions menu before any dialog is shown.
            _moreActionsFlyout.Hide();
            if (DataContext is not SObject relatedObject) return;
            // Uses the `Unknown` state, then `PostInitInstance` runs before any delete checks are
            // made.
            var relatedObjectVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(relatedObject.id, relatedObject.SObjName, relatedObject.object_type__v, SeltaVo.Metadata.eObjectState.Unknown);
            relatedObjectVM.PostInitInstance();
            // A `VMEMObject` can veto the deletion before the warning appears; other view models
            // go straight to confirmation.
            if (relatedObjectVM is VMEMObject vmEmObject && !await vmEmObject.CanConfirmDeleteAsync())
                return;
            await new TortenexWarning(CommonMessageManager.ConfirmDeleteMessage, CommonMessageManager.DeleteMessage, CommonMessageManager.CancelMessage, (_, _) =>
            {
                DeleteHandler(relatedObjectVM);
            }).Show();
        }

        /// <summary>
        /// Deletes the record, then refreshes related lists on the nearest `IRelatedSectionsHost`
        /// ancestor for this section's relationship. The walk stops at the first host, and nothing
        /// is refreshed when no section model is found.
        /// </summary>
        private void DeleteHandler(VMBase relatedObjectVM)
        {
            relatedObjectVM.Delete(false);
            var sectionModel = FindAncestorSectionModel();
            for (var current = VisualTreeHelper.GetParent(this); current != null; current = VisualTreeHelper.GetParent(current))
            {
                if (current is IRelatedSectionsHost host)
                {
                    if (sectionModel != null)
                        host.HostPage.RefreshRelatedLists(sectionModel.ContentContainer.RelationshipName, true);
                    break;
                }
            }
        }
    }
}
