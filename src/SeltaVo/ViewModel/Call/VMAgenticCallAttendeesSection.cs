/*
 * Builds the attendee name list for the section: attending accounts first, then attending users
 * tagged with the user picklist label, each group sorted by name ignoring case. It also derives
 * the column count and the counted header, and hides the section when nobody attends.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.ViewModel.Call
{
    public class VMAgenticCallAttendeesSection : VMAgenticCallSection
    {
        public ObservableCollection<string> Attendees { get; } = new();

        private string _headerText = string.Empty;

        public string HeaderText
        {
            get => _headerText;
            private set => SetProperty(ref _headerText, value);
        }

        private int _columns = 1;

        public int Columns
        {
            get => _columns;
            private set => SetProperty(ref _columns, value);
        }

        private const int SingleColumnMaxCount = 5;
        private const int MultiColumnCount = 3;
        private string _userLabel;

        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMAgenticCallAttendeesSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall)
            : base(AgenticCallSectionType.Attendees, true, title, callReport, parentAgenticCall)
        {
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            // Cleared first because each refresh rebuilds the list from scratch.
            Attendees.Clear();
            var accountAttendees = CallReport.Attendees
                .Where(attendee => attendee.Attending && attendee.IsAccount)
                .OrderBy(attendee => attendee.DisplayName, StringComparer.OrdinalIgnoreCase)
                .Select(attendee => attendee.DisplayName);

            // Fetched on the first refresh and reused for the life of the section.
            _userLabel ??= _metadataProvider.GetPicklistLabel(
                    "user__v",
                    "call2__v",
                    "attendee_type__v");

            var userAttendees = CallReport.Attendees
                .Where(attendee => attendee.Attending && attendee.EntityType == eCallEntityType.User)
                .OrderBy(attendee => attendee.DisplayName, StringComparer.OrdinalIgnoreCase)
                .Select(attendee => attendee.DisplayName + " (" + _userLabel + ")");

            Attendees.AddRange(accountAttendees.Concat(userAttendees));

            // Six or more names switch to three columns; five or fewer stay in one.
            Columns = Attendees.Count > SingleColumnMaxCount ? MultiColumnCount : 1;

            // A title of Attendees with four names gives Attendees (4).
            HeaderText = $"{Title} ({Attendees.Count})";
            IsVisible = Attendees.Count > 0;
        }
    }
}
