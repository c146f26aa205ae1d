/*
 * Opens the approved email composer for a CLM send and supplies a hook that links sent emails to
 * the current call. OpenAESendClmPage packs the optional account, presentation short links and
 * call id into a parameter dictionary, adds an entry module that carries PreSaveAction, builds a
 * new sent_email__v view model of the active clm__v type and navigates to ApprovedEmailPage.
 * PreSaveAction sets the call reference fields on the sent emails and adds those fields to the
 * data service's select fields.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Services;
using CommonServiceLocator;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.ViewModel;

namespace SeltaVo.Service
{
    public class ApprovedEmailService : IApprovedEmailService
    {
        /// <summary>
        /// Both dependencies are taken from the service locator when the service is constructed,
        /// not passed in.
        /// </summary>
        private IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private ICallReportService _callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
        /// <summary>
        /// Optional parameters are added only when present: a non-null account, a non-empty link
        /// list, a non-blank call id. Returns false without navigating when sent_email__v has no
        /// active clm__v object type.
        /// </summary>
        public bool OpenAESendClmPage(Account account, IList<ShortLinkResult> presentationShortLinks, string callId)
        {
            var oParams = new Dictionary<string, object>();

            if (account != null)
            {
                // The account is passed by id alone with loadFullAccount set, as a one-recipient
                // list.
                var accountInfo = new AccountEmailInfo(new MAccount { id = account.Id }, loadFullAccount: true);
                oParams.Add(ApprovedEmailUtils.EmailRecipientsParam, new List<AccountEmailInfo> { accountInfo });
            }

            if (presentationShortLinks != null && presentationShortLinks.Count > 0)
            {
                oParams.Add(ApprovedEmailUtils.EmailClmPresentationsParam, presentationShortLinks);
            }

            if (!string.IsNullOrWhiteSpace(callId))
            {
                oParams.Add(ApprovedEmailUtils.EmailClmCallParam, callId);
            }

            oParams.Add(
                ApprovedEmailUtils.EmailEntryModule,
                new ApprovedEmailEntryModule(
                    ApprovedEmailEntryPoint.CLM,
                    PreSaveAction
                 )
             );
            oParams.Add(ApprovedEmailUtils.EmailBackState, new TortenexNavigationState());

            var obj = ServiceLocator.Current.GetInstance<IMetadataProvider>()
                .GetObjectTypeByApiName("clm__v", "sent_email__v", ObjectTypeFilter.Active);

            if (obj != null)
            {
                ServiceLocator.Current.GetInstance<IWindowService>().BringToFront(AppWindowType.Primary, false);
                var _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

                // The view model is created in the NEW state with the clm__v object type id and
                // all collected parameters.
                var vmBase = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                    null, "sent_email__v", obj.id, Metadata.eObjectState.NEW, oParams);
                _navigationService.Navigate("ApprovedEmailPage", vmBase);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Leaves everything unchanged unless there are emails, a data service, call mode is on
        /// with a parent call, and both call reference fields exist and are editable on
        /// sent_email__v.
        /// </summary>
        internal void PreSaveAction(IEnumerable<SObject> sentEmails, IDataService svc, object param1)
        {
            if (sentEmails != null && sentEmails.Count() > 0 && svc != null)
            {
                if (_callReportService.IsCallModeEnabled)
                {
                    MCall call = _callReportService.ParentCall;
                    if (call != null)
                    {
                        // Need the fields on sent email
                        var relatedTransactionRef = _metadataProvider.GetObjectField(
                            "related_transaction_id__v",
                            "sent_email__v",
                            true);
                        if (relatedTransactionRef == null || !relatedTransactionRef.Editable)
                            return;

                        var call2Ref = _metadataProvider.GetObjectField("call2__v", "sent_email__v", true);
                        if (call2Ref == null || !call2Ref.Editable)
                            return;

                        // The server id is preferred over the mobile id; when both are blank the
                        // value stays empty.
                        string callRefValue = string.Empty;

                        if (!string.IsNullOrWhiteSpace(call.id))
                        {
                            // Use the id if we can, otherwise use the mobile id
                            callRefValue = call.id;
                        }
                        else if (!string.IsNullOrWhiteSpace(call.mobile_id__v))
                        {
                            callRefValue = call.mobile_id__v;
                        }

                        foreach (var mso in sentEmails)
                        {
                            if (mso is MSentEmail sentEmail)
                            {
                                // A mobile id goes into related_transaction_id__v and clears
                                // call2__v; any other value goes into call2__v with the call
                                // attached as its reference. Items that are not MSentEmail are
                                // skipped.
                                if (SObject.IsMobileID(callRefValue))
                                {
                                    sentEmail.related_transaction_id__v = callRefValue;
                                    sentEmail.call2__v = string.Empty;
                                }
                                else
                                {
                                    sentEmail.related_transaction_id__v = string.Empty;
                                    sentEmail.call2__v = callRefValue;
                                    sentEmail.References["call2__vr"] = call;
                                }
                            }
                        }

                        // Adds the two fields just set to the data service's field list.
                        svc.SelectFields.Add("related_transaction_id__v");
                        svc.SelectFields.Add("call2__v");
                    }
                }
            }
        }
    }
}
