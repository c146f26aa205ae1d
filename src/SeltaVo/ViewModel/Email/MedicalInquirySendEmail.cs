/*
 * Sends approved email about a medical inquiry to one or more accounts, under the MedicalInquiry
 * entry point. Both constructors record the inquiry and its id, using an empty id for a null
 * inquiry, and keep accounts only when some are given; IsValid needs both. PreSaveAction, passed
 * in the entry module, ties each sent email to the inquiry. It does so only once the sent email
 * object is found to have editable transaction and inquiry fields.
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
    internal class MedicalInquirySendEmail : ToEmailPageAbstract
    {
        #region private variables

        private List<MAccount> _accts;
        private string _medicalInquiryId;
        private MMedicalInquiry _medicalInquiry;

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #endregion
        #region constructors

        public MedicalInquirySendEmail(IEnumerable<MAccount> accts, MMedicalInquiry medicalInquiry)
        {
            _medicalInquiry = medicalInquiry;
            _medicalInquiryId = medicalInquiry != null ? medicalInquiry.id : string.Empty;
            // An empty sequence leaves _accts null, just like a null argument, so GetAccounts
            // returns null and IsValid fails.
            if (accts != null && accts.Count() > 0)
            {
                _accts = accts.ToList();
            }
        }

        public MedicalInquirySendEmail(MAccount acct, MMedicalInquiry medicalInquiry)
        {
            _medicalInquiry = medicalInquiry;
            _medicalInquiryId = medicalInquiry != null ? medicalInquiry.id : string.Empty;
            if (acct != null)
            {
                _accts = new List<MAccount>() { acct };
            }
        }

        #endregion
        #region public methods

        public override ApprovedEmailEntryModule EntryModule()
        {
            // The inquiry id passed here is the empty string when the constructor was given no
            // inquiry.
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.MedicalInquiry, PreSaveAction, _medicalInquiryId);
        }

        public override List<MAccount> GetAccounts()
        {
            return _accts;
        }
        
        public override bool SaveContentBeforeEmailPage()
        {
            return true;
        }

        public override TortenexNavigationState ReturnState()
        {
            return null;
        }

        public override bool IsValid()
        {
            return _accts != null && !string.IsNullOrEmpty(_medicalInquiryId);
        }

        #endregion


        #region private functions

        /// <summary>
        /// Action to make prior to saving the sent_email__v record
        /// </summary>
        /// <param name="sentEmails">enumerable of emails that were just sent</param>
        /// <param name="svc">The database service that will write the records to the database</param>
        private void PreSaveAction(IEnumerable<SObject> sentEmails, IDataService svc, object param1)
        {
            if (sentEmails == null || sentEmails.Count() == 0 || svc == null) return;

            // must have both of these make work for the sent email to even show up in the view
            Field f = _metadataProvider.GetObjectField(Constants.RELATED_TRANSACTION_ID_FIELD_NAME,
                                                                  Constants.SENT_EMAIL_OBJECT_NAME, true);
            if (f == null || !f.Editable) return;

            f = _metadataProvider.GetObjectField(Constants.MEDICAL_INQ_FIELD_NAME,
                                                                  Constants.SENT_EMAIL_OBJECT_NAME, true);
            if (f == null || !f.Editable) return;

            // Worked through with a null inquiry: crid is the empty string, its length 0 is below
            // SFIDWrapper.MIN_SFID_LENGTH, so callId is also empty and the else branch writes an
            // empty transaction id. A short non-empty id goes into both fields, while a
            // full-length id goes only into related_transaction_id__v, with medical_inquiry__v
            // blanked.
            string crid = _medicalInquiryId;
            string callId = crid.Length < SFIDWrapper.MIN_SFID_LENGTH ? crid : string.Empty;
            foreach (var email in sentEmails)
            {
                MSentEmail se = email as MSentEmail;
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(callId))
                    {
                        // if the inquiry is a mobile id we need to keep the transaction id up to date
                        se.related_transaction_id__v = callId;
                        se.medical_inquiry__v = callId;
                    }
                    else
                    {
                        se.related_transaction_id__v = crid;
                        se.medical_inquiry__v = string.Empty;
                    }
                    // The inquiry object given to the constructor is attached as the reference in
                    // every case, and it may be null.
                    se.References[Constants.MEDICAL_INQ_VR_OBJECT_NAME] = _medicalInquiry;
                }
            }
            // Added after the loop so the data service also selects the transaction and inquiry
            // fields that were just set.
            svc.SelectFields.Add(Constants.RELATED_TRANSACTION_ID_FIELD_NAME);
            svc.SelectFields.Add(Constants.MEDICAL_INQ_FIELD_NAME);

        }
        #endregion
    }
}
