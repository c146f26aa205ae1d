/*
 * Sends approved email from a call report, where each recipient may have its own attendee call.
 * The no-argument ToApprovedEmailPage validates, gathers the call account and attending account
 * attendees, converts them to AccountEmailInfo and computes a return state. The two-argument
 * overload saves the CLM data, collects product keys from the call details and calls
 * ApprovedEmailUtils with no template or fragments. PreSaveAction, registered through EntryModule,
 * maps each sent email's account to the call that belongs to it. It uses GetCallIdForAccounts for
 * the ids and GetCallFromCallId for the call objects.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Email
{
    internal class CallReportSendEmail : ToEmailPageAbstract
    {
        #region define variables

        /// <summary>
        /// Exposed read-only through CallReportVM; GetAccounts, IsValid, ReturnState and
        /// SaveContentBeforeEmailPage treat a null value as nothing to send.
        /// </summary>
        protected VMCallReport _vm;
        public VMCallReport CallReportVM { get { return _vm; } }

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #endregion
        #region constructors

        public CallReportSendEmail(VMCallReport vm)
        {
            _vm = vm;
        }

        #endregion
        #region public methods

        public override ApprovedEmailEntryModule EntryModule()
        {
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.CALL, PreSaveAction, _vm.Model.id, _vm.IsViewMode());
        }

        public override List<MAccount> GetAccounts()
        {
            var result = new List<MAccount>();
            if (_vm != null)
            {
                if (_vm.Account != null) result.Add(_vm.Account);
                // Attending attendees whose entity is an account are added after the call account;
                // GetCallIdForAccounts walks the same entities, so every account returned here has
                // a matching entry there.
                foreach (var melreza in _vm.Attendees)
                {
                    if (melreza.Entity is MAccount && melreza.Attending) result.Add(melreza.Entity as MAccount);
                }
            }
            return result;
        }

        public override bool SaveContentBeforeEmailPage()
        {
            if (_vm == null) return false;
            _vm.SaveCLM();
            return true;
        }

        public override TortenexNavigationState ReturnState()
        {
            if (_vm == null) return null;
            eObjectState state = _vm.IsViewMode() ? eObjectState.Readonly : eObjectState.Edit;
            return new TortenexNavigationState("call2__v", _vm.Model.id, _vm.RecordTypeId,
                                            state);
        }

        public override bool IsValid()
        {
            return _vm != null && _vm.Validate();
        }

        public override void ToApprovedEmailPage()
        {
            if (!IsValid()) return;
            var accts = GetAccounts();
            List<AccountEmailInfo> emailInfoList = new List<AccountEmailInfo>();
            emailInfoList = ApprovedEmailUtils.AccountToAccountEmailInfo(accts);
            if (emailInfoList == null || emailInfoList.Count == 0) return;
            TortenexNavigationState state = ReturnState();
            ToApprovedEmailPage(emailInfoList, state);
        }

        public override void ToApprovedEmailPage(IEnumerable<AccountEmailInfo> accts, TortenexNavigationState returnedState)
        {
            if (accts == null || accts.Count() == 0) return;
            if (!SaveContentBeforeEmailPage()) return;

            List<string> productKeys = null;
            // Product keys come only from call detail rows whose product has a non-empty key; with
            // no call details, productKeys stays null rather than becoming an empty list.
            if (_vm != null && _vm.CallDetails != null && _vm.CallDetails.Count > 0)
            {
                productKeys = _vm.CallDetails.Where(x => !string.IsNullOrEmpty(x.Product.ProductKey)).Select(x => x.Product.ProductKey).ToList();
            }
            // This path has no template or fragment selection, so both are passed as null.
            ApprovedEmailUtils.ToApprovedEmailPage(accts, EntryModule(),
                                        returnedState, true, null, null, productKeys);
        }

        #endregion
        #region private functions

        /// <summary>
        /// Action to make prior to saving the sent_email__v record
        /// </summary>
        /// <param name="sentEmails">enumerable of emails that were just sent</param>
        /// <param name="svc">The database service that will write the records to the database</param>
        protected void PreSaveAction(IEnumerable<SObject> sentEmails, IDataService svc, object param1)
        {
            if (sentEmails == null || sentEmails.Count() == 0 || svc == null) return;

            // must have both of these make work for the sent email to even show up in the view
            Field f = _metadataProvider.GetObjectField(Constants.RELATED_TRANSACTION_ID_FIELD_NAME,
                                                                  Constants.SENT_EMAIL_OBJECT_NAME, true);
            if (f == null || !f.Editable) return;

            f = _metadataProvider.GetObjectField(Constants.CALL2_OBJECT_NAME,
                                                                  Constants.SENT_EMAIL_OBJECT_NAME, true);
            if (f == null || !f.Editable) return;

            // Built once per batch: the call account maps to the main call's id, and each
            // attending account attendee maps to its own attendee call id, or to an empty string
            // when it has none.
            Dictionary<string, string> accountCallRelationship = GetCallIdForAccounts();
            foreach (var email in sentEmails)
            {
                MSentEmail se = email as MSentEmail;
                if (se != null)
                {
                    string callId = string.Empty;
                    // An email whose account is not in the map keeps callId empty and falls into
                    // the first branch below.
                    if (accountCallRelationship.ContainsKey(se.account__v))
                    {
                        callId = accountCallRelationship[se.account__v];
                    }
                    if (string.IsNullOrEmpty(callId))
                    {
                        // blank out incase the email template has the {related_transaction_id} 
                        // field and we have nothing to put there
                        se.related_transaction_id__v = string.Empty;
                        se.call2__v = string.Empty;
                    }
                    else if (callId.Length < SFIDWrapper.MIN_SFID_LENGTH)
                    {
                        // only have the call id and it is a mobile id
                        se.related_transaction_id__v = callId;
                        se.call2__v = callId;
                        se.References[Constants.CALL2_VR_OBJECT_NAME] = GetCallFromCallId(callId);
                    }
                    else
                    {
                        // have an sfid for the call object so just write that out
                        se.related_transaction_id__v = callId;
                        se.call2__v = string.Empty;
                        se.References[Constants.CALL2_VR_OBJECT_NAME] = GetCallFromCallId(callId);
                    }
                }
            }
            // The two fields are added to the service's select list only after every email has
            // been stamped; an early return above skips this step as well.
            svc.SelectFields.Add(Constants.RELATED_TRANSACTION_ID_FIELD_NAME);
            svc.SelectFields.Add(Constants.CALL2_OBJECT_NAME);
        }

        /// <summary>
        /// Keys are account ids; assigning through the indexer means a later attendee with the same
        /// account id overwrites the earlier entry instead of throwing.
        /// </summary>
        private Dictionary<string, string> GetCallIdForAccounts()
        {
            Dictionary<string, string> accountCallRelationship = new Dictionary<string, string>();
            if (_vm != null)
            {
                // add what the call is for the account on the call
                if (_vm.Account != null) accountCallRelationship[_vm.Account.id] = GetCorrectCallId(_vm);

                // do the same for each attendee as well
                foreach (var melreza in _vm.Attendees)
                {
                    if (melreza.Entity is MAccount && melreza.Attending)
                    {
                        accountCallRelationship[(melreza.Entity as MAccount).id] = GetCorrectCallId(melreza);
                    }
                }
            }
            return accountCallRelationship;
        }

        /// <summary>
        /// Checks the main call first, then each attendee's call, and returns the first whose id
        /// matches; it returns null when _vm or its call is missing or nothing matches, which
        /// leaves the email's reference null.
        /// </summary>
        private MCall GetCallFromCallId(string id)
        {
            if (_vm == null || _vm.Call == null) return null;
            if (_vm.Call.id == id) return _vm.Call;
            foreach (var melreza in _vm.Attendees)
            {
                if (melreza.AttendeeCall?.Call?.id == id)
                {
                    return melreza.AttendeeCall.Call;
                }
            }
            return null; // don't complain give something back
        }

        /// <summary>
        /// Accepts either the report itself, yielding its main call, or an attendee entity,
        /// yielding its attendee call; any other type, or a missing call, yields an empty string so
        /// the email gets blank call fields.
        /// </summary>
        private string GetCorrectCallId(object obj)
        {
            MCall attendeeCall = null;
            if (obj is VMCallReport)
            {
                attendeeCall = (obj as VMCallReport).Call;
            }
            else if (obj is VMCallEntity)
            {
                var t2 = (obj as VMCallEntity).AttendeeCall;
                if (t2 != null)
                {
                    attendeeCall = t2.Call;
                }
            }
            if (attendeeCall != null)
            {
                return attendeeCall.id;
            }
            return string.Empty;
        }

        #endregion
    }
}
