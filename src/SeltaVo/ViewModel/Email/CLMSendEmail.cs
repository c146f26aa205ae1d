/*
 * Sends approved email from a CLM presentation on a call report, carrying the template, fragment
 * and product key selections made there. The no-argument ToApprovedEmailPage validates the call
 * and collects the call's account and its attending account attendees. It turns them into
 * AccountEmailInfo entries and builds a state that reopens the call. The two-argument overload
 * then saves the CLM data and hands everything to ApprovedEmailUtils. PreSaveAction travels inside
 * the entry module, so that each sent_email__v record is tied back to this call when it is
 * written.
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
    internal class CLMSendEmail : ToEmailPageAbstract
    {
        #region private variables

        private VMCallReport _vm;
        private string _selectedTemplateId;
        private List<string> _selectedFragmentIds;
        private List<string> _selectedProductKeys;

        /// <summary>
        /// Resolved once per instance from the service locator; PreSaveAction uses it to check that
        /// the sent email object exposes editable call fields.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #endregion
        #region constructors

        public CLMSendEmail(VMCallReport vm, string templateId, List<string> fragmentIds, List<string> productKeys = null)
        {
            _vm = vm;
            _selectedTemplateId = templateId;
            _selectedFragmentIds = fragmentIds;
            _selectedProductKeys = productKeys;
        }

        #endregion
        #region public methods

        public override ApprovedEmailEntryModule EntryModule()
        {
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.CLM, PreSaveAction, _vm.Model.id);
        }

        public override void ToApprovedEmailPage(IEnumerable<AccountEmailInfo> accts, TortenexNavigationState returnedState)
        {
            // Both guards run before any work, so the CLM content is saved only once there is at
            // least one recipient and a call to save.
            if (accts == null || accts.Count() == 0) return;
            if (!SaveContentBeforeEmailPage()) return;

            // The stored template id, fragment ids and product keys are passed as given;
            // productKeys is null when the constructor received none.
            ApprovedEmailUtils.ToApprovedEmailPage(accts, EntryModule(),
                                        returnedState, true, _selectedTemplateId, _selectedFragmentIds, _selectedProductKeys);
        }

        public override List<MAccount> GetAccounts()
        {
            var result = new List<MAccount>();
            if (_vm != null)
            {
                if (_vm.Account != null) result.Add(_vm.Account);
                // The call's own account comes first, then each attendee whose entity is an
                // account and who is marked attending; non-account entities and non-attending
                // accounts are skipped, and the list is not de-duplicated.
                foreach (var melreza in _vm.Attendees)
                {
                    if (melreza.Entity is MAccount && melreza.Attending) result.Add(melreza.Entity as MAccount);
                }
            }
            return result;
        }

        public override void ToApprovedEmailPage()
        {
            if (!IsValid()) return;
            var accts = GetAccounts();
            List<AccountEmailInfo> emailInfoList = new List<AccountEmailInfo>();
            // The list created above is replaced by the utility's result, which is checked for
            // null as well as empty, so an empty conversion ends the flow without navigating.
            emailInfoList = ApprovedEmailUtils.AccountToAccountEmailInfo(accts);
            if (emailInfoList == null || emailInfoList.Count == 0) return;
            TortenexNavigationState state = ReturnState();
            ToApprovedEmailPage(emailInfoList, state);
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
            // The return state reopens the call2__v record with the call's record type: read-only
            // when the report is being viewed, editable otherwise.
            eObjectState state = _vm.IsViewMode() ? eObjectState.Readonly : eObjectState.Edit;
            return new TortenexNavigationState("call2__v", _vm.Model.id, _vm.RecordTypeId,
                                            state);
        }

        public override bool IsValid()
        {
            return _vm != null && _vm.Validate();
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

            f = _metadataProvider.GetObjectField(Constants.CALL2_OBJECT_NAME,
                                                                  Constants.SENT_EMAIL_OBJECT_NAME, true);
            if (f == null || !f.Editable) return;

            // crid holds the call id only when it is shorter than SFIDWrapper.MIN_SFID_LENGTH; a
            // full-length id leaves crid empty, which selects the else branch below.
            string crid = _vm.Call.id.Length < SFIDWrapper.MIN_SFID_LENGTH ? _vm.Call.id : string.Empty;
            foreach (var email in sentEmails)
            {
                MSentEmail se = email as MSentEmail;
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(crid))
                    {
                        // if the call is an mobile id we need to keep the transaction id up to date
                        se.related_transaction_id__v = crid;
                        se.call2__v = crid;
                    }
                    else
                    {
                        // With a server id the transaction id takes the call's id, as on the call report
                        // path, and the call lookup is left blank; the reference still points at the call.
                        se.related_transaction_id__v = _vm.Call.id;
                        se.call2__v = string.Empty;
                    }
                    // Both branches attach the call object itself under the call reference, so the
                    // saved email keeps a link to the call whichever id form was written.
                    se.References[Constants.CALL2_VR_OBJECT_NAME] = _vm.Call;
                }
            }
            // Asks the data service to select the two fields just set, in addition to the fields
            // it already selects.
            svc.SelectFields.Add(Constants.RELATED_TRANSACTION_ID_FIELD_NAME);
            svc.SelectFields.Add(Constants.CALL2_OBJECT_NAME);
        }

        #endregion
    }
}
