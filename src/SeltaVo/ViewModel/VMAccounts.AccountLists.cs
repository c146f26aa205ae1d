/*
 * Manages account lists within the accounts view: creating a list from a modal, editing the names
 * and icons of existing lists in another modal, and deleting lists after confirmation. Lists
 * appear in DataViews as list views grouped under a Lists title entry, and DataAcctList is the
 * collection handed to the edit modal. Creation stores the new list, adds to it through the
 * add-to-list control, inserts it into DataViews in name order and selects it. Saving edits writes
 * only changed names or icons while auto-sync merging is paused, then triggers an auto send.
 * Deletion removes the stored object, moves the selection off the deleted view, and drops the
 * Lists title once no lists remain.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Base;
using SeltaVo.Common;
using SeltaVo.Global;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.MyAccounts;
using static SeltaVo.Settings.MessageCatalogConstants;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Classes;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common;
using DynamicData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using Tortenex.CrmDesktop.Common.Constants;
using SeltaVo.Core;
using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common.Models.Core;
using SeltaVo.Model.Interface;
using MelneDor.Common.Enums;

namespace SeltaVo.ViewModel
{
    public partial class VMAccounts : ViewModelBase
    {
        private static string _selectedAccountFilterType = string.Empty;

        /// <summary>
        /// Static, so the value is shared by every VMAccounts instance and starts as true.
        /// </summary>
        public static bool IsClassicTabLastSelected { get; set; } = true;

        private async void OnEditListsClicked()
        {
            IsAccountsViewFlyoutOpen = false;
            if (DataAcctList != null && DataAcctList.Count > 0)
            {
                // Resets each list's applied name and icon to its current values before the modal
                // opens; OnEditListsSave sets them again only for lists whose changes it writes.
                foreach (var x in DataAcctList)
                {
                    x.ViewNameApplied = x.ViewName;
                    x.IconApplied = x.Icon;
                }
            }
            var MediaLibraryRootVMCommon = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            var vmEditAcctList = ServiceLocator.Current.GetInstance<EditAccountListVM>();
            // Deletions made inside the modal go through ConfirmAccountListDelete, which removes
            // the list straight away instead of waiting for the modal to close with OK.
            vmEditAcctList.DeleteCmd = new RelayCommand<MyAccountsView>(x => { ConfirmAccountListDelete(x); });
            vmEditAcctList.AccountLists.AddRange(DataAcctList);
            var ret = await MediaLibraryRootVMCommon.ShowModal(vmEditAcctList);
            // Only OK persists name and icon edits; any other result writes none of them, although
            // deletions already confirmed in the modal remain.
            if (ret == ExecResult.OK)
            {
                OnEditListsSave();
            }
        }

        public RelayCommand CreateAccountListCommand
        {
            get
            {
                // Created on first read and cached, with CreateNewListButtonEnabled as its
                // can-execute check.
                _createAccountListCommand ??= new RelayCommand
                          (
                              () =>
                              {
                                  // The returned task is discarded, so the command returns at
                                  // OnCreateList's first await while the modal is still open.
                                  _ = OnCreateList();
                              },
                              () =>
                              {
                                  return CreateNewListButtonEnabled();
                              }
                          );

                return _createAccountListCommand;
            }
        }

        private bool CreateNewListButtonEnabled()
        {
            // Disabled while a creation is in progress; the flag is cleared at the end of
            // CreateNewAccountListWithAccountsSelected.
            if( _createNewListCreateBtnClicked)
            {
                return false;
            }
            bool enabled = false;

            if( CanCreateNewList )
            {
                enabled = true;
            }

            return enabled;
        }
        private async Task OnCreateList()
        {
            IsAccountsViewFlyoutOpen = false;
            DisplayAddToListCtrl = false;
            var MediaLibraryRootVMCommon = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            var vmAccountList = ServiceLocator.Current.GetInstance<CreateAccountListVM>();
            var createNew = await MediaLibraryRootVMCommon.ShowModal(vmAccountList);
            if (createNew == ExecResult.OK)
            {
                    OnCreateListCreate(vmAccountList.ListName, vmAccountList.ListIcon);
            }
            
        }

        private void OnCreateListCreate(string listName, string listIcon)
        {
            // A blank or whitespace name from the modal creates nothing and raises no
            // notifications.
            if(string.IsNullOrWhiteSpace(listName))
            {
                return;
            }
            

            CreateNewAccountListWithAccountsSelected(listName, listIcon);

            this.RaisePropertyChanged("DataAcctList");
            this.RaisePropertyChanged("IsAccountListEditable");
        }

        private void CreateNewAccountListWithAccountsSelected(string listName, string listIcon)
        {
            // A null id marks a new record; the owner is the current user's id, or null when no
            // user info is available.
            AccountList newAcctList = new AccountList(null, listName, listIcon,_metadataProvider.GetUserInfo()?.userId,0);
          
            newAcctList.create();

            var acctListVM = new MyAccountsView(newAcctList.Id, newAcctList.Name, newAcctList.Icon);
            // The new list must be the add-to-list control's selection before its add command
            // runs, so that the add targets this list.
            SelectedAcctListInAddToListCtrl = acctListVM;          
            AddToListCtrlAddCommand.Execute(null);
            
            this.InsertNewAccountListToDataView(acctListVM);

            // InsertNewAccountListToDataView inserts the view in every branch, so First finds it
            // by the stored list's id.
            SelectedDataView = DataViews.First(x => x.ViewId == newAcctList.Id);

            _createNewListCreateBtnClicked = false;
        }

        private void InsertNewAccountListToDataView(MyAccountsView acctList)
        {
            int newAccountListIndex = -1;

            // InitViewDefn to update the item with new list
            acctList.InitAccountViewDefn();
            //insert list after existing lists in alphabetical order
            var acctLists = DataViews.Where(x => x.IsList).ToList();
            if (acctLists != null && acctLists.Count > 0)
            {
                foreach (var x in acctLists)
                {
                    // Inserts before the first existing list whose name sorts at or after the new
                    // name, using culture-sensitive string comparison. For example, with lists
                    // Alpha and Delta and a new list Beta, Alpha compares lower and Delta compares
                    // higher, so Beta goes at Delta's index. The result is in order only if the
                    // existing lists already are.
                    if (x.ViewName.CompareTo(acctList.ViewName) >= 0)
                    {
                        newAccountListIndex = DataViews.IndexOf(x);
                        break;
                    }
                }
                // No existing name sorts at or after the new one (for example Zed), so the new
                // list goes right after the last list view.
                if (newAccountListIndex < 0)
                {
                    MyAccountsView? lastAcctList = DataViews.LastOrDefault(x => x.IsList);
                    if (lastAcctList != null)
                    {
                        DataViews.Insert(DataViews.IndexOf(lastAcctList) + 1, acctList);
                    }
                }
                else
                {
                    DataViews.Insert(newAccountListIndex, acctList);
                }
            }
            else
            {
                // With no lists yet, a Lists title entry is appended first so that the new list
                // appears under it.
                DataViews.Add(MyAccountsView.CreateTitleView(ListsText));
                DataViews.Add(acctList);
            }
        }
        private void OnEditListsSave()
        {

            if (DataAcctList == null || DataAcctList.Count == 0)
            {
                return;
            }
            // A single blank or whitespace-only name aborts the whole save, so no list is written.
            if (DataAcctList.Any(x => String.IsNullOrEmpty(x.ViewName?.Trim())))
                return;

            // Merging is switched off while lists are written, then set back afterwards from the
            // current navigation's merge status.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);


            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "account_list__v";
            dataService.SelectFields = new HashSet<string>() { "name__v", "icon_name__v" };
            foreach (MyAccountsView x in DataAcctList)
            {
                // Reads the stored record to compare against; lists with no stored record are
                // skipped.
                var acctList = DataServiceUtils.GetObjectFromId("account_list__v", x.ViewId, new List<string>
                {
                 "id",
                 "name__v",
                 "icon_name__v"
                }) as MAccountList;
                //for new Account List created on Account List View, id will be null so no updates needed for this List
                if (acctList == null)
                {
                    continue;
                }
                // Only lists whose name or icon differs from the stored values are written, and
                // only those get their applied values updated.
                if (acctList.name__v != x.ViewName || acctList.icon_name__v != x.Icon)
                {
                    acctList.id = x.ViewId;
                    acctList.name__v = x.ViewNameApplied = x.ViewName;
                    acctList.icon_name__v = x.IconApplied = x.Icon;
                    dataService.Save(acctList);
                    //Check if selected list is the one that has been edited
                    if (SelectedDataView != null && SelectedDataView.IsList && SelectedDataView.ViewId == x.ViewId)
                    {
                        // Re-raises the selection so that anything showing the selected list's
                        // name or icon refreshes.
                        this.RaisePropertyChanged("SelectedDataView");
                    }
                }
            }
            // Sends once, after every list has been processed.
            RealTimeSyncUtils.TriggerAutoSend();
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        private async Task ConfirmAccountListDelete(MyAccountsView myAccountsView)
        {
            if (myAccountsView != null)
            {
                var deleteResult = await ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(new UserPromptInfo(
                                   MessageManager.getMessageCatalogWithDefault("DELETE_LIST",
                                                                                MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                "Delete List"),
                                   MessageManager.getMessageCatalogWithDefault("DELETE_LIST_CONFIRMATION",
                                                                                MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                "Are you sure you want to delete list {0}?",
                                                                                myAccountsView.ViewName),
                                   CancelLabel,
                                   MessageManager.getMessageCatalogWithDefault("DELETE",
                                                                                MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                "Delete")),
                                   false);
                // Only a Primary result deletes; any other result leaves the list untouched.
                if (deleteResult == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary)
                {
                    RemoveAccountList(myAccountsView.ViewId, myAccountsView.ViewName);

                    //Edit List button is enabled if lists are available and clicked on it will show a dialog with all lists
                    //Delete a list from the dialog and close the dialog, no changes are made for delete, show appropriate views
                    //Edit a list and close the dialog if you're fine with all changes, once dialog is closed , List changes can be saved
                    if (ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>() is IMediaLibraryRootVMCommon mlrVM
                        && mlrVM.IsShowingModal)
                    {
                        if (mlrVM.ModalVM is IEditAccountListVM editAccountListVM)
                        {
                            // Passes the deleted list's id to the open edit modal.
                            editAccountListVM.NotifyAccountListDeleted(myAccountsView.ViewId);
                        }                        
                    }
                }
            }
        }
        public void RemoveAccountList(string viewId, string viewName)
        {
            // A null or empty id deletes nothing.
            if (string.IsNullOrEmpty(viewId))
                return;

            _metadataDbService.DeleteObject(viewId, "account_list__v", "", viewName, "", true);

            // The selection is moved before the view is removed: the My Accounts view is
            // preferred, otherwise the first view that is not a title.
            if (viewId == SelectedDataView.ViewId)
            {
                var firstListView = DataViews.FirstOrDefault(x => "My Accounts" == x.ViewName);
                if (firstListView == null)
                {
                    SelectedDataView = DataViews.FirstOrDefault(x => !x.IsTitle);
                }
                else
                {
                    SelectedDataView = firstListView;
                }
            }

            // First throws if no view has this id.
            DataViews.Remove(DataViews.First(x => x.ViewId == viewId));

            // Once the last list is gone, the Lists title entry is removed as well, the
            // counterpart of InsertNewAccountListToDataView adding it with the first list.
            if (DataAcctList != null && DataAcctList.Count == 0)
            {
                var titleListView = DataViews.FirstOrDefault(x => x.IsTitle && x.Title == ListsText);
                if (titleListView != null)
                {
                    DataViews.Remove(titleListView);
                }
            }

            this.RaisePropertyChanged("DataAcctList");
            this.RaisePropertyChanged("IsAccountListEditable");

        }
    }
}
