/*
 * Sends approved email to every account attending a medical event, under the MedicalEvent entry
 * point. GetAccounts queries the event's event_attendee__v rows that have an account, loads each
 * account and caches an AccountEmailInfo per attendee in _attendees. ToApprovedEmailPage calls it
 * first for that side effect and then sends to the cached list. PreSaveAction, handed over in the
 * entry module, stamps each sent email with the event's and the matching attendee's ids and mobile
 * ids. No content is saved beforehand and no return state is built.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Email
{
    internal class MedicalEventSendEmail : ToEmailPageAbstract
    {
        #region private variables

        private string _medicalEventId;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Filled only by GetAccounts and never cleared, so it acts as a cache for the lifetime of
        /// the instance.
        /// </summary>
        private List<AccountEmailInfo> _attendees = new List<AccountEmailInfo>();

        #endregion
        #region constructors

        public MedicalEventSendEmail(string MedicalEventId)
        {
            _medicalEventId = MedicalEventId;
        }

        #endregion
        #region public methods

        public override ApprovedEmailEntryModule EntryModule()
        {
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.MedicalEvent, PreSaveAction, _medicalEventId);
        }

        private void PreSaveAction(IEnumerable<SObject> sentEmails, IDataService svc, object param1)
        {
            if (sentEmails == null || sentEmails.Count() == 0 || svc == null) return;

            // must have both of these make work for the sent email to even show up in the view
            Field f = _metadataProvider.GetObjectField(Constants.EVENT_MOBILE_ID_FIELD_NAME,
                                                                  Constants.SENT_EMAIL_OBJECT_NAME, true);
            if (f == null || !f.Editable) return;

            f = _metadataProvider.GetObjectField(Constants.EVENT_ATTENDEE_MOBILE_ID_FIELD_NAME,
                                                                  Constants.SENT_EMAIL_OBJECT_NAME, true);
            if (f == null || !f.Editable) return;

            foreach (var email in sentEmails)
            {
                MSentEmail se = email as MSentEmail;
                if (se != null)
                {
                    // The event record is reloaded for each email; a lookup id is written only
                    // when it is shorter than SFIDWrapper.MIN_SFID_LENGTH, while mobile_id__v is
                    // copied whenever the event is found.
                    SObject medicalEvent = DataServiceUtils.GetObjectFromId(Constants.MEDICAL_EVENT_OBJECT_NAME, _medicalEventId, new List<string>() { Constants.MOBILE_ID_FIELD_NAME });
                    if (medicalEvent != null)
                    {
                        if (medicalEvent.id.Length < SFIDWrapper.MIN_SFID_LENGTH)
                        {
                            se.medical_event__v = medicalEvent.id;
                        }

                        se.event_mobile_id__v = medicalEvent.mobile_id__v;
                    }
                    // Matches the attendee row for this event and the email's account, with single
                    // quotes in the account id doubled; the first row wins, and no match leaves
                    // the attendee fields untouched.
                    string where = RTSQueryHelper.GetWhereClauseForRTSId(_medicalEventId, Constants.MEDICAL_EVENT_OBJECT_NAME,
                                                        Constants.MEDICAL_EVENT_OBJECT_NAME,
                                                        Constants.MOBILE_ID_FIELD_NAME);
                    where += " AND account__v = '" + se.account__v?.Replace("'", "''") + "'";
                    SObject m = DataServiceUtils.GetObjectsByQuery("event_attendee__v",
                                                                 new List<string> { Constants.MOBILE_ID_FIELD_NAME },
                                                                 where).FirstOrDefault();
                    if (m != null)
                    {
                        if (m.id.Length < SFIDWrapper.MIN_SFID_LENGTH)
                        {
                            se.event_attendee__v = m.id;
                        }

                        se.event_attendee_mobile_id__v = m.mobile_id__v;
                    }


                }
            }
        }

        public override void ToApprovedEmailPage()
        {
            if (!IsValid()) return;
            // Called for its side effect: on a fresh instance it fills _attendees, which the next
            // line checks and the send then uses.
            var accts = GetAccounts();
            if (_attendees == null || _attendees.Count == 0) return;
            TortenexNavigationState state = ReturnState();
            ToApprovedEmailPage(_attendees, state);
        }

        public override List<MAccount> GetAccounts()
        {
            // After one successful load, the cached attendees answer the call; if the first query
            // found none, the cache stays empty and each call queries again.
            if (_attendees.Count != 0)
            {
                return _attendees.Select(x => x.Account).ToList();
            }
            string where = RTSQueryHelper.GetWhereClauseForRTSId(_medicalEventId, Constants.MEDICAL_EVENT_OBJECT_NAME,
                                                    Constants.MEDICAL_EVENT_OBJECT_NAME,
                                                    Constants.MOBILE_ID_FIELD_NAME);
            where += " AND (" + Constants.ACCOUNT_OBJECT_NAME + " != '' AND " + Constants.ACCOUNT_OBJECT_NAME + " IS NOT NULL)";
            IEnumerable<MEventAttendee> attendees = DataServiceUtils.GetObjectsByQuery("event_attendee__v",
                                                            new List<string> { Constants.ID_FIELD_NAME, Constants.ACCOUNT_OBJECT_NAME },
                                                            where).Cast<MEventAttendee>();
            // convert to list
            List<MAccount> results = new List<MAccount>();
            foreach (MEventAttendee attendee in attendees)
            {
                // An attendee whose account cannot be loaded as an MAccount is dropped from both
                // the result and the cache.
                var acct = DataServiceUtils.GetObjectFromId(Constants.ACCOUNT_OBJECT_NAME, attendee.account__v) as MAccount;
                if (acct != null)
                {
                    results.Add(acct);
                    _attendees.Add(new AccountEmailInfo(acct, true, attendee.id));
                }
            }
            return results;
        }

        public override bool IsValid()
        {
            return !string.IsNullOrEmpty(_medicalEventId);
        }

        public override TortenexNavigationState ReturnState()
        {
            return null;
        }

        public override bool SaveContentBeforeEmailPage()
        {
            return true;
        }
        #endregion
    }
}
