/*
 * Lets the user choose one call attendee and writes it as the account into a shared parameter
 * dictionary. A RecordTypeSelector is then built in its own flyout with those same parameters. The
 * constructor filters the attendees and, for a single match, fills the parameters at once;
 * otherwise it opens the host flyout and lists the candidates. A tap does the same for the chosen
 * item after closing the host flyout.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class SelectAttendee : UserControl
    {
        private SeltaVo.ViewModel.VMCallReport _callReport;
        private TortenexFlyout _flyout;
        private Dictionary<string, object> _parameters;

        public string Title
        {
            get { return this.TitleTextBox.Text; }
            set { this.TitleTextBox.Text = value; }
        }

        public string ErrorMessage => MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_NO_ATTENDEE, MessageCatalogConstants.MSG_CAT_TABLET, "At least one attendee must be selected.");

        /// <summary>
        /// Attendees is filled only when the filtered list has two or more entries. So this is
        /// false for zero or one attendee, as well as when there is no call report.
        /// </summary>
        public bool HasAttendees => _callReport == null ? false : this.Attendees.Count > 0;

        public IList<VMCallEntity> Attendees { get; } = new List<VMCallEntity>();

        public SelectAttendee(VMCallReport callReport, TortenexFlyout flyout, Dictionary<string, object> parameters, bool includeGroupParant = false, IReadOnlyList<VMCallEntity> attendees = null)
        {
            this.InitializeComponent();
            _callReport = callReport;
            _flyout = flyout;
            _parameters = parameters;

            // Uses the supplied attendees when given, else the report's own, and keeps only those
            // marked Attending that are not users. Example: three entries, one a user and one not
            // attending, leave one, which takes the single-attendee path.
            var vmAttendees = (attendees ?? callReport.Attendees).Where(x => x.Attending && x.EntityType != eCallEntityType.User).ToList();
            // For a group call with includeGroupParant set, the report's own Entity is put first,
            // so it counts toward the one-or-many decision.
            if (callReport.IsGroupCall() && includeGroupParant)
            {
                vmAttendees.Insert(0, callReport.Entity);
            }

            if (vmAttendees.Count() == 1)
            {
                ReplaceAccountId(vmAttendees.First());
                TortenexFlyout recordTypeSelectorFlyout = new TortenexFlyout() { IsOpen = false };
                recordTypeSelectorFlyout.PlacementTarget = _flyout.PlacementTarget;
                recordTypeSelectorFlyout.Content = new RecordTypeSelector(_callReport, recordTypeSelectorFlyout, _parameters);
            }
            else
            {
                _flyout.IsOpen = true;

                foreach (var attendee in vmAttendees)
                {
                    this.Attendees.Add(attendee);
                }
            }

            this.DataContext = this;
        }

        internal void Close()
        {
            _flyout.IsOpen = false;
        }

        private void Attendees_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            var vmCallEntity = AttendeesList.SelectedItem as VMCallEntity;
            if (vmCallEntity != null)
            {
                Close();
                ReplaceAccountId(vmCallEntity);

                TortenexFlyout recordTypeSelectorFlyout = new TortenexFlyout()
                {
                    IsOpen = false,
                    PlacementTarget = _flyout.PlacementTarget,
                    Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Left,
                    HorizontalOffset = 10
                };

                RecordTypeSelector recordTypeSelector = new RecordTypeSelector(_callReport, recordTypeSelectorFlyout, _parameters);
                recordTypeSelector.Completed += (s, arg) =>
                {
                    this._flyout.IsOpen = false;
                    return;
                };

                recordTypeSelectorFlyout.Content = recordTypeSelector;
            }
        }

        private void ReplaceAccountId(VMCallEntity vmEntity)
        {
            // Overwrites account__v with the entity's id. When a References dictionary of SObjects
            // is present, its account__vr entry gets the entity itself, so the id and the
            // reference stay in step; a References value of another type is left alone.
            _parameters["account__v"] = vmEntity.Entity.id;

            if (_parameters.ContainsKey("References"))
            {
                var references = _parameters["References"] as Dictionary<string, Model.SObject>;
                if (references != null)
                {
                    references["account__vr"] = vmEntity.Entity;
                }
            }
        }
    }
}
