/*
 * Shows view models in a modal overlay through a host resolved from the service locator, and
 * records whether an overlay is open. NavigateToVM builds new records by object type: survey
 * targets and key messages get their own setup, and any other type is created as a new record. The
 * last medical inquiry view model, and the call it was opened for, are remembered so OpenOverlayMI
 * can reopen that same inquiry instead of creating another. CleanUp closes the overlay and forgets
 * the remembered inquiry.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Survey;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Utility
{
    public class OverlayController
    {
        /// <summary>
        /// Set whenever an overlay opens a medical_inquiry__v model. A view model of another class
        /// with that object name stores null.
        /// </summary>
        private VMMedicalInquiry _lastMedicalInquiryVM;

        /// <summary>
        /// The call for which the last medical inquiry was opened through OpenOverlayMI.
        /// </summary>
        private VMCallReport _lastMedicalInquiryCall;

        public bool CanOverlayBeClosed { get; private set; } = true;

        public bool IsOverlayActive { get; private set; }

        /// <summary>
        /// The overlay flag on the view model is set even when the method then returns because the
        /// model has no object name. Worked case: a model with an empty SObjName leaves
        /// IsInOverlayMode true but shows nothing and leaves IsOverlayActive unchanged.
        /// </summary>
        public void OpenObjectInOverlay(string pageType, VMBase vm)
        {
            if (vm == null)
                return;

            // Toggle true whenever an overlay begins to ensure that
            // all ButtonBoxCtrl's on all overlays are properly updated.
            vm.IsInOverlayMode = true;

            string sObjectName = vm.Model?.SObjName;
            if (string.IsNullOrEmpty(vm.Model?.SObjName))
                return;

            if (sObjectName == "medical_inquiry__v")
                _lastMedicalInquiryVM = vm as VMMedicalInquiry;

            var iModalHost = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            var modalVM = new ObjectModalVM(vm, pageType);
            IsOverlayActive = true;
            iModalHost.ShowModal(modalVM);
        }

        /// <summary>
        /// Needs a string under SObjName. A missing key or a value that is not a string does
        /// nothing; otherwise the whole dictionary is passed on.
        /// </summary>
        public void OpenNewObjectInOverlay(Dictionary<string, object> args)
        {
            if (args == null)
                return;

            if (!args.TryGetValue("SObjName", out var sObjName))
                return;

            if (sObjName is string targetObjType)
                NavigateToVM(targetObjType, args);
        }

        /// <summary>
        /// parameters must not be null once an inquiry has been remembered, because it is read
        /// before any null check.
        /// </summary>
        public void OpenOverlayMI(VMCallReport call, Dictionary<string, object> parameters)
        {
            // if the last opened medical inquiry is exists, and if matches the record type of new inquiry to be created inside overlay
            // and if it is within same call , open the latest medical inquiry vm in overlay, else 
            // create a new inquiry inside overlay
            var latestMedicalInquiry = _lastMedicalInquiryVM;
            if (latestMedicalInquiry != null)
            {
                string recordTypeId = null;
                if (parameters.TryGetValue("object_type__v", out var val))
                    recordTypeId = val as string;

                // Reuse needs the same non-empty record type, the same call, and the remembered
                // inquiry still showing its MPI section signal and group identifier. Failing any
                // of these creates a new inquiry.
                if (!string.IsNullOrEmpty(recordTypeId) &&
                    recordTypeId == latestMedicalInquiry.RecordTypeId &&
                    _lastMedicalInquiryCall == call &&
                    latestMedicalInquiry != null &&
                    latestMedicalInquiry.IsMPISectionSignalActive &&
                    latestMedicalInquiry.GroupIdentifierVisible)
                {
                    OpenObjectInOverlay(null, latestMedicalInquiry);
                    return;
                }
            }

            // The call is recorded before the new inquiry opens. Opening it stores the new view
            // model, so the two are paired for the next request.
            _lastMedicalInquiryCall = call;
            NavigateToVM("medical_inquiry__v", parameters);
        }

        /// <summary>
        /// Returns without opening anything when args is null or lacks a non-empty object_type__v.
        /// The key message and default branches pass that value as the record type.
        /// </summary>
        private void NavigateToVM(string sObjName, Dictionary<string, object> args)
        {
            string recordTypeId = null;

            if (args == null)
                return;

            if (args.TryGetValue("object_type__v", out var val))
                recordTypeId = val as string;

            if (string.IsNullOrEmpty(recordTypeId))
                return;

            switch (sObjName)
            {
                case "survey_target__v":
                    // These keys are read with the indexer, so survey__v and References must be
                    // present. user__v is needed only when no account reference is given.
                    var surveyId = args["survey__v"] as string;
                    var references = args["References"] as Dictionary<string, SeltaVo.Model.SObject>;

                    MAccount account = null;
                    if (references.ContainsKey("account__vr"))
                        account = references["account__vr"] as MAccount;

                    MSurveyTarget surveyTarget = null;
                    if (account != null)
                        surveyTarget = SurveyUtils.GetSurveyTarget(surveyId, account.name__v,
                            account.id);
                    else
                        surveyTarget = SurveyUtils.GetUserSurveyTarget(surveyId,
                            args["user__v"].ToString());

                    surveyTarget.SurveyTargetType = SurveyTargetType.eUnknown;

                    Dictionary<string, Object> args_object = new Dictionary<string, object>();
                    // When no stored survey_target__v with that id is found, the in-memory target
                    // is handed to the builder as Model.
                    if (DataServiceUtils.GetObjectFromId("survey_target__v", surveyTarget.id, new List<string>() { "id" }) == null)
                    {
                        args_object.Add("Model", surveyTarget);
                    }

                    VMSurveyTarget vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(surveyTarget.id, "survey_target__v", surveyTarget.object_type__v, eObjectState.eEdit, args_object) as VMSurveyTarget;
                    vm.CLMOverlay = true;
                    vm.PostInitInstance();
                    OpenObjectInOverlay("SurveyTargetExecutionPage", vm);
                    break;
                case "key_message__v":
                    var keyMessageId = args["key_message__v"] as string;
                    // Add writes PageType into the caller's dictionary and throws if that key is
                    // already present.
                    args.Add("PageType", "KeyMsgInfo");

                    var viewKeyMessageDetails = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                        .CreateInstance(keyMessageId, sObjName, recordTypeId, eObjectState.eEdit, args);

                    if (viewKeyMessageDetails != null)
                    {
                        Microsoft.UI.Xaml.Controls.Button doneButton =
                            new Microsoft.UI.Xaml.Controls.Button()
                            {
                                Style = Microsoft.UI.Xaml.Application.Current.Resources["DoneAppBarButtonStyle"] as Microsoft.UI.Xaml.Style
                            };
                        // The Done button closes the overlay through the view model's own command.
                        doneButton.Command = viewKeyMessageDetails.CloseOverlay;
                        doneButton.Foreground = ColorUtils.ColorBlack;
                        // set control name for automation
                        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(doneButton,
                            MessageManager.getMessageCatalogWithDefault("DONE",
                                MessageCatalogConstants.MSG_CAT_COMMON, "Done"));
                        // setup accessibilityId for automation scripts
                        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(doneButton, "doneBtn");
                        viewKeyMessageDetails.ExtraButtons.Add(doneButton);

                        viewKeyMessageDetails.DisableLink = true;
                        viewKeyMessageDetails.DisableHyperlink = true;
                        viewKeyMessageDetails.WithoutRelatedLists = true;
                        // Links are turned off in the overlay except those to shared_resource__v.
                        viewKeyMessageDetails.DisableLinkExceptionList = new List<string> { "shared_resource__v" };

                        OpenObjectInOverlay("KeyMsgInfo", viewKeyMessageDetails);
                    }
                    break;
                default:
                    // Any other object type is created as a new record of the requested record
                    // type, with args passed straight to the builder.
                    VMBase vm2 = ServiceLocator.Current.GetInstance<IViewModelBuilder>().
                                    CreateInstance(null, sObjName, recordTypeId, eObjectState.eNew, args);
                    OpenObjectInOverlay(null, vm2);
                    break;
            }
        }

        public void CloseOverlay()
        {
            IModalHost iModalHost = ServiceLocator.
                Current.GetInstance<IMediaLibraryRootVMCommon>();
            // The modal is always closed here with a cancelled result.
            iModalHost.CloseModal(Tortenex.CrmDesktop.Common.Features.ExecResult.eCancelled);
            IsOverlayActive = false;
        }

        public void CleanUp()
        {
            CloseOverlay();
            _lastMedicalInquiryVM = null;
        }
    }
}
