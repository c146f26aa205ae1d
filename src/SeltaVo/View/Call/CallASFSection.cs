using System.Linq;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Tortenex.CrmDesktop.Common;

using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Command;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// This is a subclass of CallSection that renders the attendee specific fields of a single attendee.
    /// </summary>
    internal class CallASFSection : CallSection
    {
        #region Events
        /// <summary>
        /// This is the actual event that should be subscribed to.
        /// </summary>
        public event RoutedEventHandler DeleteAttendee;

        /// <summary>
        /// Add in a back door event to allow sub classes to raise the DeleteAttendee event.
        /// </summary>
        protected void RaiseDeleteAttendeeEvent(object s, RoutedEventArgs e)
        {
            DeleteAttendee?.Invoke(s, e);
        }
        #endregion

        public CallASFSection(TortenexPage parentPage, DescribeSectionConfig descr)
            : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            TortenexPageField page = base.CreateTortenexPageField(descrField);
            // Special case conversions
            // Don't render attendee_list__v as its special case UI
            // is handled elsewhere
            if (descrField.DefnField.Name == "attendee_list__v")
            {
                // Returning null drops the attendee list field from this section.
                return null;
            }

            return page;
        }

        /// <summary>
        /// Builds the item control for one attendee, using the user layout for users and the
        /// account layout for everything else.
        /// </summary>
        internal virtual FrameworkElement RenderAttendee(VMCallEntity attendee)
        {
            // Returns null for attendees who are not attending; callers skip the row.
            if (!attendee.Attending)
            {
                return null;
            }
            this.RenderSection(ParentPage.PageWidth, attendee.AttendeeCall);
            // The section's view-model fields are copied to the attendee call only the first time,
            // keyed by field name; duplicate field names would make ToDictionary throw.
            if (attendee.AttendeeCall.VMFields.Count == 0)
            {
                attendee.AttendeeCall.SetVMFields(this.VMFields.ToDictionary(x => x.DescribeControl.DefnField.Name));
            }
            FrameworkElement container = null;
            if (attendee.EntityType == eCallEntityType.User)
            {
                // attendee user item
                CallAttendeeUserItem attendeeUserItem = new CallAttendeeUserItem();
                attendeeUserItem.AddASFSection(section);
                container = attendeeUserItem;
            }
            else
            {
                // attendee account or person item
                CallAttendeeAccountItem attendeeAccountItem = new CallAttendeeAccountItem();
                attendeeAccountItem.AddASFSection(section);
                container = attendeeAccountItem;
            }
            // Wraps the item in a single-row grid whose data context is the attendee, so item
            // bindings resolve against it.
            return new Grid { DataContext = attendee, RowDefinitions = { new RowDefinition() }, Children = { container } };
        }
    }
}
