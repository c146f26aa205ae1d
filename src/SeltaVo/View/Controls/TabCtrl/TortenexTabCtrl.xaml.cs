/*
 * Hosts a collection of tab items, shows the active item's control in ContentArea, and keeps the
 * tab view's selection, each item's active flag and its rendered header in step. AddTabItem and
 * DeleteTabItem change the collection, raise ItemAdded and ItemRemoved, and re-announce
 * ShowSelectTemplate so bindings pick up the change. The control is its own DataContext. SetActive
 * switches tabs: it deactivates the previous item, activates the new one, selects it in
 * DisplayTabView and swaps the content. Deleting the active tab hands activation to a neighbour
 * chosen by MakeActiveTabAfterDeleted. Closing a tab from the view first asks the user through a
 * warning dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Email;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.View.Controls.TabCtrl
{
    public sealed partial class TortenexTabCtrl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// AddTabItem raises ItemAdded even when an item with the same Id was already present.
        /// DeleteTabItem raises ItemRemoved only after the item has left the collection.
        /// </summary>
        public event EventHandler<TortenexTabCtrlEventArgs> ItemAdded;
        public event EventHandler<TortenexTabCtrlEventArgs> ItemRemoved;
        public event EventHandler TabCtrlUnloaded;
        public event EventHandler TabCtrlLoaded;

        /// <summary>
        /// Defaults to true, so the tab header strip is visible unless a caller turns it off.
        /// </summary>
        public static readonly DependencyProperty IsTabViewHeaderVisibleProperty =
            DependencyProperty.Register("IsTabViewHeaderVisible", typeof(bool), typeof(TortenexTabCtrl), new PropertyMetadata(true));

        public bool IsTabViewHeaderVisible
        {
            get { return (bool)GetValue(IsTabViewHeaderVisibleProperty); }
            set { SetValue(IsTabViewHeaderVisibleProperty, value); }
        }

        /// <summary>
        /// Backing collection. Its order sets the indices used for DisplayTabView.SelectedIndex and
        /// by MakeActiveTabAfterDeleted.
        /// </summary>
        private ObservableCollection<TortenexTabItem> _tabItems = new ObservableCollection<TortenexTabItem>();
        private TortenexTabItem _selectedItem;

        public TortenexTabCtrl()
        {
            InitializeComponent();
            // Markup bindings with no explicit source resolve against this control's own
            // properties.
            this.DataContext = this;
            // With this default, MakeActiveTabAfterDeleted moves activation to index 1 instead of
            // index 0 when the tab just before the deleted one is the first tab.
            this.FirstTabLasts = true;
        }

        /// <summary>
        /// Builds a new List on each read, so callers can search it without touching the tabs. Its
        /// indices match _tabItems at the moment of the call.
        /// </summary>
        public List<TortenexTabItem> TabItems
        {
            get { return _tabItems.ToList(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Recomputed on every read: true while no PreviewEmailTabItem is present. For that reason,
        /// the add and delete paths raise PropertyChanged for it by name.
        /// </summary>
        public bool ShowSelectTemplate
        {
            get
            {
                return !this.Items.Any(x => x is PreviewEmailTabItem);
            }
        }
       
        public bool FirstTabLasts { get; set; }

        public bool DeleteTabItem(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;

            // The index from the snapshot equals the position in _tabItems, because nothing
            // changes the collection between the two calls.
            var index = TabItems.FindIndex(x => x.Id == id);
            if (index < 0) return false;
            var item = _tabItems.ElementAt(index);
            // Captured before the flag is cleared, because it decides whether another tab must be
            // activated after removal.
            var wasActive = item.IsActiveTab;
            // Teardown order: subclass hook, clear the flag, rebuild the header (which drops the
            // delete button, since DeleteButton returns one only for the active tab), the
            // ItemDeleted hook, and only then removal and the ItemRemoved event.
            item.BecomeInActive();
            item.IsActiveTab = false;
            item.RefreshRenderDisplayTab();
            item.ItemDeleted();
            _tabItems.Remove(item);

            if (this.ItemRemoved != null)
            {
                this.ItemRemoved(this, new TortenexTabCtrlEventArgs(item));
            }

            if (wasActive)
            {
                // Receives the item's position before removal. The neighbour is chosen from the
                // collection as it is after removal.
                MakeActiveTabAfterDeleted(index);
            }
            
            NotifyPropertyChanged("ShowSelectTemplate");

            return true;
        }

        /// <summary>
        /// Forwards to the Id-based overload, so an item that is not in the collection yields
        /// false.
        /// </summary>
        public bool DeleteTabItem(TortenexTabItem item)
        {
            if (item == null) return false;
            NotifyPropertyChanged("ShowSelectTemplate");
            return DeleteTabItem(item.Id);
        }

        /// <summary>
        /// Wraps the control in a new item made by the parameterless constructor. That item has no
        /// parent control, so its DeleteMe returns false.
        /// </summary>
        public TortenexTabItem AddTabItem(string title, UserControl userControl, bool isDeletable)
        {
            if (userControl == null) return null;
            var item = new TortenexTabItem { Title = title, ItemCtrl = userControl, IsDeletable = isDeletable };

            NotifyPropertyChanged("ShowSelectTemplate");

            if (AddTabItem(item) == null) return null;

            return item;
        }

        /// <summary>
        /// Needs both the item and its ItemCtrl. The item is appended and marked inactive only when
        /// no existing item shares its Id. Otherwise the collection is unchanged, but the item is
        /// still returned and ItemAdded still raised. New tabs are not activated here; SetActive
        /// does that.
        /// </summary>
        public TortenexTabItem AddTabItem(TortenexTabItem item)
        {
            if (item == null) return null;
            if (item.ItemCtrl == null) return null;

            if (_tabItems.All(x => x.Id != item.Id))
            {
                this._tabItems.Add(item);
                item.IsActiveTab = false; 
            }

            if (this.ItemAdded != null)
            {
                this.ItemAdded(this, new TortenexTabCtrlEventArgs(item));
            }

            NotifyPropertyChanged("ShowSelectTemplate");

            return item;
        }

        /// <summary>
        /// Returns the first item whose IsActiveTab is set, or null when none is.
        /// </summary>
        public TortenexTabItem GetActiveTabItem()
        {
            return _tabItems.FirstOrDefault(x => x.IsActiveTab);
        }


        private TortenexTabItem GetTabItem(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;

            return _tabItems.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// An empty or unknown id gives a null item, which SetActive ignores.
        /// </summary>
        public void SetActive(string id)
        {
            var item = GetTabItem(id);
            SetActive(item);
        }

        public String SelectTemplateLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_ADD_EMAIL_TEMPLATES_HELP_TEXT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Select one or more templates."); }
        }

        /// <summary>
        /// When the item is already active it is found as the former item, then deactivated and
        /// reactivated, so both hooks run again.
        /// </summary>
        public void SetActive(TortenexTabItem item)
        {
            if (item == null) { return; }

            var formerActiveItem = GetActiveTabItem();
            if (formerActiveItem != null)
            {
                formerActiveItem.BecomeInActive();
                formerActiveItem.IsActiveTab = false;
                formerActiveItem.RefreshRenderDisplayTab();
            }

            item.BecomeActive();
            item.IsActiveTab = true;
            item.RefreshRenderDisplayTab();
            // Syncs the tab view's selection before showing the item's control in the content
            // area.
            UpdateDisplayTabAsSelected(item);
            SetContentArea(item);
        }

        private void SetContentArea(TortenexTabItem item)
        {
            ContentArea.Content = item.ItemCtrl;
        }

        /// <summary>
        /// Plain stored value with no change notification. TabGetChanged reads it to decide which
        /// tab to activate.
        /// </summary>
        public TortenexTabItem SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; }
        }

        /// <summary>
        /// The button content is a 10x10 grid holding two white lines, from (0,0) to (1,1) and from
        /// (1,0) to (0,1). Stretch.Fill scales both lines across the grid, drawing an X.
        /// </summary>
        public Button DefaultDeleteButton()
        {
            Button btn = new Button
            {
                Padding = new Thickness(0),
                Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
                Style = Application.Current.Resources["SunriseContentButtonStyle"] as Style,
                Margin = new Thickness(8, 0, 8, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The handler finds its tab through button.Tag, which DisplayTab sets when it places
            // the button in a header.
            btn.Tapped += TabGetDeleted;

            Grid grid = new Grid { Width = 10, Height = 10, Margin = new Thickness(9) };
            Line l1 = new Line
            {
                X1 = 0,
                Y1 = 0,
                X2 = 1,
                Y2 = 1,
                Stroke = new SolidColorBrush(Microsoft.UI.Colors.White),
                Stretch = Stretch.Fill
            };
            Line l2 = new Line
            {
                X1 = 1,
                Y1 = 0,
                X2 = 0,
                Y2 = 1,
                Stroke = new SolidColorBrush(Microsoft.UI.Colors.White),
                Stretch = Stretch.Fill
            };
            grid.Children.Add(l1);
            grid.Children.Add(l2);
            btn.Content = grid;

            return btn;
        }

        public IEnumerable<TortenexTabItem> Items
        {
            get { return _tabItems; }
        }
        /// <summary>
        /// Ignores the event args and activates whatever SelectedItem holds. A null SelectedItem
        /// leaves everything unchanged.
        /// </summary>
        private void TabGetChanged(object sender, SelectionChangedEventArgs e)
        {
            var activeTab = SelectedItem;
            if (activeTab != null)
            {
                SetActive(activeTab);
            }
        }

        private void TabGetDeleted(object sender, TappedRoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null) { return; }
            // Unsubscribing first means further taps on this same button no longer reach
            // DeleteTabItem.
            button.Tapped -= this.TabGetDeleted;

            TortenexTabItem item = button.Tag as TortenexTabItem;

            // A missing or non-tab Tag passes null, which DeleteTabItem rejects with false.
            DeleteTabItem(item);
        }

        /// <summary>
        /// Matches by Id rather than by reference. The view's selection is left unchanged when no
        /// item matches.
        /// </summary>
        private void UpdateDisplayTabAsSelected(TortenexTabItem activeItem)
        {
            if (activeItem == null) return;
            for (int i = 0; i < _tabItems.Count; i++)
            {
                if (_tabItems[i].Id == activeItem.Id)
                {
                    this.DisplayTabView.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Receives the deleted item's old index, with the collection already shrunk. Example:
        /// deleting index 3 leaves 4 items, so index 2 is activated. Deleting index 1 leaves 3
        /// items and gives 0, which FirstTabLasts turns into 1. Deleting index 0 gives -1, which
        /// resets to 0. With one item left, that item is activated.
        /// </summary>
        public void MakeActiveTabAfterDeleted(int deletedIndex)
        {
            if (_tabItems.Count == 0 || deletedIndex < 0) return;
            int index = 0;
            if (_tabItems.Count > 1)
            {
                index = deletedIndex - 1;
                if (index == 0 && FirstTabLasts)
                {
                    index = 1;
                }
            }
            // Guards against a negative index, or an index past the end, when the caller passes a
            // larger deletedIndex.
            if (index < 0 || index >= _tabItems.Count)
            {
                index = 0;
            }
            SetActive(_tabItems[index]);
        }

        private void CtrlUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.TabCtrlUnloaded != null)
            {
                this.TabCtrlUnloaded(this, new EventArgs());
            }
        }

        private void CtrlLoaded(object sender, RoutedEventArgs e)
        {
            if (this.TabCtrlLoaded != null)
            {
                this.TabCtrlLoaded(this, new EventArgs());
            }

            // On load, the view's selection becomes the first tab, or null when there are no tabs.
            this.DisplayTabView.SelectedItem = _tabItems.FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds the active item's header whenever a displayed tab item loads, so its delete
        /// button reflects the current state.
        /// </summary>
        private void DisplayTabItemLoaded(object sender, RoutedEventArgs e)
        {
            var activeItem = GetActiveTabItem();
            if (activeItem != null)
            {
                activeItem.RefreshRenderDisplayTab();
            }
        }

        private void TabViewItem_CloseRequested(TabViewItem sender, TabViewTabCloseRequestedEventArgs args)
        {
            // When saving drafts is available, the user chooses between saving as draft and
            // discarding. Otherwise a plain yes/no confirmation is shown.
            if (ApprovedEmailUtils.CheckSaveAsDraftAvailability())
            {
                String catalog = MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V;
                String title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNSENT_EMAIL_CONFIRM_TITLE, catalog, "Unsent Email");
                String saveAsDraft = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAVE_AS_DRAFT,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Save as Draft");
                String discard = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_DISCARD,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Discard");
                String messagePostSave = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNSENT_EMAIL_CLOSE, catalog,
                    "There is an unsent email. How would you like to proceed?");
                new TortenexWarning(title, messagePostSave, saveAsDraft, discard,
                    (obj, arg) =>
                    {
                        // First delegate, passed after the save-as-draft and discard labels. It
                        // acts only on a PreviewEmailTabItem whose control's DataContext is a
                        // VMPreviewEmail, and it runs that view model's save command without
                        // deleting the tab.
                        if (sender != null)
                        {
                            if (sender.DataContext is PreviewEmailTabItem tabitem)
                            {
                                if (tabitem.ItemCtrl is { } x)
                                {
                                    if (x.DataContext is VMPreviewEmail vm)
                                    {
                                        vm.SaveAsDraftCommand.Execute(null);
                                    }
                                }

                            }
                        }
                    },
                    (obj, arg) =>
                    {
                        // The tab to delete is taken from the DataContext of the TabViewItem that
                        // raised the close request.
                        this.DeleteTabItem(sender.DataContext as TortenexTabItem);
                    }
                ).Show();
            }
            else
            {
                new TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_APPROVEDEMAIL_UNSENT_EMAIL_CONFIRM, 
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, 
                        "There are unsent emails. Are you sure you want to close the window?"),
                    (obj, arg) =>
                    {
                        // Confirming deletes the tab. The second delegate is null, so declining
                        // does nothing.
                        this.DeleteTabItem(sender.DataContext as TortenexTabItem);
                    }, null).Show();
            }
        }
    }
    /// <summary>
    /// Carries the added or removed tab item to ItemAdded and ItemRemoved handlers.
    /// </summary>
    public class TortenexTabCtrlEventArgs : EventArgs
    {
        public TortenexTabCtrlEventArgs(TortenexTabItem item)
        {
            Item = item;
        }

        public TortenexTabItem Item
        {
            get;
            set;
        }
    }
}
