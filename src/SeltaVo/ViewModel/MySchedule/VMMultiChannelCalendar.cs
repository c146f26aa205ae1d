/*
 * Builds the calendar list of calls, medical events, approved emails and medical inquiries for one
 * account. Initialize registers this instance in SchedulerInfo, records the account and loads a
 * date window around the active date. After loading, one user query labels items owned by someone
 * other than the viewing user. The active date lives in SchedulerInfo, so changing it here also
 * syncs the other scheduler views.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.DataAccess;
using SeltaVo.Model;
using SeltaVo.Travel;
using SeltaVo.Utilities;
using SeltaVo.ViewModel.MySchedule;
using Tortenex.CrmDesktop.Common.Utilities.Helpers;
using SeltaVo.Services.Analytics;
using SeltaVo.Localization;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Side_By_Side;
using SeltaVo.View.MyScheduler;
using SeltaVo.Repository.Repositories;
using Tortenex.CrmDesktop.Universal.Services;
using SeltaVo.Repository;
using SeltaVo.Logging;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Settings;
using SeltaVo.Utilities.Settings;
using SeltaVo.Attachments;
using SeltaVo.Model.Trips;
using SeltaVo.ViewModel.Call;
using SeltaVo.Metadata;
using HtmlAgilityPack;
using SeltaVo.Repository.TODO;
using SeltaVo.Location;
using SeltaVo.Presentation;
using SeltaVo.Repository.ViewModelConverters;
using SeltaVo.Utilities.Common;

namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// Data flow runs Initialize, then LoadCalendarItems, then
    /// AppendUserNameToCallsCreatedByAnotherUser; Delete and ActiveDate act on the loaded Items
    /// afterwards.
    /// </summary>
    public class VMMultiChannelCalendar : VMBase
    {
        #region props

        private ObservableCollection<VMCalendarItem> _items = new();
        public ObservableCollection<VMCalendarItem> Items => _items;

        IAccountSunrisebar _AccountSunrisebar = null;

        /// <summary>
        /// Created lazily on first access and then reused, so Initialize and any bindings see the
        /// same instance.
        /// </summary>
        public IAccountSunrisebar AccountSunrisebar => _AccountSunrisebar ?? (_AccountSunrisebar = new VMAccountSunrisebar());

        public string Label_Today => SchedulerInfo.LABEL_Today;
        public string Label_View => SchedulerInfo.LABEL_View;
        public string Label_Edit => SchedulerInfo.LABEL_Edit;
        public string Label_Delete => SchedulerInfo.LABEL_DELETE;
        public string Label_AllDay => SchedulerInfo.TEXT_ALL_DAY;
        MAccount _accrec = null;
        public MAccount AccountRec { get => _accrec; set => _accrec = value; }
        /// <summary>
        /// An empty string, not null, is passed to the item loaders when no account is set.
        /// </summary>
        public string AccountId => AccountRec == null ? "" : AccountRec.id;
        public string PreferredOrPrimaryParentAccount = "";

        #endregion

        #region Ctor

        public VMMultiChannelCalendar(){
            // Uses the signed-in user's id as the viewing user; this is null if no user info is
            // available.
            _viewUser = MetadataProvider.GetUserInfo()?.userId;
        }

        public void Initialize(MAccount acct)
        {
            // This instance is registered in shared scheduler state before loading, so other
            // scheduler code can reach it.
            SchedulerInfo.vmMultiChannel = this;
            // Must run before the two following calls, because both read AccountRec or AccountId.
            AccountRec = acct;
            UpdatePreferredOrPrimaryParent();
            LoadCalendarItems();
            AccountSunrisebar.AccountId = AccountRec?.id;
        }

        private void UpdatePreferredOrPrimaryParent()
        {
            // Reset first so a stale name from a previous account never remains when the setting
            // is off or the account is null.
            PreferredOrPrimaryParentAccount = "";

            // The setting defaults to false, so the parent name is looked up only when it is
            // explicitly enabled.
            if(AccountRec != null && TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false))
            {
                PreferredOrPrimaryParentAccount = AccountUtils.GetPreferredOrPrimaryAccountName(AccountRec.id);
            }
        }

        /// <summary>
        /// A custom range is used only when both dates are given. If either is missing, the window
        /// spans seven whole months: three before the active month, the active month itself, and
        /// three after.
        /// </summary>
        public void LoadCalendarItems(DateTime? startDate = null, DateTime? endDate = null)
        {
            var items = new List<VMCalendarItem>();
            //1.
            if (startDate.HasValue && endDate.HasValue)
            {
                //load the calendar items for a specific date range
                DataDateStart = startDate.Value;
                DataDateEnd = endDate.Value;
            }
            else
            {
                // Example: for an active date on day 17, the start moves back to day 1 of that
                // month and then three months earlier.
                DataDateStart = GetMonthOffsetFirstDay(ActiveDate, -3);
                DataDateEnd = GetMonthOffsetLastDay(ActiveDate, 3);
            }
            // Each loader appends to the same list, so all four item kinds are merged before
            // sorting.
            MyScheduleCallFunc.AddMultiChannelItemsToList(DataDateStart, DataDateEnd, AccountId, items);
            //2.
            MyScheduleMedicalEventFunc.AddScheduleItemsToList(DataDateStart, DataDateEnd, AccountId, false, items);
            //3.
            MyScheduleApprovedEmailFunc.AddScheduleItemsToList(DataDateStart, DataDateEnd, AccountId, items);
            //4.
            MyScheduleMedicalInquiryFunc.AddScheduleItemsToList(DataDateStart, DataDateEnd, AccountId, items);
            //5.
            items.Sort();
            //9.
            _items.Clear();
            // A new collection instance replaces the old one, and the change is announced so a
            // binding to Items picks up the new instance.
            _items = new ObservableCollection<VMCalendarItem>(items);
            RaisePropertyChanged("Items");
            // Runs after Items is replaced, so the owner labels are applied to the new instances
            // that the binding shows.
            AppendUserNameToCallsCreatedByAnotherUser();
        }

        private void AppendUserNameToCallsCreatedByAnotherUser()
        {
            // Only call items carry an owner id; the nulls from non-call items are removed next,
            // and duplicates collapse to a single entry.
            var ownerIds = _items.Select(x => x.CallData?.ownerid__v).Distinct().ToList();
            ownerIds.RemoveAll(x => x == null);

            // If no owners were found, the user query is skipped entirely.
            if (ownerIds.Count == 0) return;

            var owners = new Dictionary<string, MUser>();
            var srvc = DataServiceFactory.GetInstance();
            srvc.ObjectName = "user__sys";
            var fieldsToSelect = new HashSet<string> { "id", "name__v" };
            var commaSeperatedOwnerIds = Tortenex.CrmDesktop.Common.Utilities.StringUtils.ToCommaSeperated(ownerIds);
            srvc.SelectFields = fieldsToSelect;
            srvc.WhereClause = $"id in {commaSeperatedOwnerIds}";

            srvc.Execute(true);
            foreach (var user in srvc.GetSObjects())
            {
                owners.Add(user.id, user as MUser);
            }

            foreach (var item in _items)
            {
                // A label is added only when the owner differs from the viewing user and that
                // owner was returned by the query, for example "(name) " in front of the title.
                if (item.CallData != null && !string.IsNullOrEmpty(item.CallData.ownerid__v) 
                    && item.CallData.ownerid__v != ViewUserId && owners.ContainsKey(item.CallData.ownerid__v))
                {
                    var user = owners[item.CallData.ownerid__v];
                    item.OwnerTitleMC = $"({user.name__v}) ";
                }
            }
        }

        /// <summary>
        /// Called when the "delete calendar item" button is clicked in the preview.
        /// Note - this will also delete all of its child items
        /// For example, if this item is the parent approved email (has scheduled email children), all the children will get deleted as well
        /// </summary>
        /// <param name="item">Clicked calendar item</param>
        public void Delete(VMCalendarItem item)
        {
            // The item and its children are deleted in the data store first. Then every loaded
            // entry with the same Id and ItemType is removed from the list.
            item.DeleteCalendarItem(true);
            var itemsToRemove = new List<VMCalendarItem>();

            foreach (var i in Items)
            {
                if (i.Id.Equals(item.Id))
                {
                    if (i.ItemType.Equals(item.ItemType))
                    {
                        itemsToRemove.Add(i);
                    }
                }
            }

            // Removal happens in a second loop because removing from Items while enumerating it
            // would invalidate the enumeration.
            foreach (var i in itemsToRemove)
            {
                Items.Remove(i);
            }
        }

        /// <summary>
        /// Truncates to midnight and steps back to day 1 before adding months, so the result never
        /// depends on the day-of-month. For example, day 17 minus 16 days gives day 1.
        /// </summary>
        private DateTime GetMonthOffsetFirstDay(DateTime date, int offset)
        {
            date = date.Date;
            date = date.AddDays(-(date.Day - 1));
            date = date.AddMonths(offset);
            return date;
        }

        private DateTime GetMonthOffsetLastDay(DateTime date, int offset)
        {
            // Example: an offset of 3 takes the first day of the fourth month ahead, and the line
            // below steps back one day to the last day of the third month ahead.
            date = GetMonthOffsetFirstDay(date, offset + 1);
            //Go back one day
            date = date.AddDays(-1);
            return date;
        }
        #endregion
        #region Active Date

        public DateTime ActiveDate
        {
            get => SchedulerInfo.ActiveDate;
            // The value is stored in SchedulerInfo, so every view sharing that state sees it. The
            // description text and view sync run before the change notification is raised.
            set
            {
                SchedulerInfo.ActiveDate = value;
                ActiveDateChanged();
                RaisePropertyChanged("ActiveDate");
            }
        }

        private string _activeDateDescriptionText;
        public string ActiveDateDescriptionText
        {
            get => _activeDateDescriptionText;
            set => SetProperty(ref _activeDateDescriptionText, value);
        }

        private void ActiveDateChanged()
        {
            DateTime priorValue = ActiveDate;

            RefreshActiveDateDescriptionText();
            // The Month view type is passed so the sync knows which view originated the change.
            SchedulerInfo.SyncViewsInScheduler(priorValue, CalendarViewType.Month);
        }

        private void RefreshActiveDateDescriptionText()
        {
            ActiveDateDescriptionText = LocalizationUtils.getMonthYearOrYearMonth(ActiveDate);
        }
        #endregion

        public DateTime DataDateStart { get; set; }
        public DateTime DataDateEnd { get; set; }

        private string _viewUser;
        public string ViewUserId
        {
            get => _viewUser;
            set
            {
                // The notification is raised only on a real change.
                if(_viewUser != value)
                {
                    _viewUser = value;
                    RaisePropertyChanged("ViewUserId");
                }
            }
        }
    }
}
