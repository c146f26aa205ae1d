/*
 * Sends approved email to a single medical event attendee under the MedicalEvent entry point. The
 * constructor wraps the account and attendee id in one AccountEmailInfo and looks up the
 * event_attendee__v record to learn its medical event. Without that event id, IsValid fails and
 * nothing is sent. PreSaveAction stamps each sent email with the event's and the attendee's ids
 * and mobile ids, finding the attendee by account. No content is saved beforehand and no return
 * state is built.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Email
{
    internal class EventAttedeneeSendEmail : ToEmailPageAbstract
    {
        #region private variables

        private string _medicalEventId;
        private AccountEmailInfo _attendee;

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #endregion
        #region constructors

        public EventAttedeneeSendEmail(string attendeeID, MAccount Account)
        {
            _attendee = new AccountEmailInfo(Account, true, attendeeID);
            // If no event attendee record is found for attendeeID, _medicalEventId stays null and
            // the instance is invalid.
            MEventAttendee ea = DataServiceUtils.GetObjectFromId("event_attendee__v", attendeeID) as MEventAttendee;

            if (ea != null)
            {
                _medicalEventId = ea.medical_event__v;
            }
        }
        #endregion
        #region public methods
        public override void ToApprovedEmailPage()
        {
            if (!IsValid()) return;
            var accts = GetAccounts();
            if (_attendee == null) return;
            TortenexNavigationState state = ReturnState();
            // The recipients are a one-entry list holding the attendee built in the constructor,
            // handed to the inherited two-argument overload.
            ToApprovedEmailPage(new List<AccountEmailInfo>() { _attendee }, state);
        }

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
                    // The medical event is loaded by _medicalEventId, together with its mobile id
                    // field, once per sent email.
                    SObject medicalEvent = DataServiceUtils.GetObjectFromId(Constants.MEDICAL_EVENT_OBJECT_NAME, _medicalEventId, new List<string>() { Constants.MOBILE_ID_FIELD_NAME });
                    if (medicalEvent != null)
                    {
                        // The lookup field is written only when the id is shorter than
                        // SFIDWrapper.MIN_SFID_LENGTH, while the mobile id is copied whenever the
                        // event is found.
                        if (medicalEvent.id.Length < SFIDWrapper.MIN_SFID_LENGTH)
                        {
                            se.medical_event__v = medicalEvent.id;
                        }

                        se.event_mobile_id__v = medicalEvent.mobile_id__v;
                    }
                    // Finds the event attendee for this event whose account__v equals the email's
                    // account; single quotes in the account id are doubled so it stays inside the
                    // string literal, and only the first match is used.
                    string where = RTSQueryHelper.GetWhereClauseForRTSId(_medicalEventId, Constants.MEDICAL_EVENT_OBJECT_NAME,
                                                                        Constants.MEDICAL_EVENT_OBJECT_NAME,
                                                                        Constants.MOBILE_ID_FIELD_NAME);
                    where += " AND account__v = '" + se.account__v?.Replace("'", "''") + "'";
                    SObject m = DataServiceUtils.GetObjectsByQuery("event_attendee__v",
                                                                 new List<string> { Constants.MOBILE_ID_FIELD_NAME },
                                                                 where).FirstOrDefault();
                    // When no attendee row matches, the attendee fields on the email are left as
                    // they were.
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

        public override bool IsValid()
        {
            return _attendee != null && !string.IsNullOrEmpty(_medicalEventId);
        }

        /// <summary>
        /// Returns a one-entry list with the attendee's account.
        /// </summary>
        public override List<MAccount> GetAccounts()
        {
            return new List<MAccount>() { _attendee.Account };
        }

        public override bool SaveContentBeforeEmailPage()
        {
            return true;
        }

        public override TortenexNavigationState ReturnState()
        {
            return null;
        }
        #endregion
    }
}
