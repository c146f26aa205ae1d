/*
 * Builds and maintains the ordered section list shown for a call. The constructor adds the header
 * and the sections driven by the call2__v layout. For group calls it then appends the sections of
 * one child instance per attending account. Only the parent listens to attendee collection and
 * Attending changes, rebuilding the appended part each time, and _baseSectionCount marks where
 * that part begins. Refresh runs from the parent's own sections through every child, and Cleanup
 * detaches the subscriptions in the parent and in every child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.ComponentModel;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using System.Linq;
using System.Collections.Specialized;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Top-level wrapper around a VMCallReport for the agentic call view.
    /// Holds sections in order and delegates refresh. For UA parent calls,
    /// child call sections (one per attendee) are appended inline via
    /// child VMAgenticCall instances that share sections but not call data.
    /// </summary>
    public class VMAgenticCall
    {
        /// <summary>
        /// Count of sections this instance builds itself (separator, header, layout sections);
        /// everything past this index is child sections that RebuildAttendeeChildSections removes
        /// and re-adds.
        /// </summary>
        private int _baseSectionCount;
        /// <summary>
        /// Child call report given to the public constructor; GetChildCallForAttendee reuses it for
        /// the attendee with the same account instead of creating another.
        /// </summary>
        private readonly VMCallReport _navigatedChildCall;

        public ObservableCollection<object> Sections { get; } = new();
        private readonly List<VMCallEntity> _trackedAttendees = new();
        /// <summary>
        /// Keyed by attendee so a rebuild reuses existing child instances and their section objects
        /// rather than creating new ones each time.
        /// </summary>
        private readonly Dictionary<VMCallEntity, VMAgenticCall> _childAgenticCalls = new();
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public VMCallReport CallReport { get; }

        public bool IsChildCall { get; private set; }

        /// <summary>
        /// Gate for per-attendee sections: true on a non-group call or on the child of a group
        /// call, so the parent of a group call skips them.
        /// </summary>
        public bool IsNonUACallOrUAChildCall => !CallReport.IsGroupUnique || IsChildCall;

        /// <summary>
        /// Gate for shared sections: true on a non-group call or on the parent of a group call,
        /// while a group child gets false.
        /// </summary>
        public bool IsNonUACallOrUAParentCall => !CallReport.IsGroupUnique || !IsChildCall;

        /// <summary>
        /// Public constructor. If callReport is a child call, gets the parent call report.
        /// </summary>
        public VMAgenticCall(VMCallReport callReport)
            : this(callReport.ParentVM ?? callReport, false, callReport.ParentVM != null ? callReport : null)
        {
        }

        /// <summary>
        /// Children are built with isChildCall true and never subscribe to attendee events; the
        /// parent rebuilds their sections.
        /// </summary>
        private VMAgenticCall(VMCallReport callReport, bool isChildCall, VMCallReport navigatedChildCall = null)
        {
            CallReport = callReport;
            IsChildCall = isChildCall;
            _navigatedChildCall = navigatedChildCall;

            if (!isChildCall)
            {
                CallReport.Attendees.CollectionChanged += OnAttendeesChanged;
                TrackAttendeeChanges();
            }

            InitSections();
        }

        /// <summary>
        /// Rehooks first, so attendees just added also report Attending changes before the sections
        /// are rebuilt.
        /// </summary>
        private void OnAttendeesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            TrackAttendeeChanges();
            RebuildAttendeeChildSections();
        }

        private void OnAttendeePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VMCallEntity.Attending))
            {
                RebuildAttendeeChildSections();
            }
        }

        /// <summary>
        /// Unhooks every previously tracked attendee, including ones no longer in the collection,
        /// then hooks the current ones, so no attendee carries two handlers.
        /// </summary>
        private void TrackAttendeeChanges()
        {
            foreach (var attendee in _trackedAttendees)
            {
                attendee.PropertyChanged -= OnAttendeePropertyChanged;
            }

            _trackedAttendees.Clear();
            foreach (var attendee in CallReport.Attendees)
            {
                attendee.PropertyChanged += OnAttendeePropertyChanged;
                _trackedAttendees.Add(attendee);
            }
        }

        /// <summary>
        /// Detaches the parent's handlers and cleans each child recursively; the child map is
        /// emptied, so a later rebuild would create new children.
        /// </summary>
        public void Cleanup()
        {
            if (!IsChildCall)
            {
                CallReport.Attendees.CollectionChanged -= OnAttendeesChanged;
                foreach (var attendee in _trackedAttendees)
                {
                    attendee.PropertyChanged -= OnAttendeePropertyChanged;
                }

                _trackedAttendees.Clear();
            }

            foreach (var child in _childAgenticCalls.Values)
            {
                child.Cleanup();
            }

            _childAgenticCalls.Clear();
        }

        public void Refresh()
        {
            // Refresh only the top-level sections; child call sections are refreshed by their own child.
            foreach (var section in Sections.Take(_baseSectionCount).OfType<VMAgenticCallSection>())
            {
                section.Refresh();
            }

            foreach (var child in _childAgenticCalls.Values)
            {
                child.Refresh();
            }

            if (IsChildCall)
            {
                // Contentless sections of a child call are shown only while
                // at least one of its content sections is visible.
                var allContentHidden = Sections.OfType<VMAgenticCallSection>().Where(s => s.IsContent).All(s => !s.IsVisible);
                foreach (var section in Sections
                    .OfType<VMAgenticCallSection>()
                    .Where(s => !s.IsContent))
                {
                    section.SetVisible(!allContentHidden);
                }
            }
        }

        private void InitSections()
        {
            if (IsChildCall)
            {
                // Only children start with a separator, which divides each attendee's block from
                // the one before it.
                Sections.Add(new VMAgenticCallSection(AgenticCallSectionType.Separator, false, string.Empty, CallReport, this));
            }

            Sections.Add(new VMAgenticCallHeaderSection(string.Empty, CallReport, this));

            // Without a layout for the record type, only the separator and header stay and no
            // child sections are built.
            DescribeLayout layout = _metadataProvider.GetDescribeLayout("call2__v", CallReport.RecordTypeId);
            if (layout == null)
            {
                _baseSectionCount = Sections.Count;
                return;
            }

            var callNotesFld = _metadataProvider.GetObjectField("call_notes__v", "call2__v", true);
            // Notes are added once even when several detail sections contain the notes field, and
            // only on a non-group call or a group parent; the flag is still set when the section
            // is skipped.
            var addedCallNotes = false;

            foreach (DescribeLayoutSection section in layout.Sections)
            {
                switch (section)
                {
                    case DescribeLayoutControlSection controlSectionType:
                        AddControlSection(controlSectionType.ControlSectionType);

                        break;
                    case DescribeLayoutDetailSection detailSection:
                        if (!addedCallNotes && callNotesFld != null &&
                            detailSection.Items.Any(item => item.Field == callNotesFld.Name))
                        {
                            if (IsNonUACallOrUAParentCall)
                            {
                                Sections.Add(new VMAgenticCallTextSection(callNotesFld.Label, CallReport, this));
                            }

                            addedCallNotes = true;
                        }

                        break;
                }
            }

            // Fixed before children are appended so the rebuild can truncate back to exactly this
            // point.
            _baseSectionCount = Sections.Count;
            RebuildAttendeeChildSections();
        }

        /// <summary>
        /// Control sections whose guard is false, or of any other type, add nothing; attendees and
        /// commercial insights are added for every call kind.
        /// </summary>
        private void AddControlSection(ControlSectionType controlSectionType)
        {
            switch (controlSectionType)
            {
                case ControlSectionType.call_attendees_section__v:
                    var attendeesTitle = _metadataProvider.GetObjectControlLabel("call_attendees_section__v", "call2__v", "Attendees");
                    Sections.Add(new VMAgenticCallAttendeesSection(attendeesTitle, CallReport, this));
                    break;
                case ControlSectionType.clmdetails_section__v when IsNonUACallOrUAChildCall:
                    var clmTitle = _metadataProvider.GetObjectControlLabel("clmdetails_section__v", "call2__v", "Media");
                    Sections.Add(new VMAgenticCallClmDetailsSection(clmTitle, CallReport, this));
                    break;
                case ControlSectionType.call_details_section__v when IsNonUACallOrUAChildCall:
                    var callDetailsTitle = _metadataProvider.GetObjectControlLabel("call_details_section__v", "call2__v", "Call Details");
                    Sections.Add(new VMAgenticCallCallDetailsSection(callDetailsTitle, CallReport, this));
                    break;
                case ControlSectionType.expenses_section__v when IsNonUACallOrUAParentCall:
                    // With no expenses yet, InitCallMultiExpense runs before the section reads
                    // MultiExpenses.
                    if (CallReport.MultiExpenses.Count == 0)
                    {
                        CallReport.InitCallMultiExpense();
                    }

                    var expensesTitle = _metadataProvider.GetObjectControlLabel("expenses_section__v", "call2__v", "Expenses");
                    Sections.Add(new VMAgenticCallExpensesSection(expensesTitle, CallReport, this));
                    break;
                case ControlSectionType.samples_section__v when IsNonUACallOrUAChildCall:
                    var samplesTitle = _metadataProvider.GetObjectControlLabel("samples_section__v", "call2__v", "Samples");
                    Sections.Add(new VMAgenticCallSamplesSection(samplesTitle, CallReport, this));
                    break;
                case ControlSectionType.key_messages_section__v when IsNonUACallOrUAChildCall:
                    var keyMessagesTitle = _metadataProvider.GetObjectControlLabel("key_messages_section__v", "call2__v", "Key Messages");
                    Sections.Add(new VMAgenticCallKeyMessagesSection(keyMessagesTitle, CallReport, this));
                    break;
                case ControlSectionType.commercial_insights_section__v:
                    var title = _metadataProvider.GetObjectControlLabel("commercial_insights_section__v", "call2__v", "Commercial Insights");
                    Sections.Add(new VMAgenticCallCommercialInsightsSection(title, CallReport, this));
                    break;
            }
        }

        /// <summary>
        /// Truncates to the base sections, then appends one child's sections per attending account
        /// in case-insensitive name order; attendees bob and Alice give Alice's block first.
        /// Non-group calls return before anything is removed.
        /// </summary>
        private void RebuildAttendeeChildSections()
        {
            if (!CallReport.IsGroupUnique)
            {
                return;
            }

            while (Sections.Count > _baseSectionCount)
            {
                Sections.RemoveAt(Sections.Count - 1);
            }

            var attendees = CallReport.Attendees
                .Where(attendee => attendee.Attending && attendee.IsAccount)
                .OrderBy(attendee => attendee.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Children whose attendee is no longer an attending account are cleaned up and dropped
            // before new ones are made.
            var removedAttendees = _childAgenticCalls.Keys.Except(attendees).ToList();
            foreach (var attendee in removedAttendees)
            {
                _childAgenticCalls[attendee].Cleanup();
                _childAgenticCalls.Remove(attendee);
            }

            foreach (var attendee in attendees)
            {
                if (!_childAgenticCalls.TryGetValue(attendee, out var childAgenticCall))
                {
                    var childCallReport = GetChildCallForAttendee(attendee);
                    // An attendee without a child report is skipped and nothing is stored, so the
                    // next rebuild tries again.
                    if (childCallReport == null)
                    {
                        continue;
                    }

                    childAgenticCall = new VMAgenticCall(childCallReport, true);
                    _childAgenticCalls[attendee] = childAgenticCall;
                }

                // Adds the child's own section objects, so the child's Refresh updates what the
                // parent shows.
                foreach (var section in childAgenticCall.Sections)
                {
                    Sections.Add(section);
                }
            }
        }

        /// <summary>
        /// Prefers the navigated child call when the account ids match, then the attendee's
        /// existing child report, and only then creates a new one.
        /// </summary>
        private VMCallReport GetChildCallForAttendee(VMCallEntity attendee)
        {
            // If the attendee is the account the user navigated to, use the already-opened child call
            if (_navigatedChildCall?.Account?.id != null &&
                _navigatedChildCall.Account!.id == attendee.Account?.id)
            {
                return _navigatedChildCall;
            }

            return attendee.ChildVmCallReport ?? CallReport.CreateChildCallVM(attendee, false, false);
        }
    }
}
