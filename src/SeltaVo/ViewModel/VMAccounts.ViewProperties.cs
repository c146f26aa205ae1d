/*
 * Builds the per-account action flyout, decides which accounts match the search box, and counts
 * the rows behind each account view, using a per-territory cache. Also exposes the localized
 * labels, filter and tab flags, and commands that the My Accounts page binds to.
 * InitVMActionFlyout turns one account row into a list of ActionItem entries, each gated by
 * metadata permissions, page layout or settings, and publishes the list through VMActionFlyout.
 * The search, account-type filter and table-tab setters each call Refresh, and
 * IsMatchingSearchCriteria reads SearchText during that refresh. GetDataRowCount may pick a
 * default territory before it reads or fills the view count cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Threading;
using Windows.Graphics;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using Math = System.Math;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.DoubleSlot.ViewModels.Views;
using MelneDor.Common.Applications.Infrastructure;
using SeltaVo.BL.Service;
using SeltaVo.Cache;
using SeltaVo.ExData.Utils;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.MyAccounts;
using WinUIEx;

namespace SeltaVo.ViewModel
{
    public partial class VMAccounts : ViewModelBase
    {
        /// <summary>
        /// Accepts either an AccountDetail or a ChildAccountDetail row. Any other object, a missing
        /// detail or a detail without an Account returns early, leaving the previous VMActionFlyout
        /// in place. When addViewRelatedAccts is false, the related-accounts entry is never added,
        /// even for a business account that has related accounts.
        /// </summary>
        void InitVMActionFlyout(object obj, bool addViewRelatedAccts)
        {
            // Stays null unless one of the two supported row types is matched below, which sends
            // the method down the early-return path.
            AccountDetail accountDetail = null;
            if (obj is AccountDetail)
            {
                accountDetail = obj as AccountDetail;
            }
            else if (obj is ChildAccountDetail)
            {
                // For a child row, every action works on the detail referenced by
                // child_account__vr, not on the wrapper row.
                accountDetail = (obj as ChildAccountDetail).child_account__vr;
            }
            // Every later step reads accountDetail.Account (object type, order type,
            // person-account flag), so this guard has to come before any item is built.
            if (accountDetail == null || accountDetail.Account == null) return;

            var itemList = new List<ActionItem>();
            // The call entry is added unconditionally, so the flyout always has at least this
            // item. Its parameter binding uses RelativeSource Self, so the command receives the
            // element the binding is set on, while ActionTag carries the account detail. The
            // drill-in icon shows only when the call channel picker is required and the call
            // channel formula is off.
            var regCallBtn = new CallChannelActionItem
            {
                DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_RECORD_CALL,
                                                                         MessageCatalogConstants.MSG_CAT_TABLET,
                                                                         "Record a Call"),
                CommandPath = nameof(RegisterCallButtonClassicOnMoreBtnCommand),
                CommandParameterBinding = new Microsoft.UI.Xaml.Data.Binding
                {
                    RelativeSource = new Microsoft.UI.Xaml.Data.RelativeSource
                    {
                        Mode = Microsoft.UI.Xaml.Data.RelativeSourceMode.Self
                    }
                },
                ActionTag = accountDetail,
                ShowDrillInIcon = CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled,
                DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent,
                DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Inline,
                DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.call_outline
            };
            itemList.Add(regCallBtn);
            // The media entry binds its parameter to obj as it was passed in, not to the unwrapped
            // detail, so for a child row the command receives the ChildAccountDetail itself.
            if (accountDetail.IsMediaEnabled)
            {
                var launchMediaBtn = new ActionItem
                {
                    Key = "launch_media__v",
                    DisplayName = CommonMessageManager.GetStartMediaMessage(),
                    CommandPath = nameof(CLMButtonClassicCommand),
                    CommandParameterBinding = new Microsoft.UI.Xaml.Data.Binding { Source = obj },
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Inline,
                    DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.launch_media_outline
                };
                itemList.Add(launchMediaBtn);
            }
            // IsChildAccount is a view-model-wide flag, not a property of this row. In a
            // child-account context the email entry is therefore hidden for every row, and it also
            // needs the My Accounts entry point to be allowed and sending to be possible.
            if (!IsChildAccount && ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.MyAccounts) && ApprovedEmailUtils.IsAbleToSendEmail())
            {
                var sendEmailBtn = new ActionItem
                {
                    DisplayName = ApprovedEmailUtils.SendEmailLabel,
                    CommandPath = nameof(SendEmailButtonCommand),
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Inline,
                    DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.mail_outline

                };
                itemList.Add(sendEmailBtn);
            }
            
            // Checks whether the create-inquiry button is on the account layout for this account's
            // object type. The entry below also needs the detail to have no ChildAccount and the
            // describe result to be creatable; a missing describe result compares as not creatable
            // through the ?. == true check.
            var hasLayout2211 = ViewUtils.HasButtonOnLayout("account__v",
                                                           "create_medical_inquiry__v",
                                                           accountDetail.Account.object_type__v);
            var medInqDef = _metadataProvider.GetDescribeObjectResult("medical_inquiry__v");
            if (hasLayout2211 && accountDetail.ChildAccount == null && medInqDef?.Creatable == true)
            {
                // The label is the common create-record message formatted with the object's label.
                // CommandParameter is the literal string "PlacementTargetButton" rather than a
                // binding.
                var medInqBtn = new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                                                                  MessageCatalogConstants.MSG_CAT_COMMON,
                                                                  medInqDef.Label),
                    CommandPath = nameof(MedInqButtonCommand),
                    CommandParameter = "PlacementTargetButton",
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Inline,
                    DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.medical_inquiry_outline
                };
                itemList.Add(medInqBtn);
            }
            // Same three-part gate as the inquiry entry, but checked against the insight button on
            // the layout and the insight object's describe result.
            var hasLayout2243 = ViewUtils.HasButtonOnLayout("account__v",
                                                           "create_medical_insight__v",
                                                           accountDetail.Account.object_type__v);
            var medInsDef = _metadataProvider.GetDescribeObjectResult("medical_insight__v");
            if (hasLayout2243 && accountDetail.ChildAccount == null && medInsDef?.Creatable == true)
            {
                var medInsBtn = new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                                                                  MessageCatalogConstants.MSG_CAT_COMMON,
                                                                  medInsDef.Label),
                    CommandPath = nameof(MedInsightButtonCommand),
                    CommandParameter = "PlacementTargetButton",
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Inline,
                    DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.medical_insight_outline
                };
                itemList.Add(medInsBtn);
            }
            // An order entry needs all of these: an order describe result, a non-child context, a
            // default order type on the account, and permission to create order lines. Failing any
            // one of them leaves the order entry out.
            var orderDef = _metadataProvider.GetDescribeObjectResult("order__v");
            var canCreateOrderLine = _metadataProvider.CanCreate("order_line__v", true);
            if (orderDef != null && !IsChildAccount && accountDetail.Account.DefaultOrderType != null && canCreateOrderLine)
            {
                var orderBtn = new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                                                                  MessageCatalogConstants.MSG_CAT_COMMON,
                                                                  orderDef.Label),
                    CommandPath = nameof(NewOrderButtonCommand),
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Inline,
                    DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.new_order_outline
                };
                itemList.Add(orderBtn);
            }

            // Inventory monitoring is offered only when its object is described, the context is
            // not child accounts, and the account itself reports that a new record can be created.
            var invMonDesc = _metadataProvider.GetDescribeObjectResult("inventory_monitoring__v");
            if (invMonDesc != null && !IsChildAccount && accountDetail.Account.CanNewInventoryMonitoring())
            {
                var invMonBtn = new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                                                                  MessageCatalogConstants.MSG_CAT_COMMON,
                                                                  invMonDesc.Label),
                    CommandPath = nameof(NewInvMonButtonCommand),
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Inline,
                    DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.new_inventory_monitoring_outline
                };
                itemList.Add(invMonBtn);
            }
            // Marks the last action added so far as a split item when a related-accounts entry is
            // about to follow. These are the same three conditions as the next block. The count
            // check always holds here because the call entry is always present.
            if (itemList.Count > 0
                && !accountDetail.Account.ispersonaccount__v
                && accountDetail.Account.HasRelatedAccounts
                && addViewRelatedAccts)
            {
                itemList.Last().IsSplitItem = true;
            }
            if (!accountDetail.Account.ispersonaccount__v
                && accountDetail.Account.HasRelatedAccounts
                && addViewRelatedAccts)
            {
                // The related-accounts entry uses the Standard button type instead of Inline, and
                // it binds its parameter to the unwrapped account detail.
                var relAcctsBtn = new ActionItem
                {
                    Key = "ViewRelatedAccounts",
                    DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW_RELATED_ACCOUNTS,
                                                                             MessageCatalogConstants.MSG_CAT_COMMON,
                                                                             "View Related Accounts"),
                    CommandPath = nameof(ViewRelatedAccountsCommand),
                    CommandParameterBinding = new Microsoft.UI.Xaml.Data.Binding { Source = accountDetail },
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Standard,
                };
                itemList.Add(relAcctsBtn);
            }

            // Replaces the whole flyout model each time; ActionObject keeps the original row
            // object as it was passed in. The VMActionFlyout setter raises a change notification
            // on every assignment.
            VMActionFlyout = new VMActionItems(this, itemList) { ActionObject = obj };
        }

        /// <summary>
        /// Whitespace-only or empty search text matches every account. Otherwise name and formatted
        /// name match when they contain the text anywhere. Address name, state, city and postal
        /// code match only as a prefix, and all comparisons are ordinal and case-insensitive. For
        /// example, "spring" matches the name "Lakespring Clinic" and the city "Springfield", but
        /// not the city "West Springfield".
        /// </summary>
        bool IsMatchingSearchCriteria(AccountDetail c)
        {
            // Read once into a local so that every field below is compared against the same value,
            // even if SearchText changes during the check.
            var searchText = SearchText;
            if (string.IsNullOrWhiteSpace(searchText)) return true;

            // The last clause checks each field in the account search layout by converting the
            // value to a string and testing it for containment. When the layout or its field list
            // is missing, ?? false makes that clause fail instead of matching.
            if (c.Account?.name__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                || c.Account?.formatted_name__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                || (c.address__v?.name__v != null && c.address__v.name__v.StartsWith(searchText, StringComparison.OrdinalIgnoreCase))
                || (c.address__v?.state_province__v != null && c.address__v.state_province__v.StartsWith(searchText, StringComparison.OrdinalIgnoreCase))
                || (c.address__v?.city_cda__v != null && c.address__v.city_cda__v.StartsWith(searchText, StringComparison.OrdinalIgnoreCase))
                || (c.address__v?.postal_code_cda__v != null && c.address__v.postal_code_cda__v.StartsWith(searchText, StringComparison.OrdinalIgnoreCase))
                || (MetadataProvider.GetSearchLayout("account__v")?.Fields?.Any(f => c.Account?.GetValue(f)?.ToString()?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0) ?? false)
                )
                return true;
            return false;
        }

        /// <summary>
        /// Returns 0 for a null view definition. Otherwise it returns a cached count for the pair
        /// of selected territory key and view id, or computes the count and stores it. A cached
        /// null count is returned as 0.
        /// </summary>
        int GetDataRowCount(AccountViewDefn acctViewDefn, CancellationToken cancellationToken)
        {
            var count = 0;
            if (acctViewDefn == null) return count;
            // With no territory chosen yet, the first one is selected so that the cache key and
            // the count queries have a territory. _isUpdateTerAllKeyValue is true only while that
            // assignment runs.
            if (SelectedDataTerritory == null && DataTerritories.Any())
            {
                _isUpdateTerAllKeyValue = true;
                SelectedDataTerritory = DataTerritories[0];
                _isUpdateTerAllKeyValue = false;
            }

            var viewCountCache = ServiceLocator.Current.GetInstance<IAccountViewCountCache>();
            // On a cache hit no query runs, so a stale cached count stays in use until the cache
            // entry changes elsewhere.
            if (viewCountCache.ContainsKey(SelectedDataTerritory?.Key, acctViewDefn.ViewId)) return viewCountCache.GetViewCount(SelectedDataTerritory?.Key, acctViewDefn?.ViewId) ?? default(int);
            
            // Counts for non-child views are computed without checking the cancellation token.
            if (!acctViewDefn.IsChildAccountView)
            {
                count = GetAccountsCount(acctViewDefn);
            }

            else if (cancellationToken.IsCancellationRequested)
            {
                // A cancelled child-view count returns 0 before the cache write below, so the
                // cancelled result is never cached.
                return count;
            }
            else if (!cancellationToken.IsCancellationRequested)
            {
                // The child-account count is the number of distinct items, as defined by the item
                // type's equality, in the fetched list. Every fetched item then has
                // CleanUpReferences called on it, because only the count is kept.
                var childAccts = GetChildAccountsData(true, acctViewDefn);
                count = childAccts.ToHashSet().Count;
                foreach (var childAcct in childAccts)
                {
                    childAcct.CleanUpReferences();
                }
            }
            // The cache key uses the territory key as it stands after the default selection above,
            // which can be null when there are no territories.
            viewCountCache.SetViewCount(SelectedDataTerritory?.Key, acctViewDefn?.ViewId, count);
            return count;
        }

        #region "***** View Properties *****"
        /// <summary>
        /// Each label property looks up a message by key and category and falls back to the given
        /// English text when the catalog has no entry. Labels are re-read on every get.
        /// </summary>
        public string BackName => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS,
                                                                            MessageCatalogConstants.MSG_CAT_MYACCOUNTS,
                                                                            "My Accounts");

        public bool IsForRelatedAccountsPage { get; set; }
        /// <summary>
        /// A child-account view shows the child view caption, and a list shows no subtitle. Any
        /// other selected view shows the account view caption, and no selection gives an empty
        /// string.
        /// </summary>
        public string ViewSubtitle
        {
            get
            {
                if (SelectedDataView != null)
                {
                    if (SelectedDataView.IsChildAccountView) return ChildAccountViewText;
                    return SelectedDataView.IsList ? string.Empty : AccountViewText;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Both account types shown means no filter is applied. If either flag is off, for example
        /// PersonAcctFilter false and BusinessAcctFilter true, the result is true.
        /// </summary>
        public bool IsFilterApplied => !PersonAcctFilter || !BusinessAcctFilter;
        /// <summary>
        /// The backing field and its notification are set on the UI thread through ThreadingUtil.
        /// Closing cancels _cancellationTokenSource directly on the calling thread, so cancellation
        /// can happen before the UI-side update runs. There is no equality check, so each false
        /// assignment cancels again.
        /// </summary>
        public bool IsAccountsViewFlyoutOpen
        {
            get => _isAccountsViewFlyoutOpen;
            set
            {
                ThreadingUtil.RunOnUI(() =>
                {
                    _isAccountsViewFlyoutOpen = value;
                    this.RaisePropertyChanged(nameof(IsAccountsViewFlyoutOpen));
                });
                if (!value)
                {
                    _cancellationTokenSource.Cancel();
                }
            }
        }
        /// <summary>
        /// RaiseAndSetIfChangedTS assigns and notifies only when the value actually changes.
        /// </summary>
        public bool IsTerritoryListFlyoutOpen
        {
            get => _isTerritoryListFlyoutOpen;
            set => this.RaiseAndSetIfChangedTS(ref _isTerritoryListFlyoutOpen, value);
        }
        /// <summary>
        /// The current selection count fills the {0} placeholder, so three selected rows give "3
        /// Accounts Selected" with the default text.
        /// </summary>
        public string HasAccountsSelectedTitle => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ACCOUNTS_SELECTED,
                                                                                             MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                             "{0} Accounts Selected",
                                                                                             ItemListViewSelectedItems.Count.ToString());
        /// <summary>
        /// Deleting a list requires delete permission on both the list object and its item object.
        /// </summary>
        public bool IsAccountListDeleteable => _metadataProvider.CanDelete("account_list__v")
                                               && _metadataProvider.CanDelete("account_list_item__v");
        /// <summary>
        /// Editing requires update permission on lists and at least one entry in DataAcctList.
        /// </summary>
        public bool IsAccountListEditable => _metadataProvider.CanUpdate("account_list__v")
                                             && DataAcctList.Count > 0;

        public string TerritoryLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_TERRITORY,
                                                                                   MessageCatalogConstants.MSG_CAT_MYACCOUNTS,
                                                                                   "Territory");
        public string CreateNewListLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE_NEW_LIST,
                                                                                       MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                       "Create New List");
        /// <summary>
        /// Creating a list is also blocked whenever the page is in a child-account context.
        /// </summary>
        public bool CanCreateNewList => _metadataProvider.CanCreate("account_list__v") && !IsChildAccount;

        public string CancelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                                                                                MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                "Cancel");
        public string ExportListLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EXPORT_LIST,
                                                                                    MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                    "Export List");
        public string NewLabel => CommonMessageManager.GetNewMessage();
        public string ApplyLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY,
                                                                               MessageCatalogConstants.MSG_CAT_COMMON,
                                                                               "Apply");
        /// <summary>
        /// Unlike most labels here, this one passes its message key as a string literal rather than
        /// a catalog constant.
        /// </summary>
        public string EditListLabel => MessageManager.getMessageCatalogWithDefault("EDIT_LIST",
                                                                                  MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                  "Edit Lists");
        public string SaveLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE,
                                                                              MessageCatalogConstants.MSG_CAT_COMMON,
                                                                              "Save");
        public string CreateLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE,
                                                                                MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                "Create");
        public string LabelLabel => MessageManager.getMessageCatalogWithDefault("LABEL",
                                                                               MessageCatalogConstants.MSG_CAT_COMMON,
                                                                               "Label");
        /// <summary>
        /// Uses the literal "TABLET" category together with a literal key.
        /// </summary>
        public string ScheduleCallLabel => MessageManager.getMessageCatalogWithDefault("SCHEDULE_CALLS",
                                                                                      "TABLET",
                                                                                      "Schedule Calls");
        public string SendEmailLabel => ApprovedEmailUtils.SendEmailLabel;
        public string AddToListLabel => MessageManager.getMessageCatalogWithDefault("ADD_TO_LIST",
                                                                                   MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                   "Add to List");
        public string AddLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ADD,
                                                                             MessageCatalogConstants.MSG_CAT_COMMON,
                                                                             "Add");
        public string RemoveFromListLabel => MessageManager.getMessageCatalogWithDefault("REMOVE_FROM_LIST",
                                                                                        "TABLET",
                                                                                        "Remove from List");
        public string SelectLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ACCOUNT_SELECT,
                                                                                MessageCatalogConstants.MSG_CAT_ACCOUNT,
                                                                                "Select");
        public string SelectAllLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_SELECTALL,
                                                                                   MessageCatalogConstants.MSG_CAT_MYACCOUNTS,
                                                                                   "Select All");
        public string DeselectAllLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DESELECT_ALL,
                                                                                     MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                     "Deselect All");
        public string AccountViewsText => MessageManager.getMessageCatalogWithDefault("ACCOUNT_VIEW",
                                                                                     MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                     "Account Views");
        public string ChildAccountViewsText => MessageManager.getMessageCatalogWithDefault("CHILD_ACCOUNT_VIEW",
                                                                                         MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                         "Child Account Views");
        public string ListsText => MessageManager.getMessageCatalogWithDefault("LISTS",
                                                                              MessageCatalogConstants.MSG_CAT_COMMON,
                                                                              "LISTS");
        public string AccountViewText => MessageManager.getMessageCatalogWithDefault("ACCOUNT_VIEW",
                                                                                    MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                    "Account View");
        public string ChildAccountViewText => MessageManager.getMessageCatalogWithDefault("CHILD_ACCOUNT_VIEW",
                                                                                        MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                        "Child Account View");
        public bool DisplayAddToListCtrl
        {
            get => _displayAddToListCtrl;
            set => this.RaiseAndSetIfChangedTS(ref _displayAddToListCtrl, value);
        }
        public bool IsSelectAllAccounts
        {
            get => _isSelectAllAccounts;
            set => this.RaiseAndSetIfChangedTS(ref _isSelectAllAccounts, value);
        }
        /// <summary>
        /// The setter has no equality check, so assigning the same instance still raises a change
        /// notification.
        /// </summary>
        public VMActionItems VMActionFlyout
        {
            get => _vmActionFlyout;
            set
            {
                _vmActionFlyout = value;
                this.RaisePropertyChanged();
            }
        }
        public object GroupNameStartObject { get; set; }
        public string FilterText => TabletMessageManager.GetFilterMessage();
        public string ShowPersonAcctText => MessageManager.getMessageCatalogWithDefault("PERSON_ACCOUNTS",
                                                                                       MessageCatalogConstants.MSG_CAT_COMMON, 
                                                                                       "Person Accounts");
        public string ShowBusinessAcctText => MessageManager.getMessageCatalogWithDefault("BUSINESS_ACCOUNTS",
                                                                                       MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                       "Business Accounts");
        /// <summary>
        /// IsFilterApplied depends on this flag, so it is notified too. Refresh runs on every
        /// assignment, even when the value does not change.
        /// </summary>
        public bool PersonAcctFilter
        {
            get => _personAcctFilter;
            set
            {
                _personAcctFilter = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(IsFilterApplied));
                Refresh();
            }
        }
        /// <summary>
        /// Mirrors PersonAcctFilter: it stores the value in _busienssAcctFilter, notifies itself
        /// and IsFilterApplied, then calls Refresh.
        /// </summary>
        public bool BusinessAcctFilter
        {
            get => _busienssAcctFilter;
            set
            {
                _busienssAcctFilter = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(IsFilterApplied));
                Refresh();
            }
        }

        /// <summary>
        /// Acts only on an actual change, and then rebuilds the territory list through
        /// UpdateAllTerrList rather than calling Refresh.
        /// </summary>
        public bool IsClassicTabChecked
        {
            get
            {
                return _isClassicTabChecked;
            }
            set
            {
                if(_isClassicTabChecked != value)
                {
                    _isClassicTabChecked = value;
                    this.RaisePropertyChanged();
                    UpdateAllTerrList();
                }
            }
        }

        /// <summary>
        /// Unlike the classic tab flag, this setter notifies and calls Refresh on every assignment.
        /// </summary>
        public bool IsTableTabChecked
        {
            get
            {
                return _isTableTabChecked;
            }
            set
            {
                _isTableTabChecked = value;
                this.RaisePropertyChanged();
                Refresh();
            }
        }
        public string SearchWaterMark => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH,
                                                                                    MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                    "Search");
        /// <summary>
        /// The value is copied into RepoAccounts.MyAccountsSearchCriteria only when this instance
        /// is not the related-accounts page, so searching there leaves the My Accounts search
        /// untouched. Refresh then re-filters using IsMatchingSearchCriteria.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                this.RaisePropertyChanged();
                if (!IsForRelatedAccountsPage) RepoAccounts.MyAccountsSearchCriteria = value;
                Refresh();
            }
        }
        /// <summary>
        /// Visibility of the add-account button comes from the settings provider on every read.
        /// </summary>
        public bool ShowAddAccountBtn => TortenexSettingsProvider.CanCreateAccount();
        #endregion

        #region "***** View Commands *****"
        /// <summary>
        /// A new RelayCommand is created on every get. It exports this view model's list view to
        /// CSV.
        /// </summary>
        public RelayCommand ExportListCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ExportToCSV.ExportListViewToCSV(this);
                });
            }
        }
        /// <summary>
        /// Opens the territory flyout through its property, which notifies only when the value
        /// changes.
        /// </summary>
        public RelayCommand TerritoryListCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsTerritoryListFlyoutOpen = true;
                });
            }
        }
        /// <summary>
        /// Created once and cached in _addToListCtrlAddCommand. It can execute only while a list is
        /// selected in the add-to-list control.
        /// </summary>
        public RelayCommand AddToListCtrlAddCommand => _addToListCtrlAddCommand ?? (_addToListCtrlAddCommand = new RelayCommand(OnAddToListCtrlAddCommand, AddToListCtrlAddButtonEnabled));
        bool AddToListCtrlAddButtonEnabled() => SelectedAcctListInAddToListCtrl != null;
        #endregion
    }
}
