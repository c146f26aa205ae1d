/*
 * Supplies the header texts, sort state and add/remove commands for a call report's "other
 * attendees" table. Header texts come from the message catalog or from field labels in the
 * metadata provider. The sort command moves an up or down glyph onto the clicked column and passes
 * the tag and direction to VMCallUtils.SortOtherAttendees along with CallReport.OtherAttendees.
 * The add and remove commands change that same collection. CallReport must therefore be set,
 * through the second constructor or the property, before any command, IncurredExpenseInASF or the
 * column width is read.
 */
using SeltaVo.View.Metadata.Call;
using CommunityToolkit.Mvvm.Input;
using System;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.Call
{
    class VMCallOtherAttendees : TortenexObservableObject
    {
        /// <summary>
        /// Resolved once per instance during field initialisation, so the service locator must be
        /// configured before this view model is constructed.
        /// </summary>
        private IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public VMCallReport CallReport { get; set; }

        public VMCallOtherAttendees()
        {
        }

        /// <summary>
        /// Stores the call report whose OtherAttendees collection and DescrPageControl the commands
        /// and the expense column read.
        /// </summary>
        public VMCallOtherAttendees(VMCallReport callReport)
        {
            this.CallReport = callReport;
        }

        /// <summary>
        /// Get message catalog 'Other Attendees'
        /// </summary>
        public string OtherAttendeesText
        {
            get 
            {
                // The third argument is the default text handed to the message manager along with
                // the key and the call report category.
                return Settings.MessageManager.getMessageCatalogWithDefault(
                    "OTHERATTENDEES_EDIT", Settings.MessageCatalogConstants.MSG_CAT_CALLREPORT, "Other Attendees");
            }
        }
        
        /// <summary>
        /// Get Field Label 'First Name'
        /// </summary>
        public string OtherAttendeesTitleFirstName
        {
            get {
                // Reads the label from the account__v field definition; a missing definition gives
                // an empty header instead of an exception.
                Field @field = this._metadataProvider.GetFieldDefn("account__v", "first_name_cda__v");
                if (@field != null){
                    return @field.Label;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Get Field Label 'Last Name'
        /// </summary>
        public string OtherAttendeesTitleLastName
        {
            get
            {
                Field @field = this._metadataProvider.GetFieldDefn("account__v", "last_name_cda__v");
                if (@field != null)
                {
                    return @field.Label;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Get message catalog 'Designation' 
        /// </summary>
        public string OtherAttendeesTitleDesignation
        {
            get
            {
                return Settings.MessageManager.getMessageCatalogWithDefault(
                    "DESIGNATION", Settings.MessageCatalogConstants.MSG_CAT_CALLREPORT, "Designation");
            }
        }
        /// <summary>
        /// Get Field Label 'Incurred Expense'
        /// </summary>
        public string OtherAttendeesTitleIncurredExpense
        {
            get
            {
                // Unlike the name columns, this label comes from the call2__v object's definition.
                Field @field = this._metadataProvider.GetFieldDefn("call2__v", "incurred_expense__v");
                if (@field != null)
                {
                    return @field.Label;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The sort handler clears the previous column's indicator before setting the new one, so
        /// after a sort only the last sorted column shows a glyph.
        /// </summary>
        private string _otherAttendeesSortIndicatorTextFN = String.Empty;
        public string OtherAttendeesSortIndicatorTextFN
        {
            get { return _otherAttendeesSortIndicatorTextFN; }
            set
            {
                _otherAttendeesSortIndicatorTextFN = value;
                // Raised by literal name, so renaming the property without updating this string
                // stops bindings from refreshing.
                RaisePropertyChanged("OtherAttendeesSortIndicatorTextFN");
            }
        }
        private string _otherAttendeesSortIndicatorTextLN = String.Empty;
        public string OtherAttendeesSortIndicatorTextLN
        {
            get { return _otherAttendeesSortIndicatorTextLN; }
            set
            {
                _otherAttendeesSortIndicatorTextLN = value;
                RaisePropertyChanged("OtherAttendeesSortIndicatorTextLN");
            }
        }
        private string _otherAttendeesSortIndicatorTextDes = String.Empty;
        public string OtherAttendeesSortIndicatorTextDes
        {
            get { return _otherAttendeesSortIndicatorTextDes; }
            set
            {
                _otherAttendeesSortIndicatorTextDes = value;
                RaisePropertyChanged("OtherAttendeesSortIndicatorTextDes");
            }
        }
        private string _otherAttendeesSortIndicatorTextIncurred = String.Empty;
        public string OtherAttendeesSortIndicatorTextIncurred
        {
            get { return _otherAttendeesSortIndicatorTextIncurred; }
            set
            {
                _otherAttendeesSortIndicatorTextIncurred = value;
                RaisePropertyChanged("OtherAttendeesSortIndicatorTextIncurred");
            }
        }

        private RelayCommand<string> _sort_otherAttendees;
        public RelayCommand<string> Sort_OtherAttendeesCommand
        {
            // Created on first read and cached, so every binding gets the same command instance.
            get { return _sort_otherAttendees ?? (_sort_otherAttendees = new RelayCommand<string>(OnSortOtherAttendees)); }
        }
        private void OnSortOtherAttendees(string tag)
        {
            // A null or empty tag leaves the direction, the indicators and the order unchanged.
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }
            // Before the first sort, FirstName counts as the current column. A first click on
            // FirstName therefore flips to descending, because isAscendOtherAttendees starts true
            // and the tags match. A first click on any other column sorts ascending.
            if (string.IsNullOrEmpty(otherAttendeesCurrentSortColTag))
            {
                otherAttendeesCurrentSortColTag = "FirstName";
            }

            // A different column always starts ascending, and the same column toggles direction.
            // Example: LastName, LastName, FirstName gives ascending, descending, ascending.
            isAscendOtherAttendees = otherAttendeesCurrentSortColTag != tag ? true : !isAscendOtherAttendees;

            // Clear sorting indicate
            SetOtherAttendeesSortIndicatorText(otherAttendeesCurrentSortColTag, String.Empty);

            // Set sorting indicate text
            string ind = isAscendOtherAttendees ? FontIconGlyphLookup.LookupGlyph(FontIconType.SYMBOLE_UP) : FontIconGlyphLookup.LookupGlyph(FontIconType.SYMBOLE_DOWN);
            // A tag that matches none of the four columns sets no glyph, but it still becomes the
            // current column and is still passed to the sort.
            SetOtherAttendeesSortIndicatorText(tag, ind);

            otherAttendeesCurrentSortColTag = tag;

            // Needs CallReport to be set; the utility receives the clicked tag, the new direction
            // and the shared attendee collection.
            VMCallUtils.SortOtherAttendees(tag, isAscendOtherAttendees, CallReport.OtherAttendees);
        }

        /// <summary>
        /// Maps a column tag to its indicator property; tags outside the four known columns are
        /// ignored.
        /// </summary>
        private void SetOtherAttendeesSortIndicatorText(string tag, string indicatorText)
        {
            switch (tag)
            {
                case "FirstName":
                    OtherAttendeesSortIndicatorTextFN = indicatorText;
                    break;
                case "LastName":
                    OtherAttendeesSortIndicatorTextLN = indicatorText;
                    break;
                case "Designation":
                    OtherAttendeesSortIndicatorTextDes = indicatorText;
                    break;
                case "IncurredExpense":
                    OtherAttendeesSortIndicatorTextIncurred = indicatorText;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Null until the first sort, then holds the tag last passed to the sort handler, even when
        /// that tag was unrecognised.
        /// </summary>
        private string otherAttendeesCurrentSortColTag;

        /// <summary>
        /// Starts true and is only changed by OnSortOtherAttendees.
        /// </summary>
        private bool isAscendOtherAttendees = true;

        /// <summary>
        /// 'Incurred Expense' column width
        /// </summary>
        public Microsoft.UI.Xaml.GridLength OtherAttendeeIncurredExpenseColWidth
        {
            get
            {
                // A one-star width shares the remaining space with the other star columns, and a
                // width of zero hides the expense column when IncurredExpenseInASF is false.
                if (IncurredExpenseInASF)
                {
                    return new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star);
                }
                else
                {
                    return new Microsoft.UI.Xaml.GridLength(0);
                }
            }
        }

        public bool IncurredExpenseInASF
        {
            get
            {
                // Requires DescrPageControl to be a DescribeCallPageConfig; with any other type
                // the as-cast yields null and the member access throws.
                return (CallReport.DescrPageControl as DescribeCallPageConfig).IncurredExpenseInASF;
            }
        }

        /// <summary>
        /// Get message catalog 'Add Attendee'
        /// </summary>
        public string ButtonAddOtherAttendeesText
        {
            get {
                return Settings.MessageManager.getMessageCatalogWithDefault(
                    "BUTTON_ADD_ATTENDEE", Settings.MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Attendee");
            }
        }

        private RelayCommand<OtherAttendee> _removeOtherAttendee;
        public RelayCommand<OtherAttendee> RemoveOtherAttendee
        {
            get { return _removeOtherAttendee ?? (_removeOtherAttendee = new RelayCommand<OtherAttendee>(OnRemoveOtherAttendee)); }
        }
        private void OnRemoveOtherAttendee(OtherAttendee otherAttendee)
        {
            // Removes the given row's attendee from CallReport.OtherAttendees, the same collection
            // that sorting works on.
            CallReport.OtherAttendees.Remove(otherAttendee);
        }

        private RelayCommand _addOtherAttendee;
        public RelayCommand AddOtherAttendee
        {
            get { return _addOtherAttendee ?? (_addOtherAttendee = new RelayCommand(OnAddOtherAttendee)); }
        }
        private void OnAddOtherAttendee()
        {
            // Adds a new empty OtherAttendee to the shared collection; the sort indicators are
            // left unchanged.
            CallReport.OtherAttendees.Add(new OtherAttendee());
        }
    }   
}
