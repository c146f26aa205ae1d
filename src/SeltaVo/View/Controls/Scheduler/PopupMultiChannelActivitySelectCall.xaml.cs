/*
 * Shows the planned or saved calls on the same date as a multichannel activity calendar item, lets
 * the user attach the activity to one of them, and then opens that call. BtnAdd_OnClick asks VMCLM
 * to rebuild the chosen call with the activity, may route through a record type or call location
 * selector, and ends in callSelected. callSelected either validates and opens the call, or, for
 * group unique calls, switches to an attendee panel where AddSelectedAttendeeBtn_Click checks each
 * chosen attendee against the activity's preview presentations before navigating. The handlers
 * share _call, _vmCallReport and _vmClm, which are set during this flow and cleared when the popup
 * closes.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.MySchedule;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Controls.CLM;
using CommonServiceLocator;
using SeltaVo.Localization;

#endregion

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupMultiChannelActivitySelectCall : UserControl, INotifyPropertyChanged
    {
        #region Private Member Variables

        #region Private Member Properties
        /// <summary>
        /// Used only to look up the default call object type passed to the call location selector.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private Popup _popup;
        /// <summary>
        /// These captions are read once, when the control is created.
        /// </summary>
        private string _selectCallText = SchedulerInfo.Label_SelectCall;
        private string _cancelText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

        /// <summary>
        /// The flyout and view that opened this popup; closeParentPopups hides them once a call is
        /// opened.
        /// </summary>
        private Flyout _parentFlyout;
        /// <summary>
        /// The multichannel activity item being attached; its MCAL lines drive every validation and
        /// the navigation payload.
        /// </summary>
        private VMCalendarItem _item;
        private UserControl _view;

        /// <summary>
        /// Null until a call is chosen in BtnAdd_OnClick; callSelected may replace it with a report
        /// rebuilt for a chosen record type or location.
        /// </summary>
        private VMCallReport _vmCallReport;
        /// <summary>
        /// Created in init and released in cleanUp; the attendee checks read the call report stored
        /// on it.
        /// </summary>
        private VMCLM _vmClm;

        /// <summary>
        /// Created anew on each AddAttendeeButton_Click and reused by
        /// vAttendeeSearch_SearchCompleted to close it.
        /// </summary>
        private Popup _addAttendeePopup;
        private VMCalendarItem _call;
        private string _addSelectedAttendeesText;
        private ObservableCollection<VMCalendarItem> _calls;
        private ObservableCollection<VMCallEntity> _groupUniqueAttendees;
        /// <summary>
        /// Filled when the attendee panel's add button is pressed and handed to RecordDetailsUtil
        /// in OpenCall; it stays empty when the user never reaches that panel.
        /// </summary>
        private List<VMCallEntity> selectedAttendees = new List<VMCallEntity>();

        private string _groupUniqueAcctName;
        public string _addAttendeeText;
        public string _attendeeListViewHeaderText;
        #endregion

        #region Public Member Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public string SelectCallText => _selectCallText;
        /// <summary>
        /// Raises PropertyChanged so the bound button label follows the selected attendee count.
        /// </summary>
        public string AddSelectedAttendeesText
        {
            get
            {
                return _addSelectedAttendeesText;
            }
            set
            {
                _addSelectedAttendeesText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AddSelectedAttendeesText"));
            }
        }

        public string CancelText => _cancelText;
        public string LabelBack => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back");

        public string SelectAllLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_SELECTALL, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "Select All");

        public string DeselectAllLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DESELECT_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "Deselect All");
        public string SelectLabel => CommonMessageManager.SelectMessage;
        /// <summary>
        /// Created on first read so setValidCalls can Clear and Add without a null check; item
        /// changes are reported by the collection itself, and the setter only reports a replaced
        /// collection.
        /// </summary>
        public ObservableCollection<VMCalendarItem> Calls 
        {
            get
            {
                if (_calls == null)
                {
                    _calls = new ObservableCollection<VMCalendarItem>();
                }
                return _calls;
            }
            set 
            {
                _calls = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Calls"));
            }
        }

        /// <summary>
        /// Lazily created like Calls; setGroupUniqueAttendees clears and refills this same
        /// instance.
        /// </summary>
        public ObservableCollection<VMCallEntity> GroupUniqueAttendees
        {
            get
            {
                if (_groupUniqueAttendees == null)
                {
                    _groupUniqueAttendees = new ObservableCollection<VMCallEntity>();
                }
                return _groupUniqueAttendees;
            }
            set
            {
                _groupUniqueAttendees = value;
                OnPropertyChanged(new PropertyChangedEventArgs("GroupUniqueAttendees"));
            }
        }

        public string GroupUniqueAcctName {
            get
            {
                return _groupUniqueAcctName;
            }
            set
            {
                _groupUniqueAcctName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("GroupUniqueAcctName"));
            }
        }

        public string AddAttendeeText
        {
            get
            {
                return _addAttendeeText;
            }
            set
            {
                _addAttendeeText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AddAttendeeText"));
            }
        }

        public string AttendeeListViewHeaderText
        {
            get
            {
                return _attendeeListViewHeaderText;
            }
            set
            {
                _attendeeListViewHeaderText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AttendeeListViewHeaderText"));
            }
        }

        /// <summary>
        /// Raises the event only when a handler is attached, so setting a property before binding
        /// is harmless.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, e);
            }
        }
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve against this control.
        /// init then fills Calls and hooks the popup's Closed event. The size matches the window
        /// bounds so the control covers the whole window.
        /// </summary>
        public PopupMultiChannelActivitySelectCall(Popup popup, VMCalendarItem item, List<VMCalendarItem> calendarItems, UserControl view, Flyout parentFlyout)
        {
            _popup = popup;
            _item = item;
            _view = view;
            _parentFlyout = parentFlyout;
            
            DataContext = this;
            InitializeComponent();
            init(calendarItems);
            Width = App.Window.Bounds.Width;
            Height = App.Window.Bounds.Height;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Drops the shared call state and unhooks popup_Closed, so the closed popup no longer
        /// calls into this control.
        /// </summary>
        private void cleanUp()
        {
            _vmClm = null;
            _vmCallReport = null;
            _call = null;

            _popup.Closed -= popup_Closed;
        }

        /// <summary>
        /// Hides the flyout if there is one; of the possible views, only a MonthDayPopup is closed,
        /// and any other view is left as is.
        /// </summary>
        private void closeParentPopups()
        {
            if (_parentFlyout != null)
            {
                _parentFlyout.Hide();
            }
            if (_view != null)
            {
                if (_view is MonthDayPopup)
                {
                    (_view as MonthDayPopup).ClosePopup();
                }
            }
        }

        /// <summary>
        /// Every way of closing _popup ends here, so cleanup happens whichever button closed it.
        /// </summary>
        private void popup_Closed(object sender, object e)
        {
            cleanUp();
        }

        /// <summary>
        /// Keeps only the line models whose Model is a MMultiChannelActivityLine. If enumeration
        /// throws (for example, when SlideViewMCALs is null), the exception is logged and the lines
        /// gathered so far are returned, which may be none.
        /// </summary>
        private List<MMultiChannelActivityLine> getCalendarItemPresentationIds(VMCalendarItem calendarItem)
        {
            List<MMultiChannelActivityLine> mcals = new List<MMultiChannelActivityLine>();

            try
            {
                foreach (var lineModel in calendarItem.SlideViewMCALs)
                {
                    MMultiChannelActivityLine mcal = lineModel.Model as MMultiChannelActivityLine;
                    if (mcal != null)
                    {
                        mcals.Add(mcal);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getCalendarItemPresentationIds", e);
            }

            return mcals;
        }

        /// <summary>
        /// A null or empty message means valid. Passing false for showErrorMsg lets callers test
        /// silently and report the result themselves.
        /// </summary>
        private bool isCallValid(VMCallReport call, bool showErrorMsg = true)
        {
            string errorMsg = isCallValidGetErrorMsg(call);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                if (showErrorMsg)
                {
                    VMCLM.ShowErrorMessageDialog(errorMsg);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the item has no MCAL lines, so such a call always passes. The check
        /// receives only the lines, so the call to test is handed over through _vmClm.CallReport
        /// first.
        /// </summary>
        private string isCallValidGetErrorMsg(VMCallReport call)
        {
            string errorMsg = null;
            List<MMultiChannelActivityLine> mcals = getCalendarItemPresentationIds(_item);
            if (mcals.Count > 0)
            {
                _vmClm.CallReport = call;

                // Check if preview presentations are valid with the current call attendees
                errorMsg = _vmClm.IsCallValidForPreviewPresentations(mcals);
            }
            return errorMsg;
        }

        /// <summary>
        /// Mirrors isCallValid, but for one account instead of the whole call.
        /// </summary>
        private bool isCallAttendeeValid(MAccount acct, bool showErrorMsg = true)
        {
            string errorMsg = isCallAttendeeValidGetErrorMsg(acct);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                if (showErrorMsg)
                {
                    VMCLM.ShowErrorMessageDialog(errorMsg);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the call check, this does not set _vmClm.CallReport, so the caller must have set
        /// it first; AddSelectedAttendeeBtn_Click does so before its loop.
        /// </summary>
        private string isCallAttendeeValidGetErrorMsg(MAccount acct)
        {
            string errorMsg = null;
            List<MMultiChannelActivityLine> mcals = getCalendarItemPresentationIds(_item);
            if (mcals.Count > 0)
            {
                errorMsg = _vmClm.IsAccountValidForPreviewPresentations(mcals, acct, null);
            }
            return errorMsg;
        }

        /// <summary>
        /// Builds the VMCLM before filling Calls; every later validation depends on it.
        /// </summary>
        private void init(List<VMCalendarItem> calendarItems)
        {
            _vmClm = new VMCLM();
            setValidCalls(calendarItems, _item);

            _popup.Closed += new EventHandler<object>(popup_Closed);
        }

        /// <summary>
        /// Closing the popup fires Closed, which runs cleanUp.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _popup.IsOpen = false;
        }

        /// <summary>
        /// A group unique call whose MCALs require discussion products is wrapped by
        /// RecordDetailsUtil together with the attendees chosen in the panel. Any other call report
        /// is passed as it is. Both branches navigate to the same "call2__v" page key.
        /// </summary>
        private void OpenCall(VMCallReport vmCallReport)
        {
            var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

            var detailProducts = RecordDetailsUtil.GetRequireDiscussionProductsFromMCALs(_item.SlideViewMCALs);
            if (vmCallReport.IsGroupUnique && detailProducts.Count > 0)
            {
                var vmCallReportDetail = RecordDetailsUtil.CreateRecordDetailsCall(vmCallReport, detailProducts, selectedAttendees);
                navigationService.Navigate("call2__v", vmCallReportDetail);
            }
            else
            {
                navigationService.Navigate("call2__v", vmCallReport);
            }
        }

        /// <summary>
        /// Fills Calls only when the item is a multichannel activity and the saved view mode is
        /// Day, Week or Month; in any other case Calls is left untouched. Among the calendar items,
        /// only call2__v items on the same date as the activity with status planned__v or saved__v
        /// are kept. For example, of three calls on that date with statuses planned__v, saved__v
        /// and another status, two are listed.
        /// </summary>
        private void setValidCalls(List<VMCalendarItem> calItems, VMCalendarItem item)
        {
            if (calItems != null && item != null)
            {
                if (item.ItemType == EnumCalendarDataType.multichannel_activity__v)
                {
                    if (SchedulerInfo.SaveViewMode == CalendarViewType.Day ||
                        SchedulerInfo.SaveViewMode == CalendarViewType.Week ||
                        SchedulerInfo.SaveViewMode == CalendarViewType.Month)
                    {
                        Calls.Clear();
                        foreach (VMCalendarItem calendarItem in calItems)
                        {
                            if (calendarItem.ItemType == EnumCalendarDataType.call2__v)
                            {
                                // The whole date is compared, so a call on the same day and month
                                // of another year does not match.
                                if (item.CurrentDate.Date.Equals(calendarItem.CurrentDate.Date))
                                {
                                    if ((calendarItem.ItemData as MCall).call2_status__v == "planned__v" ||
                                        (calendarItem.ItemData as MCall).call2_status__v == "saved__v")
                                    {
                                        Calls.Add(calendarItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Confirm callback handed to both selectors. The account argument is ignored, and the
        /// chosen record type and location go on to callSelected.
        /// </summary>
        public void recordTypeSelectorConfirmationDialogConfirmAction(MAccount acct, string recordTypeId, MAccount callLocation)
        {
            callSelected(recordTypeId, callLocation);
        }

        /// <summary>
        /// Rebuilds the call report only when a record type or location was chosen. On the direct
        /// path from BtnAdd_OnClick, where both are null, the report built there is reused. Group
        /// unique calls switch to the attendee panel; other calls are validated and opened at once.
        /// </summary>
        private void callSelected(string recordTypeId, MAccount callLocation)
        {
            if (!string.IsNullOrEmpty(recordTypeId) || callLocation != null)
            {
                _vmCallReport = _vmClm.UpdateCallWithSavedForLaterMultiChannelActivity(_call, _item, recordTypeId, callLocation);
            }
            if (_vmCallReport.IsGroupUnique)
            {
                // The list is rebuilt before the button text is updated, so the count shown
                // includes any selections restored by setGroupUniqueAttendees.
                setGroupUniqueAttendees();
                showSelectAttendeePanel();
                updateAddSelectedBtnText();
                // The attendee panel header shows the title of the selected call.
                GroupUniqueAcctName = _call.TitleWithParent;
                AttendeeListViewHeaderText = MessageManager.getMessageCatalogWithDefault("ATTENDEE", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Attendee");
                AddAttendeeText = MessageManager.getMessageCatalogWithDefault("ADD_ATTENDEE", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Attendee");

            }
            else
            {   
                // Make sure that the call is still valid after the call records are reconstructed 
                // (In cases where the records are restored, the call gets deleted and a new one is created 
                // so we want to make sure that the call should not be closed, etc.)
                if(isCallValid(_vmCallReport))
                {
                    // Runs only after the validity check passes; when the check fails, an error
                    // dialog is shown and the popup stays open on the call list.
                    _vmCallReport.MarkAssociatedCallObjectivesAsSelected();
                    _popup.IsOpen = false;
                    closeParentPopups();
                    OpenCall(_vmCallReport);
                }
            }
        }

        /// <summary>
        /// The two panels are toggled together, so only one is ever visible.
        /// </summary>
        private void showSelectCallPanel()
        {
            SelectAttendeePanel.Visibility = Visibility.Collapsed;
            SelectCallPanel.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// True only when the report and its attendee list exist and at least one attendee is
        /// marked Attending.
        /// </summary>
        private bool DoesCallHaveAttendeesAttending()
        {
            return _vmCallReport != null &&
                   _vmCallReport.Attendees != null &&
                   _vmCallReport.Attendees.Count(x => x.Attending) > 0;
        }
        /// <summary>
        /// Rebuilds the attendee list from the call report, sorted by DisplayName, and keeps the
        /// user's grid selection across the rebuild. If some attendee is attending, non-attending
        /// attendees are listed only for planned calls. Example: with A attending and B and C not,
        /// a planned call lists A, B and C, any other call lists A alone, and with nobody attending
        /// all three are listed.
        /// </summary>
        private void setGroupUniqueAttendees()
        {
            List<VMCallEntity> selectedAttendeesInGrid = new List<VMCallEntity>();
            // The selection is copied before GroupUniqueAttendees is cleared, because clearing the
            // bound list would also empty the grid's selection.
            foreach (VMCallEntity attendee in AcctSearchResult.SelectedItems)
            {
                selectedAttendeesInGrid.Add(attendee);
            }

            // Evaluated once before the loop; the Attending flags do not change during the
            // rebuild.
            bool myCallHasAttendeesAttending = DoesCallHaveAttendeesAttending();
            GroupUniqueAttendees.Clear();

            if (_vmCallReport != null && _vmCallReport.Attendees != null)
            {
                foreach (VMCallEntity attendee in _vmCallReport.Attendees.OrderBy(x => x.DisplayName))
                {
                    if (myCallHasAttendeesAttending)
                    {
                        // If we have attendees attending, only add attendees that are either attending, 
                        // or add all attendees so the user can add an attendee to a specific multichannel activity (when planned_call).
                        // (When Planned call, we allow users to add attendees to plan different variations of a multichannel activity)
                        if (attendee.Attending || _vmCallReport.IsPlannedCall)
                        {
                            GroupUniqueAttendees.Add(attendee);
                        }
                    }
                    else
                    {
                        // If we don't have attendees attending, then add all attendees.
                        GroupUniqueAttendees.Add(attendee);
                    }
                }
            }

            // Re-Select previously selected attendees
            foreach (VMCallEntity item in AcctSearchResult.Items)
            {                
                // Rows are reselected only when the same object is still in the rebuilt list.
                if (selectedAttendeesInGrid.Contains(item))
                {
                    AcctSearchResult.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// The opposite of showSelectCallPanel; it is also reached after a record type or location
        /// was chosen.
        /// </summary>
        private void showSelectAttendeePanel()
        {
            SelectAttendeePanel.Visibility = Visibility.Visible;
            SelectCallPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns to the call list without clearing _vmCallReport; choosing a call again rebuilds
        /// it.
        /// </summary>
        private void SelectAttendeeBackButton_Click(object sender, RoutedEventArgs e)
        {
            showSelectCallPanel();
        }

        /// <summary>
        /// Disables the add button when nothing is selected and puts the count in the label, for
        /// example "Add Selected (3)" for three selected rows.
        /// </summary>
        private void updateAddSelectedBtnText()
        {
            AddSelectedAttendeeBtn.IsEnabled = AcctSearchResult.SelectedItems.Count > 0;
            AddSelectedAttendeesText = string.Format(MessageManager.getMessageCatalogWithDefault("ADD_SELECTED", MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})"), AcctSearchResult.SelectedItems.Count);
        }

        private void AcctSearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateAddSelectedBtnText();
        }

        /// <summary>
        /// Each selected attendee is sorted into one of three groups. Do Not Call accounts are
        /// invalid. Accounts already attending with an attendee call are treated as not new and are
        /// checked silently. Any other account is marked Attending, checked, and either reverted
        /// and marked invalid, or given an attendee call. If any attendee is invalid, every new
        /// valid addition is undone, the names are reported and the invalid rows are deselected.
        /// Otherwise the whole call is checked again, key messages and clickstream from the
        /// activity are added for each attendee, and the call is opened.
        /// </summary>
        private void AddSelectedAttendeeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<VMCallEntity> newAttendeesValid = new List<VMCallEntity>();
                List<VMCallEntity> newAttendeesInvalid = new List<VMCallEntity>();
                List<VMAttendeeCall> attendeesNotNew = new List<VMAttendeeCall>();
                // The per-account checks read the call report from _vmClm, so it is set before the
                // loop.
                _vmClm.CallReport = _vmCallReport;
                _vmCallReport.UpdateAttendees();
                // Taken before validation, so OpenCall receives the user's full selection.
                selectedAttendees = AcctSearchResult.SelectedItems.Cast<VMCallEntity>().ToList();
                foreach (VMCallEntity attendee in AcctSearchResult.SelectedItems)
                {
                    if ((attendee.Entity as MAccount).DoNotCall())
                    {
                        // Attendees on Do Not Call cannot be added
                        if (!newAttendeesInvalid.Contains(attendee))
                        {
                            newAttendeesInvalid.Add(attendee);
                        }
                        continue;
                    }

                    // Finds an existing attendee call by account id among attendees that are
                    // already attending; null means the attendee is new to this call.
                    VMAttendeeCall notNewAttendeeSelected = _vmCallReport.Attendees.Where(x => x.Attending &&
                                                                                                x.AttendeeCall != null &&
                                                                                                x.Entity.id.Equals((attendee.Entity as MAccount).id)).Select(x => x.AttendeeCall).FirstOrDefault();

                    if (notNewAttendeeSelected != null)
                    {
                        attendeesNotNew.Add(notNewAttendeeSelected);

                        // The check uses the account of the existing attendee in the report, not
                        // the grid row.
                        if (!isCallAttendeeValid(notNewAttendeeSelected.Attendee.Entity as MAccount, false))
                        {
                            // If incoming notNew attendee is Invalid, add this attendee to the Invalid Attendee list
                            newAttendeesInvalid.Add(notNewAttendeeSelected.Attendee);
                        }
                        continue;
                    }

                    // Add this attendee
                    attendee.Attending = true;
                    
                    // Check after adding the attendee if the call is Invalid
                    if (!isCallAttendeeValid(attendee.Entity as MAccount, false))
                    {
                        // If attendee is Invalid, add attendee to the Invalid Attendee list
                        if (!newAttendeesInvalid.Contains(attendee))
                        {
                            newAttendeesInvalid.Add(attendee);
                        }

                        // Remove attendee Attending because the newAttendeesInvalid
                        _vmCallReport.Attendees.Where(x => x.Entity.id.Equals((attendee.Entity as MAccount).id)).FirstOrDefault().Attending = false;
                    }
                    else
                    {
                        // If attendee is valid, then initialize attendee to _vmCallReport
                        attendee.InitAttendeeCall(null);
                        // Kept so these additions can be undone if any other selected attendee
                        // turns out invalid.
                        newAttendeesValid.Add(attendee);
                    }
                }

                // Show Alert Dialog to user, Invalid attendee(s) cannot be added to the call.
                if (newAttendeesInvalid.Count > 0)
                {
                    // Builds a comma separated list of account names, for example "A, B" for two
                    // rejected accounts.
                    StringBuilder sb = new StringBuilder();
                    // Construct Invalid Attendee List
                    foreach (VMCallEntity entity in newAttendeesInvalid)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append((entity.Entity as MAccount).name__v);
                    }

                    // Undo the valid attendees that were added
                    foreach (VMCallEntity newAttendee in newAttendeesValid)
                    {
                        // Reverts each valid new attendee by account id, so a failed add leaves no
                        // partial change; attendees that were already attending are not touched.
                        _vmCallReport.Attendees.Where(x => x.Entity.id.Equals((newAttendee.Entity as MAccount).id)).FirstOrDefault().Attending = false;
                    }

                    VMCLM.ShowErrorMessageDialog(string.Format(MessageManager.getMessageCatalogWithDefault("CANNOT_ADD_ATTENDEES", MessageCatalogConstants.MSG_CAT_IPAD, "The following accounts cannot be added as attendees: {0}"), sb.ToString()));
                    
                    // Unselect user selected Invalid attendee(s) from the Select Attendee tray
                    foreach (VMCallEntity entity in newAttendeesInvalid)
                    {
                        // Removing rows raises SelectionChanged, which updates the add button's
                        // count and enabled state.
                        AcctSearchResult.SelectedItems.Remove(entity);
                    }

                    // The popup stays open so the user can adjust the selection and try again.
                    return;
                }
                else
                {
                    // No Invalid attendees to add
                    // Make sure call is Still Valid
                    if (isCallValid(_vmCallReport))
                    {
                        // Update record details for new attendees in _vmCallReport
                        foreach (VMCallEntity newAttendee in newAttendeesValid)
                        {
                            // Looks up the report's own attendee by account id; if none matches,
                            // that attendee is skipped.
                            VMCallEntity attendee = _vmCallReport.Attendees.Where(x => x.Entity is MAccount &&
                                                                                      (x.Entity as MAccount).id.Equals((newAttendee.Entity as MAccount).id)).FirstOrDefault();
                            if (attendee != null)
                            {
                                // Copies the activity's key messages and clickstream into each
                                // attendee's call and flags it as a CLM call.
                                _vmClm.AddCallKeyMsgAndClickstreamToCallFromCalItem(attendee, _vmCallReport, _item, true);
                                attendee.AttendeeCall.Call.clm__v = true;
                                attendee.InitUniqueData(true);
                            }
                        }
                        // Update record details of notNew call
                        foreach (VMAttendeeCall attendeeCall in attendeesNotNew)
                        {
                            VMCallEntity attendee = attendeeCall.Attendee;
                            // Existing attendees use their own call report rather than
                            // _vmCallReport.
                            _vmClm.AddCallKeyMsgAndClickstreamToCallFromCalItem(attendee, attendee.CallReport, _item, true);
                            attendee.AttendeeCall.Call.clm__v = true;
                            attendee.InitUniqueData(true);
                        }
                        
                        // Reached only when every attendee is valid and the whole call still
                        // passes validation.
                        _popup.IsOpen = false;
                        closeParentPopups();
                        _vmCallReport.MarkAssociatedCallObjectivesAsSelected();
                        // The activity is attached to the report before navigation, so the opened
                        // call carries it.
                        _vmCallReport.MultiChannelActivity = _item.ItemData as MMultiChannelActivity;
                        OpenCall(_vmCallReport);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception is logged and the popup stays open.
                Logger.WriteException("AddSelectedAttendeeBtn_Click", ex);
            }
        }

        /// <summary>
        /// Opens an attendee search in add-account mode in a new popup on the app's root, sharing
        /// this control's VMCLM. When child accounts are disabled, the default accounts are
        /// replaced with the account summaries. The back button only closes the search popup.
        /// </summary>
        private void AddAttendeeButton_Click(object sender, RoutedEventArgs e)
        {
            _addAttendeePopup = new Popup();
            _addAttendeePopup.XamlRoot = App.XamlRoot;
            VAttendeeSearch attendeeSearch = new VAttendeeSearch(_vmCallReport, IsGroupUniqueSelectMode: false, IsAddAccountMode: true, DoNotShowBackBtn: false);

            attendeeSearch.VmClm = _vmClm;

            if (!TortenexSettings.EnableChildAccount)
            {
                List<LookupData> summary = LookupDataFetcher.DataFetcher.GetAccountsSummaries();
                attendeeSearch.DefaultInitialAccounts.Clear();
                foreach (LookupData item in summary)
                {
                    attendeeSearch.DefaultInitialAccounts.Add(item.MAcct);
                }

            }
            // Completion is handled in vAttendeeSearch_SearchCompleted, which also unhooks this
            // handler.
            attendeeSearch.SearchCompleted += vAttendeeSearch_SearchCompleted;
            attendeeSearch.BackButtonClick += delegate
            {
                _addAttendeePopup.IsOpen = false;
            };
            _addAttendeePopup.Child = attendeeSearch;
            _addAttendeePopup.IsOpen = true;
        }

        /// <summary>
        /// Rebuilds the attendee list first, so the accounts just added can be found and selected
        /// in the grid, and then closes and unhooks the search popup.
        /// </summary>
        private void vAttendeeSearch_SearchCompleted(object sender, EventArgs e)
        {
            setGroupUniqueAttendees();
            selectAddedAttendees((sender as VAttendeeSearch).GetSelectedAccounts());
            _addAttendeePopup.IsOpen = false;
            (_addAttendeePopup.Child as VAttendeeSearch).SearchCompleted -= vAttendeeSearch_SearchCompleted;
        }

        /// <summary>
        /// Selects each grid row whose entity is among the returned accounts; a null list selects
        /// nothing.
        /// </summary>
        private void selectAddedAttendees(List<VMAccountLookup> addedAccts)
        {
            if (addedAccts != null)
            {
                foreach (VMCallEntity attendee in AcctSearchResult.Items)
                {
                    if (addedAccts.Select(x => x.Account).Contains(attendee.Entity))
                    {
                        AcctSearchResult.SelectedItems.Add(attendee);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the call report for the selected call with no record type or location. If that
        /// yields null, nothing happens. After validation, a planned call whose account has a
        /// record type selector opens that selector, a planned call with call location choices
        /// opens the location selector, and any other call goes straight to callSelected. Both
        /// selectors report back through recordTypeSelectorConfirmationDialogConfirmAction.
        /// </summary>
        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            _call = SelectCallListView.SelectedItem as VMCalendarItem;
            _vmCallReport = _vmClm.UpdateCallWithSavedForLaterMultiChannelActivity(_call, _item, null, null);
            if (_vmCallReport != null)
            {
                // Make sure that the call is still valid after the call records are reconstructed 
                // (In cases where the records are restored, the call gets deleted and a new one is created 
                // so we want to make sure that the call should not be closed, etc.)
                if(isCallValid(_vmCallReport))
                {
                    // Tells whether the location selector has choices to offer. It controls both
                    // whether the record type selector also shows it and whether the second branch
                    // applies.
                    bool hasCallLocationSelectorItemChoice = CLMCallLocationSelector.IsCallLocationSelectorEnabled(_vmCallReport.Account, _vmCallReport);
                    if (_call.CallStatusIsPlanned && CLMRecordTypeSelector.IsRecordTypeSelectorEnabled(_vmCallReport.Account.object_type__v))
                    {
                        // If call planned, show record type selector
                        string childAccountId = string.Empty;
                        // The existing call location is passed as parent account only when there
                        // are no other location choices; otherwise an empty string is passed.
                        if (_vmCallReport != null && _vmCallReport.CallLocation != null && !hasCallLocationSelectorItemChoice)
                        {
                            // For remote call, when no other Call Location Selector Item choices, use Call Location if it exists.
                            childAccountId = _vmCallReport.CallLocation.Entity.id;
                        }

                        new CLMRecordTypeSelector(_vmCallReport.Account, vmClm: null, parentPopup: _popup, parentListView: null, isCancelAllowed: true,
                            confirmAction: recordTypeSelectorConfirmationDialogConfirmAction,
                            callLocationConfirmAction: recordTypeSelectorConfirmationDialogConfirmAction,
                            showCallLocationSelectorIfEnabled: hasCallLocationSelectorItemChoice, parentAccountId: childAccountId);
                    }
                    else if (_call.CallStatusIsPlanned && hasCallLocationSelectorItemChoice)
                    {
                        // If call planned and adHoc call location enabled, show call location selector
                        Dictionary<string, object> recordTypeSelectorPopupDynamicParams = new Dictionary<string, object>();
                        // The location selector takes its object type and parent popup through
                        // this dictionary rather than as arguments.
                        recordTypeSelectorPopupDynamicParams["object_type__v"] = _metadataProvider.GetDefaultCallObjectTypeId(_vmCallReport.Account.object_type__v);
                        recordTypeSelectorPopupDynamicParams["ParentPopup"] = _popup;
                        new CLMCallLocationSelector(_vmCallReport.Account, recordTypeSelectorPopupDynamicParams, recordTypeSelectorConfirmationDialogConfirmAction);
                    }
                    else
                    {
                        callSelected(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the popup just as the Cancel button does.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            _popup.IsOpen = false;
        }

        /// <summary>
        /// The add button is enabled only while a call is selected in the list.
        /// </summary>
        private void SelectCallListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnAdd.IsEnabled = SelectCallListView.SelectedItem != null;
        }
        #endregion
    }
}
