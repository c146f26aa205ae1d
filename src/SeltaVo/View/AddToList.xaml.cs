/*
 * Builds the flyout body that either adds chosen accounts to one of the user's account lists or
 * edits the currently selected list. A non-null account id list puts it in add mode: existing
 * lists are offered in a combo box with a trailing new-list entry. A null id list puts it in edit
 * mode for the view model's selected data view, with rename, recolour and delete. Keyboard show
 * and hide events shift the parent popup so the action button stays visible. Handlers subscribed
 * in the constructor are removed in flyout_Unloaded when the parent popup closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using Windows.UI.ViewManagement;

namespace SeltaVo.View
{
    public partial class AddToList : UserControl
    {
        /// <summary>
        /// Both services are resolved from the global service locator when the control is
        /// constructed. The metadata provider supplies the user id for new lists, and the db
        /// service performs deletes.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();

        /// <summary>
        /// Loaded once in the constructor. In add mode its order matches the combo box items index
        /// for index, which Add_Click relies on when mapping SelectedIndex back to a list.
        /// </summary>
        private List<AccountList> accountLists;
        /// <summary>
        /// Set only by createNewList; it makes Add_Click create and persist newAccountList instead
        /// of adding to an existing list.
        /// </summary>
        private bool newList = false;
        /// <summary>
        /// Account ids to add; null switches the control into edit mode.
        /// </summary>
        List<string> accountsToAdd;
        /// <summary>
        /// Non-null only after createNewList; it also tells the colour picker handlers which list
        /// to recolour.
        /// </summary>
        AccountList newAccountList;
        Popup flyout;
        VMAccounts vmAccountData;
        public AddToList(VMAccounts vmAccountData, List<string> accountsToAdd, Popup parentFlyout)
        {
            this.InitializeComponent();
            this.accountsToAdd = accountsToAdd;
            this.flyout = parentFlyout;
            this.vmAccountData = vmAccountData;
            flyout.Closed += flyout_Unloaded;
            // Keyboard handlers are attached through the interop helper using the app window
            // handle and are detached again in flyout_Unloaded.
            InputPaneInterop.GetForWindow(App.WindowHandle).Showing += VerticalSectionPage_Showing;
            InputPaneInterop.GetForWindow(App.WindowHandle).Hiding += VerticalSectionPage_Hiding;
            accountLists = AccountList.getMyAccountLists();
            if (accountsToAdd != null)
            {
                Title.Text = MessageManager.getMessageCatalogWithDefault("ADD_TO_LIST", "Common", "Add to List");
                AddButton.Content = MessageManager.getMessageCatalogWithDefault("ADD", "Common", "Add");
                // With no existing lists the combo box is skipped and the new-list editor is shown
                // straight away.
                if (accountLists.Count == 0)
                {
                    createNewList();
                }
                else
                {
                    foreach (AccountList list in accountLists)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = list.Name;
                        AccountLists.Items.Add(item);
                    }
                    // The new-list entry is added last as a plain string, so its index equals
                    // accountLists.Count and AccountLists_SelectionChanged recognises it by its
                    // text.
                    AccountLists.Items.Add("<" + MessageManager.getMessageCatalogWithDefault("NEW_LIST", "TABLET", "New List") + ">");
                    AccountLists.SelectedIndex = 0;
                    // Subscribed after SelectedIndex is set, so the initial selection does not
                    // trigger the handler.
                    AccountLists.SelectionChanged += AccountLists_SelectionChanged;
                }
            }
            else
            {
                Row0.Visibility = Visibility.Collapsed;
                Row1.Visibility = Visibility.Visible;
                DeleteButton.Visibility = Visibility.Visible;
                AddButton.Visibility = Visibility.Collapsed;
                SaveButton.Visibility = Visibility.Visible;
                // In edit mode the list matching the selected view's id supplies the colour. The
                // brush comes from an application resource keyed by ColorCalendar plus the colour
                // name.
                Icon.Background = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["ColorCalendar" + AccountList.getColorName(accountLists.Find(x => x.Id == vmAccountData.SelectedDataView.ViewId).Icon)];
                
                ListNameTitle.Text = MessageManager.getMessageCatalogWithDefault("EDIT_LIST", "Common", "Edit List");
                ListName.Text = vmAccountData.SelectedDataView.ViewName;
                DeleteButton.Content = MessageManager.getMessageCatalogWithDefault("DELETE", "Common", "Delete");
                SaveButton.Content = MessageManager.getMessageCatalogWithDefault("SAVE", "Common", "Save");
                ListName.TextChanged += NewList_TextChanged;
            }
            Icon.PointerPressed += Icon_MouseLeftButtonUp;
        }

        void flyout_Unloaded(object sender, object e)
        {
            InputPaneInterop.GetForWindow(App.WindowHandle).Showing -= VerticalSectionPage_Showing;
            InputPaneInterop.GetForWindow(App.WindowHandle).Hiding -= VerticalSectionPage_Hiding;
            Icon.PointerPressed -= Icon_MouseLeftButtonUp;
            // Mirrors the constructor's branch: SelectionChanged was attached only in add mode
            // with existing lists, otherwise TextChanged on the name box.
            if (accountsToAdd != null && accountLists.Count != 0)
            {
                AccountLists.SelectionChanged -= AccountLists_SelectionChanged;
            }
            else
            {
                ListName.TextChanged -= NewList_TextChanged;
            }
            flyout.Closed -= flyout_Unloaded;
        }
            
        void AccountLists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Compares the newly selected item's text with the same localised new-list label the
            // constructor built.
            if (e.AddedItems.Count > 0 && e.AddedItems[0].ToString().Equals("<" + MessageManager.getMessageCatalogWithDefault("NEW_LIST", "TABLET", "New List") + ">"))
            {
                createNewList();
            }
        }

        private void VerticalSectionPage_Hiding(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            // Hiding resets the popup content to its untranslated position.
            TranslateTransform transform = new TranslateTransform();
            transform.Y = 0;
            flyout.Child.RenderTransform = transform;
            args.EnsuredFocusedElementInView = true;
        }

        private void VerticalSectionPage_Showing(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            var keyboardCoveredRegionHeight = args.OccludedRect.Height;
            args.EnsuredFocusedElementInView = true;
            var rect = ViewUtils.GetElementRect(AddButton);
            // The popup is shifted up by the button's bottom edge minus the occluded height plus a
            // 15 margin. For example, Y 500, height 40 and occluded height 300 give 540 >= 300, so
            // it moves up by 255.
            if (rect.Y + rect.Height >= keyboardCoveredRegionHeight)
            {
                double yval = rect.Y + rect.Height - keyboardCoveredRegionHeight + 15.0;
                var transform = new TranslateTransform { Y = -yval };
                flyout.Child.RenderTransform = transform;
            }
        }

        private void createNewList()
        {
            newList = true;
            Row0.Visibility = Visibility.Collapsed;
            Row1.Visibility = Visibility.Visible;
            string name = MessageManager.getMessageCatalogWithDefault("NEW_LIST", "TABLET", "New List");
            AddButton.Content = MessageManager.getMessageCatalogWithDefault("SAVE", "Common", "Save");
            ListNameTitle.Text = name;
            bool nameExists = false;
            // Suffixes start at 2, and all lists are rescanned after each rename so a later clash
            // is also caught. With lists named New List and New List2, the loop yields New List3.
            int ind = 2;
            do
            {
                nameExists = false;
                foreach (AccountList list in accountLists)
                {
                    if (list.Name.Equals(name))
                    {
                        nameExists = true;
                        name = MessageManager.getMessageCatalogWithDefault("NEW_LIST", "TABLET", "New List") + ind.ToString();
                        ind++;
                        break;
                    }
                }
            }
            while (nameExists);
            // New lists start with icon value 0; the user can change it through the colour picker
            // before adding.
            string icon = "0";
            
            this.newAccountList = new AccountList(null, name, icon, _metadataProvider.GetUserInfo().userId, 0);
            ListName.Text = name;
            Icon.Background = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["ColorCalendar" + AccountList.getColorName(newAccountList.Icon)];
            
            // From here on the empty-name check governs the name box.
            ListName.TextChanged += NewList_TextChanged;
        }

        private void NewList_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only names count as empty and disable both Add and Save.
            if (string.IsNullOrEmpty(ListName.Text.Trim()))
            {
                AddButton.IsEnabled = false;
                SaveButton.IsEnabled = false;
            }
            else
            {
                AddButton.IsEnabled = true;
                SaveButton.IsEnabled = true;
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The delete happens only in the confirm callback; the cancel action is passed as
            // null.
            TortenexWarning control = new TortenexWarning(MessageManager.getMessageCatalogWithDefault("CONFIRM_DELETE", "Common", "Are you sure?"),
                                                    MessageManager.getMessageCatalogWithDefault("DELETE", "Common", "Delete"),
                                                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                                                    (s, a) => {
                                                        _metadataDbService.DeleteObject(vmAccountData.SelectedDataView.ViewId, "account_list__v", "", vmAccountData.SelectedDataView.ViewName, "",true);

                                                        // After the deleted view is removed, selection falls
                                                        // back to the view named My Accounts, then to the
                                                        // first remaining view, or null if none remain.
                                                        vmAccountData.DataViews.Remove(vmAccountData.DataViews.First(x => x.ViewId == vmAccountData.SelectedDataView.ViewId));
                                                        vmAccountData.SelectedDataView = vmAccountData.DataViews.FirstOrDefault(x => x.ViewName.Equals("My Accounts"));
                                                        if (vmAccountData.SelectedDataView == null)
                                                        {
                                                            vmAccountData.SelectedDataView = vmAccountData.DataViews.FirstOrDefault();
                                                        }
                                                        flyout.IsOpen = false;
                                                    },
                                                    null);

            control.Show(sender, PlacementMode.Bottom);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool changed = false;
            string currentViewId = vmAccountData.SelectedDataView.ViewId;
            // Edit mode only; this assumes the selected view has a matching list in accountLists.
            AccountList acctList = accountLists.Find(x => x.Id == currentViewId);
            if (ListName.Text != vmAccountData.SelectedDataView.ViewName)
            {
                vmAccountData.SelectedDataView.ViewName = ListName.Text;
                acctList.renameAccountList(currentViewId, ListName.Text);
                changed = true;
            }
            // A colour change is detected when the Icon of the list given to the colour picker
            // differs from the view's stored Icon.
            if (acctList.Icon != vmAccountData.DataViews.First(x => x.ViewId == currentViewId).Icon)
            {
                acctList.setAccountListColor(acctList.Icon);
                vmAccountData.SelectedDataView.Background = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["ColorCalendar" + AccountList.getColorName(acctList.Icon)];
                changed = true;
            }

            if (changed)
            {
                // Moving the edited view to the end of DataViews gives collection observers a
                // remove and an add for the same object.
                MyAccountsView error = vmAccountData.SelectedDataView;
                vmAccountData.DataViews.Remove(vmAccountData.DataViews.First(x => x.ViewId == currentViewId));
                vmAccountData.DataViews.Add(error);
                vmAccountData.SelectedDataView = vmAccountData.DataViews.First(x => x.ViewId == currentViewId); // need to reselect view after edit
            }

            flyout.IsOpen = false;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (newList)
            {
                // The trimmed name is stored; the text-changed check disables Add while the name
                // is blank.
                newAccountList.Name = ListName.Text.Trim();
                newAccountList.create();
                newAccountList.addAccounts(accountsToAdd);
                // The created list is appended as a new view built from the list's Id, Name and
                // Icon after create().
                vmAccountData.DataViews.Add(new MyAccountsView(newAccountList.Id, newAccountList.Name, newAccountList.Icon));
            }
            else
            {
                // SelectedIndex maps straight into accountLists. The trailing new-list entry never
                // reaches here, because selecting it sets newList.
                AccountList mylist = accountLists[AccountLists.SelectedIndex];
                mylist?.addAccounts(accountsToAdd);
            }
            flyout.IsOpen = false;
            
         }
        private void Icon_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Border iconPressed = sender as Border;
            if (iconPressed != null)
            {
                // The picker gets the new list when one is being built, otherwise the list behind
                // the selected view. popupColorPicker_Finished repaints the icon when the picker
                // unloads.
                var flyout = ViewUtils.GetTortenexFlyout();
                PopupColorPicker popupColorPicker;
                if (newAccountList != null)
                {
                    popupColorPicker = new PopupColorPicker(vmAccountData, newAccountList, flyout);
                }
                else
                {
                    popupColorPicker = new PopupColorPicker(vmAccountData, accountLists.Find(x => x.Id == vmAccountData.SelectedDataView.ViewId), flyout);
                }
                flyout.Content = popupColorPicker;
                popupColorPicker.Unloaded += popupColorPicker_Finished;
                FlyoutBase.SetAttachedFlyout(iconPressed, flyout);
                FlyoutBase.ShowAttachedFlyout(iconPressed);
            }
        }

        private void popupColorPicker_Finished(object sender, RoutedEventArgs e)
        {
            // Re-reads Icon from the same list object that was given to the picker, so the swatch
            // shows its current colour.
            if (newAccountList != null)
            {
                Icon.Background = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["ColorCalendar" + AccountList.getColorName(newAccountList.Icon)];
            }
            else
            {
                Icon.Background = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["ColorCalendar" + AccountList.getColorName(accountLists.Find(x => x.Id == vmAccountData.SelectedDataView.ViewId).Icon)];
            }
        }

    }
}
