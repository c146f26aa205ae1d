/*
 * Wraps one record shown on the schedule calendar in a bindable view model: a call, call cycle
 * entry, time off, external calendar event, medical event, sent email, medical inquiry or
 * multichannel activity. The record is held in ItemData and selected by ItemType; the typed
 * accessors cast ItemData, and most properties switch on ItemType to build labels, time ranges,
 * grid slot positions and permission flags for the calendar views. Navigation methods build a view
 * model through IViewModelBuilder and pass it to INavigationService, pausing auto-sync merge
 * before a call is opened or any item is deleted. A colour choice flows from the picker through
 * SelectedColorName and the PropertyChanged handler wired in the constructor into a save of one
 * field. Several getters have side effects: GetTimeDurationString sets EndTime, and
 * HasCallConflict and IsRemoteMeetingScheduledError set RemoteMeetingErrorLabel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI.Popups;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.MySchedule;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.EngageMeeting;
using SeltaVo.ViewModel.Interfaces;
using FontFamily = Microsoft.UI.Xaml.Media.FontFamily;
using Thickness = Microsoft.UI.Xaml.Thickness;



namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// The debugger evaluates TimeDuration to build this text, and for a timed call or call cycle
    /// entry that getter sets EndTime and raises its change notification, so inspecting an item in
    /// the debugger can change its state.
    /// </summary>
    [DebuggerDisplay("Title={Title}, StartTime={StartTime}, EndTime={EndTime}, CategoryColor={CategoryColor}, TimeDuration={TimeDuration}, Status={Status}, CallLocation={CallLocation}")]
    public class VMCalendarItem: TortenexObservableObject, IComparable<VMCalendarItem>
    {
        /// <summary>
        /// A new GUID per instance, so two view models wrapping the same record get different
        /// values; this is separate from Id, which carries the record id.
        /// </summary>
        public readonly string UniqueItemId = Guid.NewGuid().ToString();
        /// <summary>
        /// Exclusive upper bound for slot indexes; AdjustEndTimeSlot clamps an end slot to
        /// TimeSlot_Number - 1, which is 95.
        /// </summary>
        public const int TimeSlot_Number = 96;    // 96 = 24 * 60 / 15 slots
        /// <summary>
        /// Slot width in minutes; GetTimeSlot divides the minutes since midnight by this value.
        /// </summary>
        public const int TimeSlot_Minutes = 15;
        /// <summary>
        /// Half of TimeSlot_Height, in the same units.
        /// </summary>
        public const int TimeSlot_Half_Height = 20;
        public const int TimeSlot_Height = 40;

        /// <summary>
        /// Minutes assumed when Duration is zero or negative (GetTimeDurationString,
        /// InitializeTimeDuration, CallAddDuration) and when a call cycle entry has no duration__v
        /// (CyclePeriodTime).
        /// </summary>
        public const int Default_Call_Duration = 30;

        bool _isMultiChannelData = false;
        /// <summary>
        /// Resolved through the service locator when the instance is created, so the locator has to
        /// be configured before any calendar item is constructed; it supplies labels, field
        /// definitions, object types and update permission.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider =
            ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Filled by the RemoteMeeting getter on its first successful lookup; nothing in this class
        /// clears it again.
        /// </summary>
        SeltaVo.Model.MRemoteMeeting _remoteMeeting;
        /// <summary>
        /// Resolved once per instance; IsInternetConnected asks it on every read.
        /// </summary>
        private readonly IInternetConnectionCheckService _internetCheck = ServiceLocator.Current.GetInstance<IInternetConnectionCheckService>();

        /// <summary>
        /// The three strings passed to MCallPlanning.getConflictedCallsForAccount; null until
        /// SetTimeConflictParameters receives three non-empty values.
        /// </summary>
        private Tuple<string, string, string> _calcConflictParameters;
        /// <summary>
        /// Null means the conflict check has not produced a result yet; HasCallConflict computes it
        /// lazily and its setter can overwrite it.
        /// </summary>
        private bool? _hasCallConflict = null;
        private bool _isSelected = false;
        /// <summary>
        /// Serves as the timestamp shown for sent emails and medical inquiries and as the counting
        /// start in DaySpanFromCurrentDate; OpenAccount and ViewMultiChannelCalendar also move the
        /// scheduler to this day.
        /// </summary>
        private DateTime _currentDate;
        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// Prefix that TitleMC puts directly in front of a call's record type name.
        /// </summary>
        private string _ownerTitleMC = null;
        /// <summary>
        /// Title turns null into an empty string, but TitleWithParent reads this field directly and
        /// so can return null.
        /// </summary>
        private string _title = null;
        private string _externalCalendarTitle = null;
        private bool _allDay = false;
        private bool _unavailableToSchedule = false;
        private string _id = null;
        private bool _canDrag = false;
        private string _address = null;
        /// <summary>
        /// Created once and only exposed through a getter, so callers add and remove actions on
        /// this same collection.
        /// </summary>
        private ObservableCollection<EnumItemAction> _actions = new ObservableCollection<EnumItemAction>();
        /// <summary>
        /// A newly created item counts as a call until ItemType is assigned, so call-specific
        /// getters apply by default.
        /// </summary>
        private EnumCalendarDataType _itemType = EnumCalendarDataType.call2__v;
        private string _status = null;
        /// <summary>
        /// Length in minutes; read by the end-time, slot and day-span calculations and by
        /// CompareTo.
        /// </summary>
        private int _duration = 0;
        private string _selectedColorName = null;
        private object _itemData = null;
        /// <summary>
        /// Left null until MultiChannelActivityLines is first read, which then creates an empty
        /// collection.
        /// </summary>
        private ObservableCollection<VMMultichannelActivityLine> _multiChannelActivityLines = null;
        private bool _isColorPickerVisible = false;
        private bool _isMoreIconMenuVisible = false;
        /// <summary>
        /// Names of user attendees; the list has no setter, so callers fill it through
        /// UserAttendees.
        /// </summary>
        private List<string> _UserAttendees = new List<string>();
        private List<MCall> _UserAttendeeCalls = new List<MCall>();
        /// <summary>
        /// Attendee calls of this call; CallIsSigned, CallIsSampleCarded and
        /// SampleTransactionCreated also inspect these records.
        /// </summary>
        private List<MCall> _CallAttendees = new List<MCall>();
        /// <summary>
        /// Starts empty rather than null, so IsCallIndividualWithLocation is false until a location
        /// is assigned.
        /// </summary>
        private string _callLocation = "";
        /// <summary>
        /// Starts empty, which makes the first read of CallDetails load the details.
        /// </summary>
        ObservableCollection<CallDetail> _callDetails = new ObservableCollection<CallDetail>();
        private bool _categoryBorderColorChanged;
        private string _remoteMeetingErrorLabel;

        /// <summary>
        /// Wires the colour commands and subscribes the item to its own PropertyChanged so a colour
        /// choice is saved; Cleanup removes that subscription.
        /// </summary>
        public VMCalendarItem()
        {
            // ExecuteShowColorPickerCommand checks CanExecuteShowColorPickerCommand again itself,
            // so the picker stays closed even when the command is invoked directly.
            ShowColorPickerCommand = new RelayCommand(ExecuteShowColorPickerCommand, CanExecuteShowColorPickerCommand);
            CloseColorPickerCommand = new RelayCommand(ExecuteCloseColorPickerCommand);
            ResetCommand = new RelayCommand(ExecuteResetCommand);
            // The handler reacts only to SelectedColorName; every other property change passes
            // through it without effect.
            PropertyChanged += VMCalendarItem_PropertyChanged;
        }

        /// <summary>
        /// Call cycle entries and multichannel activities have no case here, so opening them does
        /// nothing.
        /// </summary>
        public void OpenCalendarItem(bool edit)
        {
            switch (ItemType)
            {
                case EnumCalendarDataType.call2__v:
                    OpenCall(edit);
                    break;
                case EnumCalendarDataType.time_off_territory__v:
                    OpenToT(edit);
                    break;
                case EnumCalendarDataType.external_calendar_event__v:
                    OpenExternal(edit);
                    break;
                case EnumCalendarDataType.medical_event__v:
                    OpenMedicalEvent(edit);
                    break;
                case EnumCalendarDataType.sent_email__v:
                    OpenSentEmail(edit);
                    break;
                case EnumCalendarDataType.medical_inquiry__v:
                    OpenMedInq(edit);
                    break;
            }
        }

        public void OpenCallInEdit()
        {
            OpenCall(true);
        }

        /// <summary>
        /// The day view is moved to CurrentDate before the item opens read-only.
        /// </summary>
        public void ViewCall()
        {
            // Ensure that that scheduler views match the current calendar view date
            SchedulerInfo.SyncViewsInScheduler(this.CurrentDate, CalendarViewType.Day);
            // Dispatches on ItemType, so every supported item type opens in view mode, not only
            // calls.
            OpenCalendarItem(false);
        }

        /// <summary>
        /// Opens the account's multichannel calendar, first moving the scheduler day view to the
        /// given date. A medical event with no account opens nothing.
        /// </summary>
        public void ViewMultiChannelCalendarByDate(DateTime dateTime)
        {
            // Ensure that that scheduler views match the current calendar view date
            SchedulerInfo.SyncViewsInScheduler(dateTime, CalendarViewType.Day);

            // A call cycle entry opens the calendar of its account; an entry whose account
            // reference is not loaded opens nothing.
            if (IsDataCallCycle)
            {
                SObject cycleAccount = CallCycleData.GetParent("account__vr");
                if (cycleAccount != null)
                {
                    // The loaded account is passed under the key "Model" together with its id and
                    // object type.
                    var extraParams = new Dictionary<string, object> { { "Model", cycleAccount } };
                    ServiceLocator.Current.GetInstance<INavigationService>()
                        .Navigate("MultiChannelCalendar",
                            ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                                .CreateInstance(cycleAccount.id, "account__v", cycleAccount.object_type__v,
                                    eObjectState.Normal, extraParams));
                }
            }
            else if (IsDataMedicalEvent)
            {
                // For a medical event no extra parameters are passed; the account id and record
                // type come from the event's helper functions.
                string accountId = MyScheduleMedicalEventFunc.MedicalEventAccountId(MedicalEventData);
                string accountPersonAccountRecordTypeId =
                    MyScheduleMedicalEventFunc.MedicalEventUserAccountRecordTypeId(MedicalEventData);

                //if account link exist on medical event, bring up multichannel calendar with the account
                if (!string.IsNullOrEmpty(accountId))
                {
                    ServiceLocator.Current.GetInstance<INavigationService>()
                        .Navigate("MultiChannelCalendar",
                            ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                                .CreateInstance(accountId, "account__v", accountPersonAccountRecordTypeId,
                                    eObjectState.Normal, null));
                }
            }
            else
            {
                // Assumes CallData is set; another item type reaching this branch would throw.
                MAccount callAccount = CallData.GetParent("account__vr") as MAccount;
                // When the account reference is missing, callAccount is null, the "Model" entry
                // holds null and the record type passed is null, while the account id still comes
                // from CallData.account__v.
                var extraParams = new Dictionary<string, object> { { "Model", callAccount } };
                ServiceLocator.Current.GetInstance<INavigationService>()
                    .Navigate("MultiChannelCalendar",
                        ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                            .CreateInstance(CallData.account__v, "account__v", callAccount?.object_type__v,
                                eObjectState.Normal, extraParams));
            }
        }

        /// <summary>
        /// Uses the day the item is currently shown on as the target date.
        /// </summary>
        public void ViewMultiChannelCalendar()
        {
            //Ensure that that scheduler views match the current calendar view date
            ViewMultiChannelCalendarByDate(CurrentDate);
        }

        /// <summary>
        /// Calls the user cannot access show an error and do not open. Auto-sync merge is paused
        /// before navigating to the call.
        /// </summary>
        public void OpenCall(bool edit)
        {
            // Any item that is not a call returns here without a message.
            if (CallData == null) return;

            if (VMCallUtils.ShowNoAccessToCallError(CallData))
            {
                return;
            }

            // Merge is paused before the call view model is built; unlike DeleteCalendarItem, this
            // method does not restore the merge status itself.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            // The edit flag only chooses between Edit and Normal state; the same view key
            // "call2__v" is used for both.
            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(CallData.id, "call2__v",
                CallData.object_type__v, edit ? eObjectState.Edit : eObjectState.Normal);
            navigationService.Navigate("call2__v", vm);
        }

        /// <summary>
        /// ToTData is dereferenced without a check, so this is reached only when ItemData holds a
        /// time off record; OpenCalendarItem guarantees that through its switch.
        /// </summary>
        public void OpenToT(bool edit)
        {
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(ToTData.id,
                "time_off_territory__v", ToTData.object_type__v, edit ? eObjectState.Edit : eObjectState.Normal);
            navigationService.Navigate("time_off_territory__v", vm);
        }

        /// <summary>
        /// ExternalCalendarData is dereferenced without a check; the item must wrap an external
        /// calendar event.
        /// </summary>
        public void OpenExternal(bool edit)
        {
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(ExternalCalendarData.id,
                "external_calendar_event__v", ExternalCalendarData.object_type__v, edit ? eObjectState.Edit : eObjectState.Normal);
            navigationService.Navigate("external_calendar_event__v", vm);
        }

        public void ViewToT()
        {
            OpenToT(false);
        }

        public void EditToT()
        {
            OpenToT(true);
        }

        public void OpenMedicalEventInView()
        {
            OpenMedicalEvent(false);
        }

        public void OpenMedicalEventInEdit()
        {
            OpenMedicalEvent(true);
        }

        /// <summary>
        /// MedicalEventData is read without a null check; OpenCalendarItem and the view and edit
        /// helpers call this only for medical events.
        /// </summary>
        public void OpenMedicalEvent(bool edit)
        {
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(MedicalEventData.id,
                "medical_event__v", MedicalEventData.object_type__v, edit ? eObjectState.Edit : eObjectState.Normal);
            navigationService.Navigate("medical_event__v", vm);
        }

        /// <summary>
        /// Needs ItemData to be a sent email, since SentEmailData is dereferenced directly.
        /// </summary>
        public void OpenSentEmail(bool edit)
        {
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(SentEmailData.id,
                "sent_email__v", SentEmailData.object_type__v, edit ? eObjectState.Edit : eObjectState.Normal);
            navigationService.Navigate("sent_email__v", vm);
        }

        /// <summary>
        /// Needs ItemData to be a medical inquiry, since MedInqData is dereferenced directly.
        /// </summary>
        public void OpenMedInq(bool edit)
        {
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(MedInqData.id,
                "medical_inquiry__v", MedInqData.object_type__v, edit ? eObjectState.Edit : eObjectState.Normal);
            navigationService.Navigate("medical_inquiry__v", vm);
        }

        public void OpenMedicalEventUserAccount()
        {
            // Non-medical items return without doing anything.
            if (!IsDataMedicalEvent)
            {
                return;
            }

            string accountId = MyScheduleMedicalEventFunc.MedicalEventAccountId(MedicalEventData);
            string accountPersonAccountRecordTypeId =
                MyScheduleMedicalEventFunc.MedicalEventUserAccountRecordTypeId(MedicalEventData);

            //if account link exist on medical event, bring up account edit page
            if (!string.IsNullOrEmpty(accountId))
            {
                // Opens the account in view state with the record type derived from the event,
                // without extra parameters.
                INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountId,
                    "account__v", accountPersonAccountRecordTypeId, eObjectState.Normal);
                navigationService.Navigate("account__v", vm);
            }
        }

        /// <summary>
        /// Uses the displayed day as the scheduler date.
        /// </summary>
        public void OpenAccount()
        {
            OpenAccountByDate(CurrentDate);
        }

        /// <summary>
        /// Child account calls open the child account, event-based calls the medical event, and
        /// others the call's account. Sent emails and inquiries use the account already shown in
        /// the multichannel view.
        /// </summary>
        public void OpenAccountByDate(DateTime date)
        {

            // Ensure that that scheduler views match the current calendar view date
            SchedulerInfo.SyncViewsInScheduler(date, CalendarViewType.Day);

            // Time off, external events, medical events and multichannel activities have no case,
            // so for them this method only moves the scheduler view.
            switch (ItemType)
            {
                case EnumCalendarDataType.call2__v:
                    INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                    // The child account check comes first, so a call that is both a child account
                    // call and event based opens the child account while the setting is enabled.
                    if (TortenexSettings.EnableChildAccount && IsChildAccountCall)
                    {
                        // The child account reference is used without a null check;
                        // IsChildAccountCall implies that reference is loaded.
                        SObject childAccount = CallData.GetParent("child_account__vr");
                        navigationService.Navigate("child_account__v",
                            ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(childAccount.id,
                                "child_account__v", null, eObjectState.Normal));
                    }
                    else if (IsEventBasedCall)
                    {
                        // The event id comes from the call's field, so a missing event reference
                        // only leaves the record type null.
                        SObject medicalEvent = CallData.GetParent("medical_event__vr");
                        navigationService.Navigate("medical_event__v",
                            ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                                .CreateInstance(CallData.medical_event__v, "medical_event__v",
                                    medicalEvent != null ? medicalEvent.object_type__v : null, eObjectState.Normal));
                    }
                    else
                    {
                        // The account id comes from CallData.account__v; a missing account
                        // reference only drops the record type.
                        SObject account = CallData.GetParent("account__vr");
                        navigationService.Navigate("account__v",
                            ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                                .CreateInstance(CallData.account__v, "account__v",
                                    account != null ? account.object_type__v : null, eObjectState.Normal));
                    }

                    break;
                case EnumCalendarDataType.call_cycle_entry__v:
                    INavigationService navigationService1 = ServiceLocator.Current.GetInstance<INavigationService>();
                    // Uses the entry's account field for the id and its loaded reference, when
                    // present, for the record type.
                    SObject cycleAccount = CallCycleData.GetParent("account__vr");
                    navigationService1.Navigate("account__v",
                        ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                            .CreateInstance(CallCycleData.account__v, "account__v",
                                cycleAccount != null ? cycleAccount.object_type__v : null, eObjectState.Normal));
                    break;
                case EnumCalendarDataType.sent_email__v:
                    // The account comes from the multichannel view rather than from the email
                    // record itself.
                    MAccount SentEmailAccount = SchedulerInfo.vmMultiChannel.AccountRec;
                    if (SentEmailAccount != null)
                    {
                        ServiceLocator.Current.GetInstance<INavigationService>()
                            .Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(SentEmailAccount.id, "account__v",
                        SentEmailAccount != null ? SentEmailAccount.object_type__v : null, eObjectState.Normal));
                    }

                    break;
                case EnumCalendarDataType.medical_inquiry__v:
                    MAccount MedInqAccount = SchedulerInfo.vmMultiChannel.AccountRec;
                    if (MedInqAccount != null)
                    {
                        ServiceLocator.Current.GetInstance<INavigationService>()
                            .Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(MedInqAccount.id, "account__v",
                                MedInqAccount != null ? MedInqAccount.object_type__v : null, eObjectState.Normal));
                    }

                    break;
            }
        }

        public void ShowMoreIconMenu()
        {
            IsMoreIconMenuVisible = true;
        }

        /// <summary>
        /// The delete runs from the warning's confirm callback, not after the await returns.
        /// </summary>
        public async Task DeleteWithConfirmation()
        {
            // The warning gets the catalog confirmation text plus localized Delete and Cancel
            // labels, with "Delete" and "Cancel" as fallbacks; processDelete is handed in as the
            // confirm handler.
            TortenexWarning alert = new TortenexWarning(
                MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE,
                    MessageCatalogConstants.MSG_CAT_COMMON, new[] { "Are you sure?" }),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), processDelete
            );
            // Returns once the warning has been shown; whether a delete happened is not reported
            // to the caller.
            await alert.Show();
        }

        /// <summary>
        /// Signature matches a routed event handler so the warning can invoke it; it deletes with
        /// the default automatic send.
        /// </summary>
        void processDelete(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            DeleteCalendarItem();
        }

        /// <summary>
        /// Hides the more-icon menu while the dialog is open and shows it again if the user
        /// cancels. Returns true only when the delete ran.
        /// </summary>
        public async Task<bool> DeleteCalendarItemWithConfirmation()
        {
            // The menu is hidden before the dialog so both are not visible together.
            IsMoreIconMenuVisible = false;
            // A false result means the user cancelled, which restores the menu and reports no
            // delete.
            if (!await ServiceLocator.Current.GetInstance<IDialogServiceMySchedule>().ShowDeleteCallReportConfirmationDialog())
            {
                IsMoreIconMenuVisible = true;
                return false;
            }

            DeleteCalendarItem();

            return true;
        }

        /// <summary>
        /// Deletes the underlying record and, for a call, its attendee child calls too. Merge is
        /// paused before the write and restored to the navigation's state afterward, so auto-sync
        /// does not merge while the delete is in progress.
        /// </summary>
        public void DeleteCalendarItem(bool triggerAutoSend = true)
        {
            // Merge is paused for every item type, including those that have nothing to delete.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            SObject obj = null;
            IDataService manager = DataServiceFactory.GetInstance();
            // Set only for calls, so attendee removal is attempted only after a call delete.
            string related_id = string.Empty;
            // Sent emails and medical inquiries have no case, leaving obj null: nothing is
            // deleted, but merge status is still restored and a send is triggered.
            switch (ItemType)
            {
                case EnumCalendarDataType.call2__v:
                    obj = CallData;
                    // CallData is dereferenced here, so a call item must carry a call record.
                    related_id = CallData.id;
                    break;
                case EnumCalendarDataType.call_cycle_entry__v:
                    obj = CallCycleData;
                    break;
                case EnumCalendarDataType.time_off_territory__v:
                    obj = ToTData;
                    break;
                case EnumCalendarDataType.external_calendar_event__v:
                    obj = ExternalCalendarData;
                    break;
                case EnumCalendarDataType.medical_event__v:
                    obj = MedicalEventData;
                    break;
                case EnumCalendarDataType.multichannel_activity__v:
                    obj = MultiChannelActivityData;
                    break;
            }

            // Stays false when there is no record, so attendee cleanup is skipped.
            bool isSucceeded = false;
            if (obj != null)
            {
                // Reloads by id; when the stored record carries a different id, that record is
                // deleted instead, and for a call its id becomes the parent id used to remove
                // attendees.
                SObject cur_obj = DataServiceUtils.GetObjectFromId(ItemType.ToString(), obj.id);
                if (cur_obj != null && !string.Equals(cur_obj.id, obj.id))
                {
                    obj = cur_obj;
                    if (ItemType == EnumCalendarDataType.call2__v)
                    {
                        related_id = obj.id;
                    }
                }
                // The result of the data service decides whether attendee calls are removed.
                isSucceeded = manager.Delete(obj);
            }
            //remove attendee calls of deleted call2 items
            if (isSucceeded && ItemType == EnumCalendarDataType.call2__v)
            {
                // Guards against a call whose id is empty, which would otherwise match attendee
                // rows with an empty parent.
                if (!string.IsNullOrEmpty(related_id))
                {
                    // A new connection is opened for this delete and closed by the using block.
                    using (SQLiteConnection dbCon = DbFunc.NewDbConn)
                    {
                        SQLiteCommand sqlCommand = dbCon.CreateCommand();
                        try
                        {
                            // Attendee calls may point at the parent through either its id or its
                            // mobile id, so both are matched when a mobile id exists.
                            if (string.IsNullOrEmpty(obj.mobile_id__v))
                            {
                                // The value is bound to the ? placeholder rather than written into
                                // the SQL text.
                                sqlCommand.CommandText = "Delete from call2__v where parent_call__v = ?";
                                sqlCommand.Bind(related_id);
                            }
                            else
                            {
                                sqlCommand.CommandText =
                                    "Delete from call2__v where parent_call__v = ? or parent_call__v = ?";
                                // Binds are positional, so the id must be bound before the mobile
                                // id to match the placeholder order.
                                sqlCommand.Bind(related_id);
                                sqlCommand.Bind(obj.mobile_id__v);
                            }

                            // Deletes every attendee call pointing at the parent; zero matching
                            // rows is not an error.
                            sqlCommand.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            // A failed attendee delete is only logged; the parent is already gone
                            // and the method still restores merge status and triggers sending.
                            Logger.Info("Error delete calendar item", e.Message);
                        }
                        finally
                        {
                            // The command is disposed whether or not the delete succeeded.
                            sqlCommand.Dispose();
                        }
                    }
                }
            }

            // Restores merge to whatever the helper reports for the current navigation, instead of
            // simply turning it back on.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>()
                .SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            // Callers deleting several items can pass false and trigger one send themselves.
            if (triggerAutoSend) RealTimeSyncUtils.TriggerAutoSend();
        }

        /// <summary>
        /// The setter raises a change even when the value is the same.
        /// </summary>
        public bool IsMultiChannelData
        {
            get
            {
                return this._isMultiChannelData;
            }
            set
            {
                this._isMultiChannelData = value;
                this.RaisePropertyChanged("IsMultiChannelData");
            }
        }

        /// <summary>
        /// Every typed accessor casts ItemData with "as", so it returns null when ItemData holds
        /// another type; ItemType is expected to agree with the type of ItemData.
        /// </summary>
        public MCall CallData
        {
            get
            {
                return ItemData as MCall;
            }
        }

        public MCallCycleEntry CallCycleData
        {
            get
            {
                return ItemData as MCallCycleEntry;
            }
        }

        public MToT ToTData
        {
            get
            {
                return ItemData as MToT;
            }
        }

        public MExternalCalendarEvent ExternalCalendarData
        {
            get
            {
                return ItemData as MExternalCalendarEvent;
            }
        }

        public MMedicalEvent MedicalEventData
        {
            get
            {
                return ItemData as MMedicalEvent;
            }
        }

        public MSentEmail SentEmailData
        {
            get
            {
                return ItemData as MSentEmail;
            }
        }

        public MMedicalInquiry MedInqData
        {
            get
            {
                return ItemData as MMedicalInquiry;
            }
        }

        public MMultiChannelActivity MultiChannelActivityData
        {
            get
            {
                return ItemData as MMultiChannelActivity;
            }
        }

        /// <summary>
        /// An MS Teams call keeps its meeting id in a separate field from other remote meeting
        /// types.
        /// </summary>
        private string RemoteMeetingId
        {
            get
            {
                // Returns null for non-call items and for calls without a remote meeting, which
                // also stops RemoteMeeting from looking anything up.
                if(CallData == null || CallData.RemoteMeetingType == RemoteMeetingType.None)
                {
                    return null;
                }

                return CallData.RemoteMeetingType == RemoteMeetingType.MSTeams
                    ? CallData.ms_teams_remote_meeting__v
                    : CallData.remote_meeting__v;
            }
        }
        
        /// <summary>
        /// Loaded once and cached. A null result is not cached, so a missing meeting is looked up
        /// again on every read.
        /// </summary>
        public MRemoteMeeting RemoteMeeting
        {
            get
            {
                // Only the cached meeting is checked; a change of CallData after the first
                // successful load keeps the earlier meeting.
                if (_remoteMeeting == null)
                {
                    if (string.IsNullOrEmpty(RemoteMeetingId))
                    {
                        return null;
                    }
                    
                    // Looks the meeting up by the id chosen for the meeting type.
                    _remoteMeeting = EngageMeetingUtils.GetRemoteMeeting(this.RemoteMeetingId);
                }

                return _remoteMeeting;
            }
        }
        
        /// <summary>
        /// Reading this getter can set RemoteMeetingErrorLabel as a side effect, either to the
        /// not-scheduled warning or, through IsAllRemoteMeetingInvitesSent, to the partial-invite
        /// count.
        /// </summary>
        public bool IsRemoteMeetingScheduledError
        {
            get
            {
                // no remote meeting is set
                if (CallData == null || RemoteMeeting == null || string.IsNullOrEmpty(RemoteMeetingId))
                {
                    return false;
                }

                // A scheduled meeting is an error only for an Engage meeting with invitations
                // enabled where some attendee was not invited.
                if (RemoteMeeting.scheduled__v)
                {
                    // Sending invitations must be enabled for the remote meeting entry point,
                    // otherwise a scheduled meeting never counts as an error.
                    if (CallData.RemoteMeetingType == RemoteMeetingType.Engage
                        && VMEngageMeetingSchedule.IsSendInvitationsEnabled(ApprovedEmailEntryPoint.RemoteMeeting)
                        && !IsAllRemoteMeetingInvitesSent())
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    // A meeting that exists but is not scheduled always counts as an error and
                    // sets the warning text before falling through to return true.
                    RemoteMeetingErrorLabel =
                        MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SCHEDULE_WARNING",
                            MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Remote Meeting is not fully scheduled.");
                }

                return true;
            }
        }

        /// <summary>
        /// Counts the host call plus its account attendee calls against the sent invitation emails.
        /// Example: 4 calls and 3 emails give "1 of 4 attendees have not been invited".
        /// </summary>
        public bool IsAllRemoteMeetingInvitesSent()
        {
            // The attendee call list returned here is extended with the host call, so the count
            // includes the host.
            var calls = VMEngageMeetingSchedule.GetAccountAttendeeCalls(CallData);

            // add the current call
            calls.Add(CallData);

            // Get all sent emails for the call report ids
            var approvedEmails = VMEngageMeetingSchedule.getRemoteMeetingSentEmailsForCall(calls, RemoteMeeting, true);

            // A zero or negative difference, meaning at least as many sent emails as calls, counts
            // as all invited and leaves the label unchanged.
            var noOfMail = calls.Count - approvedEmails.Count;
            if (noOfMail > 0)
            {
                RemoteMeetingErrorLabel = string.Format(MessageManager.getMessageCatalogWithDefault("INVITATIONS_SENT_PARTIAL", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "{0} of {1} attendees have not been invited"), noOfMail, calls.Count);
                return false;
            }

            return true;
        }

        public bool IsInternetConnected
        {
            get
            {
                // Checks the connection on each read; nothing is cached.
                return _internetCheck.CheckInternet();
            }
        }

        /// <summary>
        /// A saved call is locked once it is signed, sample-carded or has a sample transaction;
        /// other calls are locked when editing is not allowed. Time off and external events are
        /// always locked here; inquiries and unlisted types never are.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                bool bLocked = false;
                switch (this.ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                        // Locking of a saved call depends on signature, sample card and sample
                        // transaction; a planned or submitted call falls back to edit permission.
                        if (CallStatusIsSaved)
                        {
                            bLocked = CallIsSignedOrSampleCardedOrSampleTranCreated;
                        }
                        else
                        {
                            bLocked = !IsAllowedEdit;
                        }

                        break;
                    case EnumCalendarDataType.time_off_territory__v:
                        // Time off and external events are shown locked in the calendar whatever
                        // their edit permission.
                        bLocked = true;
                        break;
                    case EnumCalendarDataType.external_calendar_event__v:
                        bLocked = true;
                        break;
                    case EnumCalendarDataType.medical_event__v:
                        bLocked = !IsAllowedEdit;
                        break;
                    case EnumCalendarDataType.medical_inquiry__v:
                        break;
                }

                return bLocked;
            }
        }

        public string MedicalInquiryTitle
        {
            get
            {
                // Returns an empty string when the metadata has no description of the inquiry
                // object.
                DescribeObjectResult describeObjectResult = _metadataProvider.GetDescribeObjectResult("medical_inquiry__v");
                return null != describeObjectResult ? describeObjectResult.Label : string.Empty;
            }
        }

        public string EventDescription
        {
            get
            {
                string strDes = "";
                // The description is returned only when the metadata provider has a definition for
                // description__v; otherwise the event's text is hidden.
                if (IsDataMedicalEvent && _metadataProvider.GetFieldDefn("medical_event__v", "description__v", true) != null)
                {
                    strDes = MedicalEventData.description__v;
                }
                return strDes;
            }
        }

        public bool HasDataEventDescription
        {
            get
            {
                // Evaluates EventDescription, so it does the same metadata lookup.
                return !string.IsNullOrEmpty(this.EventDescription);
            }
        }
        public string DateText
        {
            get
            {
                // Uses the short date pattern "d" of the localization culture.
                return LocalizationUtils.DateToString(StartTime, "d");
            }
        }       
        public string CurrentDateText
        {
            get
            {
                return LocalizationUtils.DateToString(CurrentDate, "d");
            }
        }
        /// <summary>
        /// Ignored unless all three values are non-empty, which leaves any earlier parameters in
        /// place.
        /// </summary>
        public void SetTimeConflictParameters(string param1, string param2, string param3)
        {
            // Partial parameters are rejected silently.
            if (string.IsNullOrEmpty(param1) || string.IsNullOrEmpty(param2) || string.IsNullOrEmpty(param3))
                return;
            // Replacing the parameters does not clear an already computed result.
            _calcConflictParameters = new Tuple<string, string, string>(param1, param2, param3);
        }

        private bool? CalculateHasConflict()
        {
            // Returns null when no parameters are set; otherwise the account conflict check runs
            // against the stored values.
            return _calcConflictParameters != null ? MCallPlanning.getConflictedCallsForAccount(_calcConflictParameters.Item1, _calcConflictParameters.Item2, _calcConflictParameters.Item3) : null;
        }
        /// <summary>
        /// The conflict result is computed on first read from the parameters set by
        /// SetTimeConflictParameters and then kept. Without parameters the value is false.
        /// </summary>
        public bool HasCallConflict
        {
            get
            {
                // A read before parameters exist caches nothing, so parameters set later still
                // apply; once a result exists, new parameters are not used unless the setter
                // resets it.
                if (!_hasCallConflict.HasValue && _calcConflictParameters != null)
                {
                    _hasCallConflict = CalculateHasConflict();
                }

                // A missing result reads as false.
                var hasConflict = _hasCallConflict.HasValue ? _hasCallConflict.Value : false;
                if (hasConflict)
                {
                    // Overwrites any remote meeting message, so HasError shows the conflict text
                    // when both apply.
                    RemoteMeetingErrorLabel = CommonMessageManager.CallScheduleConflictMessage;
                }
                return hasConflict;
            }
            set
            {
                // Assigns the field without raising a change; assigning null makes the next read
                // recompute from the parameters.
                _hasCallConflict = value;
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // SetProperty raises IsSelected only when the value actually changes.
                this.SetProperty<bool>(ref _isSelected, value, "IsSelected");
            }
        }

        public bool IsDataCall
        {
            get
            {
                // The IsData checks compare ItemType only; they do not check that ItemData holds
                // the matching record.
                return ItemType == EnumCalendarDataType.call2__v;
            }
        }
        public bool IsDataCallCycle
        {
            get
            {
                return ItemType == EnumCalendarDataType.call_cycle_entry__v;
            }
        }
        public bool IsDataToT
        {
            get
            {
                return ItemType == EnumCalendarDataType.time_off_territory__v;
            }
        }
        public bool IsDataExternalCalendar
        {
            get
            {
                return ItemType == EnumCalendarDataType.external_calendar_event__v;
            }
        }

        public bool IsDataEvent
        {
            get
            {
                return false;
            }
        }
        public bool IsDataMedicalEvent
        {
            get
            {
                return ItemType == EnumCalendarDataType.medical_event__v;
            }
        }
        public bool IsDataMultiChannelActivity
        {
            get
            {
                return ItemType == EnumCalendarDataType.multichannel_activity__v;
            }
        }

        /// <summary>
        /// True for a medical event that links an account id; the weekly variant below uses the
        /// same rule.
        /// </summary>
        private bool IsMedicalEventDailyViewInAccountMode
        {
            get
            {
                if (!IsDataMedicalEvent)
                {
                    return false;
                }

                string accountId = MyScheduleMedicalEventFunc.MedicalEventAccountId(MedicalEventData);
                return !string.IsNullOrEmpty(accountId);
            }
        }

        public bool IsMedicalEventWeeklyViewInAccountMode
        {
            get
            {
                if (!IsDataMedicalEvent)
                {
                    return false;
                }

                string accountId = MyScheduleMedicalEventFunc.MedicalEventAccountId(MedicalEventData);
                return !string.IsNullOrEmpty(accountId);
            }
        }

        //medical event name
        public string MedicalEventName
        {
            get
            {
                // These medical event getters pass MedicalEventData through, which is null for
                // other item types.
                return MyScheduleMedicalEventFunc.MedicalEventName(MedicalEventData);
            }
        }

        //med event owner name in medical event flyout
        public string MedicalEventOwnerName
        {
            get
            {
                return MyScheduleMedicalEventFunc.MedicalEventOwnerName(MedicalEventData);
            }
        }

        //medical event location
        public string MedicalEventLocation
        {
            get
            {
                return MyScheduleMedicalEventFunc.MedicalEventLocation(MedicalEventData);
            }
        }

        //get medical event account name
        public string MedicalEventAccountName
        {
            get
            {
                return MyScheduleMedicalEventFunc.MedicalEventAccountName(MedicalEventData);
            }
        }

        public string MedicalEventAccountId
        {
            get
            {
                return MyScheduleMedicalEventFunc.MedicalEventAccountId(MedicalEventData);
            }
        }

        public string MedicalEventAccountNameWithPreferredOrPrimary
        {
            get
            {
                return MyScheduleMedicalEventFunc.MedicalEventAccountNameWithPreferredOrPrimary(MedicalEventData);
            }
        }

        public bool ShowAccountDetailButtonForMedicalEvent
        {
            get
            {
                // The territory check runs first and can query the account table for a medical
                // event.
                if (!IsCalendarItemAccountInTerritory)
                    return false;
                
                // The button needs a display name for the linked account.
                return !string.IsNullOrEmpty(MedicalEventAccountNameWithPreferredOrPrimary);
            }
        }

        public string MedicalEventAccountIdentifier
        {
            get
            {
                return MyScheduleMedicalEventFunc.MedicalEventAccountIdentifier(MedicalEventData);
            }
        }

        public string MedicalEventFullAddress
        {
            get
            {
                return MyScheduleMedicalEventFunc.MedicalEventFullAddress(MedicalEventData);
            }
        }

        public string MedicalEventWeeklyFlyOutTitle
        {
            get
            {
                // Falls back to the object label when the event provides no fly-out title.
                var title = MyScheduleMedicalEventFunc.MedicalEventWeeklyFlyOutTitle(MedicalEventData);
                if (!string.IsNullOrEmpty(title))
                    return title;

                return ObjectName;
            }
        }

        public string MedicalEventUserAccountRecordTypeId
        {
            get
            {
                return MyScheduleMedicalEventFunc.MedicalEventUserAccountRecordTypeId(MedicalEventData);
            }
        }

        /// <summary>
        /// Blocks a new call when the event starts in the past, when its account is not found, or
        /// when the account is marked do-not-call. An event without an account uses the medical
        /// event call record type.
        /// </summary>
        public void MedicalEventRecordACall()
        {
            if (!IsDataMedicalEvent)
            {
                return;
            }

            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            Dictionary<string, object> extraParams = new Dictionary<string, object>();
            // The event id is always passed to the new call, with or without an account.
            extraParams.Add("medical_event__v", MedicalEventData.id);

            string rtId = String.Empty;
            if (!String.IsNullOrEmpty(MedicalEventData.account__v))
            {
                //Do not allow new call when the start date is in the past date
                if (SchedulerViewInfo.IsInputBackDate(MedicalEventData.start_time__v, null))
                {
                    return;
                }

                // Only id, ParentId and object_type__v are loaded, enough for the checks and
                // parameters that follow.
                MAccount accountRecord =
                    DataServiceUtils.GetObjectFromId("account__v", MedicalEventData.account__v,
                        new HashSet<String> {"id", "ParentId", "object_type__v"}) as MAccount;
                if (accountRecord == null)
                {
                    return;
                }

                // A non-null message means the account is marked do-not-call; the dialog is shown
                // and no call is created.
                MessageDialog msg = AccountUtils.CheckAndGetDoNotCallAccountMessage(accountRecord.id);
                if (msg != null)
                {
                    AccountUtils.ShowDoNotCallMessageDialog(msg);
                    return;
                }

                // Preselects the event's account on the new call.
                extraParams.Add("account__v", accountRecord.id);

                // Passes the account's parent as the default location for the new call.
                if (!String.IsNullOrEmpty(accountRecord.ParentId))
                {
                    extraParams.Add("Default_Location_Account", accountRecord.ParentId);
                }

                // The new call's record type is the metadata provider's default for the account's
                // object type.
                rtId = _metadataProvider.GetDefaultObjectTypeId(accountRecord.object_type__v);
            }
            else
            {
                // Without an account, the record type comes from the call report repository's
                // medical event setting.
                rtId = RepoCallReports.getMedicalEventRecordType();
            }

            // A null id with Add state asks the builder for a new call rather than an existing
            // record.
            VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", rtId,
                eObjectState.Add, extraParams);
            navigationService.Navigate("call2__v", vm);
        }

        public DateTime CurrentDate
        {
            get
            {
                return this._currentDate;
            }
            set
            {
                // Skips the notification when the date has not changed.
                if (this._currentDate != value)
                {
                    this._currentDate = value;
                    this.RaisePropertyChanged("CurrentDate");
                }
            }
        }

        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                // Raises only StartTime; dependent labels such as TimeDuration are not notified
                // here.
                if (_startTime != value)
                {
                    _startTime = value;
                    RaisePropertyChanged("StartTime");
                }
            }
        }
        public DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    RaisePropertyChanged("EndTime");
                }
            }
        }

        public string OwnerTitleMC
        {
            get
            {
                return _ownerTitleMC;
            }
            set
            {
                if (_ownerTitleMC != value)
                {
                    _ownerTitleMC = value;
                    // TitleMC is derived from this value, so it is notified too.
                    RaisePropertyChanged("OwnerTitleMC");
                    RaisePropertyChanged("TitleMC");
                }
            }
        }

        /// <summary>
        /// A call title gets the owner text directly in front of its type name, with no separator.
        /// </summary>
        public string TitleMC
        {
            get
            {
                string strTitle = "";
                switch (ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                        if (string.IsNullOrEmpty(OwnerTitleMC))
                        {
                            strTitle = RecordTypeNameOrObjectName;
                        }
                        else
                        {
                            // Any separator between owner text and type name has to be part of
                            // OwnerTitleMC already.
                            strTitle = OwnerTitleMC + RecordTypeNameOrObjectName;
                        }
                        break;

                    case EnumCalendarDataType.medical_event__v:
                        // Medical events and sent emails show their own title rather than the
                        // record type name.
                        strTitle = Title;
                        break;

                    case EnumCalendarDataType.medical_inquiry__v:
                        strTitle = RecordTypeNameOrObjectName;
                        break;
                    case EnumCalendarDataType.sent_email__v:
                        strTitle = Title;
                        break;
                    default:
                        strTitle = RecordTypeNameOrObjectName;
                        break;
                }

                return strTitle;
            }
        }

        public string Title
        {
            get
            {
                // Bindings never receive null from Title.
                if (_title == null)
                {
                    return "";
                }
                return _title;
            }

            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }

        }

        public string ExternalCalendarTitle
        {
            get
            {
                // A null title reads as an empty string.
                return _externalCalendarTitle ?? string.Empty;
            }
            set
            {
                // Unchanged values raise nothing.
                if (_externalCalendarTitle == value)
                {
                    return;
                }

                _externalCalendarTitle = value;
                RaisePropertyChanged("ExternalCalendarTitle");
            }
        }
        
        /// <summary>
        /// Adds the parent account only when the call has no location of its own. Example: "Smith |
        /// General Hospital".
        /// </summary>
        public string TitleWithParent
        {
            get
            {
                // The parent account is added only when the display setting filled
                // PreferredOrPrimaryParentAccount and no location is set.
                if (!string.IsNullOrEmpty(this.PreferredOrPrimaryParentAccount) 
                    && !IsCallIndividualWithLocation)
                {
                    var preferredAccountText = this.PreferredOrPrimaryParentAccount ?? "";
                    // string.Format writes a null _title as empty text, so this branch never
                    // yields null.
                    return string.Format("{0} | {1}", _title, preferredAccountText);
                }
                else
                {
                    // Returns the raw field, so a title that was never set comes back as null
                    // here.
                    return _title;
                }
            }
        }
       
        public Uri AccountIconSource
        {
            get
            {
                MCall call = this.CallData;
                if (call != null)
                {
                    // Only call items give an icon; other items return null.
                    MAccount callAccount = call.GetParent("account__vr") as MAccount;
                    if (callAccount != null)
                    {
                        return callAccount.IconUri;
                    }
                }

                return null;
            }
        }

        public bool AccountHasRelatedAccounts
        {
            get
            {
                MCall call = this.CallData;
                if (call != null)
                {
                    MAccount callAccount = call.GetParent("account__vr") as MAccount;
                    if (callAccount != null)
                    {
                        // Non-call items and calls without a loaded account report false.
                        return callAccount.HasRelatedAccounts;
                    }
                }

                return false;
            }
        }

        public string MultiChannelActivityEventWeeklyFlyOutTitle
        {
            get
            {
                // Same catalog key and fallback as the multichannel case of DataTypeText.
                return MessageManager.getMessageCatalogWithDefault("UNASSIGNED_PRESENTATION", MessageCatalogConstants.MSG_CAT_CLM, "Unassigned Presentation");
            }
        }
        public string UnavailableToScheduleLabel
        {
            get
            {
                return SchedulerInfo.LABEL_UNAVAILABLE_FOR_ENGAGE_SCHEDULING;
            }
        }

        public bool AllDay
        {
            get
            {
                // All-day items are kept out of the time grid: TimeSlotBegin, TimeSlotEnd and
                // TimeSlotSpan return -1, and DaySpan counts days instead.
                return _allDay;
            }
            set
            {
                if (_allDay != value)
                {
                    _allDay = value;
                    RaisePropertyChanged("AllDay");
                }
            }
        }

        public bool UnavailableToSchedule
        {
            get
            {
                return _unavailableToSchedule;
            }
            set
            {
                if (_unavailableToSchedule != value)
                {
                    _unavailableToSchedule = value;
                    RaisePropertyChanged("UnavailableToSchedule");
                }
            }
        }
        /// <summary>
        /// Holds the record id assigned by the caller; it is distinct from UniqueItemId.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    // Raises "id" in lower case, so bindings to Id do not refresh from this
                    // setter.
                    RaisePropertyChanged("id");
                }
            }
        }

        public bool CanDrag
        {
            get
            {
                return _canDrag;
            }
            set
            {
                if (_canDrag != value)
                {
                    _canDrag = value;
                    RaisePropertyChanged("CanDrag");
                }
            }
        }

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                if (_address != value)
                {
                    _address = value;
                    RaisePropertyChanged("Address");
                }
            }
        }

        /// <summary>
        /// Read-only reference; callers change the collection's content rather than replacing it.
        /// </summary>
        public ObservableCollection<EnumItemAction> Actions
        {
            get
            {
                return _actions;
            }
        }

        /// <summary>
        /// Changing the type raises only ItemType; none of the derived labels or flags are
        /// notified.
        /// </summary>
        public EnumCalendarDataType ItemType
        {
            get
            {
                return _itemType;
            }
            set
            {
                if (_itemType != value)
                {
                    _itemType = value;
                    RaisePropertyChanged("ItemType");
                }
            }
        }
        /// <summary>
        /// A value assigned by the caller; CallStatus and the related checks read the call record
        /// instead.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Minutes; a value of zero or less is treated as Default_Call_Duration wherever an end is
        /// computed.
        /// </summary>
        public int Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    RaisePropertyChanged("Duration");
                }
            }
        }
        /// <summary>
        /// Call length minus one minute, used for slot and day-span maths so an end on a boundary
        /// stays in the earlier slot or day. A non-positive Duration falls back to
        /// Default_Call_Duration, giving 29.
        /// </summary>
        public int CallAddDuration
        {
            // Example: Duration 45 gives 44, so a call from 09:00 is measured to 09:44 and stays
            // inside its last 15-minute slot.
            get
            {
                if (_duration > 0)
                {
                    return _duration - 1;
                }

                return Default_Call_Duration - 1;
            }
        }

        public string CategoryColor
        {
            get
            {
                // CallStatusCalculatedText compares this value with "red__v" to choose the planned
                // status wording.
                return ColorUtils.GetCalendarItemColor(this);
            }
        }
        public Brush CategoryColorBrush
        {
            get
            {
                // Here we need to get sun rise brush for the line item.
                return ColorUtils.GetCalendarItemSunriseBrush(this, false);
            }
        }

        public Brush CategoryColorBrushSelectedState
        {
            get
            {
                // The third argument asks for the brush of the selected state.
                return ColorUtils.GetCalendarItemSunriseBrush(this, false, true);
            }
        }
        
        public Brush CategoryFontColor
        {
            get
            {
                // Computes the text brush from the category colour name so the text stays readable
                // on it.
                return ColorUtils.ForegroundColorBrush(CategoryColor);
            }
        }
        /// <summary>
        /// The border brush is what the colour picker translates back into a colour name for
        /// comparison and preselection.
        /// </summary>
        public Brush CategoryBorderColor => ColorUtils.GetCalendarItemSunriseBrush(this, true);

        public string SelectedColorName
        {
            get
            {
                return _selectedColorName;
            }
            set
            {
                // An empty string is ignored, so clearing the colour has to go through
                // ExecuteResetCommand.
                if (_selectedColorName != value && value != "")
                {
                    _selectedColorName = value;
                    RaisePropertyChanged("SelectedColorName");
                }
            }
        }

        /// <summary>
        /// The attendee lists are returned by reference with no setter; callers fill them, and the
        /// attendee counts and texts read their current content.
        /// </summary>
        public List<string> UserAttendees
        {
            get
            {
                return _UserAttendees;
            }
        }
        public List<MCall> UserAttendeeCalls
        {
            get
            {
                return _UserAttendeeCalls;
            }
        }
        public List<MCall> CallAttendees
        {
            get
            {
                return _CallAttendees;
            }
        }
        /// <summary>
        /// Set by UpdatePreferredOrPrimaryParentAccount; as an auto-property it raises no change
        /// notification.
        /// </summary>
        public String PreferredOrPrimaryParentAccount
        {
            get;set;
        }

        /// <summary>
        /// Assigned by the caller; it changes which record OpenAccountByDate opens and which
        /// buttons are visible.
        /// </summary>
        public bool IsEventBasedCall
        {
            get;set;
        }
        public bool IsChildAccountCall
        {
            get;set;
        }

        /// <summary>
        /// Cleared first so a setting switched off, or an item type that is not a call, leaves no
        /// stale name.
        /// </summary>
        public void UpdatePreferredOrPrimaryParentAccount()
        {
            this.PreferredOrPrimaryParentAccount = null; 

            // The setting defaults to false when it is missing.
            var showPreferredAccount = TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false, "tortenex_settings__v");

            if (showPreferredAccount)
            {
                if (IsDataCall)
                {
                    // Looks the name up from the account id of the call or call cycle entry; other
                    // item types keep null.
                    this.PreferredOrPrimaryParentAccount = AccountUtils.GetPreferredOrPrimaryAccountName(CallData.account__v);
                }
                else if (IsDataCallCycle)
                {
                    this.PreferredOrPrimaryParentAccount = AccountUtils.GetPreferredOrPrimaryAccountName(CallCycleData.account__v);
                }
            }
        }

        public object ItemData
        {
            get
            {
                return this._itemData;
            }
            set
            {
                // Reference comparison; a different object with the same data still counts as a
                // change, and only ItemData itself is notified.
                if (this._itemData != value)
                {
                    this._itemData = value;
                    this.RaisePropertyChanged("ItemData");
                }
            }
        }
        public string ObjectName
        {
            get
            {
                string strObjName = "";

                // Item types without a case give an empty object name, and the method returns ""
                // without consulting metadata.
                switch (ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                        strObjName = "call2__v";
                        break;
                    case EnumCalendarDataType.call_cycle_entry__v:
                        strObjName = "call_cycle_entry__v";
                        break;
                    case EnumCalendarDataType.time_off_territory__v:
                        strObjName = "time_off_territory__v";
                        break;
                    case EnumCalendarDataType.external_calendar_event__v:
                        strObjName = "external_calendar_event__v";
                        break;
                    case EnumCalendarDataType.medical_event__v:
                        strObjName = "medical_event__v";
                        break;
                    case EnumCalendarDataType.sent_email__v:
                        strObjName = "sent_email__v";
                        break;
                    case EnumCalendarDataType.medical_inquiry__v:
                        strObjName = "medical_inquiry__v";
                        break;
                    case EnumCalendarDataType.multichannel_activity__v:
                        strObjName = "multichannel_activity__v";
                        break;
                }

                if (string.IsNullOrEmpty(strObjName))
                {
                    return "";
                }

                // Returns the metadata label, so the name shown follows the org's object label
                // rather than the API name.
                DescribeObjectResult objResult = _metadataProvider.GetDescribeObjectResult(strObjName);
                if (objResult == null)
                {
                    return "";
                }

                return objResult.Label;
            }
        }

        public string DataTitle
        {
            get
            {
                string strTile = "";
                string strStatus = "";
                switch (ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                        // Only calls add a status; every other type shows just the record type or
                        // object name.
                        strStatus = CallStatusCalculatedText;
                        if (!string.IsNullOrEmpty(strStatus))
                        {
                            // Example: record type "Office Visit" with status "Planned" gives
                            // "Office Visit (Planned)".
                            strTile = string.Format("{0} ({1})", RecordTypeNameOrObjectName, strStatus);
                        }
                        else
                        {
                            strTile = RecordTypeNameOrObjectName;
                        }
                        break;
                    case EnumCalendarDataType.call_cycle_entry__v:
                        strTile = RecordTypeNameOrObjectName;
                        break;
                    case EnumCalendarDataType.time_off_territory__v:
                        strTile = RecordTypeNameOrObjectName;
                        break;
                    case EnumCalendarDataType.external_calendar_event__v:
                        strTile = RecordTypeNameOrObjectName;
                        break;
                    case EnumCalendarDataType.medical_event__v:
                        strTile = RecordTypeNameOrObjectName;
                        break;
                    default:
                        strTile = RecordTypeNameOrObjectName;
                        break;
                }

                return strTile;
            }
        }
        public string DataTypeText
        {
            get
            {
                string strType = "";
                switch (ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                        {
                            MCall call2__v = CallData;
                            if(call2__v != null)
                            {
                                // An empty call type leaves the text empty instead of asking for a
                                // picklist label.
                                string call_type = call2__v.call_type__v;
                                if(! string.IsNullOrEmpty(call_type))
                                {
                                    // Shows the picklist label for the stored call_type__v value,
                                    // using the call's own object name.
                                    strType = _metadataProvider.GetPicklistLabel(call_type, call2__v.SObjName, "call_type__v");
                                }
                            }
                        }
                        break;
                    case EnumCalendarDataType.call_cycle_entry__v:
                        strType = RecordTypeNameOrObjectName;
                        break;
                    case EnumCalendarDataType.time_off_territory__v:
                        strType = RecordTypeNameOrObjectName;
                        break;
                    case EnumCalendarDataType.external_calendar_event__v:
                        strType = RecordTypeNameOrObjectName;
                        break;
                    case EnumCalendarDataType.medical_event__v:
                        strType = RecordTypeNameOrObjectName;
                        break;
                    case EnumCalendarDataType.multichannel_activity__v:
                        strType = MessageManager.getMessageCatalogWithDefault("UNASSIGNED_PRESENTATION", MessageCatalogConstants.MSG_CAT_CLM, "Unassigned Presentation");
                        break;
                }
                return strType;
            }
        }
        public string CallStatus
        {
            get
            {
                // Non-call items get an empty string, so the status checks below return false
                // instead of throwing.
                if (CallData != null)
                {
                    return CallData.call2_status__v;
                }
                else
                {
                    return "";
                }
            }
        }
        public bool CallStatusIsPlanned
        {
            get
            {
                // The status checks compare exact, case-sensitive API values.
                return CallStatus.Equals("planned__v");
            }
        }
        public bool CallStatusIsSaved
        {
            get
            {
                return CallStatus.Equals("saved__v");
            }
        }
        public bool CallStatusIsSubmitted
        {
            get
            {
                return CallStatus.Equals("submitted__v");
            }
        }
        public bool CallStatusIsClosed
        {
            get
            {
                return CallStatus.Equals("Closed_vod");
            }
        }
        /// <summary>
        /// Colour can be changed only on a planned call owned by the login user whose date is after
        /// today, or today with a start time still in the future, and only when the org defines the
        /// call colour field.
        /// </summary>
        public bool CallAllowedColorOperation
        {
            get
            {
                if(CallData == null)
                {
                    return false;
                }

                // Example: a planned call dated today starting 15:00 may change colour at 14:00
                // but not at 15:01; a planned call on a later date may, whatever its start time.
                if(_metadataProvider.CanUpdate("call2__v")
                    && SchedulerInfo.Call_Field_Defined_Call_Color_vod__c
                    && CallStatusIsPlanned
                    && ((CallData.call_date__v > DateTime.Today)
                    || (CallData.call_date__v == DateTime.Today && StartTime > DateTime.Now))
                    && IsLoginUserTheOwner)
                {
                    return true;
                }

                return false;
            }
        }
        public string CallStatusText
        {
            get
            {
                if (CallData != null)
                {
                    // Only the four known statuses give text; any other value returns an empty
                    // string.
                    if (CallData.call2_status__v.Equals("planned__v"))
                    {
                        return SchedulerInfo.CALL_STATUS_PLANNED_TEXT;
                    }
                    else if (CallData.call2_status__v.Equals("saved__v"))
                    {
                        return SchedulerInfo.CALL_STATUS_SAVED_TEXT;
                    }
                    else if (CallData.call2_status__v.Equals("submitted__v"))
                    {
                        return SchedulerInfo.CALL_STATUS_SUBMITTED_TEXT;
                    }
                    else if (CallData.call2_status__v.Equals("Closed_vod"))
                    {
                        return SchedulerInfo.CALL_STATUS_CLOSED_TEXT;
                    }
                }
                return "";
            }
        }

        public string CallStatusCalculatedText
        {
            get
            {
                string strRet = "";

                if (CallData != null)
                {
                    if (CallData.call2_status__v.Equals("planned__v"))
                    {
                        // A planned call's wording depends on its colour: no colour gives the
                        // planned text, "red__v" the past wording, and any other colour the
                        // highlighted wording.
                        string colorName = this.CategoryColor;
                        if (string.IsNullOrEmpty(colorName))
                        {
                            strRet = SchedulerInfo.CALL_STATUS_PLANNED_TEXT;
                        }
                        else if (colorName.Equals("red__v"))
                        {
                            strRet = SchedulerInfo.CALL_STATUS_EXTENDED_PAST;
                        }
                        else
                        {
                            strRet = SchedulerInfo.CALL_STATUS_EXTENDED_HIGHLIGHTED;
                        }
                    }
                    else if (CallData.call2_status__v.Equals("saved__v"))
                    {
                        strRet = SchedulerInfo.CALL_STATUS_SAVED_TEXT;
                        // Signature is checked before sample card, so at most one suffix is added.
                        if (this.CallIsSigned)
                        {
                            strRet += " - " + SchedulerInfo.CALL_STATUS_EXTENDED_SIGNED;
                        }
                        else if (this.CallIsSampleCarded)
                        {
                            strRet += " - " + SchedulerInfo.CALL_STATUS_EXTENDED_SAMPLE_CARD;
                        }
                    }
                    else if (CallData.call2_status__v.Equals("submitted__v"))
                    {
                        strRet = SchedulerInfo.CALL_STATUS_SUBMITTED_TEXT;
                        if (this.CallIsSigned)
                        {
                            strRet += " - " +  SchedulerInfo.CALL_STATUS_EXTENDED_SIGNED;
                        }
                        else if (this.CallIsSampleCarded)
                        {
                            strRet += " - " + SchedulerInfo.CALL_STATUS_EXTENDED_SAMPLE_CARD;
                        }
                    }
                    else if (CallData.call2_status__v.Equals("Closed_vod"))
                    {
                        strRet = SchedulerInfo.CALL_STATUS_CLOSED_TEXT;
                    }
                }
                return strRet;
            }
        }
        public MAddress CallAddressObject
        {
            get
            {
                MAddress addr = null;
                MCall call = CallData;
                if (call != null)
                {
                    // The call's address comes from its parent_address__vr reference; other items
                    // have none.
                    addr = call.GetParent("parent_address__vr") as MAddress;
                }
                return addr;
            }
        }
        public string CallAddressText
        {
            get
            {
                string strRet = "";
                MAddress addr = CallAddressObject;
                if (addr != null)
                {
                    string strName = addr.name__v;
                    string strStreet = addr.street_address_2_cda__v;
                    string strCity = addr.city_cda__v;
                    string strState = MAddress.GetStateLabel(addr.state_province__v);
                    string strPostal = addr.postal_code_cda__v;
                    // Concatenating nulls gives an empty string, so an address with every part
                    // missing yields "" instead of a line of commas.
                    if (!string.IsNullOrEmpty(strName + strStreet + strCity + strState + strPostal))
                    {
                        StringBuilder sbAddress = new StringBuilder();
                        // The name line is always written, even when empty, followed by an
                        // optional street line and then "city, state postal".
                        sbAddress.Append(strName).Append("\n");
                        if (!string.IsNullOrEmpty(strStreet))
                        {
                            sbAddress.Append(strStreet).Append("\n");
                        }
                        sbAddress.Append(strCity).Append(", ").Append(strState).Append(" ").Append(strPostal);
                        strRet = sbAddress.ToString();
                    }
                }
                return strRet;
            }
        }
        public string CallAddressSingleLine
        {
            get
            {
                string strRet = "";
                MAddress addr = CallAddressObject;
                if (addr != null)
                {
                    string strName = addr.name__v;
                    string strStreet = addr.street_address_2_cda__v;
                    string strCity = addr.city_cda__v;
                    string strState = MAddress.GetStateLabel(addr.state_province__v);
                    string strPostal = addr.postal_code_cda__v;
                    if (!string.IsNullOrEmpty(strName + strStreet + strCity + strState + strPostal))
                    {
                        StringBuilder sbAddress = new StringBuilder();
                        // Same parts as CallAddressText, joined with commas on one line instead of
                        // newlines.
                        sbAddress.Append(strName).Append(", ");
                        if (!string.IsNullOrEmpty(strStreet))
                        {
                            sbAddress.Append(strStreet).Append(", ");
                        }
                        sbAddress.Append(strCity).Append(", ").Append(strState).Append(" ").Append(strPostal);
                        strRet = sbAddress.ToString();
                    }
                }
                return strRet;
            }
        }
        public string CallLocation
        {
            get
            {
                return _callLocation;
            }
            set
            {
                // The setter raises no change, so bindings only see the value read at binding
                // time.
                _callLocation = value;
            }
        }
        public string CallAccountRecordType
        {
            get
            {
                string strRet = "";
                MCall call = CallData;
                if (call != null)
                {
                    MAccount account = call.GetParent("account__vr") as MAccount;
                    if (account != null)
                    {
                        // Returns the name of the account's object type, or an empty string when
                        // the call, account or type is missing.
                        MObjectType ot = account.GetParent("object_type__v") as MObjectType;
                        if (ot != null)
                        {
                            strRet = ot.name__v;
                        }
                    }
                }
                return strRet;
            }
        }
        public ObservableCollection<VMMultichannelActivityLine> MultiChannelActivityLines
        {
            get
            {
                // Created on first read, so this getter never returns null.
                if (_multiChannelActivityLines == null)
                {
                    _multiChannelActivityLines = new ObservableCollection<VMMultichannelActivityLine>();
                }

                return _multiChannelActivityLines;
            }
            set
            {
                // The filtered views are rebuilt from this collection, so they are notified
                // together with it.
                _multiChannelActivityLines = value;
                RaisePropertyChanged("MultiChannelActivityLines");
                RaisePropertyChanged("SlideViewMCALs");
                RaisePropertyChanged("ClickstreamMCALs");
            }
        }

        public ObservableCollection<VMMultichannelActivityLine> SlideViewMCALs
        {
            get
            {
                // Builds a new collection on every read; changes to the source collection are not
                // reflected in a list already handed out.
                var list = new ObservableCollection<VMMultichannelActivityLine>();
                if (MultiChannelActivityLines == null)
                {
                    return list;
                }

                foreach (var line in MultiChannelActivityLines)
                {
                    // Each line's Model is cast to MMultiChannelActivityLine and selected by its
                    // event type.
                    if (((MMultiChannelActivityLine)line.Model).event_type__v == "slide_view__v")
                    {
                        list.Add(line);
                    }
                }

                return list;
            }
        }

        public ObservableCollection<VMMultichannelActivityLine> ClickstreamMCALs
        {
            get
            {
                var list = new ObservableCollection<VMMultichannelActivityLine>();
                if (MultiChannelActivityLines == null)
                {
                    return list;
                }

                foreach (var line in MultiChannelActivityLines)
                {
                    // Same filter as SlideViewMCALs, for clickstream events.
                    if (((MMultiChannelActivityLine)line.Model).event_type__v == "clickstream__v")
                    {
                        list.Add(line);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// For calls and call cycle entries this getter also sets EndTime from StartTime and
        /// Duration, so reading the label changes EndTime and raises its change notification.
        /// </summary>
        public string GetTimeDurationString(string separator)
        {
            string strTime = "";
            switch (ItemType)
            {
                case EnumCalendarDataType.call2__v:
                case EnumCalendarDataType.call_cycle_entry__v:
                    // All-day calls and call cycle entries show the all-day label and leave
                    // EndTime unchanged.
                    if (AllDay)
                    {
                        strTime = SchedulerInfo.LABEL_ALL_DAY;
                    }
                    else
                    {
                        // A Duration of zero or less is treated as Default_Call_Duration. Example:
                        // 09:00 with Duration 0 gives an EndTime of 09:30.
                        int callTotalDuration = (Duration <= 0) ? Default_Call_Duration : Duration;
                        EndTime = StartTime.AddMinutes(callTotalDuration);
                        // Times use the culture's short time pattern, joined by the separator the
                        // caller passes.
                        strTime = LocalizationUtils.DateToString(StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + separator + LocalizationUtils.DateToString(EndTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                    }
                    break;
                case EnumCalendarDataType.external_calendar_event__v:
                    // An external event uses the EndTime it was given; nothing is recomputed.
                    strTime = AllDay ? SchedulerInfo.LABEL_ALL_DAY : LocalizationUtils.DateToString(StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + separator + LocalizationUtils.DateToString(EndTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                    break;
                case EnumCalendarDataType.time_off_territory__v:
                    MToT tot = ToTData;
                    if (tot != null)
                    {
                        string strTimePeriod = tot.time__v;
                        // Full-day and multi-day time off show the all-day label; any other period
                        // shows its start and end times, and a missing record gives an empty
                        // string.
                        if (strTimePeriod == "all_day__v"
                            || strTimePeriod == "2_days__v"
                            || strTimePeriod == "3_days__v"
                            || strTimePeriod == "4_days__v"
                            || strTimePeriod == "5_days__v")
                        {
                            strTime = SchedulerInfo.LABEL_ALL_DAY;
                        }
                        else
                        {
                            strTime = LocalizationUtils.DateToString(StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + separator + LocalizationUtils.DateToString(EndTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                        }
                    }
                    break;
                case EnumCalendarDataType.medical_event__v:
                    if (AllDay)
                    {
                        strTime = SchedulerInfo.LABEL_ALL_DAY;
                    }
                    else if (StartTime.Date == EndTime.Date)
                    {
                        // A medical event starting and ending on the same date shows a time range.
                        strTime = LocalizationUtils.DateToString(StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + separator + LocalizationUtils.DateToString(EndTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                    }
                    else
                    {
                        // Whole days only; a span of 1 day 20 hours reads "1 days".
                        int upToDays = EndTime.Subtract(StartTime).Days;
                        strTime = string.Format("{0} days", upToDays);
                    }
                    break;
                case EnumCalendarDataType.multichannel_activity__v:
                    // Multichannel activities always show a time range and ignore AllDay.
                    strTime = LocalizationUtils.DateToString(StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + separator + LocalizationUtils.DateToString(EndTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                    break;
            }
            return strTime;
        }

        /// <summary>
        /// Sets EndTime from StartTime and Duration for timed calls and call cycle entries, using
        /// the same default as GetTimeDurationString. Other types keep the EndTime they were given.
        /// </summary>
        public void InitializeTimeDuration()
        {
            EnumCalendarDataType cdt = ItemType;
            if ((cdt == EnumCalendarDataType.call2__v || cdt == EnumCalendarDataType.call_cycle_entry__v) && !AllDay)
            {
                // Example: StartTime 14:00 with Duration 45 sets EndTime to 14:45; with Duration
                // -5 it sets 14:30.
                int callTotalDuration = (Duration <= 0) ? Default_Call_Duration : Duration;
                EndTime = StartTime.AddMinutes(callTotalDuration);
            }
        }

        /// <summary>
        /// Chooses the label for one day of a multi-day item: a time range when it starts and ends
        /// the same day, "starts" on its first day, "ends" on its last day, and all-day for any day
        /// in between. Missing start or end returns an empty string.
        /// </summary>
        private string GetMultiDayEventDurationTortenexMessage(bool isAllDayType, DateTime? startDate, DateTime? endDate, DateTime currentActivityDate, string separator)
        {
            string timeDurationString = String.Empty;
            // An all-day type returns the all-day label before the dates are checked.
            if (isAllDayType)
            {
                timeDurationString = SchedulerInfo.LABEL_ALL_DAY;
            }
            else
            {
                if (!startDate.HasValue || !endDate.HasValue)
                {
                    return timeDurationString;
                }

                // Example for an event from one day at 09:00 to two days later at 17:00: the first
                // day shows the starts text with 09:00, the middle day the all-day label, the last
                // day the ends text with 17:00.
                if (startDate.Value.Date == endDate.Value.Date)
                {
                    timeDurationString = LocalizationUtils.DateToString(startDate.Value, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + separator + LocalizationUtils.DateToString(endDate.Value, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                }
                else if (startDate.Value.Date == currentActivityDate.Date)
                {
                    string startTime = LocalizationUtils.DateToString(startDate.Value, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                    timeDurationString = String.Format(SchedulerInfo.MULTI_DAY_EVENT_STARTS, startTime);
                }
                else if (endDate.Value.Date == currentActivityDate.Date)
                {
                    string endTime = LocalizationUtils.DateToString(endDate.Value, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                    timeDurationString = String.Format(SchedulerInfo.MULTI_DAY_EVENT_ENDS, endTime);
                }
                else
                {
                    timeDurationString = SchedulerInfo.LABEL_ALL_DAY;
                }
            }

            return timeDurationString;
        }

        /// <summary>
        /// Inquiries use their creator as the owner. An item type whose data is missing throws
        /// here.
        /// </summary>
        public string OwnerId
        {
            get
            {
                // Multichannel activities have no case, so their owner is an empty string.
                string strOwnerId = "";
                switch (ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                        strOwnerId = CallData.ownerid__v;
                        break;
                    case EnumCalendarDataType.call_cycle_entry__v:
                        strOwnerId = CallCycleData.ownerid__v;
                        break;
                    case EnumCalendarDataType.time_off_territory__v:
                        strOwnerId = ToTData.ownerid__v;
                        break;
                    case EnumCalendarDataType.external_calendar_event__v:
                        strOwnerId = ExternalCalendarData.ownerid__v;
                        break;
                    case EnumCalendarDataType.medical_event__v:
                        strOwnerId = MedicalEventData.ownerid__v;
                        break;
                    case EnumCalendarDataType.sent_email__v:
                        strOwnerId = SentEmailData.ownerid__v;
                        break;
                    case EnumCalendarDataType.medical_inquiry__v:
                        // For an inquiry the creator is taken as the owner.
                        strOwnerId = MedInqData.created_by__v;
                        break;
                }
                
                return strOwnerId;
            }
        }
        /// <summary>
        /// Throws when OwnerId is null, for example on a call with no owner.
        /// </summary>
        public bool IsCurrentUserData
        {
            get
            {
                // Compares the owner id with SchedulerInfo.CurrentUser, while IsLoginUserTheOwner
                // compares user names.
                return this.OwnerId.Equals(SchedulerInfo.CurrentUser);
            }
        }
        public string CyclePeriod
        {
            get
            {
                string strPeriod = "";
                if (ItemType == EnumCalendarDataType.call_cycle_entry__v)
                {
                    // Joins the cycle week title for the start date with the abbreviated day name.
                    strPeriod = SchedulerInfo.GetCycleWeekTitle(StartTime.Date) + ", " + LocalizationUtils.DateToString(StartTime, "ddd");
                }
                return strPeriod;
            }
        }
        public string CyclePeriodTime
        {
            get
            {
                string strPeriod = "";
                if (ItemType == EnumCalendarDataType.call_cycle_entry__v)
                {
                    // Uses the entry's duration__v rather than the Duration property, falling back
                    // to Default_Call_Duration.
                    int iDurationMin = Default_Call_Duration;
                    if (CallCycleData.duration__v.HasValue)
                    {
                        iDurationMin = CallCycleData.duration__v.Value;
                    }
                    // Example: start 10:00 with duration__v 20 shows 10:00 to 10:20.
                    DateTime endTime = StartTime.AddMinutes(iDurationMin);
                    strPeriod = LocalizationUtils.DateToString(StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern)
                        + " - " + LocalizationUtils.DateToString(endTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                }
                return strPeriod;
            }
        }

        public string DateWithDayInfo
        {
            get
            {
                switch (ItemType)
                {
                    case EnumCalendarDataType.sent_email__v:
                    case EnumCalendarDataType.medical_inquiry__v:
                        // Sent emails and inquiries show the date they are displayed on.
                        return LocalizationUtils.DateToString(CurrentDate, LocalizationUtils.DATEFORMATWITHDAY);
                    case EnumCalendarDataType.time_off_territory__v:
                        {
                            MToT tot = ToTData;
                            // Time off without a date returns an empty string.
                            if (tot != null && tot.date__v.HasValue)
                            {
                                return LocalizationUtils.DateToString(tot.date__v.Value, LocalizationUtils.DATEFORMATWITHDAY);
                            }
                        }
                        break;
                    case EnumCalendarDataType.external_calendar_event__v:
                        {
                            MExternalCalendarEvent ec = ExternalCalendarData;
                            if (ec != null && ec.start_datetime__v.HasValue)
                            {
                                // A multi-day external event shows first and last day. Example:
                                // starting Monday with DaySpan 3 shows Monday - Wednesday.
                                if (DaySpan > 1)
                                {
                                    var date1 = LocalizationUtils.DateToString(ec.start_datetime__v.Value, LocalizationUtils.DATEFORMATWITHDAY);
                                    var date2 = LocalizationUtils.DateToString(ec.start_datetime__v.Value.AddDays(DaySpan - 1), LocalizationUtils.DATEFORMATWITHDAY);
                                    return date1 + " - " + date2;
                                }
                                
                                return LocalizationUtils.DateToString(ec.start_datetime__v.Value, LocalizationUtils.DATEFORMATWITHDAY);
                            }
                        }
                        break;
                    case EnumCalendarDataType.call2__v:
                        // Calls use their start time's date; call cycle entries and other types
                        // get an empty string.
                        return LocalizationUtils.DateToString(StartTime, LocalizationUtils.DATEFORMATWITHDAY);
                }
                return String.Empty;
            }
        }

        public string MedicalEventStartDateTime
        {
            get
            {
                // Start and end are filled only when the event spans several dates; single-day
                // events use MedicalEventDate and MedicalEventTime instead.
                if (ItemType == EnumCalendarDataType.medical_event__v
                    && MedicalEventData != null 
                    && MedicalEventShowDateSpan )
                {
                    // A start with a time is shown with hours; otherwise the date alone is shown.
                    if (MedicalEventData.start_time__v.HasValue)
                    {
                        return LocalizationUtils.DateToString(MedicalEventData.start_time__v.Value, LocalizationUtils.DATEFORMATWITHDAYHOURS);
                    }
                    else if (MedicalEventData.start_date__v.HasValue)
                    {
                        return LocalizationUtils.DateToString(MedicalEventData.start_date__v.Value, LocalizationUtils.DATEFORMATWITHDAY);
                    }
                }
                return String.Empty;
            }
        }
        public string MedicalEventEndDateTime
        {
            get
            {
                if (ItemType == EnumCalendarDataType.medical_event__v 
                    && MedicalEventData != null 
                    && MedicalEventShowDateSpan )
                {
                    if (MedicalEventData.end_time__v.HasValue)
                    {
                        // The end time is preferred over the end date, as for the start.
                        return LocalizationUtils.DateToString(MedicalEventData.end_time__v.Value, LocalizationUtils.DATEFORMATWITHDAYHOURS);
                    }
                    else if (MedicalEventData.end_date__v.HasValue)
                    {
                        return LocalizationUtils.DateToString(MedicalEventData.end_date__v.Value, LocalizationUtils.DATEFORMATWITHDAY);
                    }
                }
                return String.Empty;
            }
        }
        public string MedicalEventDate
        {
            get
            {
                if (ItemType == EnumCalendarDataType.medical_event__v && MedicalEventData != null)
                {
                    // Returns the event's start date whether or not it spans several days.
                    if (MedicalEventData.start_time__v.HasValue)
                    {
                        return LocalizationUtils.DateToString(MedicalEventData.start_time__v.Value, LocalizationUtils.DATEFORMATWITHDAY);
                    }
                    else if (MedicalEventData.start_date__v.HasValue)
                    {
                        return LocalizationUtils.DateToString(MedicalEventData.start_date__v.Value, LocalizationUtils.DATEFORMATWITHDAY);
                    }
                }
                return String.Empty;
            }
        }
        public bool MedicalEventShowSingleDateTime
        {
            get
            {
                // True for a single-date event that has a start time.
                if (ItemType == EnumCalendarDataType.medical_event__v && MedicalEventData != null && !MedicalEventShowDateSpan)
                {
                    if (MedicalEventData.start_time__v.HasValue)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public string MedicalEventTime
        {
            get
            {
                if (ItemType == EnumCalendarDataType.medical_event__v && MedicalEventData != null)
                {
                    if (MedicalEventData.start_time__v.HasValue)
                    {
                        // With both times the range is shown; with only a start time that time
                        // alone; with no start time an empty string.
                        if (MedicalEventData.end_time__v.HasValue)
                        {
                            return LocalizationUtils.DateToString(MedicalEventData.start_time__v.Value, LocalizationUtils.AMPMTIMEFORMAT) + " - " + LocalizationUtils.DateToString(MedicalEventData.end_time__v.Value, LocalizationUtils.AMPMTIMEFORMAT);
                        }
                    }
                    if (MedicalEventData.start_time__v.HasValue)
                    {
                        return LocalizationUtils.DateToString(MedicalEventData.start_time__v.Value, LocalizationUtils.AMPMTIMEFORMAT);
                    }
                }
                return String.Empty;
            }
        }

        public string TotStartDate
        {
            get
            {
                if (ItemType == EnumCalendarDataType.time_off_territory__v && ToTData != null)
                {
                    var startTime = ToTData.date__v;
                    if (startTime.HasValue)
                    {
                        // Shows the time off date with its weekday.
                        var start_time = startTime;

                        return LocalizationUtils.DateToString((DateTime)start_time, LocalizationUtils.DATEFORMATWITHDAY);
                    }

                }
                return String.Empty;
            }
        }
        public string TotEndDate
        {
            get
            {
                if (ItemType == EnumCalendarDataType.time_off_territory__v && ToTData != null)
                {
                    var startTime = ToTData.date__v;
                    if (startTime.HasValue)
                    {
                        // Only multi-day periods have an end date; single-day and partial periods
                        // return an empty string.
                        switch (ToTData.time__v)
                        {
                            case "2_days__v":
                            case "3_days__v":
                            case "4_days__v":
                            case "5_days__v":

                                DateTime end_time = ((DateTime)startTime).Date;
                                // The end date is derived from the start date and the period code.
                                end_time = MyScheduleTotFunc.TOT_End_Date(end_time, ToTData.time__v);

                                return LocalizationUtils.DateToString(end_time.Date, LocalizationUtils.DATEFORMATWITHDAY);
                        }
                    }

                }
                return String.Empty;
            }
        }
        public string ToTTime
        {
            get
            {
                if (ItemType == EnumCalendarDataType.time_off_territory__v && ToTData != null)
                {
                    var date = ToTData.date__v;
                    if (date.HasValue)
                    {
                        // Partial-day periods show the item's StartTime and EndTime joined by "-"
                        // with no spaces; the all-day period shows its label and multi-day periods
                        // an empty string.
                        switch (ToTData.time__v)
                        {
                            case "all_day__v":
                                return SchedulerInfo.LABEL_ALL_DAY;
                            case "am_off__v":
                            case "pm_off__v":
                            case "hourly__v":
                                return LocalizationUtils.DateToString(StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + "-" + LocalizationUtils.DateToString(EndTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                        }
                    }
                }
                return String.Empty;
            }
        }
        public string StartLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("START", MessageCatalogConstants.MSG_CAT_CALENDAR, "Start");
            }
        }
        public string EndLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("END", MessageCatalogConstants.MSG_CAT_CALENDAR, "End");
            }
        }
        public string LocationLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("LOCATION", MessageCatalogConstants.MSG_CAT_COMMON, "Location");
            }
        }
        public string TimeWithAMPM
        {
            get
            {
                switch (ItemType)
                {
                    case EnumCalendarDataType.sent_email__v:
                    case EnumCalendarDataType.medical_inquiry__v:
                        // Sent emails and inquiries show the time of CurrentDate; other types get
                        // an empty string.
                        return LocalizationUtils.DateToString(CurrentDate, LocalizationUtils.AMPMTIMEFORMAT);
                }
                return String.Empty;
            }
        }

        public bool MedicalEventShowDateSpan
        {
            get
            {
                if (ItemType == EnumCalendarDataType.medical_event__v && MedicalEventData != null)
                {
                    // When both times exist they decide; the date pair is used only when a time is
                    // missing.
                    if (MedicalEventData.start_time__v.HasValue && MedicalEventData.end_time__v.HasValue)
                    {
                        return !MedicalEventData.start_time__v.Value.Date.Equals(MedicalEventData.end_time__v.Value.Date);
                    }
                    else if (MedicalEventData.start_date__v.HasValue && MedicalEventData.end_date__v.HasValue)
                    {
                        // Compares a date with a nullable value; the end date is not truncated to
                        // its day here.
                        return !MedicalEventData.start_date__v.Value.Date.Equals(MedicalEventData.end_date__v);
                    }
                }
                return false;
            }
        }
        public bool TotShowDateSpan
        {
            get
            {
                if (ItemType == EnumCalendarDataType.time_off_territory__v && ToTData != null)
                {
                    // True only for the multi-day time off periods.
                    switch (ToTData.time__v)
                    {
                        case "2_days__v":
                        case "3_days__v":
                        case "4_days__v":
                        case "5_days__v":
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Splits DateTimeDuration at its first comma. Both parts only exist when that text holds a
        /// comma, and a date or time pattern with its own comma shifts the split.
        /// </summary>
        public string DatePart
        {
            get
            {
                // Returns the whole text when it has no comma.
                return DateTimeDuration.Split(',')[0].Trim();
            }
        }

        /// <summary>
        /// Throws IndexOutOfRangeException when DateTimeDuration has no comma, for example an empty
        /// string or an all-day time-off range.
        /// </summary>
        public string TimePart
        {
            get
            {
                return DateTimeDuration.Split(',')[1].Trim();
            }
        }
        /// <summary>
        /// Builds "date, time range" for one day, or "start date - end date" when the item spans
        /// days. Types not listed return an empty string.
        /// </summary>
        public string DateTimeDuration
        {
            get
            {
                string strDateTime = "";
                // Called for every item type before the switch, so reading this label can also set
                // EndTime on a timed call or call cycle entry.
                string strTime = GetTimeDurationString(" - ");
                switch (ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                    case EnumCalendarDataType.multichannel_activity__v:
                        // Calls and multichannel activities show the short date, a comma, and the
                        // time range.
                        strDateTime = LocalizationUtils.DateToString(StartTime, "d") + ", " + strTime;
                        break;
                    case EnumCalendarDataType.time_off_territory__v:
                        MToT objTOT = ToTData;
                        if (objTOT != null)
                        {
                            string strTimePeriod = objTOT.time__v;
                            if (strTimePeriod == "all_day__v"
                                    || strTimePeriod == "2_days__v"
                                    || strTimePeriod == "3_days__v"
                                    || strTimePeriod == "4_days__v"
                                    || strTimePeriod == "5_days__v")
                            {
                                // The cast throws if date__v is null; this branch assumes every
                                // all-day or multi-day time off carries a date.
                                DateTime startTOT = ((DateTime)objTOT.date__v).Date;
                                // The end date uses the same helper as TotEndDate, truncated to
                                // its date.
                                DateTime EndTOT = MyScheduleTotFunc.TOT_End_Date(startTOT, objTOT.time__v).Date;
                                // A one-day time off shows a single date; the range is added only
                                // when the end date differs from the start.
                                strDateTime = LocalizationUtils.DateToString(startTOT, "d");
                                if (!startTOT.Equals(EndTOT))
                                {
                                    strDateTime = strDateTime + " - " + LocalizationUtils.DateToString(EndTOT, "d");
                                }
                            }
                            else
                            {
                                // Partial-day time off shows its date and the item's start and end
                                // times.
                                strDateTime = LocalizationUtils.DateToString(objTOT.date__v.Value, "d") + ", " + LocalizationUtils.DateToString(StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + " - " + LocalizationUtils.DateToString(EndTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                            }
                        }
                        break;
                    case EnumCalendarDataType.medical_event__v:
                        if (IsDataMedicalEvent)
                        {
                            // Timed bounds win over date bounds; when the times fall on different
                            // dates only the two dates are shown.
                            if (MedicalEventData.start_time__v.HasValue && MedicalEventData.end_time__v.HasValue)
                            {
                                DateTime sartTime = MedicalEventData.start_time__v.Value;
                                DateTime endTime = MedicalEventData.end_time__v.Value;
                                if (!sartTime.Date.Equals(endTime.Date))
                                {
                                    strDateTime = LocalizationUtils.DateToString(sartTime, "d") + " - " + LocalizationUtils.DateToString(endTime, "d");
                                }
                                else
                                {
                                    strDateTime = LocalizationUtils.DateToString(sartTime, "d") + ", " + strTime;
                                }
                            }
                            else if (MedicalEventData.start_date__v.HasValue && MedicalEventData.end_date__v.HasValue)
                            {
                                DateTime startDate = MedicalEventData.start_date__v.Value;
                                DateTime endDate = MedicalEventData.end_date__v.Value;
                                if (!startDate.Date.Equals(endDate.Date))
                                {
                                    strDateTime = LocalizationUtils.DateToString(startDate, "d") + " - " + LocalizationUtils.DateToString(endDate, "d");
                                }
                                else
                                {
                                    // Dates on the same day are followed by the time range from
                                    // GetTimeDurationString.
                                    strDateTime = LocalizationUtils.DateToString(startDate, "d") + ", " + strTime;
                                }
                            }
                            else if (MedicalEventData.start_date__v.HasValue && !(MedicalEventData.end_date__v.HasValue))
                            {
                                // An event with a start date but no end date shows the start date
                                // and the time text.
                                strDateTime = LocalizationUtils.DateToString(MedicalEventData.start_date__v.Value, "d") + ", " + strTime;
                            }
                        }
                        break;
                    case EnumCalendarDataType.sent_email__v:
                        // Sent emails and inquiries use CurrentDate for both parts.
                        strDateTime = LocalizationUtils.DateToString(CurrentDate, "d") + ", " + LocalizationUtils.DateToString(CurrentDate, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                        break;
                    case EnumCalendarDataType.medical_inquiry__v:
                        strDateTime = LocalizationUtils.DateToString(CurrentDate, "d") + ", " + LocalizationUtils.DateToString(CurrentDate, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
                        break;
                }

                return strDateTime;
            }
        }
        public string TimeDuration
        {
            get
            {
                // Reading this label has the same EndTime side effect as GetTimeDurationString.
                return GetTimeDurationString(" - ");
            }
        }
        public string LabelCallPreCallNotes
        {
            get
            {
                // The English text is used when the metadata has no pre_call_notes__v field.
                string strPreCallNotes = "Pre-Call Notes";

                var pre_call_notes__v = _metadataProvider.GetObjectField("pre_call_notes__v", "call2__v");
                if (pre_call_notes__v != null)
                {
                    strPreCallNotes = pre_call_notes__v.Label;
                }

                return strPreCallNotes;
            }
        }
        public string CallPreCallNotes
        {
            get
            {
                // Non-call items and calls without notes give an empty string.
                string strPreCallNotes = "";
                MCall call = CallData;
                if (call != null && !String.IsNullOrEmpty(call.pre_call_notes__v))
                {
                    strPreCallNotes = call.pre_call_notes__v;
                }
                return strPreCallNotes;
            }
        }
        /// <summary>
        /// Reloaded whenever the list is empty, so a call without details is queried on every read.
        /// </summary>
        public ObservableCollection<CallDetail> CallDetails
        {
            get
            {
                if (_callDetails == null || _callDetails.Count == 0)
                {
                    // The details are loaded for the call in CallData.
                    _callDetails = VMCallUtils.GetCallDetails(CallData);
                }
                return _callDetails;
            }
            set
            {
                _callDetails = value;
                // Notifies CallDetailList, the text built from these details, and not CallDetails
                // itself.
                RaisePropertyChanged("CallDetailList");
            }
        }
        public string CallDetailList
        {
            get
            {
                string tCallDetailList = string.Empty;

                if (CallData == null)
                {
                    return tCallDetailList;
                }

                // With the group activity flag set, the detailed products text of the call is
                // parsed instead of the detail records.
                if (CallData.zvod_unique_group_activities__v)
                {
                    tCallDetailList = GetDetailProdsToDisplay(CallData.detailed_products__v);
                }
                else
                {
                    foreach (CallDetail callDetail in CallDetails)
                    {
                        // Each line is the detail priority, a period, five spaces and the product,
                        // separated by newlines.
                        string attendee = callDetail.Detail.detail_priority__v.ToString() + ".     " + callDetail.Product.ToString();
                        if (!string.IsNullOrEmpty(tCallDetailList))
                        {
                            tCallDetailList += "\n";
                        }
                        tCallDetailList += attendee;
                    }
                }

                return tCallDetailList;
            }
        }

        public List<string> CallDetailsTileList
        {
            get
            {
                List<string> TileList = new List<string>();
                if (CallData == null)
                    return TileList;

                if (CallData.zvod_unique_group_activities__v)
                {
                    TileList = GetDetailProdListToDisplay(CallData.detailed_products__v);
                }
                else
                {
                    foreach (CallDetail callDetail in CallDetails)
                    {
                        // Same items as CallDetailList, with a single space after the priority, as
                        // separate strings for tiles.
                        string attendee = callDetail.Detail.detail_priority__v.ToString() + ". " + callDetail.Product.ToString();
                        TileList.Add(attendee);
                    }
                }

                return TileList;
            }
        }

        /// <summary>
        /// Products are separated by two spaces, and "Name(Detail)" becomes "Name | Detail".
        /// Example: "A(x)  B" gives "1. A | x" and "2. B".
        /// </summary>
        private List<string> GetDetailProdListToDisplay(string prods)
        {
            var ret = new List<string>();
            if (string.IsNullOrEmpty(prods))
            {
                return ret;
            }

            // Empty pieces from runs of separators are dropped, so numbering has no gaps.
            string[] prod_array = prods.Split(new string[] { "  " }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < prod_array.Length; i++)
            {
                // TrimEnd removes every trailing ')', and each '(' becomes " | ".
                ret.Add(string.Format("{0}. {1}", i + 1, prod_array[i].TrimEnd(')').Replace("(", " | ")));
            }

            return ret;
        }
        public bool IsColorPickerVisible
        {
            get { return this._isColorPickerVisible; }
            // SetProperty raises the change only when the visibility changes.
            set { this.SetProperty(ref this._isColorPickerVisible, value, "IsColorPickerVisible"); }
        }

        public bool IsMoreIconMenuVisible
        {
            get { return this._isMoreIconMenuVisible; }
            set { this.SetProperty(ref this._isMoreIconMenuVisible, value, "IsMoreIconMenuVisible"); }
        }

        /// <summary>
        /// Returns false when already on the account calendar, so the same view is not opened
        /// again. Child account calls are excluded. Otherwise the account layout decides, through
        /// its multichannel calendar button.
        /// </summary>
        public bool CanDisplayAccountCalendar
        {
            get
            {
                // This check is important so we don't submit a navigation 
                // request to the same view. 
                if(this.IsAccountCalendar)
                {
                    return false;
                }

                string objectType = string.Empty;

                if(this.CallData != null)
                {
                    // A call whose account is outside the territory has no account calendar to
                    // open.
                    if (!IsCalendarItemAccountInTerritory)
                        return false;

                    MAccount callAccount = this.CallData?.GetParent("account__vr") as MAccount;
                    if(callAccount != null)
                        objectType = callAccount.object_type__v;

                    // The child account check comes after the account lookup; a call with a child
                    // account id returns false.
                    if (!string.IsNullOrEmpty(CallData.child_account_id__v))
                        return false;
                }
                else if (this.IsDataMedicalEvent)
                {
                    if (!IsCalendarItemAccountInTerritory)
                        return false;

                    // For medical events the record type comes from the event's linked account.
                    objectType = this.MedicalEventUserAccountRecordTypeId;
                }
                else if(this.IsDataCallCycle)
                {
                    var callCycleAccount = this.CallCycleData.GetParent("account__vr");
                    if(callCycleAccount != null)
                        objectType = callCycleAccount.object_type__v;
                }

                // For items other than calls, medical events and call cycle entries the object
                // type stays empty and the default account layout decides.
                DescribePageConfigBase accountConfig = DescribePageBuilder.CreatePageConfig("account__v", objectType, eObjectState.Normal);
                if(accountConfig == null)
                {
                    return false;
                }

                // The calendar is available when the account layout defines the multichannel
                // calendar button.
                TortenexButton accoutCalendarButton = accountConfig.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "multichannel_calendar__v");
                if(accoutCalendarButton != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Set by the view hosting the item when it is already an account calendar.
        /// </summary>
        public bool IsAccountCalendar { get; set; }

        public string EditCallReportButtonLabel
        {
            get
            {
                // The label getters from here on query the message catalog on each read, with the
                // English text as fallback.
                return MessageManager.getMessageCatalogWithDefault("EDIT_CALL", "Common", "Edit Call");
            }
        }
        public string ViewCallButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("VIEW_CALL", "Common", "View Call");
            }
        }
        public string EditCallReportPopupLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, "Common", "Edit");
            }
        }
        public string ViewCallReportPopupLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW, "Common", "View");
            }
        }

        public string CalendarLabel
        {
            get
            {
                // Fixed text, not localized.
                return "Calendar";
            }
        }

        public string MicrosoftOutlookLabel
        {
            get
            {
                return SchedulerInfo.LABEL_MICROSOFT_OUTLOOK_OBJECT;
            }
        }

        public string ViewAccountDetailButtonLabel
        {
            get
            {
                // Event-based calls label the account button as viewing the medical event.
                if (ItemType == EnumCalendarDataType.call2__v && IsEventBasedCall)
                {
                    return ViewMEButtonLabel;
                }
                else
                {
                    return MessageManager.getMessageCatalogWithDefault("VIEW_ACCOUNT", "Common", "View Account");
                }
            }
        }

        public bool IsViewMedicalEventButtonVisible
        {
            get
            {
                // Visible only for event-based calls.
                if (ItemType == EnumCalendarDataType.call2__v && IsEventBasedCall)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsViewCallAccountDetailButtonVisible
        {
            get
            {
                //If a call is an event based call, do not display account information
                if (ItemType == EnumCalendarDataType.call2__v && IsEventBasedCall)
                {
                    return false;
                }

                // Calls whose account is outside the territory hide the account button; other
                // types always show it.
                if (ItemType == EnumCalendarDataType.call2__v 
                    && this.CallData != null 
                    && !this.IsCalendarItemAccountInTerritory)
                {
                    return false;
                }

                return true;
            }
        }

        public string ViewAccountCalendarButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("VIEW_ACCOUNT_CALENDAR", "Common", "View Account Calendar");
            }
        }

        public string LaunchMediaCallButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("LAUNCH_MEDIA", MessageCatalogConstants.MSG_CAT_IPAD, "Launch Media");
            }
        }

        public string DeleteButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("DELETE", "Common", "Delete");
            }
        }

        public string CloseButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("CLOSE", MessageCatalogConstants.MSG_CAT_COMMON, "Close");
            }
        }

        public string SelectAccountButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("SELECT_ACCOUNT", MessageCatalogConstants.MSG_CAT_CLM, "Select Account");
            }
        }
        public string SelectACallButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("SELECT_CALL", MessageCatalogConstants.MSG_CAT_CLM, "Select a Call");
            }
        }
        public string DateLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("DATE", "CALENDAR", "Date");
            }
        }
        public string TimeLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("TIME", "CALENDAR", "Time");
            }
        }
        public string ReasonLabel
        {
            get
            {
                // The label comes from the time off object's reason__v field metadata.
                return _metadataProvider.GetObjectFieldLabel("reason__v", "time_off_territory__v");
            }
        }
        public string ToTHeader
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("TIME_OFF_TERRITORY", "Common", "Time Off Territory");
            }
        }
        public string OwnerLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("OWNER", "Common", "Owner");
            }
        }

        public string DescriptionLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("DESCRIPTION", "Common", "Description");
            }
        }

        public string ViewTOTButtonLabel
        {
            get
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("time_off_territory__v");
                if(result != null)
                {
                    // Combines the localized "View" with the time off object's label.
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW, "Common", "View") + " " + result.Label;
                }

                return string.Empty;

            }
        }

        public string ViewTOTButtonPopupLabel
        {
            get
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("time_off_territory__v");
                if (result != null)
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW,
                        "Common", "View");
                }

                return string.Empty;
            }
        }

        public string EditTOTButtonLabel
        {
            get
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("time_off_territory__v");
                // Edit labels are empty when the time off object is not editable, which lets the
                // view hide the button.
                if(result != null && result.Editable)
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT,
                        "Common", "Edit") + " " + result.Label;
                }

                return string.Empty;
            }
        }

        public string EditTOTButtonPopupLabel
        {
            get
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("time_off_territory__v");
                if (result != null && result.Editable)
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT,
                        "Common", "Edit");
                }

                return string.Empty;
            }
        }

        public string MedicalEventHeader
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("MEDICAL_EVENT", "Common", "Medical Event");
            }
        }
        public string EventTypeLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("FILTER_EVENT_TYPE", "MEDICAL_EVENTS", "Event Type");
            }
        }

        public string MedicalEventType
        {
            get
            {
                // Returns the stored event_type__v value as it is, and only when the metadata
                // defines that field.
                Field @field = _metadataProvider.GetFieldDefn("medical_event__v", "event_type__v");
                if (IsDataMedicalEvent && MedicalEventData != null && @field != null)
                {
                    return MedicalEventData.event_type__v;
                }

                return string.Empty;
            }
        }

        public string CalendarItemRecordTypeLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("RECORD_TYPE_LABEL", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Object Type");
            }
        }

        public string MedicalEventRecordType
        {
            get
            {
                Field @field = _metadataProvider.GetFieldDefn("medical_event__v", "object_type__v");
                if (IsDataMedicalEvent && MedicalEventData != null && @field != null)
                {
                    // The record type name is shown only when the medical event object defines
                    // object_type__v.
                    return MyScheduleMedicalEventFunc.MedicalEventRecordTypeName(MedicalEventData);
                }

                return string.Empty;
            }
        }

        public string TotRecordType
        {
            get
            {
                Field @field = _metadataProvider.GetFieldDefn("time_off_territory__v", "object_type__v");
                if (IsDataToT && ToTData != null && @field != null)
                {
                    // Same rule as MedicalEventRecordType, for time off.
                    return MyScheduleTotFunc.GetTotRecordTypeName(ToTData);
                }

                return string.Empty;
            }
        }

        public string EventRecordType
        {
            get
            {
                return string.Empty;
            }
        }

        public string CallRecordType
        {
            get
            {
                // Non-call items and calls without a record type give an empty string.
                if (String.IsNullOrWhiteSpace(CallData?.object_type__v))
                {
                    return string.Empty;
                }
                // Returns an empty string when the object type id is not found in metadata.
                return this._metadataProvider.GetObjectTypeById(this.CallData?.object_type__v, "call2__v")
                    ?.name__v ?? string.Empty;
            }
        }

        public string ViewMEButtonLabel
        {
            get
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("medical_event__v");
                if (result != null)
                {
                    // The medical event labels follow the same pattern as the time off ones, with
                    // edit labels empty when the object is not editable.
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW, "Common", "View") + " " + result.Label;
                }

                return string.Empty;
            }
        }

        public string ViewMEButtonPopupLabel
        {
            get
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("medical_event__v");
                if (result != null)
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW,
                        "Common", "View");
                }

                return string.Empty;
            }
        }

        public string EditMEButtonLabel
        {
            get
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("medical_event__v");
                if (result != null && result.Editable)
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT,
                        "Common", "Edit") + " " + result.Label;
                }

                return string.Empty;
            }
        }

        public string EditMEButtonPopupLabel
        {
            get
            {
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("medical_event__v");
                if (result != null && result.Editable)
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT,
                        "Common", "Edit");
                }

                return string.Empty;
            }
        }

        public string CallTypeLabel
        {
            get
            {
                // Empty when the call object does not define call_type__v.
                Field field2 = _metadataProvider.GetFieldDefn("call2__v", "call_type__v", true);
                if (field2 == null)
                {
                    return string.Empty;
                }
                return field2.Label;
            }
        }

        public string AttendeesLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("Attendees", "Common", "Attendees");
            }
        }

        public string DetailPriorityLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("DETAILING_PRIORITY", "Common", "Detailing Priority");
            }
        }

        public string NotesLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("NOTES", "Common", "Notes");
            }
        }

        public string ChangeColorLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("CUSTOM_COLOR", "Common", "Custom Color");
            }
        }

        /// <summary>
        /// Created in the constructor; the private setters keep them fixed for the item's lifetime.
        /// </summary>
        public RelayCommand ShowColorPickerCommand { get; private set; }
        public RelayCommand CloseColorPickerCommand { get; private set; }
        public RelayCommand ResetCommand { get; private set; }

        /// <summary>
        /// Saves the colour only when the picker is open and the choice differs from the current
        /// colour. This stops the initial assignment in ExecuteShowColorPickerCommand from writing
        /// the record again.
        /// </summary>
        void VMCalendarItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedColorName" &&
                IsColorPickerVisible && SelectedColorName != ColorUtils.TranslateCustomColor(CategoryBorderColor))
            {
                // The colour is saved before the border notification, so listeners see the stored
                // value.
                SetCallColor(SelectedColorName);
                RaisePropertyChanged("CategoryBorderColor");
                // Set true and then straight back to false so listeners get a change pulse each
                // time a colour is saved.
                CategoryBorderColorChanged = true;
                CategoryBorderColorChanged = false;
                // Closing the picker ends the choice, so later assignments to SelectedColorName
                // are not saved.
                ExecuteCloseColorPickerCommand();
            }
        }

        public bool CategoryBorderColorChanged
        {
            get { return this._categoryBorderColorChanged; }
            // SetProperty notifies on both the true and false assignments made by the property
            // change handler.
            set { this.SetProperty(ref this._categoryBorderColorChanged, value, "CategoryBorderColorChanged"); }
        }

        /// <summary>
        /// The field is cleared first because the setter ignores empty strings and unchanged
        /// values; the explicit notification then tells bindings the value is null.
        /// </summary>
        public void ExecuteResetCommand()
        {
            _selectedColorName = null;
            SelectedColorName = null;
            RaisePropertyChanged("SelectedColorName");
        }

        public void ExecuteShowColorPickerCommand()
        {
            if (CanExecuteShowColorPickerCommand())
            {
                // Must come before the picker is shown: with the picker still hidden, the handler
                // does not save this initial value. An empty translated name is ignored by the
                // setter and keeps the previous value.
                SelectedColorName = ColorUtils.TranslateCustomColor(this.CategoryBorderColor);
                IsColorPickerVisible = true;
            }
        }

        public void ExecuteCloseColorPickerCommand()
        {
            // Only hides the picker; the chosen colour stays in SelectedColorName.
            IsColorPickerVisible = false;
        }

        public bool CanExecuteShowColorPickerCommand()
        {
            // Shares every condition of CallAllowedColorOperation.
            return CallAllowedColorOperation;
        }

        /// <summary>
        /// Saves only the color__v field, so other unsaved edits on the call are not written here.
        /// </summary>
        private void SetCallColor(string colorName)
        {
            // The in-memory call record is changed and marked as changed before it is saved.
            CallData.color__v = colorName;
            CallData.IsChanged_vod = true;
            IDataService manager = DataServiceFactory.GetInstance();
            // Limiting SelectFields to color__v writes only that column for this save.
            manager.ObjectName = "call2__v";
            manager.SelectFields = new HashSet<string> { "color__v" };
            manager.Save(CallData);
            // Queues the change for sending right after the local save.
            RealTimeSyncUtils.TriggerAutoSend();
        }

        public string ResetLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_RESET, MessageCatalogConstants.MSG_CAT_COMMON, "Reset");
            }
        }

        public override void Cleanup()
        {
            // Detaches the handler added in the constructor before the base cleanup.
            PropertyChanged -= VMCalendarItem_PropertyChanged;
            base.Cleanup();
        }

        /// <summary>
        /// Same parsing as GetDetailProdListToDisplay, joined by newlines into one string.
        /// </summary>
        private string GetDetailProdsToDisplay(string prods)
        {
            if (string.IsNullOrEmpty(prods))
            {
                return string.Empty;
            }

            // Same splitting as GetDetailProdListToDisplay.
            string[] prod_array = prods.Split(new string[] { "  " }, StringSplitOptions.RemoveEmptyEntries);
            string sDetailedProducts = string.Empty;
            for (int i = 0; i < prod_array.Length; i++)
            {
                if (!string.IsNullOrEmpty(sDetailedProducts))
                {
                    sDetailedProducts += "\n";
                }
                sDetailedProducts += string.Format("{0}. {1}", i + 1, prod_array[i].TrimEnd(')').Replace("(", " | "));
            }

            return sDetailedProducts;
        }

        public override string ToString()
        {
            // Lets lists and the debugger show the item by its title.
            return Title;
        }
        /// <summary>
        /// Orders by start time, then by item type, then longer items first, so in a stack the
        /// widest block comes before shorter ones starting at the same moment.
        /// </summary>
        public int CompareTo(VMCalendarItem other)
        {
            // Example: two calls at 09:00 lasting 60 and 30 minutes sort the 60-minute call first.
            int result = StartTime.CompareTo(other.StartTime);
            if (result == 0)
            {
                // Ties are broken by the enum order of the item type.
                result = ItemType.CompareTo(other.ItemType);
                if (result == 0)
                {
                    if (Duration == other.Duration)
                    {
                        result = 0;
                    }
                    else
                    {
                        // A longer duration sorts earlier.
                        result = (Duration > other.Duration) ? -1 : 1;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// All-day items come first; among them the one spanning more whole days comes first, and
        /// an end not after the start counts as 0 days. Ties fall back to CompareTo.
        /// </summary>
        public static int WithAllDayCompare(VMCalendarItem a, VMCalendarItem b)
        {
            // Fits the signature of a Comparison delegate, so it can be passed to List.Sort.
            if (a.AllDay && !b.AllDay) return -1;
            else if (!a.AllDay && b.AllDay) return 1;
            else if (a.AllDay && b.AllDay)
            {
                // Counts whole days of the span; for example 2 days 20 hours counts as 2.
                var adDaySpan = a.EndTime > a.StartTime ? (a.EndTime - a.StartTime).Days : 0;
                var bdDaySpan = b.EndTime > b.StartTime ? (b.EndTime - b.StartTime).Days : 0;
                if (adDaySpan != bdDaySpan) return adDaySpan > bdDaySpan ? -1 : 1;
            }
            return a.CompareTo(b);
        }

        /// <summary>
        /// Static, so it can map any time, not only this item's start.
        /// </summary>
        public static int GetTimeSlot(DateTime time)
        {
            // Maps a time of day to its 15-minute slot index, 0 to 95. Example: 09:37 gives
            // (9*60+37)/15 = 577/15 = 38. Seconds are ignored.
            return (time.Hour * 60 + time.Minute) / TimeSlot_Minutes;
        }
        /// <summary>
        /// -1 marks an all-day item, which has no position in the time grid.
        /// </summary>
        public int TimeSlotBegin
        {
            get
            {
                int slotBegin = -1;
                if (!AllDay)
                {
                    // Timed items use the slot of their start time.
                    slotBegin = GetTimeSlot(StartTime);
                }

                return slotBegin;
            }
        }

        /// <summary>
        /// Guarantees an item takes at least one slot after its start slot, clamped so the end
        /// index never passes the last slot (95). Example: start slot 95 gives end 96, clamped back
        /// to 95.
        /// </summary>
        private int AdjustEndTimeSlot(int slotEnd)
        {
            // Computed from StartTime, so the adjustment always refers to this item's start slot.
            int slotBegin = GetTimeSlot(StartTime);
            if (slotEnd <= slotBegin)
            {
                // Example: start slot 36 with computed end slot 34 becomes 37, so the item covers
                // at least two slots.
                slotEnd = slotBegin + 1;
                if (slotEnd >= TimeSlot_Number)
                {
                    slotEnd = TimeSlot_Number - 1;
                }
            }
            return slotEnd;
        }
        /// <summary>
        /// Stays -1 for all-day items and for types not listed here, such as sent email or medical
        /// inquiry.
        /// </summary>
        public int TimeSlotEnd
        {
            get
            {
                int slotEnd = -1;
                // Sent emails and medical inquiries have no case and stay -1.
                switch (ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                    case EnumCalendarDataType.call_cycle_entry__v:
                        if (!AllDay)
                        {
                            // CallAddDuration is already one minute short of the call length,
                            // giving the same boundary rule as EndTime minus one minute. Example:
                            // a 30-minute call at 09:00 ends in slot GetTimeSlot(09:29) = 37.
                            int callTotalDuration = CallAddDuration;
                            // Example: Duration 0 gives CallAddDuration 29, so a call at 09:00
                            // ends in slot 37.
                            DateTime date = StartTime.AddMinutes(callTotalDuration);
                            slotEnd = AdjustEndTimeSlot(GetTimeSlot(date));
                        }
                        break;
                    case EnumCalendarDataType.time_off_territory__v:
                    case EnumCalendarDataType.medical_event__v:
                    case EnumCalendarDataType.multichannel_activity__v:
                    case EnumCalendarDataType.external_calendar_event__v:
                        if (!AllDay)
                        {
                            // One minute is subtracted so an item ending exactly on a slot
                            // boundary does not spill into the next slot. Example: 10:00 to 10:30
                            // ends in slot GetTimeSlot(10:29) = 41, not 42.
                            slotEnd = GetTimeSlot(EndTime.AddMinutes(-1));
                            // A timed event ending at midnight of the next day uses 23:59 and
                            // lands in slot 95; an end time of day earlier than the start is
                            // raised by AdjustEndTimeSlot.
                            slotEnd = AdjustEndTimeSlot(slotEnd);
                        }
                        break;
                }

                return slotEnd;
            }
        }
        /// <summary>
        /// Slots covered including both ends; -1 for all-day items. Example: begin 36, end 37 gives
        /// span 2.
        /// </summary>
        public int TimeSlotSpan
        {
            get
            {
                int span = -1;
                if (!AllDay)
                {
                    // Example: begin 40 and end 43 give a span of 4 slots, one hour.
                    span = (TimeSlotEnd - TimeSlotBegin) + 1;
                }

                return span;
            }
        }
        /// <summary>
        /// Number of calendar days an all-day item covers, at least 1. Timed items always report 1.
        /// </summary>
        public int DaySpan
        {
            get
            {
                // Timed items report 1 and skip the day calculation.
                int span = 1;
                if (AllDay)
                {
                    switch (ItemType)
                    {
                        case EnumCalendarDataType.call2__v:
                            {
                                // An all-day call measures its days from Duration, one minute
                                // short, rather than from EndTime.
                                int callTotalDuration = CallAddDuration;
                                DateTime date = StartTime.AddMinutes(callTotalDuration);
                                span = CalendarUtils.NumDaysInPeriod(StartTime, date) + 1;
                            }

                            break;
                        case EnumCalendarDataType.external_calendar_event__v:
                            // External events use a separate day-count helper.
                            span = CalendarUtils.NumDaysInPeriodForExtCalendar(StartTime, EndTime) + 1;
                            break;
                        default:
                            span = CalendarUtils.NumDaysInPeriod(StartTime, EndTime) + 1;
                            break;
                    }
                }

                return span;
            }
        }

        /// <summary>
        /// Like DaySpan but counted from CurrentDate, giving the days left when a multi-day item is
        /// shown from a later day. Types not listed stay at 1.
        /// </summary>
        public int DaySpanFromCurrentDate
        {
            get
            {
                int span = 1;
                if (AllDay)
                {
                    switch (ItemType)
                    {
                        case EnumCalendarDataType.call2__v:
                            {
                                int callTotalDuration = CallAddDuration;
                                DateTime date = StartTime.AddMinutes(callTotalDuration);
                                // Counted from CurrentDate to the end, so a three-day item shown
                                // on its second day reports fewer days than DaySpan.
                                span = CalendarUtils.NumDaysInPeriod(CurrentDate, date) + 1;
                            }

                            break;
                        case EnumCalendarDataType.time_off_territory__v:
                        case EnumCalendarDataType.medical_event__v:
                            // Time off and medical events count to their EndTime; call cycle
                            // entries and other types stay at 1.
                            span = CalendarUtils.NumDaysInPeriod(CurrentDate, EndTime) + 1;
                            break;
                        case EnumCalendarDataType.external_calendar_event__v:
                            span = CalendarUtils.NumDaysInPeriodForExtCalendar(CurrentDate, EndTime) + 1;
                            break;
                    }
                }

                return span;
            }
        }

        // Used to sort the calendar items
        private int _timeSlot = -1;
        public int TimeSlot
        {
            get
            {
                // A plain value with no change notification, assigned by the caller.
                return _timeSlot;
            }
            set
            {
                _timeSlot = value;
            }
        }
        // Call this method before sorting
        public void TimeSlotReset()
        {
        }

        public string SentEmail_AccountName
        {
            get
            {
                // The name comes from the account of the multichannel view, not from the email
                // record.
                MAccount SentEmail_Account = SchedulerInfo.vmMultiChannel.AccountRec;
                if (SentEmail_Account != null)
                {
                    return SentEmail_Account.formatted_name__v;
                }

                return "";
            }
        }

        public string SentEmail_AccountIdentifier
        {
            get
            {
                MAccount SentEmail_Account = SchedulerInfo.vmMultiChannel.AccountRec;
                if (SentEmail_Account != null)
                {
                    // Returns the account identifier as a string, empty when it has no value.
                    return CalendarFunc.GetStringOrEmpty(SentEmail_Account.GetValue("account_identifier__v"));
                }

                return "";
            }
        }

        public string SentEmail_Approved_Email_Template
        {
            get
            {
                // The template name is read from the email's loaded references; without that
                // reference the result is empty.
                if (SentEmailData.References.ContainsKey("approved_email_template__vr"))
                {
                    return (SentEmailData.References["approved_email_template__vr"] as SeltaVo.Model.MApprovedDocument).name__v;
                }

                return "";
            }
        }

        public string SentEmail_Product_Display
        {
            get
            {
                // Returned as stored in the email record.
                return SentEmailData.product_display__v;
            }
        }

        public string SentEmail_Account_Email
        {
            get
            {
                return SentEmailData.account_email__v;
            }
        }

        public string SentEmail_Status
        {
            get
            {
                // Turns the stored status into its display value through SchedulerInfo.
                return SchedulerInfo.GetLookupValue_SentEmail_Status(SentEmailData.sent_email_status__v);
            }
        }

        public string MedInq_AccountName
        {
            get
            {
                // Inquiries also take the account from the multichannel view.
                MAccount MedInq_Account = SchedulerInfo.vmMultiChannel.AccountRec;
                if (MedInq_Account != null)
                {
                    return MedInq_Account.formatted_name__v;
                }

                return "";
            }
        }

        public string MedInq_AccountIdentifier
        {
            get
            {
                MAccount MedInq_Account = SchedulerInfo.vmMultiChannel.AccountRec;
                if (MedInq_Account != null)
                {
                    return CalendarFunc.GetStringOrEmpty(MedInq_Account.GetValue("account_identifier__v"));
                }

                return "";
            }
        }

        public string MedInq_Product
        {
            get
            {
                // Returned as stored in the inquiry record.
                return MedInqData.product__v;
            }
        }

        public string MedInq_Status
        {
            get
            {
                // The inquiry's status and delivery method go through SchedulerInfo lookups for
                // display.
                return SchedulerInfo.GetLookupValue_MedInq_Status(MedInqData.medical_inquiry_status__v);
            }
        }

        public string MedInq_Delivery_Method
        {
            get
            {
                return SchedulerInfo.GetLookupValue_MedInq_Delivery_Method(MedInqData.delivery_method__v);
            }
        }

        public MAccount CallReferenceAccount
        {
            get
            {
                // Reads the loaded references directly, so an account not loaded into References
                // gives null.
                if(IsDataCall)
                {
                    if(CallData.References.ContainsKey("account__vr"))
                    {
                        return CallData.References["account__vr"] as MAccount;
                    }
                }
                else if(IsDataCallCycle)
                {
                    if(CallCycleData.References.ContainsKey("account__vr"))
                    {
                        return CallCycleData.References["account__vr"] as MAccount;
                    }
                }

                return null;
            }
        }

        public string WeekView_AccountIdentifier
        {
            get
            {
                // With the child account feature enabled, a child account call shows the child
                // account identifier; otherwise the account's identifier.
                if (TortenexSettings.EnableChildAccount && this.IsChildAccountCall)
                {
                    if (IsDataCallCycle)
                    {
                        if (CallCycleData.References.ContainsKey("child_account__vr"))
                        {
                            // The child account identifier for a call cycle entry is read from its
                            // references.
                            return (CallCycleData.References["child_account__vr"] as MChildAccount).child_account_identifier__v;
                        }
                    }
                    else
                    {
                        // A call reads its child account through GetParent and falls through to
                        // the empty string when it is missing.
                        MChildAccount childAccount = CallData.GetParent("child_account__vr") as MChildAccount;
                        if (childAccount != null)
                            return childAccount.child_account_identifier__v;
                    }
                }
                else
                {
                    MAccount CR_AccountObj = CallReferenceAccount;
                    if(CR_AccountObj != null)
                    {
                        return CalendarFunc.GetStringOrEmpty(CR_AccountObj.GetValue("account_identifier__v"));
                    }
                }

                return "";
            }
        }

        public string RecordTypeName
        {
            get
            {
                // Works for any record type held in ItemData, using its own object name.
                SObject sObj = ItemData as SObject;
                if (String.IsNullOrWhiteSpace(sObj?.object_type__v))
                {
                    return string.Empty;
                }
                // Returns an empty string when the object type id has no metadata.
                return this._metadataProvider.GetObjectTypeById(sObj.object_type__v, sObj.SObjName)?.name__v ??
                       string.Empty;
            }
        }
        public string RecordTypeNameOrObjectName
        {
            get
            {
                // Falls back to the object label when the record has no record type name.
                var recordTypeName = this.RecordTypeName;
                if (string.IsNullOrEmpty(recordTypeName))
                {
                    recordTypeName = this.ObjectName;
                }

                return recordTypeName;
            }
        }

        public string RemoteMeetingErrorLabel
        {
            get { return _remoteMeetingErrorLabel; }
            set
            {
                // Raises a change on every assignment, including repeats of the same text.
                _remoteMeetingErrorLabel = value;
                RaisePropertyChanged("RemoteMeetingErrorLabel");
            }
        }
        public bool IsDefinedAccountIdentifier
        {
            get
            {
                // True when the week view has an identifier to show.
                return !string.IsNullOrEmpty(WeekView_AccountIdentifier);
            }
        }
        public bool IsCallIndividualNoAttendee
        {
            get
            {
                MAccount acct = CallReferenceAccount;
                // An individual is a person account; with no attendee calls it counts as a
                // single-person call.
                if(acct != null && acct.ispersonaccount__v && CallAttendees.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsCallIndividualWithAttendees
        {
            get
            {
                MAccount acct = CallReferenceAccount;
                if(acct != null && acct.ispersonaccount__v && CallAttendees.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsCallGroup
        {
            get
            {
                MAccount acct = CallReferenceAccount;
                // Any loaded account that is not a person account counts as a group call.
                if(acct != null && !acct.ispersonaccount__v)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsCallGroupOrIndividualWithAttendees
        {
            get
            {
                // True for group calls and for person-account calls that have attendees.
                return IsCallGroup || IsCallIndividualWithAttendees;
            }
        }
        public bool IsCallIndividualWithLocation
        {
            get
            {
                // Any non-empty location counts, whatever the account type.
                return !string.IsNullOrEmpty(CallLocation);
            }
        }
        public bool HasCallAttendeesAndEnableAttendeeDisplay
        {
            get
            {
                // Non-call items count as zero attendees; the display setting must also be on.
                return (CallData != null ? TotalNumberBothCallAndUserAttendees : 0) > 0 && IsEnable_Group_Call_Attendee_Display;
            }
        }

        public bool HasError
        {
            get
            {
                // The || stops at a conflict, so the remote meeting check, with its lookups and
                // label change, is skipped and the conflict text stays.
                return HasCallConflict || IsRemoteMeetingScheduledError;
            }
        }

        public string CallAttendeeCount
        {
            get
            {
                // Example: 2 attendee calls and 1 user attendee give "+3".
                int numAttendees = TotalNumberBothCallAndUserAttendees;
                if (numAttendees > 0)
                {
                    return "+" + numAttendees;
                }
                return "";
            }
        }
        public string CallAndUserAttendeeList
        {
            get
            {
                StringBuilder attendeeList = new StringBuilder();

                int attendeeNo = 1;

                // Numbering continues across both lists: call attendees first, then user
                // attendees.
                foreach (MCall call in CallAttendees)
                {
                    if (attendeeList.Length > 0)
                        attendeeList.Append("\n");
                    attendeeList.Append(attendeeNo++ + ".     ");
                    // An attendee call without a display name and without a loaded account still
                    // gets a number, followed by no name.
                    if (String.IsNullOrEmpty(call.entity_display_name__v))
                    {
                        if (call.References.ContainsKey("account__vr"))
                        {
                            MAccount acct = call.References["account__vr"] as MAccount;
                            if (acct != null)
                            {
                                attendeeList.Append(acct.formatted_name__v);
                            }
                        }
                    }
                    else
                    {
                        attendeeList.Append(call.entity_display_name__v);
                    }
                }
                foreach (string userAttendee in UserAttendees)
                {
                    if (attendeeList.Length > 0)
                        attendeeList.Append("\n");
                    attendeeList.Append(attendeeNo++ + ".     ");
                    attendeeList.Append(userAttendee);
                }

                return attendeeList.ToString();
            }
        }

        Grid GetAttendeeListGrid(int rows)
        {
            // Returns an empty grid for non-call items or when there are no attendees.
            Grid attendeeListGrid = new Grid();
            if (CallData == null || TotalNumberBothCallAndUserAttendees == 0)
            {
                return attendeeListGrid;
            }
            ColumnDefinition cd1 = new ColumnDefinition();
            ColumnDefinition cd2 = new ColumnDefinition();
            cd1.Width = GridLength.Auto;
            cd2.Width = GridLength.Auto;
            attendeeListGrid.ColumnDefinitions.Add(cd1);
            attendeeListGrid.ColumnDefinitions.Add(cd2);
            // One auto-sized row per entry; the callers decide the count, including the extra row
            // for the more link.
            for (int r = 0; r < rows; r++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                attendeeListGrid.RowDefinitions.Add(rd);
            }
            return attendeeListGrid;
        }

        /// <summary>
        /// Shows at most 10 names. With more, an 11th row holds the "more" link counting the rest.
        /// Example: 14 attendees show 10 names and "4 more (14 total)".
        /// </summary>
        public Grid CallAttendeeListGrid10Max
        {
            get
            {
                List<string> attendeeDisplayList = GetCallAttendeesAndUserAttendees();

                int numAttendeesToDisplay = attendeeDisplayList.Count;
                bool displayMoreActivitiesLink = false;
                int numMoreActivities = 0;
                if (numAttendeesToDisplay > 10)
                {
                    displayMoreActivitiesLink = true;
                    // Eleven rows: ten names plus one for the link.
                    numAttendeesToDisplay = 11;
                    numMoreActivities = attendeeDisplayList.Count - 10;
                }

                Grid attendeeListGrid = GetAttendeeListGrid(numAttendeesToDisplay);
                if (attendeeDisplayList.Count == 0)
                {
                    return attendeeListGrid;
                }

                if (displayMoreActivitiesLink)
                {
                    // The grid keeps 11 rows, but the bullet and name loop stops at 10 so the last
                    // row gets the link text. Rows after it are also added to row 10.
                    numAttendeesToDisplay--;
                }

                int currentAttendeeNo = 0;
                foreach (string listItem in attendeeDisplayList)
                {
                    if (currentAttendeeNo < numAttendeesToDisplay)
                    {
                        TextBlock listNum = new TextBlock();
                        listNum.Text = "\uE072";
                        listNum.FontFamily = new FontFamily("Segoe UI Symbol");
                        listNum.FontSize = 9;
                        listNum.Margin = new Thickness(0, 0, 20, 0);
                        listNum.VerticalAlignment = VerticalAlignment.Center;
                        Grid.SetColumn(listNum, 0);
                        Grid.SetRow(listNum, currentAttendeeNo);
                        attendeeListGrid.Children.Add(listNum);
                    }
                    TextBlock item = new TextBlock();
                    // The name text uses the application's TortenexFontFamily resource.
                    item.FontFamily = Application.Current.Resources["TortenexFontFamily"] as FontFamily;
                    item.FontSize = 16;                   
                    if (currentAttendeeNo < numAttendeesToDisplay)
                    {
                        item.Text = listItem;
                    }
                    else
                    {
                        // Every entry after the tenth reaches this branch and gets the same link
                        // text in the same row.
                        item.Text = string.Format(SchedulerInfo.LABEL_MORE_ACTIVITIES_LINK, numMoreActivities) + " " + "(" + attendeeDisplayList.Count + " " + SchedulerInfo.LABEL_TOTAL + ")";
                    }

                    Grid.SetColumn(item, 1);
                    Grid.SetRow(item, currentAttendeeNo);
                    attendeeListGrid.Children.Add(item);
                    currentAttendeeNo++;
                }

                return attendeeListGrid;
            }
        }

        private List<string> GetCallAttendeesAndUserAttendees()
        {
            List<string> attendeeList = new List<string>();
            // Returns nothing when the call's attendee count is zero, even if attendee lists were
            // filled.
            if (CallData == null || CallData.attendees__v == 0)
            {
                return attendeeList;
            }

            foreach (MCall call in CallAttendees)
            {
                if (String.IsNullOrEmpty(call.entity_display_name__v))
                {
                    if (call.References.ContainsKey("account__vr"))
                    {
                        MAccount acct = call.References["account__vr"] as MAccount;
                        if (acct != null)
                        {
                            attendeeList.Add(acct.formatted_name__v);
                        }
                    }
                }
                else
                {
                    attendeeList.Add(call.entity_display_name__v);
                }
            }
            foreach (string userAttendee in UserAttendees)
            {
                attendeeList.Add(userAttendee);
            }

            return attendeeList;
        }
        private int TotalNumberBothCallAndUserAttendees
        {
            get
            {
                // Counts the attendee calls and user attendee names held by this item, not the
                // call's attendees__v field.
                return CallAttendees.Count + UserAttendees.Count;
            }
        }
        /// <summary>
        /// True when the call or any attendee call has a signature date.
        /// </summary>
        public bool CallIsSigned
        {
            get
            {
                bool agendaSignature = false;
                if (this.IsDataCall)
                {
                    // Only call items are checked; any attendee call with a signature date also
                    // counts.
                    agendaSignature = CallData.signature_date__v != null;
                    if (!agendaSignature && CallAttendees.Count > 0)
                    {
                        foreach (MCall call in CallAttendees)
                        {
                            agendaSignature = call.signature_date__v != null;
                            if (agendaSignature)
                            {
                                break;
                            }
                        }
                    }
                }

                return agendaSignature;
            }
        }

        public bool CallIsSampleCarded
        {
            get
            {
                bool agendaSampleCard = false;
                if (IsDataCall)
                {
                    // Either a sample card or a sample send card counts, on the call or on any
                    // attendee call.
                    agendaSampleCard = !String.IsNullOrEmpty(CallData.sample_card__v) ||
                                       !String.IsNullOrEmpty(CallData.sample_send_card__v);
                    if (!agendaSampleCard && CallAttendees.Count > 0)
                    {
                        foreach (MCall call in CallAttendees)
                        {
                            agendaSampleCard = !String.IsNullOrEmpty(call.sample_card__v) ||
                                               !String.IsNullOrEmpty(call.sample_send_card__v);
                            if (agendaSampleCard)
                            {
                                break;
                            }
                        }
                    }
                }
                return agendaSampleCard;
            }
        }

        public bool SampleTransactionCreated
        {
            get
            {
                bool sampleTransactionCreated = false;
                if (IsDataCall)
                {
                    // A sample limit transaction or a disbursement order counts, on the call or on
                    // any attendee call.
                    sampleTransactionCreated = CallData.sample_limit_transaction_created__v ||
                                               CallData.disbursement_order_created__v;
                    if (!sampleTransactionCreated && CallAttendees.Count > 0)
                    {
                        foreach (MCall call in CallAttendees)
                        {
                            sampleTransactionCreated = call.sample_limit_transaction_created__v ||
                                                       call.disbursement_order_created__v;
                            if (sampleTransactionCreated)
                            {
                                break;
                            }
                        }
                    }
                }

                return sampleTransactionCreated;
            }
        }
        /// <summary>
        /// A sample card locks the call only when samples-on-save is enabled; a signature or sample
        /// transaction always does.
        /// </summary>
        public bool CallIsSignedOrSampleCardedOrSampleTranCreated
        {
            get
            {
                // The sample card counts only when samples on save is enabled.
                return CallIsSigned ||
                       (SchedulerInfo.EnableSamplesOnSave && CallIsSampleCarded) ||
                       SampleTransactionCreated;
            }
        }

        public int ColSpanAgendaDetailList
        {
            get
            {
                // When pre-call notes cannot be edited the detail list takes both columns.
                int colSpan = 1;
                if (IsAllowedEditPreCallNotes == false)
                {
                    colSpan = 2;
                }

                return colSpan;
            }
        }
        public bool IsAllowedEditPreCallNotes
        {
            get
            {
                ObjectOperation opCall = SchedulerInfo.GetOperations(ItemType);
                // Needs edit permission and the pre-call notes flag from the item type's
                // operations.
                bool bAllow = opCall != null && opCall.GetAllowed(EnumOperationType.Edit) && opCall.AllowEditPreCallNotes;

                // Submitted calls never allow editing pre-call notes.
                if (bAllow && ItemType == EnumCalendarDataType.call2__v && CallData.call2_status__v.Equals("submitted__v"))
                {
                    bAllow = false;
                }

                return bAllow;
            }
        }

        /// <summary>
        /// A call whose account id is set but whose account is not loaded counts as outside the
        /// territory. Medical events and call cycle entries look their account up by id instead.
        /// </summary>
        public bool IsCalendarItemAccountInTerritory
        {
            get
            {
                // Determine if the item is a call and if the item has an account.
                // If both the above conditions are True, then determine if the call
                // has a valid account record. If we do not find a valid account for 
                // the call report then the call report account is not in terirtory. 
                if (this.ItemType == EnumCalendarDataType.call2__v && this.CallData != null)
                {
                    // The account reference is only read from the loaded parents; no query runs
                    // for calls.
                    var callAccount = this.CallData?.GetParent("account__vr") as MAccount;
                    if (!String.IsNullOrEmpty(this.CallData.account__v) && callAccount == null)
                    {
                        return false;
                    }

                }
                else if (this.ItemType == EnumCalendarDataType.medical_event__v && this.MedicalEventData != null)
                {
                    if (!String.IsNullOrEmpty(this.MedicalEventData.account__v))
                    {
                        // Each read runs an id lookup for the account, loading only its id.
                        var mEAccount = DataServiceUtils.GetObjectFromId("account__v", MedicalEventData.account__v, new List<String>() { "id" }) as MAccount;
                        if (mEAccount == null)
                        {
                            return false;
                        }
                    }
                }
                else if (this.ItemType == EnumCalendarDataType.call_cycle_entry__v && this.CallCycleData != null)
                {
                    if (!String.IsNullOrEmpty(this.CallCycleData.account__v))
                    {
                        var callCycleAccount =
                            DataServiceUtils.GetObjectFromId("account__v", this.CallCycleData.account__v, new List<String>() { "id" }) as MAccount;
                        if (callCycleAccount == null)
                        {
                            return false;
                        }
                    }
                }

                // Items without an account id, and types with no case here, count as in territory.
                return true;
            }
        }

        public bool IsAllowedMedia
        {
            get
            {
                // Media needs the account in territory, edit permission and CLM enabled.
                if (!this.IsCalendarItemAccountInTerritory)
                {
                    return false;
                }

                if (IsAllowedEdit &&
                    VMCLM.IsClmEnabled())
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Medical events are never editable from the calendar. A call is editable only when it is
        /// not submitted and the login user owns it.
        /// </summary>
        public bool IsAllowedEdit
        {
            get
            {
                // The item type's edit operation is checked first; the switch can only narrow it.
                bool bRet = SchedulerInfo.GetOperations(ItemType, EnumOperationType.Edit);
                if (bRet)
                {
                    switch (ItemType)
                    {
                        case EnumCalendarDataType.call2__v:
                            // A call is editable only while not submitted and when the login user
                            // owns it.
                            if (CallData.call2_status__v.Equals("submitted__v") == false && IsLoginUserTheOwner)
                            {
                                bRet = true;
                            }
                            else
                            {
                                bRet = false;
                            }

                            break;
                        case EnumCalendarDataType.time_off_territory__v:
                            // Time off and external events follow their record's lock flag.
                            bRet = !ToTData.IsLocked;
                            break;
                        case EnumCalendarDataType.external_calendar_event__v:
                            bRet = !ExternalCalendarData.IsLocked;
                            break;
                        case EnumCalendarDataType.medical_event__v:
                            bRet = false;
                            break;
                    }
                }

                return bRet;
            }
        }
        /// <summary>
        /// A call can be edited only when planned or saved and owned by the login user.
        /// </summary>
        public bool IsAllowedEditCall
        {
            get
            {
                // Unlike IsAllowedEdit, a closed call is also excluded here, since only planned
                // and saved pass.
                bool bRet = SchedulerInfo.GetOperations(ItemType, EnumOperationType.Edit);
                if (bRet && ItemType == EnumCalendarDataType.call2__v)
                {
                    if (CallData.call2_status__v.Equals("planned__v") == false && CallData.call2_status__v.Equals("saved__v") == false)
                    {
                        bRet = false;
                    }

                    if (!this.IsLoginUserTheOwner)
                    {
                        bRet = false;
                    }
                }

                return bRet;
            }
        }

        public bool IsAllowedAdd
        {
            get
            {
                // Add does not check ownership; a submitted call blocks it.
                bool bRet = SchedulerInfo.GetOperations(ItemType, EnumOperationType.Add);
                if (bRet)
                {
                    switch (ItemType)
                    {
                        case EnumCalendarDataType.call2__v:
                            if (CallData.call2_status__v.Equals("submitted__v"))
                            {
                                bRet = false;
                            }

                            break;
                        case EnumCalendarDataType.time_off_territory__v:
                            bRet = !ToTData.IsLocked;
                            break;
                        case EnumCalendarDataType.medical_event__v:
                            bRet = false;
                            break;
                    }
                }

                return bRet;
            }
        }
        
        /// <summary>
        /// Ownership is checked again after the switch, so only the owner can delete any type. The
        /// exception is a medical event, whose deletability is returned before that check.
        /// </summary>
        public bool IsAllowedDelete
        {
            get
            {
                // Starts from the item type's delete permission.
                bool bRet = SchedulerInfo.GetOperations(ItemType, EnumOperationType.Delete);

                if (bRet)
                {
                    switch (ItemType)
                    {
                        case EnumCalendarDataType.time_off_territory__v:
                        case EnumCalendarDataType.call_cycle_entry__v:
                            break;
                        case EnumCalendarDataType.call2__v:
                            if (CallData.call2_status__v.Equals("submitted__v"))
                            {
                                bRet = false;
                            }
                            else if(CallData.call2_status__v.Equals("saved__v") && this.CallIsSignedOrSampleCardedOrSampleTranCreated)
                            {
                                bRet = false;
                            }
                            else if(!IsLoginUserTheOwner)
                            {
                                bRet = false;
                            }

                            break;
                        case EnumCalendarDataType.medical_event__v:
                            // The result is returned directly, so ownership is not checked for
                            // medical events.
                            return  (IsDataMedicalEvent && MedicalEventData.IsDeleteable());
                    }
                }
                // Ownership is checked even when the type permission is missing, and it needs
                // OwnerId, which throws for a type whose data is missing.
                if (!IsLoginUserTheOwner)
                {
                    bRet = false;
                }

                return bRet;
            }
        }

        /// <summary>
        /// A call falls through to the medical-event rule. Because its ItemData is not a medical
        /// event, MedicalEventData is null and the result is false.
        /// </summary>
        public bool IsAllowRecordCall
        {
            get
            {
                switch (ItemType)
                {
                    case EnumCalendarDataType.external_calendar_event__v:
                    case EnumCalendarDataType.call_cycle_entry__v:
                        return false;
                    case EnumCalendarDataType.call2__v: 
                    case EnumCalendarDataType.medical_event__v :
                        if (MedicalEventData == null)
                        {
                            return false;
                        }
                        // Needs the Record a Call button on the event's layout and either no
                        // account or an account that is not do-not-call.
                        return  ViewUtils.IsButtonDefinedForLayout("medical_event__v",
                                    MedicalEventData.object_type__v, "Record_a_Call_vod") &&
                                (string.IsNullOrEmpty(MedicalEventData.account__v) ||
                                AccountUtils.CheckAndGetDoNotCallAccountMessage(MedicalEventData.account__v) == null);
                    default :
                        return false;
                }
            }
        }

        public string AppBarTextColor
        {
            get
            {
                // The app bar texts come straight from SchedulerInfo.
                return SchedulerInfo.LABEL_MENU_COLOR;
            }
        }

        public string AppBarTextView
        {
            get
            {
                return SchedulerInfo.LABEL_View;
            }
        }
        public string AppBarTextEdit
        {
            get
            {
                return SchedulerInfo.LABEL_Edit;
            }
        }
        public string AppBarTextDelete
        {
            get
            {
                return SchedulerInfo.LABEL_DELETE;
            }
        }
        public string AppBarTextDiscard
        {
            get
            {
                return SchedulerInfo.Label_Discard;
            }
        }
        public string AppBarTextSelectCall
        {
            get
            {
                return SchedulerInfo.Label_SelectCall;
            }
        }
        public string AppBarTextSelectAcct
        {
            get
            {
                return SchedulerInfo.Label_SelectAcct;
            }
        }
        public string AppBarTextSave
        {
            get
            {
                return SchedulerInfo.LABEL_SAVE;
            }
        }
        public string AppBarTextMedia
        {
            get
            {
                return SchedulerInfo.LABEL_Media;
            }
        }
        public string AppBarRecordCall
        {
            get
            {
                return SchedulerInfo.LABEL_RECORD_A_CALL;
            }
        }
        public bool IsEnable_Group_Call_Attendee_Display
        {
            get
            {
                // Mirrors the SchedulerInfo setting for showing group call attendees.
                return SchedulerInfo.Enable_Group_Call_Attendee_Display;
            }
        }

        /// <summary>
        /// Compares owner and login user by user name rather than id. An owner with no name gives
        /// an empty string, which matches only a login user with an empty name.
        /// </summary>
        private bool IsLoginUserTheOwner
        {
            get
            {
                string sCurrentUser = string.Empty;

                // Each read looks up the owner's user record, loading only the name.
                MUser calendarItemOwner = DataServiceUtils.GetObjectFromId("user__sys", OwnerId, new List<string>() { "name__v" }) as MUser;
                if (calendarItemOwner != null && !string.IsNullOrEmpty(calendarItemOwner.name__v))
                {
                    sCurrentUser = calendarItemOwner.name__v;
                }

                return sCurrentUser.Equals(MUser.LoginUser.name__v);
            }
        }

        public string OwnerName
        {
            get
            {
                // Same lookup as IsLoginUserTheOwner; an owner without a name gives an empty
                // string.
                MUser calendarItemOwner = DataServiceUtils.GetObjectFromId("user__sys", OwnerId, new List<string>() { "name__v" }) as MUser;
                if (calendarItemOwner != null && !string.IsNullOrEmpty(calendarItemOwner.name__v))
                {
                    return calendarItemOwner.name__v;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Set by the caller; this class does not compute it.
        /// </summary>
        public Brush ExternalCalendarBorderBrush { get; set; }

        /// <summary>
        /// Queries for a non-deleted user attendee call for the login user under this call's id or
        /// mobile id. The id values are inserted into the query text directly.
        /// </summary>
        private bool IsLoginUserAUserAttendee
        {
            get
            {
                if(CallData == null)
                {
                    return false;
                }

                string userId = MUser.LoginUser?.id;
                if (string.IsNullOrEmpty(userId))
                {
                    return false;
                }

                // The values are written between single quotes inside the query text.
                StringBuilder where = new StringBuilder("isDeleted = 'false' and attendee_type__v='user__v' and user__v='").Append(userId);
                where.Append("' and (parent_call__v='").Append(CallData.id).Append("'");
                if(!string.IsNullOrEmpty(CallData.mobile_id__v))
                {
                    where.Append(" or parent_call__v='").Append(CallData.mobile_id__v).Append("'");
                }
                where.Append(")");
                IList<SObject> objects = DataServiceUtils.GetObjectsByQuery("call2__v", new HashSet<string>() { "id" }, where.ToString());
                // Any matching row means the login user is invited.
                return objects != null && objects.Any();
            }
        }

        public bool ShowRemoteMeetingStart
        {
            get
            {
                // Start visibility follows the rule of the call's meeting type; other types return
                // false.
                if (this.CallData?.RemoteMeetingType == RemoteMeetingType.Engage)
                {
                    return this.ShowEngageMeetingStart;
                }

                if (this.CallData?.RemoteMeetingType == RemoteMeetingType.MSTeams)
                {
                    return this.ShowMSTeamsStart;
                }

                return false;
            }
        }

        public bool ShowRemoteMeetingJoin
        {
            get
            {
                // Join visibility follows the same split as Start.
                if (this.CallData?.RemoteMeetingType == RemoteMeetingType.Engage)
                {
                    return this.ShowEngageMeetingJoin;
                }

                if (this.CallData?.RemoteMeetingType == RemoteMeetingType.MSTeams)
                {
                    return this.ShowMSTeamsJoin;
                }

                return false;
            }
        }

        /// <summary>
        /// Start is offered only to the owner, for a scheduled Engage meeting with a meeting id and
        /// external id, on a call that is not submitted and not linked to a medical or EM event.
        /// </summary>
        public bool ShowEngageMeetingStart
        {
            get
            {
                // A blocked Engage meeting or a missing meeting record hides Start.
                if (this.CallData == null ||
                    this.CallData.RemoteMeetingType == RemoteMeetingType.None ||
                    (this.CallData.IsEngageMeetingBlocked && this.CallData.RemoteMeetingType == RemoteMeetingType.Engage) ||
                    this.RemoteMeeting == null)
                {
                    return false;
                }

                if (!IsLoginUserTheOwner)
                {
                    return false;
                }

                // Needs a scheduled meeting with both a meeting id and an external id.
                if (!this.RemoteMeeting.scheduled__v
                    || this.RemoteMeeting.meeting_id__v == null
                    || string.IsNullOrEmpty(this.RemoteMeeting.meeting_id__v) || this.RemoteMeeting.vexternal_id__v == null
                    || string.IsNullOrEmpty(this.RemoteMeeting.vexternal_id__v))
                {
                    return false;
                }

                if (this.CallData.call2_status__v == "submitted__v")
                {
                    return false;
                }

                // Any linked medical event or EM event hides Start.
                if (this.CallData.medical_event__v != null && this.CallData.medical_event__v.Length > 0)
                {
                    return false;
                }

                if (this.CallData.em_event__v != null && this.CallData.em_event__v.Length > 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Join is offered only to a login user listed as a user attendee; the owner alone does not
        /// qualify.
        /// </summary>
        public bool ShowEngageMeetingJoin
        {
            get
            {
                // Non-call items and other meeting types return false here.
                if (this.CallData?.RemoteMeetingType != RemoteMeetingType.Engage)
                {
                    return false;
                }

                if (this.CallData.IsEngageMeetingBlocked || this.RemoteMeeting == null)
                {
                    return false;
                }

                // Runs the attendee query on each read.
                if (!IsLoginUserAUserAttendee)
                {
                    return false;
                }

                // Join needs a scheduled meeting with an external id; the meeting id is not
                // checked.
                if (!this.RemoteMeeting.scheduled__v || this.RemoteMeeting.vexternal_id__v == null ||
                    string.IsNullOrEmpty(this.RemoteMeeting.vexternal_id__v))
                {
                    return false;
                }

                if (this.CallData.call2_status__v == "submitted__v")
                {
                    return false;
                }

                if (this.CallData.medical_event__v != null && this.CallData.medical_event__v.Length > 0)
                {
                    return false;
                }

                if (this.CallData.em_event__v != null && this.CallData.em_event__v.Length > 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Unlike Engage, Teams start needs only the meeting id on the call and not a loaded
        /// meeting record.
        /// </summary>
        public bool ShowMSTeamsStart
        {
            get
            {
                if (this.CallData?.RemoteMeetingType != RemoteMeetingType.MSTeams)
                {
                    return false;
                }

                if (!IsLoginUserTheOwner)
                {
                    return false;
                }

                // Only the Teams meeting id on the call is checked; no meeting record is needed.
                if (string.IsNullOrWhiteSpace(this.CallData.ms_teams_remote_meeting__v))
                {
                    return false;
                }

                if (this.CallData.call2_status__v == "submitted__v")
                {
                    return false;
                }

                if (this.CallData.medical_event__v != null && this.CallData.medical_event__v.Length > 0)
                {
                    return false;
                }

                if (this.CallData.em_event__v != null && this.CallData.em_event__v.Length > 0)
                {
                    return false;
                }

                return true;
            }
        }

        public bool ShowMSTeamsJoin
        {
            get
            {
                if (this.CallData?.RemoteMeetingType != RemoteMeetingType.MSTeams)
                {
                    return false;
                }

                if (!IsLoginUserAUserAttendee)
                {
                    return false;
                }

                // Join needs the loaded meeting record with a Teams link.
                if (string.IsNullOrWhiteSpace(this.RemoteMeeting?.ms_teams_meeting_link__v))
                {
                    return false;
                }

                if (this.CallData.call2_status__v == "submitted__v")
                {
                    return false;
                }

                if (this.CallData.medical_event__v != null && this.CallData.medical_event__v.Length > 0)
                {
                    return false;
                }

                if (this.CallData.em_event__v != null && this.CallData.em_event__v.Length > 0)
                {
                    return false;
                }

                return true;
            }
        }

        public string RemoteMeetingTypeLabel
        {
            get
            {
                // Teams and Engage each get a catalog label; other calls get an empty string.
                if (this.CallData?.RemoteMeetingType == RemoteMeetingType.MSTeams)
                {
                    return MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_MS_TEAMS_MEETING,
                        MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                        "Microsoft Teams Meeting");
                }

                if (this.CallData?.RemoteMeetingType == RemoteMeetingType.Engage)
                {
                    return MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_REMOTE_MEETING_REMOTE_MEETING_SIGNATURE_METHOD,
                        MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                        "Engage Meeting");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The full name of the current user from the metadata provider, not the item owner's name.
        /// </summary>
        public string CalendarOwnerNameLabel => _metadataProvider?.GetUserInfo()?.userFullName ?? string.Empty;

        public string CalendarItemStartMeetingLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    "START_REMOTE_MEETING",
                    MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                    "Start");
            }
        }

        public string CalendarItemJoinMeetingLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_REMOTE_MEETING_JOIN_BUTTON,
                    MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                    "Join");
            }
        }

        public string RemoteMeetingTypeSvgPath
        {
            get
            {
                // Any call that is not a Teams meeting, and any non-call item, gets the Engage
                // logo.
                if (this.CallData?.RemoteMeetingType != RemoteMeetingType.MSTeams)
                {
                    return "ms-appx:///CRMDesktopResources/Logos/Engage.svg";
                }

                return "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.svg";
            }
        }

        /// <summary>
        /// Opens the call in edit state with a flag asking the call screen to start the meeting
        /// when it initialises. Merge is paused first, as when opening a call.
        /// </summary>
        public void StartMeeting()
        {
            if (this.CallData == null)
            {
                return;
            }

            if (VMCallUtils.ShowNoAccessToCallError(this.CallData))
            {
                return;
            }

            // Merge is paused before the call opens, as in OpenCall.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            // The cast gives null when the builder returns another view model type, and then
            // nothing opens.
            var call = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                .CreateInstance(this.CallData.id, "call2__v", this.CallData.object_type__v, eObjectState.Edit) as VMCallReport;
            if (call == null)
            {
                return;
            }

            // Set before navigation so the call screen sees it when it initialises.
            call.ShouldStartMeetingOnInitialize = true;
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate("call2__v", call);
        }

        /// <summary>
        /// Same as StartMeeting but opens the call read-only and asks it to join.
        /// </summary>
        public void JoinMeeting()
        {
            if (this.CallData == null)
            {
                return;
            }

            if (VMCallUtils.ShowNoAccessToCallError(this.CallData))
            {
                return;
            }

            // Pauses merge and builds the call in Normal state, which is the read-only state.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            var call = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                .CreateInstance(this.CallData.id, "call2__v", this.CallData.object_type__v, eObjectState.Normal) as VMCallReport;
            if (call == null)
            {
                return;
            }

            // Set before navigation so the call screen sees it when it initialises.
            call.ShouldJoinMeetingOnInitialize = true;
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate("call2__v", call);
        } 
    }
}
