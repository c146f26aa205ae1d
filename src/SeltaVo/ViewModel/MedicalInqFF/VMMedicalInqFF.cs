/*
 * Loads a medical inquiry fulfillment record together with its child response records and wraps
 * each response in its own view model. InitDataService sets up the query for the fulfillment
 * fields, the child responses and each response owner's name. Init then builds the response view
 * models from the loaded children and may add a new response for the current user. Validation
 * copies errors from the responses that are not VirtualNew into this record's RecordErrors. DoSave
 * writes only records the current user owns, and the two commands either start a new call linked
 * to the fulfillment or reopen the interaction behind the user's saved response.
 */
using AutoMapper;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.Call2;

namespace SeltaVo.ViewModel.MedicalInqFF
{
    public class VMMedicalInqFF : VMBase
    {
        /// <summary>
        /// Set by Init. It must be non-null whenever Init creates a new response, because Init
        /// reads its DefaultVMMIFF at that point.
        /// </summary>
        public VMCallReport CallReport;
        /// <summary>
        /// Holds both loaded and newly created responses. Entries flagged VirtualNew are left out
        /// of ResponseCountText and of both validation passes.
        /// </summary>
        internal List<VMMedicalInqFFResponse> VMMedicalInqFFResponses = new List<VMMedicalInqFFResponse>();
        private RelayCommand _commandCreateResponse;

        public RelayCommand CommandCreateResponse
        {
            get
            {
                if (_commandCreateResponse == null)
                {
                    // The command is created once, but the lambda reads MedicalInqFF only when it
                    // runs, so it uses whatever Model is current at that moment.
                    _commandCreateResponse = new RelayCommand(() => CreateNewCall(MedicalInqFF));
                }
                return _commandCreateResponse;
            }
        }

        private RelayCommand _commandEditResponse;
        public RelayCommand CommandEditResponse
        {
            get
            {
                if (_commandEditResponse == null)
                {
                    _commandEditResponse = new RelayCommand(() =>
                        {
                            if (MedicalInqFF == null) return;
                            var dict = new Dictionary<string, object>();
                            dict.Add("MIFF_MODEL", MedicalInqFF);
                            // Picks the first child response that is owned by the current user,
                            // has status "saved__v" and has an interaction. Children are ordered
                            // by created_date__v in InitDataService, so the earliest such response
                            // wins. If none matches, the command does nothing.
                            var record = MedicalInqFF.GetChild("medical_inquiry_fulfillment_response__vr").Cast<MMIFulfillmentResponse>().FirstOrDefault(x => x.ownerid__v == MetadataProvider.GetUserInfo()?.userId && x.medical_inquiry_fulfillment_respo_status__v == "saved__v" && x.interaction__v != null);
                            if (record == null) return;
                            // Opens the linked interaction as a call in EDIT state and passes the
                            // fulfillment under "MIFF_MODEL".
                            VMBase vmBase = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(record.interaction__v, "call2__v", null, eObjectState.EDIT, dict);
                            vmBase.PostInitInstance();
                            // Access Issue on Interaction Requests
                            // Show error if user does not have access to the associated records
                            if (vmBase.Model == null)
                            {
                                string errMsg = MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_CALLREPORT_NO_ACCOUNT_ACCESS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Cannot load call. You do not have access to the associated account." );
                                if (Tortenex.CrmDesktop.Common.Features.LegacySupport.LegacyApplicationType == Tortenex.CrmDesktop.Common.Features.LegacyApplicationType.HCPEngage)
                                {
                                    // in CLM-land "interactions" are called "field-medical interactions"
                                    errMsg = MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_CALLREPORT_NO_ACCOUNT_ACCESS, MessageCatalogConstants.MSG_CAT_MEDICAL_CALLREPORT, "Cannot load interaction. You do not have access to the associated Stakeholder." );
                                }
                                new SeltaVo.View.Controls.TortenexMessageOK (
                                    SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error" ),
                                    errMsg ).Show();
                                return;
                            }
                            else
                            {
                                // The call view is shown only when the call model loaded.
                                NavigationService.Navigate("call2__v", vmBase);
                            }
                        }

                        );
                }
                return _commandEditResponse;
            }
        }

        public VMMedicalInqFF()
        {
        }

        internal MMedicalInquiryFulfillment MedicalInqFF
        {
            // Null when Model is not a MMedicalInquiryFulfillment.
            get { return this.Model as MMedicalInquiryFulfillment; }
        }

        public string ResponseCountText
        {
            get
            {
                // Returns an empty string when no describe result is available for the response
                // object.
                var describeResult = MetadataProvider.GetDescribeObjectResult("medical_inquiry_fulfillment_response__v");
                if (describeResult == null)
                {
                    return "";
                }
                // For example, two saved responses plus one VirtualNew response give
                // "<LabelPlural> (2)". Deleted responses are not counted either.
                var count = VMMedicalInqFFResponses.Count(x => x.VirtualNew == false && x.Model.IsDeleted == false);
                return $"{describeResult.LabelPlural} ({count})";
            }
        }

        /// <summary>
        /// Does nothing if Model is not yet set. It adds to VMMedicalInqFFResponses without
        /// clearing the list first.
        /// </summary>
        public virtual void Init(VMCallReport callReport, bool fromHomePage)
        {
            this.CallReport = callReport;
            var curUser = MetadataProvider.GetUserInfo()?.userId;
            if (this.Model != null)
            {
                //fires off the select statement on the data service
                var mMedicalInquiryFulfillmentResponses = this.Model.GetChild("medical_inquiry_fulfillment_response__vr").Cast<MMIFulfillmentResponse>();
                
                // Worked out before the loop. A new response is created only when the user has no
                // response of their own in "saved__v" status, may create response records, and
                // this view is not read-only. Unlike the edit command, having an interaction is
                // not required here.
                var shouldNewResponseBeCreated = !mMedicalInquiryFulfillmentResponses.Any
                    (x => x.ownerid__v == curUser &&
                          x.medical_inquiry_fulfillment_respo_status__v == "saved__v") &&
                        MetadataProvider.CanCreate("medical_inquiry_fulfillment_response__v") && VMState != eObjectState.READ_ONLY;
                
                // Every child view model gets this parent under "MIFParent" and the home-page
                // flag, so the children can reach back to this object.
                var dict = new Dictionary<string, object>();
                dict["MIFParent"] = this;
                dict["FromHomePage"] = fromHomePage;
                foreach (var mMedicalInquiryFulfillmentResponse in mMedicalInquiryFulfillmentResponses)
                {
                    // Each existing response is built in the same VMState as this fulfillment.
                    var vmMedicalInqFFResponse = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                        mMedicalInquiryFulfillmentResponse.id,
                        "medical_inquiry_fulfillment_response__v",
                        mMedicalInquiryFulfillmentResponse.object_type__v,
                        VMState,
                        dict) as VMMedicalInqFFResponse;
                    vmMedicalInqFFResponse.PostInitInstance();

                    VMMedicalInqFFResponses.Add(vmMedicalInqFFResponse);
                }

                //MSP - RESPONSES - Pareto V1 - Create a new response when first loading a MIF (if no other response is owned by current user and in saved status)
                if (shouldNewResponseBeCreated)
                {
                    // CreateNewResponse has already added the response to the list. When the call
                    // report has no DefaultVMMIFF, the response is marked VirtualNew, which keeps
                    // it out of the count and out of validation.
                    var vmMedicalInqFFResponse = CreateNewResponse();
                    if (CallReport.DefaultVMMIFF == null)
                    {
                        vmMedicalInqFFResponse.VirtualNew = true;
                    }
                }
            }
        }

        protected override void InitDataService()
        {
            // The base setup runs first, so DataSvc exists before the child and parent queries are
            // added to it.
            base.InitDataService();
            IDataService responseDataSvc;
            // Reuses a child response query if one is already registered; otherwise a new one is
            // created with just id and owner.
            if (DataSvc.GetChild("medical_inquiry_fulfillment_response__vr") != null)
            {
                //owner ID for logged in user to be set as the default response
                responseDataSvc = this.DataSvc.GetChild("medical_inquiry_fulfillment_response__vr");
                // The owner field is needed by the owner checks in Init and in
                // CommandEditResponse.
                responseDataSvc.SelectFields.Add("ownerid__v");
            }
            else
            {
                responseDataSvc = Repository.DataServiceFactory.GetInstance();
                responseDataSvc.ObjectName = "medical_inquiry_fulfillment_response__v";
                responseDataSvc.SelectFields = new HashSet<string>() { "id", "ownerid__v" }; 
            }
            // DeclaredProperties returns only the properties declared directly on
            // MMIFulfillmentResponse, not inherited ones, and each of their names becomes a select
            // field.
            foreach (var propInfo in typeof(MMIFulfillmentResponse).GetTypeInfo().DeclaredProperties)
            {
                responseDataSvc.SelectFields.Add(propInfo.Name);
            }
            this.DataSvc.SelectFields.Add("name__v");
            this.DataSvc.SelectFields.Add("ownerid__v");
            foreach (var propInfo in typeof(MMedicalInquiryFulfillment).GetTypeInfo().DeclaredProperties)
            {
                this.DataSvc.SelectFields.Add(propInfo.Name);
            }
            // This ordering decides which response CommandEditResponse finds first.
            responseDataSvc.OrderByClause = " Order by created_date__v";
            // The owner user's name__v is joined in under "Owner", but only when no such parent
            // query exists yet.
            var responseOwnerDataSvc = responseDataSvc.GetParent("Owner");
            if (responseOwnerDataSvc == null)
            {
                responseOwnerDataSvc = Repository.DataServiceFactory.GetInstance();
                responseOwnerDataSvc.ObjectName = "user__sys";
                responseOwnerDataSvc.SelectFields = new HashSet<string>() { "name__v" };
                responseDataSvc.AddParent("Owner", responseOwnerDataSvc);
            }
            this.DataSvc.AddChild("medical_inquiry_fulfillment_response__vr", responseDataSvc);
        }

        internal void ResponseUpdated()
        {
            // Called when a response changes, so any view bound to ResponseCountText refreshes it.
            RaisePropertyChanged("ResponseCountText");
        }

        internal VMMedicalInqFFResponse ResponseAdded()
        {
            return CreateNewResponse();
        }

        internal VMMedicalInqFFResponse CreateNewResponse()
        {
            var dict = new Dictionary<string, object>();
            dict["MIFParent"] = this;
            // Maps this fulfillment's record type to its API name, then looks up the response
            // object type with that API name, falling back to a default when there is no exact
            // match.
            string medicalInquiryFulfillmentObject = MetadataProvider.GetObjectTypeApiNameById(this.RecordTypeId, "medical_inquiry_fulfillment__v");
            var responseRecordTypeId = MetadataProvider.GetObjectTypeByApiWithFallback(medicalInquiryFulfillmentObject, "medical_inquiry_fulfillment_response__v").Id;
            var vmMedicalInqFFResponse = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "medical_inquiry_fulfillment_response__v", responseRecordTypeId, eObjectState.NEW, dict) as VMMedicalInqFFResponse;
            // The response is owned by the current user and added to the list only when the
            // builder returned a VMMedicalInqFFResponse that has a model. Otherwise the result,
            // possibly null, is returned without being added.
            if(vmMedicalInqFFResponse != null && vmMedicalInqFFResponse.Model != null)
            {
                vmMedicalInqFFResponse.Model.ownerid__v = MetadataProvider.GetUserInfo()?.userId;
                VMMedicalInqFFResponses.Add(vmMedicalInqFFResponse);
            }
            return vmMedicalInqFFResponse;
        }
        
        internal void UpdateResponseChild(VMMedicalInqFFResponse newResponse)
        {
            // Matches on model id, so two unsaved responses that both have a null id count as
            // equal. The replacement goes to the end of the list, and nothing is added when no
            // entry matches.
            VMMedicalInqFFResponse matchingResponse = VMMedicalInqFFResponses.FirstOrDefault(x => x.Model.id == newResponse.Model.id);
            if (matchingResponse != null)
            {
                VMMedicalInqFFResponses.Remove(matchingResponse);
                VMMedicalInqFFResponses.Add(newResponse);
            }
        }
 

        /// <summary>
        /// When the current user does not own the record, nothing is saved and true is still
        /// returned, so callers see success.
        /// </summary>
        public override bool DoSave(bool allowAutoSend = true)
        {
            //Do not save if data is not owned by logged in user
            string curUser = MetadataProvider.GetUserInfo()?.userId;
            if (this.Model.ownerid__v != curUser)
            {
                return true;
            }

            //set entity_reference_id__v as well. Special requirement in CLM to use entity_reference_id__v
            this.MedicalInqFF.entity_reference_id__v = this.MedicalInqFF.account__v;

            if (this.InCloneValidation) return true;

            // Auto-send runs only after a successful save, and only when allowAutoSend is set.
            var saved = DataSvc.Save(this.Model);
            if (saved & allowAutoSend)
            {
                base.AutoSendSave();
            }

            return saved;
        }

        public override void CustomValidations()
        {
            base.CustomValidations();
            // The result is not used; the outcome is carried by the errors added to RecordErrors.
            validateResponses();
        }

        //To validate the child responses before saving the MIF.
        private Boolean validateResponses()
        {
            // Stops at the first response after which RecordErrors is non-empty. That count
            // includes errors already added by the base validation, so if the parent has one
            // error, only the first non-VirtualNew response is checked.
            foreach(var tempResponse in VMMedicalInqFFResponses)
            {
                if(!tempResponse.VirtualNew)
                {
                    tempResponse.CustomValidations();
                    
                    foreach (var error in tempResponse.RecordErrors)
                    {
                        if (!RecordErrors.Contains(error))
                        {
                            RecordErrors.Add(error);
                        }
                    }

                    if (RecordErrors.Count > 0)
                    {
                        return false;
                    }
                }

            }
            return true;
        }

        public override bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            base.RunOfflineValidationRules(usePageLayout);
            // Unlike validateResponses, this pass runs the rules on every non-VirtualNew response
            // before returning.
            foreach (var tempResponse in VMMedicalInqFFResponses)
            {
                if(!tempResponse.VirtualNew)
                {
                    tempResponse.RunOfflineValidationRules(usePageLayout);
                    foreach (var error in tempResponse.RecordErrors)
                    {
                        // Skips errors already present, so the same error reported by both parent
                        // and child appears once.
                        if (!RecordErrors.Contains(error))
                        {
                            RecordErrors.Add(error);
                        }
                    }
                }

            }
            // The result depends only on the merged RecordErrors; the base method's return value
            // is not used.
            return RecordErrors.Count==0;
        }

        public string HeaderDate
        {
            get
            {
                if (this.MedicalInqFF.initiated_datetime__v != null)
                {
                    // Formats the date with the short date pattern "d" in
                    // LocalizationUtils.Culture.
                    return this.MedicalInqFF.initiated_datetime__v.Value.ToString("d",LocalizationUtils.Culture);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string HeaderProductName
        {
            get
            {
                // Returns the stored product__v value as it is, or an empty string when it is
                // null.
                if (!string.IsNullOrEmpty(this.MedicalInqFF.product__v))
                {
                    return this.MedicalInqFF.product__v;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        internal static void CreateNewCall(MMedicalInquiryFulfillment mMIFF)
        {
            Dictionary<String, Object> objects = new Dictionary<String, Object>();
            // A do-not-call message for the account blocks the call and shows the dialog instead.
            var msgDialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(mMIFF.account__v);
            if (msgDialog != null) // Blocking the MIF creation from call creation
            {
                AccountUtils.ShowDoNotCallMessageDialog(msgDialog);
            }
            else
            {
                // Finds the call2__v object type whose API name is
                // "medical_inquiry_fulfillment__v". If there is none, no call is opened and no
                // message is shown.
                var instance = GetMetadataProvider().GetObjectTypeByApiName(
                    "medical_inquiry_fulfillment__v", "call2__v");

                if (instance != null)
                {
                    string recordTypeId = instance.id;
                    objects.Add("account__v", mMIFF.account__v);
                    objects.Add("MIFF_MODEL", mMIFF);

                    // The new call receives the account and the fulfillment, so the call can be
                    // tied back to this inquiry.
                    VMBase vmBase = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", recordTypeId, eObjectState.NEW, objects);
                    vmBase.PostInitInstance();
                    ((SeltaVo.Service.NavigationService)ServiceLocator.Current.GetInstance<INavigationService>()).Navigate("call2__v", vmBase);
                }
            }
        }
    }
}
