/*
 * Renders the attendee specific fields for group unique calls: the section is drawn at 90 percent
 * of the page width and wrapped in the UA attendee item controls. In edit mode, the mass checkbox
 * of each account attendee other than the call report's own entity is wired to the attendee view
 * model, so a click asks it to recompute the unique attendee selection.
 */
using System.Linq;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;


namespace SeltaVo.View.Call
{
    internal class CallASFUniqueSection : CallASFSection
    {
        /// <summary>
        /// Attendee list view model notified when a mass checkbox is clicked; when it is null,
        /// every attendee renders as null.
        /// </summary>
        private VMCallAttendees _vm;

        public CallASFUniqueSection(TortenexPage parentPage, DescribeSectionConfig descr, VMCallAttendees vm) : base(parentPage, descr)
        {
            _vm = vm;
        }

        internal override FrameworkElement RenderAttendee(VMCallEntity attendee)
        {
            if (!attendee.Attending || _vm == null)
                return null;

            // Width is reduced to 90 percent of the page for the unique item layout.
            this.RenderSection(ParentPage.PageWidth * .90, attendee.AttendeeCall);
            if (attendee.AttendeeCall.VMFields.Count == 0)
                attendee.AttendeeCall.SetVMFields(this.VMFields.ToDictionary(x => x.DescribeControl.DefnField.Name));

            FrameworkElement container = null;
            if (attendee.EntityType == ViewModel.Call.eCallEntityType.User)
            {
                // attendee user item
                UACallAttendeeUserItem attendeeUserItem = new UACallAttendeeUserItem();
                attendeeUserItem.AddASFSection(section);
                container = attendeeUserItem;
            }
            else
            {
                // attendee account item
                UACallAttendeeAccountItem attendeeAccountItem = new UACallAttendeeAccountItem();
                // The mass checkbox is wired only when editing, and never for the row of the call
                // report's own entity.
                if (!this.ParentPage.ViewMode)
                {
                    if (attendee != attendee.CallReport.Entity)
                    {
                        attendeeAccountItem.UAAttendeeMassCheckboxClickedEvent += UniqueAttendeeMassCheckBoxClick;
                    }
                }

                attendeeAccountItem.AddASFSection(section);
                container = attendeeAccountItem;
            }

            return new Grid { DataContext = attendee, RowDefinitions = { new RowDefinition() }, Children = { container } };
        }

        private void UniqueAttendeeMassCheckBoxClick(object sender, System.EventArgs e)
        {
            // Asks the view model to recompute the unique attendee selection after any checkbox
            // click.
            _vm.UniqueCallAttendeesSelectionChanged();
        }
    }
}
