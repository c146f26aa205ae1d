/*
 * Builds the attendee specific field rows of a call as two ItemsControls, one for account
 * attendees and one for user attendees, each row produced by a CallASFSection, or a
 * CallASFUniqueSection for group unique calls, bound to the attendee's own call.
 * RenderAccountsAttendees and RenderUsersAttendees each create their ItemsControl and then pass
 * every attending attendee to AddAttendee, which inserts the row at a sorted position. DataContext
 * must be set before either render method runs, and the target ItemsControl must exist before
 * AddAttendee places a row in it.
 */
using System;
using System.Linq;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

using SeltaVo.Common;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Command;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// Renders the attendee specific field sections for the account and user attendees of a call.
    /// </summary>
    public class CallASFSections
    {
        private TortenexPage _parentPage;
        private DescribeSectionConfig _asfDescr;
        private ItemsControl _itemsControlAccounts = null;
        private ItemsControl _itemsControlUsers = null;
        /// <summary>
        /// Offset of the first sorted account row: 0 normally, 1 once the personal call row
        /// occupies slot 0 of the accounts list.
        /// </summary>
        private int _startIndex;
        
        /// <summary>
        /// Raised when the user taps the Delete X.
        /// </summary>
        public event RoutedEventHandler DeleteAttendee;

        #region Properties
        /// <summary>
        /// Attendee view model supplying the call report and the attending account and user lists;
        /// every render path reads it, so it must be set first.
        /// </summary>
        public VMCallAttendees DataContext { get; set; }
        #endregion

        public CallASFSections(TortenexPage parentPage, DescribeSectionConfig descr)
        {
            _parentPage = parentPage;
            _asfDescr = descr;
        }

        /// <summary>
        /// Builds the accounts list; the optional personal call row is added before the account
        /// attendees so their sorted positions start after it.
        /// </summary>
        internal FrameworkElement RenderAccountsAttendees()
        {
            _itemsControlAccounts = new ItemsControl();

            VMCallReport callReport = this.DataContext.CallReport;
            DescribeCallPageConfig page = _parentPage.DescribePage as DescribeCallPageConfig;
            // For a person call whose page config enables it, the call report's own entity gets an
            // ASF row at the top of the accounts list, bound directly to the call report.
            if (callReport.IsPersonCall() && page.ShowPersonalCallASFPAAFields)
            {
                CallASFSection section = new CallASFSection(_parentPage, _asfDescr);
                section.DataContext = callReport;
                section.InitControls();
                // Fields with no view model field are hidden; of the rest, only the two expense
                // fields and those with the two listed name prefixes stay visible, and every field
                // hidden here also loses its required flag so no hidden field stays required.
                foreach (TortenexBasePageField ctrl in section.PageFields)
                {
                    VMField vmField = ctrl.GetVMField();
                    if (vmField == null)
                    {
                        ctrl.DisplayNone = true;
                    }
                    else
                    {
                        string fieldname = vmField.DescribeControl.DefnField.Name;
                        //Only the 'Did you spend money' and 'You paid or your account paid?'
                        //fields are shown for personal calls
                        if (fieldname != "incurred_expense__v" 
                            && fieldname != "expense_attendee_type__v" 
                            && !fieldname.StartsWith("zvod_acc_")
                            && !fieldname.StartsWith("zvod_tsf_"))
                        {
                            vmField.IsRequired = false;
                            ctrl.DisplayNone = true;
                        }
                    }
                }
                _itemsControlAccounts.Items.Add(section.RenderAttendee(callReport.Entity));
                _startIndex = 1;
            }

            foreach (VMCallEntity attendee in this.DataContext.AttendingAccountAttendees)
            {
                this.AddAttendee(attendee, callReport.IsGroupUnique);
            }

            return _itemsControlAccounts;
        }

        /// <summary>
        /// Builds the users list from the attending user attendees, each placed by AddAttendee.
        /// </summary>
        internal FrameworkElement RenderUsersAttendees()
        {
            _itemsControlUsers = new ItemsControl();
            foreach (VMCallEntity attendee in this.DataContext.AttendingUserAttendees)
            {
                this.AddAttendee(attendee, this.DataContext.CallReport.IsGroupUnique);
            }
            return _itemsControlUsers;
        }

        internal void AddAttendee(VMCallEntity attendee, bool isGroupUnique)
        {
            // Creates the attendee's own call on first use; only an unsaved call then receives the
            // section's bound custom properties, while a saved one keeps its values.
            if (attendee.AttendeeCall == null)
            {
                attendee.InitAttendeeCall();
            }
            if (!attendee.AttendeeCall.IsSavedCall)
            {
                attendee.AttendeeCall.InitBoundCustomProperties(_asfDescr.BoundCustomProperties);
            }
            // create a section and establish data binding context
            CallASFSection section = isGroupUnique ? new CallASFUniqueSection(_parentPage, _asfDescr, this.DataContext) : new CallASFSection(_parentPage, _asfDescr);
            // Adding the event's current delegate copies the handlers subscribed at this moment,
            // so DeleteAttendee handlers must be attached before attendees are added; later
            // subscribers are not called by rows already built.
            section.DeleteAttendee += this.DeleteAttendee;
            section.DataContext = attendee.AttendeeCall;
            section.InitControls();
            FrameworkElement container = section.RenderAttendee(attendee);
            // RenderAttendee returns null for an attendee that is not attending, and then no row
            // is inserted.
            if (container != null)
            {
                // Add the UI by type
                // Final sort is by the local user dependent name
                int index = _startIndex;
                // Position is the start offset plus the count of attendees listed before this one
                // in AttendingAccountAttendees that compare less than or equal to it. Example:
                // offset 1, list [A, B, C], adding C with A <= C and B > C gives 1 + 1 = 2.
                if (attendee.EntityType == eCallEntityType.Person_Account)
                {
                    foreach (VMCallEntity a in this.DataContext.AttendingAccountAttendees)
                    {
                        if (a == attendee)
                        {
                            break;
                        }
                        else
                        {
                            if (a.CompareTo(attendee) <= 0)
                            {
                                index += 1;
                            }
                        }
                    }
                    // An index past the end appends instead, since Insert accepts positions only
                    // up to Count.
                    if (index >= _itemsControlAccounts.Items.Count)
                    {
                        _itemsControlAccounts.Items.Add(container);
                    }
                    else
                    {
                        _itemsControlAccounts.Items.Insert(index, container);
                    }
                }

                else if (attendee.EntityType == eCallEntityType.User)
                {
                    // User rows have no leading personal row, so counting starts at 0 and uses the
                    // same rule over AttendingUserAttendees.
                    index = 0;
                    foreach (VMCallEntity a in this.DataContext.AttendingUserAttendees)
                    {
                        if (a == attendee)
                        {
                            break;
                        }
                        else
                        {
                            if (a.CompareTo(attendee) <= 0)
                            {
                                index += 1;
                            }
                        }
                    }
                    _itemsControlUsers.Items.Insert(index, container);
                }
            }
        }
    }
}
