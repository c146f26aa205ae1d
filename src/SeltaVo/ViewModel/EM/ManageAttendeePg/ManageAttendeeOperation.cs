using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SeltaVo.Common.DataModel;
using SeltaVo.ConnectedMode;
using SeltaVo.Extensions;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.ViewModel.EM.AttendeeHub;
using Tortenex.CrmDesktop.Common.Interfaces.Core;


namespace SeltaVo.ViewModel.EM.ManageAttendeePg
{
    /// <summary>
    /// Class that represents operations performed on VM::ManageAttendeePg
    /// These operations operate on data in localDB or VAPIL
    /// </summary>
    /// <remarks>
    /// This is VOD implementation.  It works on data in localDB
    /// and creates/removes MEventAttendee and updates them to calling ViewModel
    /// </remarks>
    class ManageAttendeeOperation
    {
        protected readonly MMedicalEvent _medEvent;
        protected readonly bool _alwaysUseLocalDatabase;
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        // list of errors that may be presented after save operation is complete
        private readonly Dictionary<string, string> _errors;

        /// <summary>
        /// number of changes made to attendee list since last save
        /// </summary>
        private int _localChangesCount;

        public ManageAttendeeOperation(MMedicalEvent medEvent, bool alwaysUseLocalDatabase)
        {
            _errors = new Dictionary<string, string>();

            _medEvent = medEvent;
            _alwaysUseLocalDatabase = alwaysUseLocalDatabase;
            _localChangesCount = 0;
        }

        /// <summary>
        /// Always false here, so both handlers below always trigger the automatic send after saving
        /// locally.
        /// </summary>
        public bool IsConnectedEMAttendeeMode => false;

        /// <summary>
        /// Adds the attendee to localDB
        /// </summary>
        /// <param name="attendee">newly created event attendee</param>
        /// <param name="territorySearch">When Territory Searching is enabled and the attendee is an employee, retrieve if it has mapped account.</param>
        /// <returns>attendee that was updated</returns>
        public async Task<SObject?> HandleAddedAttendee(MEventAttendee? attendee, AttendeeHubTerritorySearchMode territorySearch = AttendeeHubTerritorySearchMode.NotUsingTerritory)
        {
            if (attendee == null)
            {
                return null;
            }

            // Counted before saving, so the count also grows when no data service is returned and
            // nothing is saved.
            _localChangesCount++;
            // Auto merge is switched off around the local write and restored afterwards from the
            // current navigation state, so a sync merge cannot run in the middle of the change.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false); // manual merge before

            // A null data service means the attendee has no account, user or person reference, and
            // in that case the save is skipped without an error.
            DataServiceForAttendee(attendee)?.Save(attendee, null);

            if (!IsConnectedEMAttendeeMode)
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }

            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus()); // manual merge after

            return attendee;
        }

        /// <summary>
        /// Deletes the attendee from localDB
        /// </summary>
        /// <param name="attendee">deleted event attendee</param>
        /// <returns>true if success</returns>
        public async Task<bool> HandleDeletedAttendee(MEventAttendee? attendee)
        {
            if (attendee == null)
            {
                // A null attendee counts as already deleted and reports success.
                return true;
            }

            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false); // manual merge before

            _localChangesCount++;

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ApiDefinition.eventAttendeeObjectType;
            dataService.Delete(attendee, null);

            if (!IsConnectedEMAttendeeMode)
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }

            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus()); // manual merge after

            return true;
        }

        public async Task<List<MEventAttendee>> GetEventAttendeesThruEmAttendees()
        {
            return new List<MEventAttendee>();
        }

        public List<MEventAttendee> GetEventAttendessFromLocalDB()
        {
            // A null event gives a null id to the lookup instead of throwing here.
            return EMUtils.GetEventAttendeesOfMedicalEventFromLocalDB(_medEvent?.id, false);
        }

        /// <summary>
        /// Update Pending changes to attendee list while in online mode
        /// </summary>
        public async Task<bool> UpdatePendingChangesToOnline()
        {
            ClearConnectedError();

            return true;
        }

        /// <summary>
        /// Returns a string with all operation errors that occurred since last save, or an empty string.
        /// </summary>
        public string GetOperationErrors()
        {
            // Returns early so the error list is not cleared when nothing was recorded.
            if (_errors.Count == 0)
                return string.Empty;

            try
            {
                StringBuilder strBuilder = new();
                // Errors are keyed by record id, so each record keeps only its latest message;
                // identical messages from different records are shown only once.
                foreach (var err in _errors
                    .Select(x => x.Value)
                    .Distinct()
                    .ToList())
                {
                    strBuilder.AppendLine(err);
                }
                return strBuilder.ToString();
            }
            finally
            {
                // Clearing happens in finally, so the errors are reported once and then discarded
                // even if building the text fails.
                _errors.Clear();
            }
        }

        /// <summary>
        /// Records an error to be reported after attempting to save.
        /// </summary>
        /// <param name="id">MP SFDC Id of record that could not be updated</param>
        /// <param name="msg">Message to show to the user describing the problem</param>
        protected void AddError(string id, string msg)
        {
            // A second error for the same id replaces the first.
            _errors[id] = msg;
        }

        /// <summary>
        /// Clears all error information since the attendee list has been updated or reloaded
        /// </summary>
        protected void ClearConnectedError()
        {
            _errors.Clear();
        }

        /// <summary>
        /// Returns true if device is connected to vault
        /// </summary>
        protected bool IsInternet()
        {
            return CommFunc.IsInternet();
        }

        protected IDataService? DataServiceForAttendee(MEventAttendee eventAttendee) 
        {
            var attendeeFields = _metadataProvider.GetObjectFields(ApiDefinition.eventAttendeeObjectType);

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ApiDefinition.eventAttendeeObjectType;
            dataService.SelectFields = new HashSet<string>(attendeeFields.Select(x => x.Name));

            // The walk-in status is always left out of the fields that are saved.
            dataService.SelectFields.Remove(MEventAttendee.WalkInStatusField);

            // An account takes precedence over a user, and a user over a person; the lower-ranking
            // references are blanked so only one identity is stored.
            if (!string.IsNullOrEmpty(eventAttendee.account__v))
            {
                // The entity reference field is saved only for account attendees and is removed
                // for the other kinds.
                dataService.SelectFields.Add(MEventAttendee.EntityReferenceIdField);
                eventAttendee.user__v = string.Empty;
                eventAttendee.person__v = string.Empty;
            }
            else if (!string.IsNullOrEmpty(eventAttendee.user__v))
            {
                dataService.SelectFields.Remove(MEventAttendee.EntityReferenceIdField);
                eventAttendee.person__v = string.Empty; // in case it was set during territory search to determine the attendee has a mapped account
            }
            else if (!string.IsNullOrEmpty(eventAttendee.person__v))
            {
                dataService.SelectFields.Remove(MEventAttendee.EntityReferenceIdField);
            }
            else
            {
                return null;
            }

            // The child account field is sent only when the switch is on and the attendee is a
            // child account; otherwise it is removed even if it appears in the metadata fields.
            if (EMSwitches.IsEventChildAccountEnabled() && eventAttendee.IsChildAccountType)
            {
                dataService.SelectFields.Add(MEventAttendee.ChildAccountField);
            }
            else
            {
                dataService.SelectFields.Remove(MEventAttendee.ChildAccountField);
            }

            return dataService;
        }
    }
}
