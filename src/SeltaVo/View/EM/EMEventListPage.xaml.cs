/*
 * Hosts the event timeline page: the constructor creates the view model, binds it as DataContext,
 * selects the tab matching its SelectedTab and listens for event-creation errors. The selector bar
 * and the view model's SelectedTab are kept in step by tab position. Each time the page is
 * navigated to, all events are reloaded. The new-event button builds a menu flyout from the view
 * model's item list on every click, and choosing a menu entry runs that item's command with its
 * parameters.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.View.Align;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.EM;
using SeltaVo.ViewModel.EM.NewEvent;

namespace SeltaVo.View.EM
{
    public sealed partial class EMEventListPage : Page
    {
        public VMEMEventsTimelineContainer ViewModel { get; private set; }

        public EMEventListPage()
        {
            InitializeComponent();
            ViewModel = new VMEMEventsTimelineContainer();
            this.DataContext = ViewModel;
            // InitializeComponent must run first so EventTabs exists. The enum value is used
            // directly as a tab index, so enum order must match the order of the tabs in the XAML.
            EventTabs.SelectedItem = EventTabs.Items[(int)ViewModel.SelectedTab];
            // ObserveOn moves the error signal onto the UI thread, because the dialog shown in
            // ShowEventCreateError must be created and shown there.
            ViewModel.ObjectTypeViewModel.EventCreationErrorThrown
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    ShowEventCreateError();
                });
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Runs on every navigation to the page, not just the first, so returning to the page
            // refreshes the list.
            await ViewModel.ReloadAllEMEventsAsync(true, true);
        }

        private void EventTabs_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs e)
        {
            if (sender.SelectedItem is not null)
            {
                // This is the reverse of the constructor's mapping: the tab position is cast back
                // to the enum. IndexOf returns -1 for an item not found, which the check below
                // ignores.
                int index = sender.Items.IndexOf(sender.SelectedItem);
                if (index >= 0)
                {
                    ViewModel.SelectedTab = (VMEMEventsTimelineContainer.TimelineTabType)index;
                }
            }
        }

        private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer is not ListViewItem lvi) { return; }
            if (lvi.ContentTemplateRoot is not Border border) { return; }

            double borderSize = 1;
            
            // Only the first item gets rounded top corners and a top border. Later items draw only
            // side and bottom edges, so neighbours share one 1-pixel line. With three items, item
            // 0 has both top and bottom edges and items 1 and 2 have bottom edges only. Both
            // branches set both properties because containers can be reused for a different index.
            if (args.ItemIndex == 0)
            {
                border.CornerRadius = new CornerRadius(8, 8, 0, 0);
                border.BorderThickness = new Thickness(borderSize, 1, borderSize, 1);
            }
            else
            {
                border.CornerRadius = new CornerRadius(0);
                border.BorderThickness = new Thickness(borderSize, 0, borderSize, 1);
            }
        }

        private void EventItemClicked(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is IEventsTimelineObject obj)
            {
                ViewModel.EventTimelineObjectSelected(obj);
            }
        }

        private void NewEventButton_Clicked(object sender, RoutedEventArgs e)
        {
            Button newEventButton = sender as Button;
            // The menu opens only when the sender is a Button and the view model allows event
            // creation.
            if (newEventButton is null || !ViewModel.ShowCreateSelector) { return; }

            VMEMEventObjectTypes objectTypesVM = ViewModel.ObjectTypeViewModel;
            // The items are reloaded before Items is read, so each click builds the menu from
            // fresh data.
            objectTypesVM.LoadNewEventItems();

            var childStyle = Resources["NewEventItemMenuFlyoutStyle"] as Style;
            Style newMFStyle = new Style(typeof(MenuFlyoutPresenter));
            // Caps the menu at the window height minus 70, so an 800-pixel window gives 730.
            // BasedOn keeps the other setters of the named style.
            Setter maxHeightSetter = new Setter(MaxHeightProperty, (App.Window.Bounds.Height - 70));
            newMFStyle.Setters.Add(maxHeightSetter);
            newMFStyle.BasedOn = childStyle;
            var parentStyle = Resources["NewEventParentItemStyle"] as Style;
            MenuFlyout menuFlyout = new MenuFlyout
            {
                Placement = FlyoutPlacementMode.BottomEdgeAlignedRight,
                ShouldConstrainToRootBounds = false,
                MenuFlyoutPresenterStyle = newMFStyle
            };

            // Items with a submenu become one nested level, while the rest are added directly. An
            // item flagged IsSplitItem is followed by a separator at whichever level it sits.
            foreach (EMNewEventItem item in objectTypesVM.Items)
            {
                if (item.HasSubMenu)
                {
                    MenuFlyoutSubItem parentMenuItem = new MenuFlyoutSubItem
                    {
                        Style = parentStyle,
                        Text = item.MainText,
                        DataContext = item
                    };

                    foreach (EMNewEventItem childItem in item.Children)
                    {
                        var childMenuItem = BuildNewEventMenuItem(childItem);
                        parentMenuItem.Items.Add(childMenuItem);

                        if (childItem.IsSplitItem)
                        {
                            parentMenuItem.Items.Add(new MenuFlyoutSeparator());
                        }
                    }

                    menuFlyout.Items.Add(parentMenuItem);
                }
                else
                {
                    var flyoutItem = BuildNewEventMenuItem(item);
                    menuFlyout.Items.Add(flyoutItem);

                    if (item.IsSplitItem)
                    {
                        menuFlyout.Items.Add(new MenuFlyoutSeparator());
                    }
                }
            }

            menuFlyout.ShowAt(newEventButton);
        }

        private MenuFlyoutItem BuildNewEventMenuItem(EMNewEventItem itemModel)
        {
            var itemStyle = Resources["NewEventItemStyle"] as Style;
            var errorItemStyle = Resources["NewEventErrorItemStyle"] as Style;

            // Error items get the error style and no Click handler, so they are shown but do
            // nothing when clicked.
            var style = itemModel.IsErrorItem ? errorItemStyle : itemStyle;

            var menuItem = new MenuFlyoutItem
            {
                Style = style,
                Text = itemModel.MainText,
                DataContext = itemModel,
            };

            if (!itemModel.IsErrorItem)
            {
                menuItem.Click += NewEventItemSelected;
            }

            return menuItem;
        }

        private async void NewEventItemSelected(object sender, RoutedEventArgs e)
        {
            if (sender is MenuFlyoutItem menuItem && menuItem.DataContext is EMNewEventItem item)
            {
                // The command runs only when the item carries EMParameters, and only if the
                // command is set.
                if (item.EMParameters is EMParameters emParams)
                {
                    item.ItemSelectedCommand?.Execute(emParams);
                }
            }
        }

        private async void ShowEventCreateError()
        {
            // Both texts come from the message catalog, and the English strings are used only as
            // defaults.
            string title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error");
            string message = MessageManager.getMessageCatalogWithDefault("NO_EVENT_CONFIG", MessageCatalogConstants.MSG_CAT_EM, "You are not allowed to schedule this type of event during this time frame. Please contact your administrator.");

            var dlg = new TortenexMessageOK(title, message, false, DialogSize.Small);
            await dlg.Show();
        }
    }
}
