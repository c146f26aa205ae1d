/*
 * Builds and checks CLM calls. It turns a multichannel activity's calendar item into call key
 * messages and clickstream records on a call report or an attendee call, creates or reopens call
 * reports, and runs the record type and call location confirmation dialogs. Product and segment
 * checks decide whether an account or call may be shown a presentation. They gather product names
 * from key messages, shared resources and sub-presentations, then compare them with the account's
 * restricted list, its territory-allowed list and its segmentations. The record type and location
 * steps share one parameter dictionary, keyed by the constants declared at the top. Presentations
 * and key messages come from either the legacy presentation service or the document presentation
 * service, chosen per record by which field is set or by a legacy flag.
 */
using System;
using DynamicData;
using AutoMapper;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.Services.AppSyncManager;
using Tortenex.CrmDesktop.Views;
using SeltaVo.Domain;
using SeltaVo.Model;
using SeltaVo.Model.Global;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.CLM;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications;
using Tortenex.CrmDesktop.VqlAnalyzer;
using System.ComponentModel;
using System.Linq.Expressions;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.CLM;
using Tortenex.CrmDesktop.ValroNor.ExternalDataTypes;

namespace SeltaVo.ViewModel.CLM
{
    /// <summary>
    /// Hosts the CLM call helpers. Most members are static. The instance members take their context
    /// from CallReport and OnlyShowThesePresentationIds.
    /// </summary>
    public class VMCLM : VMBase
    {
        #region CLM Constants

        /// <summary>
        /// Fixed identifiers for the All, My Presentations and Unassociated entries of the folder
        /// hierarchy.
        /// </summary>
        internal const string FolderHierarchyAllFolderId = "All_Folder";
        internal const string FolderHierarchyMyPresFolderId = "MyPres_Folder";
        internal const string FolderHierarchyUnassocFolderId = "Unassociated_Folder";

        /// <summary>
        /// Keys into the shared parameter dictionary that the record type selector, the call
        /// location selector and their confirmation dialogs read and write. Changing a value breaks
        /// any lookup that uses the same key string.
        /// </summary>
        internal const string RecordTypeSelectorAccountParam = "CLMAccount";
        internal const string RecordTypeSelectorVMCLMParam = "VMCLM";
        internal const string RecordTypeSelectorParentPopupParam = "ParentPopup";
        internal const string RecordTypeSelectorPopupParam = "RecordtypeSelectorPopup";
        internal const string RecordTypeSelectorListViewParam = "RecordtypeSelectorListView";
        internal const string RecordTypesSelectorParentListViewParam = "ParentListView";
        internal const string ConfirmationDialogConfirmActionParam = "ConfirmationDialogConfirmAction";
        internal const string CallLocationConfirmationDialogConfirmActionParam = "CallLocationConfirmationDialogConfirmAction";
        internal const string CallLocationSelectorPopupParam = "CallLocationSelectorPopup";
        internal const string ShowCallLocationSelectorIfEnabledParam = "ShowCallLocationSelectorIfEnabled";

        #endregion CLM Constants

        #region Member Variables

        /// <summary>
        /// Resolved once, in the constructor, from the service locator.
        /// </summary>
        private INavigationService _navigationService;

        /// <summary>
        /// Resolved from the service locator when each instance is constructed.
        /// </summary>
        private readonly ICommonFolderPathProvider _commonFolderPathProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();

        /// <summary>
        /// Backing field. It stays null until the getter first runs or a value is assigned.
        /// </summary>
        private List<string> _onlyShowThesePresentationIds;

        /// <summary>
        /// An empty list means getShowOnlyThesePresentations applies no filter. Assigning null is
        /// allowed, because the next get replaces it with a new empty list.
        /// </summary>
        public List<string> OnlyShowThesePresentationIds
        {
            get
            {
                if (_onlyShowThesePresentationIds == null)
                {
                    _onlyShowThesePresentationIds = new List<string>();
                }
                return _onlyShowThesePresentationIds;
            }
            set => _onlyShowThesePresentationIds = value;
        }

        #endregion

        /// <summary>
        /// The call report that instance checks such as isPresentationProductRestricted and
        /// IsCallValidForPreviewPresentations fall back to. RecordTypeSelected sets it to null
        /// before it opens the location selector.
        /// </summary>
        private VMCallReport _callReport;

        public VMCallReport CallReport
        {
            get { return _callReport; }
            set { _callReport = value; }
        }

        /// <summary>
        /// Static, so one value is shared by every VMCLM instance and by static callers.
        /// </summary>
        public static bool ClmFolderExists = false;

        #region Public Methods

        public VMCLM()
        {
            _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
        }

        /// <summary>
        /// Runs the base cleanup first. It then stops location services only when location services
        /// are enabled for calls.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (VMCallUtils.IsEnableLocationServicesActive)
            {
                Utils.GeolocatorUtils.stopLocationServices();
            }
        }

        /// <summary>
        /// Sets saved_for_later__v, and call__v when a call id is given, on a multichannel activity
        /// through an edit-mode view model, then saves it. A field is written only if it exists in
        /// the metadata, so when neither field exists nothing is saved and false is returned. The
        /// result is the save's result, or false when nothing changed or any step threw; exceptions
        /// are logged, not rethrown.
        /// </summary>
        public static bool UpdateMultiChannelActivitySavedForLaterfield(MMultiChannelActivity mca, bool savedForLaterValue, string callId = null)
        {
            try
            {
                var extraParams = new Dictionary<string, object>();
                extraParams.Add("Model", mca);
                // The activity is passed under the "Model" key, and the code below casts the view
                // model's Model back to MMultiChannelActivity to set its fields.
                var mcaVm = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(mca.id, "multichannel_activity__v", null, SeltaVo.Metadata.eObjectState.Edit, extraParams);
                var update = false;
                var metadataProvider = GetMetadataProvider();
                // Metadata is checked before assigning, because the field may be missing from the
                // object definition.
                if (metadataProvider.DoesFieldExist("multichannel_activity__v", "saved_for_later__v"))
                {
                    ((mcaVm.Model as MMultiChannelActivity).saved_for_later__v) = savedForLaterValue;

                    // The name is added only when absent, so repeated calls leave one entry in
                    // SelectFields.
                    if (!mcaVm.DataSvc.SelectFields.Contains("saved_for_later__v"))
                    {
                        mcaVm.DataSvc.SelectFields.Add("saved_for_later__v");
                    }
                    update = true;
                }
                // Both conditions must hold. A null or empty callId leaves call__v untouched even
                // when the field exists.
                if (!string.IsNullOrEmpty(callId) && metadataProvider.DoesFieldExist("multichannel_activity__v", "call__v"))
                {
                    ((mcaVm.Model as MMultiChannelActivity).call__v) = callId;
                    if (!mcaVm.DataSvc.SelectFields.Contains("call__v"))
                    {
                        mcaVm.DataSvc.SelectFields.Add("call__v");
                    }
                    update = true;
                }

                // update is true when at least one of the two fields was assigned. Otherwise no
                // save is attempted and false is returned.
                if (update)
                {
                    return mcaVm.DoSave(true);
                }
            }
            catch (Exception Exp)
            {
                Logger.WriteException("UpdateMultiChannelActivitySavedForLaterfield", Exp);
            }
            return false;
        }

        /// <summary>
        /// Opens an existing call in edit mode and attaches a saved-for-later multichannel activity
        /// to it. The record type argument overrides the call's own type only when it is non-empty.
        /// A call location, when given, is passed to the builder as Call_Location_Selected. Key
        /// messages and clickstreams are copied, and the activity is linked, only when the call is
        /// not group unique. If an exception occurs it is logged, and whatever was built so far is
        /// returned, possibly null.
        /// </summary>
        public VMCallReport UpdateCallWithSavedForLaterMultiChannelActivity(MySchedule.VMCalendarItem call, MySchedule.VMCalendarItem mca, string callRecordType, MAccount callLocation)
        {
            var callReportVm = default(VMCallReport);
            var param = new Dictionary<string, object>();
            // With no explicit record type, the call's current object type is used and no
            // object_type__v entry goes into param.
            if (string.IsNullOrEmpty(callRecordType))
            {
                callRecordType = call.CallData.object_type__v;
            }
            else
            {
                param["object_type__v"] = callRecordType;
            }

            if (callLocation != null)
            {
                param["Call_Location_Selected"] = callLocation;
            }
            try
            {
                callReportVm = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(call.CallData.id,
                    "call2__v", callRecordType, SeltaVo.Metadata.eObjectState.Edit, param) as VMCallReport;
                // Runs before the copy step below, which numbers new key messages after
                // CallCLMKeyMessages.Count.
                callReportVm.PostInitInstance();
                if (!callReportVm.IsGroupUnique)
                {
                    // isExistingCall is true here, so the call keeps its own date and datetime
                    // instead of taking them from the activity start.
                    AddCallKeyMsgAndClickstreamToCallFromCalItem(callReportVm, mca, true);
                    // Links the activity model itself, taken from the calendar item's ItemData,
                    // before the call details are set.
                    callReportVm.MultiChannelActivity = mca.ItemData as MMultiChannelActivity;
                    callReportVm.SetCallDetails();
                }
                // Placed after the branch, so a group-unique call is also marked as a CLM call.
                callReportVm.Call.clm__v = true;
            }
            catch (Exception Exp)
            {
                Logger.WriteException("UpdateCallWithSavedForLaterMultiChannelActivity", Exp);
            }
            return callReportVm;
        }

        /// <summary>
        /// 1. Add call2_key_message__v to call
        /// 2. Add call2_clicksteam to call
        /// </summary>
        /// <param name="callReportVm"></param>
        /// <param name="mcaCalItem"></param>
        public void AddCallKeyMsgAndClickstreamToCallFromCalItem(VMCallReport callReportVm, MySchedule.VMCalendarItem mcaCalItem, bool isExistingCall)
        {
            // Key messages are added before clickstreams. Each step catches and logs its own
            // exceptions, so a failure in the first does not stop the second.
            AddCallKeyMessagesToCallFromCalItem(callReportVm, mcaCalItem, isExistingCall);
            AddCallClickStreamToCallFromCalItem(callReportVm, mcaCalItem, isExistingCall);
        }

        /// <summary>
        /// Adds one clickstream record to the call report for each clickstream line on the calendar
        /// item. Each record gets the line's product and key message, the CLM id and presentation
        /// id from lookups, and every qualifying zvod_cc field. An exception ends the loop and is
        /// logged; clickstreams already added stay in place.
        /// </summary>
        void AddCallClickStreamToCallFromCalItem(VMCallReport callReportVm, MySchedule.VMCalendarItem mcaCalItem, bool isExistingCall)
        {
            try
            {
                var clickStreamMetadata = GetzvodCCFields();
                // With an empty zvod_cc mapping no clickstreams are created at all, not even ones
                // that carry only product and key message.
                if (clickStreamMetadata.Count == 0)
                {
                    return;
                }
                // Only ClickstreamMCALs are read here. Slide views come from the separate
                // SlideViewMCALs list in the key message step.
                foreach (var mcal in mcaCalItem.ClickstreamMCALs)
                {
                    var mcaLine = mcal.Model as MMultiChannelActivityLine;
                    // A fresh mobile id is used for both id and mobile_id__v, so each clickstream
                    // is a new record tied to the call's id.
                    var idval = SObject.GetNewMobileID();

                    var stream = new MCallClickstream()
                    {
                        id = idval,
                        mobile_id__v = idval,
                        call__v = callReportVm.Call.id,
                        product__v = mcaLine.product__v,
                        key_message__v = mcaLine.key_message__v
                    };

                    // Fills clm_id__v and presentation_id__v before the mapped fields are copied.
                    // A mapping that targets either field therefore overwrites it.
                    SetValueFromLookupField(stream, mcaLine);

                    // Each mapping copies the line's zvod_cc field into the clickstream field it
                    // names, but only when that target field exists on call_clickstream__v.
                    foreach (var key in clickStreamMetadata)
                    {
                        if (MetadataProvider.DoesFieldExist("call_clickstream__v", key.Value))
                        {
                            stream.SetValue(key.Value, mcal.GetValue(key.Key));
                        }
                    }
                    // Records are appended to the call report's CallClickStreams collection as
                    // they are built.
                    callReportVm.CallClickStreams.Add(stream);
                }
            }
            catch (Exception Exp)
            {
                Logger.WriteException("AddCallClickStreamToCallFromCalItem", Exp);
            }
        }

        /// <summary>
        /// Sets the clm_id__v and presentation_id__v from lookup fields
        /// </summary>
        private void SetValueFromLookupField(MCallClickstream callClickstream, MMultiChannelActivityLine modelmcal)
        {
            // The key message is looked up by the line's source key message id, in the legacy or
            // the document service according to the line's flag. When none is found, clm_id__v is
            // left unset.
            var keyMessage = GetKeyMessage(modelmcal.SourceKeyMessageId, modelmcal.IsLegacyKeyMessageBased);
            if (keyMessage != null)
            {
                callClickstream.clm_id__v = keyMessage.CLM_ID;
            }

            // Uses the same precedence as GetPresentation: clm_presentation__v first, then
            // presentation_binder__v.
            LogicalPresentation presentation = GetPresentation(modelmcal);
            if (presentation != null)
            {
                // PresentationId is preferred. When it is empty, the presentation's Id is stored
                // instead: an empty PresentationId with Id "P1" stores "P1".
                var presentationId = presentation.PresentationId;

                if (string.IsNullOrEmpty(presentationId))
                {
                    presentationId = presentation.Id;
                }                
                callClickstream.presentation_id__v = presentationId;
            }
        }

        /// <summary>
        /// Turns each slide-view line that has a key message into a call key message on the call
        /// report and marks the call as CLM. Display order continues after the key messages already
        /// on the call: with two present, the new ones get 3, 4 and so on. Lines without a key
        /// message are skipped and use no number. An exception stops the loop, keeps what was
        /// already added, and is logged.
        /// </summary>
        void AddCallKeyMessagesToCallFromCalItem(VMCallReport callReportVm, MySchedule.VMCalendarItem mcaCalItem, bool isExistingCall)
        {
            try
            {
                // Numbering starts one past the current count, so new entries follow existing ones
                // without reusing an order value.
                int newKeyOrder = callReportVm.CallCLMKeyMessages.Count + 1;
                foreach (var mcal in mcaCalItem.SlideViewMCALs)
                {
                    if (mcal.KeyMessage != null)
                    {
                        var modelmcal = (MMultiChannelActivityLine)mcal.Model;
                        var newKey = new MCallKeyMessage()
                        {
                            clm_id__v = mcal.KeyMessage.MediaFileName,
                            display_order__v = newKeyOrder,
                            presentation_id__v = modelmcal.clm_presentation__v,
                            start_time__v = modelmcal.datetime__v,
                            reaction__v = modelmcal.reaction__v,
                            key_message__v = modelmcal.key_message__v,
                            name__v = "",
                            key_message_name__v = mcal.KeyMessage.Name,
                            duration__v = modelmcal.duration__v ?? 0,
                            slide_version__v = modelmcal.key_message_version__v,
                            share_channel__v = modelmcal.share_channel__v,
                            products_on_slide_document__v = modelmcal.products_on_slide_document__v,
                            user_products_on_slide_document__v = modelmcal.user_products_on_slide_document__v,
                            detail_group__v = modelmcal.detail_group__v,
                            product__v = modelmcal.product__v,
                            segment__v = modelmcal.segment__v,
                            presentation_binder__v = modelmcal.presentation_binder__v,
                            slide_document__v = modelmcal.slide_document__v
                        };
                        var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
                        var shareChannelFldMetadata = metadataProvider.GetPicklistEntries("call2_key_message__v", "share_channel__v");
                        // A share channel that matches no picklist entry name on
                        // call2_key_message__v is replaced with an empty string rather than kept
                        // as is.
                        if (shareChannelFldMetadata.All(x => x.Name != newKey.share_channel__v))
                        {
                            newKey.share_channel__v = string.Empty;
                        }
                        //Active selection goes to none after My Schedule onboarding
                        //After onboarding the presentation is getting cleaned, so it breaks the the CLM tracking
                        //This change will set the presentationId from the MCAL, so it saves the data accordinly with the selection
                        if (!String.IsNullOrEmpty(modelmcal.clm_presentation__v) || !String.IsNullOrEmpty(modelmcal.presentation_binder__v))
                        {
                            // Inside GetPresentation, clm_presentation__v wins over
                            // presentation_binder__v. The presentation name is copied in both
                            // cases, but id and version only when clm_presentation__v is set.
                            LogicalPresentation presentation = GetPresentation(modelmcal);
                            if (presentation != null)
                            {
                                newKey.clm_presentation_name__v = presentation.Name;
                                if (!String.IsNullOrEmpty(modelmcal.clm_presentation__v))
                                {
                                    newKey.clm_presentation__v = presentation.Id;
                                    newKey.clm_presentation_version__v = presentation.Version;
                                }
                            }
                        }

                        // The activity's CLM location values are written again on every qualifying
                        // line. Since the activity is the same each time, the call ends up with
                        // that activity's values.
                        if (VMCallUtils.HasFLSToCLMLocationFields)
                        {
                            callReportVm.Call.clm_location_latitude__v = (mcaCalItem.ItemData as MMultiChannelActivity).clm_location_latitude__v;
                            callReportVm.Call.clm_location_longitude__v = (mcaCalItem.ItemData as MMultiChannelActivity).clm_location_longitude__v;
                            callReportVm.Call.clm_location_services_status__v = (mcaCalItem.ItemData as MMultiChannelActivity).clm_location_services_status__v;
                        }

                        // Marks the call node as CLM call
                        callReportVm.Call.clm__v = true;
                        // For a new call, date and datetime come from the activity start. If
                        // start_datetime__v is null, .Value throws; the catch logs it and the
                        // remaining lines are not processed.
                        if (!isExistingCall)
                        {
                            callReportVm.Call.call_date__v = (mcaCalItem.ItemData as MMultiChannelActivity).start_datetime__v.Value.Date;
                            callReportVm.Call.call_datetime__v = (mcaCalItem.ItemData as MMultiChannelActivity).start_datetime__v;
                        }
                        // The key message passed alongside newKey is built from the slide's
                        // KeyMessage and its line model.
                        callReportVm.AddCallKeyMessage(VMMultichannelActivityLine.GetCallKeyMessageKeyMsg(mcal.KeyMessage, mcal.Model as MMultiChannelActivityLine), newKey, false);
                        // Incremented only after a key message is added, so skipped lines leave no
                        // gap in the numbering.
                        newKeyOrder++;
                    }
                }
            }
            catch (Exception Exp)
            {
                Logger.WriteException("AddCallKeyMessagesToCallFromCalItem", Exp);
            }
        }

        /// <summary>
        /// 1. Add call2_key_message__v to the attendee call
        /// 2. Add call2_clicksteam to the attendee call
        /// </summary>
        /// <param name="callEntity"></param>
        /// <param name="parentCall"></param>
        /// <param name="mcaCalItem"></param>
        public void AddCallKeyMsgAndClickstreamToCallFromCalItem(Call.VMCallEntity callEntity, VMCallReport parentCall, MySchedule.VMCalendarItem mcaCalItem, bool isExistingCall)
        {
            // Key messages are copied before clickstreams. The key message step also rebuilds the
            // attendee call's add_detail__v from the entity's full key message list.
            AddCallKeyMessagesToCallFromCalItem(callEntity, mcaCalItem, isExistingCall);
            AddCallClickStreamToCallFromCalItem(callEntity, mcaCalItem);
        }

        /// <summary>
        /// Attendee counterpart of the clickstream copy, with the same mapping and lookup rules.
        /// Each record's call__v is the attendee call's id, and records go to the call entity's
        /// CallClickstreams.
        /// </summary>
        void AddCallClickStreamToCallFromCalItem(Call.VMCallEntity callEntity, MySchedule.VMCalendarItem mcaCalItem)
        {
            try
            {
                var fieldMapping = GetzvodCCFields();
                if (fieldMapping.Count == 0)
                {
                    return;
                }
                foreach (var clickstreamMcal in mcaCalItem.ClickstreamMCALs)
                {
                    var lineModel = clickstreamMcal.Model as MMultiChannelActivityLine;
                    var mobileId = SObject.GetNewMobileID();

                    var clickstream = new MCallClickstream()
                    {
                        id = mobileId,
                        mobile_id__v = mobileId,
                        call__v = callEntity.AttendeeCall.Call.id,
                        product__v = lineModel.product__v,
                        key_message__v = lineModel.key_message__v
                    };

                    SetValueFromLookupField(clickstream, lineModel);

                    foreach (var mapping in fieldMapping)
                    {
                        if (MetadataProvider.DoesFieldExist("call_clickstream__v", mapping.Value))
                        {
                            clickstream.SetValue(mapping.Value, clickstreamMcal.GetValue(mapping.Key));
                        }
                    }
                    callEntity.CallClickstreams.Add(clickstream);
                }
            }
            catch (Exception Exp)
            {
                Logger.WriteException("AddCallClickStreamToCallFromCalItem", Exp);
            }
        }

        /// <summary>
        /// Attendee counterpart of the key message copy, with the same numbering, share channel and
        /// presentation rules, writing to the attendee call. After the loop, add_detail__v is
        /// rebuilt from all key messages on the entity, including ones that were there before.
        /// Because the loop and the rebuild share one try block, an exception in the loop also
        /// skips the rebuild.
        /// </summary>
        void AddCallKeyMessagesToCallFromCalItem(Call.VMCallEntity callEntity, MySchedule.VMCalendarItem mcaCalItem, bool isExistingCall)
        {
            try
            {
                // Starts one past the entity's existing key messages, as in the call report
                // overload.
                int displayOrder = callEntity.CallCLMKeyMessages.Count + 1;
                foreach (var slideMcal in mcaCalItem.SlideViewMCALs)
                {
                    if (slideMcal.KeyMessage == null)
                    {
                        continue;
                    }

                    var lineModel = (MMultiChannelActivityLine)slideMcal.Model;
                    var callKeyMessage = new MCallKeyMessage()
                    {
                        clm_id__v = slideMcal.KeyMessage.MediaFileName,
                        display_order__v = displayOrder,
                        presentation_id__v = lineModel.clm_presentation__v,
                        start_time__v = lineModel.datetime__v,
                        reaction__v = lineModel.reaction__v,
                        key_message__v = lineModel.key_message__v,
                        name__v = "",
                        key_message_name__v = slideMcal.KeyMessage.Name,
                        duration__v = lineModel.duration__v ?? 0,
                        slide_version__v = lineModel.key_message_version__v,
                        share_channel__v = lineModel.share_channel__v,
                        products_on_slide_document__v = lineModel.products_on_slide_document__v,
                        user_products_on_slide_document__v = lineModel.user_products_on_slide_document__v,
                        detail_group__v = lineModel.detail_group__v,
                        product__v = lineModel.product__v,
                        segment__v = lineModel.segment__v,
                        presentation_binder__v = lineModel.presentation_binder__v,
                        slide_document__v = lineModel.slide_document__v
                    };

                    // The share channel picklist is fetched again for each line. A value that is
                    // not an entry name is cleared.
                    var shareChannelEntries = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>().GetPicklistEntries("call2_key_message__v", "share_channel__v");
                    if (shareChannelEntries.All(entry => entry.Name != callKeyMessage.share_channel__v))
                    {
                        callKeyMessage.share_channel__v = string.Empty;
                    }

                    if (!String.IsNullOrEmpty(lineModel.clm_presentation__v) || !String.IsNullOrEmpty(lineModel.presentation_binder__v))
                    {
                        LogicalPresentation presentation = GetPresentation(lineModel);
                        if (presentation != null)
                        {
                            callKeyMessage.clm_presentation_name__v = presentation.Name;
                            if (!String.IsNullOrEmpty(lineModel.clm_presentation__v))
                            {
                                callKeyMessage.clm_presentation__v = presentation.Id;
                                callKeyMessage.clm_presentation_version__v = presentation.Version;
                            }
                        }
                    }

                    // The attendee call and the activity are read once per line. Every line writes
                    // the same activity values to the attendee call.
                    var attendeeCall = callEntity.AttendeeCall.Call;
                    var activity = mcaCalItem.ItemData as MMultiChannelActivity;
                    if (VMCallUtils.HasFLSToCLMLocationFields)
                    {
                        attendeeCall.clm_location_latitude__v = activity.clm_location_latitude__v;
                        attendeeCall.clm_location_longitude__v = activity.clm_location_longitude__v;
                        attendeeCall.clm_location_services_status__v = activity.clm_location_services_status__v;
                    }

                    // Marks the attendee call as CLM call
                    attendeeCall.clm__v = true;
                    if (!isExistingCall)
                    {
                        attendeeCall.call_date__v = activity.start_datetime__v.Value.Date;
                        attendeeCall.call_datetime__v = activity.start_datetime__v;
                    }
                    // Unlike the call report overload, this call passes no third argument.
                    callEntity.AddCallKeyMessage(VMMultichannelActivityLine.GetCallKeyMessageKeyMsg(slideMcal.KeyMessage, slideMcal.Model as MMultiChannelActivityLine), callKeyMessage);
                    displayOrder++;
                }

                // Runs once after all lines are processed. Products already named in add_detail__v
                // are not appended again.
                callEntity.AttendeeCall.Call.add_detail__v = BuildCallAddDetailFld(callEntity.AttendeeCall.Call.add_detail__v, callEntity.CallCLMKeyMessages);
            }
            catch (Exception Exp)
            {
                Logger.WriteException("AddCallKeyMessagesToCallFromCalItem", Exp);
            }
        }

        /// <summary>
        /// Build the chunk of call.add_detail__v for each key message's user product
        /// Note: this logic is similar to work completed for edetailing
        /// </summary>
        /// <param name="callAddDetailValue">Existing value from call.add_detail__v</param>
        /// <param name="callCLMKeyMessages">Observable collection of CallKeyMessage</param>
        /// <returns>Build the chunk of call.add_detail__v for each key message's user product</returns>
        public static string BuildCallAddDetailFld(string callAddDetailValue, ObservableCollection<CallKeyMessage> callCLMKeyMessages)
        {
            // Starts from the existing field value, which may be null or empty.
            string submittedResult = callAddDetailValue;
            // A set, so a product shared by several key messages is added once. Entries with no
            // KeyMessage or no UserProducts contribute nothing.
            HashSet<string> findSet = new HashSet<string>();
            foreach (CallKeyMessage callClmKeyMsg in callCLMKeyMessages)
            {
                var keyMessage = callClmKeyMsg.KeyMessage;
                var userProducts = keyMessage?.UserProducts;
                if (userProducts is not null)
                {
                    foreach (MProduct userProduct in userProducts)
                    {
                        findSet.Add(userProduct.ProductKey);
                    }
                }
            }

            // Example: an existing value of null with products P1 and P2 gives "P1;;edetail__v"
            // after the first pass and "P1;;edetail__v,P2;;edetail__v" after the second, in the
            // set's enumeration order. If the existing value already contains "P1;;", that product
            // adds neither a comma nor an entry.
            foreach (string prodKey in findSet)
            {
                // If adding more than one product or adding products to an existing call detail string, add a comma
                if (!string.IsNullOrEmpty(submittedResult))
                {
                    // The comma is added only when the product will also be appended, because the
                    // same Contains test guards the append below.
                    if (!submittedResult.Contains(prodKey + ";;"))
                    {
                        submittedResult += ",";
                    }
                }
                else
                {
                    // Make sure string isn't null when initializing call detail string
                    submittedResult = "";
                }

                // Check for duplications and add type information
                if (!submittedResult.Contains(prodKey + ";;"))
                {
                    submittedResult += $"{prodKey};;edetail__v";
                }
            }
            // With no user products the input comes back unchanged, including null.
            return submittedResult;
        }

        /// <summary>
        /// Builds the mapping from multichannel activity line field names that start with zvod_cc,
        /// compared without regard to case, to call clickstream field names. A pair is kept only
        /// when the field is updateable or creatable on both objects. Keys are the trimmed source
        /// names.
        /// </summary>
        static Dictionary<string, string> GetzvodCCFields()
        {
            var metadataProvider = GetMetadataProvider();
            var clickStreamFields = new Dictionary<string, string>();
            foreach (var mcalMetadata in metadataProvider.GetObjectFields("multichannel_activity_line__v"))
            {
                // The name is trimmed before the prefix and length checks.
                var mcalFieldName = mcalMetadata.Name.Trim();
                //Check for the fields that are with prefix zvod_cc, which is CallCohort field name mapping pattern, and also validate fields are updateable or creatble
                if (mcalFieldName.StartsWith("zvod_cc", StringComparison.OrdinalIgnoreCase) && mcalFieldName.Length >= 9)
                {
                    // Substring(8) drops the first eight characters, one more than the seven in
                    // "zvod_cc": "zvod_cc_foo__v" maps to "foo__v". The length check of at least
                    // nine keeps at least one character for the target name.
                    var clickStreamFieldName = mcalFieldName.Substring(8);

                    // The source check uses the untrimmed metadata name, while the dictionary key
                    // uses the trimmed one.
                    if (metadataProvider.IsFieldUpdateOrCreatable("multichannel_activity_line__v", mcalMetadata.Name) &&
                        metadataProvider.IsFieldUpdateOrCreatable("call_clickstream__v", clickStreamFieldName))
                    {
                        // The indexer overwrites, so two source names that trim to the same key
                        // keep the target of the last one.
                        clickStreamFields[mcalFieldName] = clickStreamFieldName;
                    }
                }
            }
            return clickStreamFields;
        }

        /// <summary>
        /// Handles a record type chosen in the CLM record type selector. By default the location
        /// path runs whenever object_type__v is present. In that path the record type popup closes,
        /// the confirm action is stored in the parameters if not already there, the owning VMCLM's
        /// CallReport is cleared, and a CLMCallLocationSelector is created with the same
        /// parameters. When the location selector is switched off, a record type confirmation
        /// dialog is shown instead. Without object_type__v, nothing happens.
        /// </summary>
        public static void RecordTypeSelected(Dictionary<string, object> parameters, object recTypeConfirmationPlacementTarget, CLMRecordTypeSelector.ConfirmationCancelAction cancelAction, CLMRecordTypeSelector.ConfirmationConfirmAction confirmAction, CLMCallLocationSelector.ConfirmationConfirmAction callLocationConfirmAction)
        {
            object value = null;
            MAccount acct = null;
            // The account is optional. A missing or non-MAccount entry leaves acct null.
            if (parameters.TryGetValue(RecordTypeSelectorAccountParam, out value))
            {
                acct = value as MAccount;
            }

            object isEnableLocationSelector = null;
            bool enableLocationSelector = true;
            // Only a boxed bool overrides the default of true. A value of any other type under
            // this key is ignored.
            if (parameters.TryGetValue(ShowCallLocationSelectorIfEnabledParam, out isEnableLocationSelector) && isEnableLocationSelector is bool)
            {
                enableLocationSelector = (bool)isEnableLocationSelector;
            }

            // The two branches test the same key, so the dialog branch runs only when the location
            // selector has been switched off.
            if (enableLocationSelector && parameters.ContainsKey("object_type__v"))
            {
                (parameters[RecordTypeSelectorPopupParam] as Microsoft.UI.Xaml.Controls.Primitives.Popup).IsOpen = false;
                // An action already stored under ConfirmationDialogConfirmAction is kept, not
                // replaced.
                if (confirmAction != null && !parameters.ContainsKey(ConfirmationDialogConfirmActionParam))
                {
                    parameters[ConfirmationDialogConfirmActionParam] = confirmAction;
                }
                // The VMCLM is optional in the parameters. When present, its call report is set to
                // null before the location step.
                var vmclm = parameters.ContainsKey(RecordTypeSelectorVMCLMParam) ? parameters[RecordTypeSelectorVMCLMParam] as VMCLM : null;
                if (vmclm != null)
                {
                    vmclm.CallReport = null;
                }

                // The selector instance is not stored. It receives the account, the shared
                // parameter dictionary and the location confirm action.
                new CLMCallLocationSelector(acct, parameters, callLocationConfirmAction);
            }
            else if (parameters.ContainsKey("object_type__v"))
            {
                try
                {
                    // Looks up the chosen type among the call2__v object types the user may
                    // create, to show its label in the dialog.
                    var recordType = GetMetadataProvider().GetObjectTypeById(parameters["object_type__v"] as string ?? string.Empty, "call2__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.CreatablePrivilege);
                    ShowRecordTypeConfirmation(recTypeConfirmationPlacementTarget, recordType.Label, (s, a) =>
                    {
                        try
                        {
                            // The confirm handler reads its context from the dictionary in the
                            // clicked button's Tag, not from the captured parameters.
                            var clmData = (((Microsoft.UI.Xaml.FrameworkElement)a.OriginalSource as Microsoft.UI.Xaml.Controls.Button).Tag as Dictionary<string, object>);
                            var account = clmData.ContainsKey(RecordTypeSelectorAccountParam) ? clmData[RecordTypeSelectorAccountParam] as MAccount : null;
                            // Each value is read only when its key is present. A missing object
                            // type becomes an empty string.
                            var objectType = clmData.ContainsKey("object_type__v") ? clmData["object_type__v"] as string : string.Empty;
                            var popup = clmData.ContainsKey(RecordTypeSelectorPopupParam) ? clmData[RecordTypeSelectorPopupParam] as Microsoft.UI.Xaml.Controls.Primitives.Popup : null;
                            if (popup != null)
                            {
                                popup.IsOpen = false;
                            }
                            // Default_Location_Account holds an account id. When it loads as an
                            // MAccount, that account becomes the call location; otherwise null
                            // goes to confirmAction.
                            var locationSelectorEnabled = clmData.ContainsKey("Default_Location_Account") ? clmData["Default_Location_Account"] as string : null;
                            var locationSelector = default(MAccount);
                            if (!string.IsNullOrEmpty(locationSelectorEnabled))
                            {
                                var locationSelectorEnabledData = DataServiceUtils.GetObjectFromId("account__v", locationSelectorEnabled, null);
                                if (locationSelectorEnabledData != null)
                                {
                                    if (locationSelectorEnabledData is MAccount)
                                    {
                                        locationSelector = locationSelectorEnabledData as MAccount;
                                    }
                                }
                            }
                            confirmAction(account, objectType, locationSelector);
                        }
                        catch (Exception Exp)
                        {
                            Logger.WriteException("RecordTypeSelected", Exp);
                        }
                    }, (s, a) =>
                    {
                        // Cancelling only calls the cancel action. Popups are left as they are.
                        cancelAction();
                    }, parameters);
                }
                catch (Exception Exp)
                {
                    Logger.WriteException("RecordTypeSelected", Exp);
                }
            }
        }

        public static void ShowRecordTypeConfirmation(object recTypeConfirmationPlacementTarget, string recordTypeName, Microsoft.UI.Xaml.RoutedEventHandler confirmAction, Microsoft.UI.Xaml.RoutedEventHandler cancelAction, object extraParams)
        {
            // The message's {0} is filled with the record type label below.
            string warningMessage = MessageManager.getMessageCatalogWithDefault("CONFIRM_RECORD_TYPE", MessageCatalogConstants.MSG_CAT_COMMON, "You have selected the {0} record type.");
            string confirmActionLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM, MessageCatalogConstants.MSG_CAT_COMMON, "Confirm");
            string cancelActionLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

            // Shown at the placement target, with the extra parameters passed through to the
            // warning.
            var tortenexWarning = new TortenexWarning(string.Format(warningMessage, recordTypeName), confirmActionLabel, cancelActionLabel, confirmAction, cancelAction, extraParams);
            tortenexWarning.Show(recTypeConfirmationPlacementTarget);
        }

        /// <summary>
        /// Shows a confirmation after a call location is chosen, only when Call_Location_Selected
        /// is present. The message names both the record type and the location when the parameters
        /// hold the record type popup and an object type; otherwise it names only the location.
        /// Confirming closes the call location popup and passes the account, the object type and
        /// the location captured here to confirmAction.
        /// </summary>
        public static void CallLocationSelected(Dictionary<string, object> parameters, object callLocationConfirmationPlacementTarget, CLMCallLocationSelector.ConfirmationCancelAction cancelAction, CLMCallLocationSelector.ConfirmationConfirmAction confirmAction)
        {
            if (parameters.ContainsKey("Call_Location_Selected"))
            {
                try
                {
                    var callReportRecordTypeLabel = string.Empty;
                    // The location is read once, here, and captured by the confirm handler below.
                    var location = parameters["Call_Location_Selected"] as MAccount;
                    if (parameters.ContainsKey(RecordTypeSelectorPopupParam) && parameters.ContainsKey("object_type__v"))
                    {
                        var recordType = GetMetadataProvider().GetObjectTypeById(parameters["object_type__v"] as string ?? string.Empty, "call2__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.CreatablePrivilege);
                        callReportRecordTypeLabel = string.Format(MessageManager.getMessageCatalogWithDefault("CONFIRM_RECORD_TYPE_AND_LOCATION", MessageCatalogConstants.MSG_CAT_COMMON, "You have selected the \"{0}\" record type and the \"{1}\" location"), recordType.Label, location.name__v);
                    }
                    else
                    {
                        callReportRecordTypeLabel = string.Format(MessageManager.getMessageCatalogWithDefault("CONFIRM_LOCATION", MessageCatalogConstants.MSG_CAT_COMMON, "You have selected the \"{0}\" location"), location.name__v);
                    }
                    ShowCallLocationConfirmation(callLocationConfirmationPlacementTarget, callReportRecordTypeLabel, (s, a) =>
                    {
                        try
                        {
                            var clmData = (((Microsoft.UI.Xaml.FrameworkElement)a.OriginalSource as Microsoft.UI.Xaml.Controls.Button).Tag as Dictionary<string, object>);
                            // Unlike the record type handler, these lookups index the dictionary
                            // directly. A missing key throws, and the handler's catch logs it.
                            var account = clmData[RecordTypeSelectorAccountParam] as MAccount;
                            var objectType = clmData["object_type__v"] as string;
                            var popup = (((Microsoft.UI.Xaml.FrameworkElement)a.OriginalSource as Microsoft.UI.Xaml.Controls.Button).Tag as Dictionary<string, object>)[CallLocationSelectorPopupParam] as Microsoft.UI.Xaml.Controls.Primitives.Popup;
                            popup.IsOpen = false;
                            // The location comes from the outer parameters captured when the
                            // dialog was built, not from the button's Tag.
                            confirmAction(account, objectType, location);
                        }
                        catch (Exception Exp)
                        {
                            Logger.WriteException("CallLocationSelected", Exp);
                        }
                    }, (s, a) =>
                    {
                        cancelAction();
                    }, parameters);
                }
                catch (Exception Exp)
                {
                    Logger.WriteException("RecordTypeSelected", Exp);
                }
            }
        }

        /// <summary>
        /// Shows the same kind of warning as ShowRecordTypeConfirmation, but the caller supplies
        /// the finished message.
        /// </summary>
        public static void ShowCallLocationConfirmation(object callLocationConfirmationPlacementTarget, string warningMessage, Microsoft.UI.Xaml.RoutedEventHandler confirmAction, Microsoft.UI.Xaml.RoutedEventHandler cancelAction, object extraParams)
        {
            string confirmActionLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM, MessageCatalogConstants.MSG_CAT_COMMON, "Confirm");
            string cancelActionLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

            var tortenexWarning = new TortenexWarning(warningMessage, confirmActionLabel, cancelActionLabel, confirmAction, cancelAction, extraParams);
            tortenexWarning.Show(callLocationConfirmationPlacementTarget);
        }

        /// <summary>
        /// Is the call entity located by the user allowed to show the product in teh preview presentation?
        /// </summary>
        /// <param name="acct">The call entity account</param>
        /// <param name="previewPresentations">The presentations to check</param>
        /// <returns>The warning message, or null if the account is allowed</returns>
        public string IsAccountRestrictedProductsValidForPresentations(MAccount acct, List<LogicalPresentation> previewPresentations, string territoryName = null)
        {
            try
            {
                // Restricted products come from the account's own field, and allowed products from
                // its territory records. When both lists are empty, no presentation is checked and
                // null is returned.
                List<string> restrictedProds = GetAccountRestrictedProducts(acct);
                List<string> allowedProds = GetAccountAllowedProducts(acct, territoryName);
                if ((restrictedProds.Count > 0) || (allowedProds.Count > 0))
                {
                    foreach (var pres in previewPresentations)
                    {
                        // A product fails when it is restricted, or when an allowed list exists
                        // and the product is not on it. Example: restricted [X], allowed [A] and
                        // presentation products {A, B, X} give B and X. Sub-presentations are
                        // included.
                        List<string> presProds = GetPresProdNames(pres, checkSubPres: true).Where(p => restrictedProds.Contains(p) || (allowedProds.Count > 0 && !allowedProds.Contains(p))).ToList();
                        if (presProds.Count > 0)
                        {
                            var warningMessage =  MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RESTRICT_PRESENTATION, MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0} is unable to be presented the product {1} in presentation {2}");
                            // Only the first failing presentation is reported, with its products
                            // joined by ", ".
                            return string.Format(warningMessage, acct.name__v, string.Join(", ", presProds), pres.Description);
                        }
                    }
                }
            }
            catch(Exception Exp)
            {
                Logger.WriteException("IsAccountRestrictedProductsValidForPresentations", Exp);
            }
            return null;
        }

        /// <summary>
        /// True only when the view model's Parameters hold "KeyMsgInfo" under PageType. A
        /// non-string value makes the cast throw, and the method returns false.
        /// </summary>
        public static bool IsShowKeyMsgInfo(VMBase vm)
        {
            try
            {
                var pageType = "";
                if (vm.Parameters != null && vm.Parameters.ContainsKey("PageType"))
                {
                    pageType = (string)vm.Parameters["PageType"];
                }
                return !String.IsNullOrEmpty(pageType) && "KeyMsgInfo".Equals(pageType);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Gets the list of restricted products for an account
        /// </summary>
        /// <returns>The list of restricted products (if any)</returns>
        public static List<string> GetAccountRestrictedProducts(MAccount acct)
        {
            var rProds = new List<string>();
            try
            {
                // Splits restricted_products__v on ";;", drops empty pieces and trims the rest:
                // "A;;B ;;" gives ["A", "B"]. A null account throws inside the try, so the empty
                // list is returned.
                if (!String.IsNullOrWhiteSpace(acct.restricted_products__v))
                {
                    var restrictedPrc = acct.restricted_products__v.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var rp in restrictedPrc)
                    {
                        rProds.Add(rp.Trim());
                    }
                }
            }
            catch (Exception)
            { }
            return rProds;
        }

        /// <summary>
        /// Gets the list of allowed products for an account, 
        ///     determined by the current user and their territory(s) 
        /// </summary>
        /// <param name="acct"></param>
        /// <returns></returns>
        public static List<string> GetAccountAllowedProducts(MAccount acct, string territoryName)
        {
            // Without a territory name, every territory the user shares with the account is used,
            // and territories with no TSF row are skipped. With a name, only that territory's TSF
            // row is used. Any exception yields an empty list, which
            // IsAccountRestrictedProductsValidForPresentations treats as no allowed-product limit.
            try
            {
                List<ITerritoryObject> userTerrs;
                List<MTSF> tsfs;
                /*
                 * For the call folder the territory name is included in the parameters
                 * That allow us to identify if the user is inside a specific call folder
                 * To Allow only call's and restrict the CLMs that are outside that specif folder 
                 * */
                if (string.IsNullOrEmpty(territoryName))
                {
                    userTerrs = RepoTerritory.GetAccountUserTerrs(acct.id, false);
                    tsfs = userTerrs.Select(terr => RepoTSF.GetTSFRowWithCustomFields(terr.Name, acct.id)).Where(tsf => tsf != null).ToList();
                }
                else
                {
                    MTSF tsf = RepoTSF.GetTSFRowWithCustomFields(territoryName, acct.id);
                    // A missing row for the named territory gives an empty TSF list rather than a
                    // list holding null.
                    tsfs = tsf != null ? [tsf] : new List<MTSF>();
                }
                return MTSF.GetAllowedProducts(tsfs).ToList();
            }
            catch (Exception)
            { }
            return new List<string>();
        }

        /// <summary>
        /// Resolves each line to its presentation through GetPresentation and drops lines that
        /// resolve to none, so the result can be shorter than the input.
        /// </summary>
        public List<LogicalPresentation> GetPresentationsFromIds(List<MMultiChannelActivityLine> mcals)
        {
            var presentations = new List<LogicalPresentation>();
            foreach (var mcal in mcals)
            {
                var presentation = GetPresentation(mcal);
                if (presentation != null)
                {
                    presentations.Add(presentation);
                }
            }
            return presentations;
        }

        /// <summary>
        /// Returns the input unchanged when it is null or no ids are set. Otherwise it returns a
        /// new list holding only presentations whose id is in OnlyShowThesePresentationIds.
        /// </summary>
        private List<MCLMPresentation> getShowOnlyThesePresentations(List<MCLMPresentation> inputList)
        {
            if (inputList == null || OnlyShowThesePresentationIds.Count == 0)
            {
                return inputList;
            }
            else
            {
                return inputList.Where(x => OnlyShowThesePresentationIds.Contains(x.id)).ToList();
            }
        }

        public static void ShowErrorMessageDialog(string errorMsg)
        {
            // Uses an empty title, with the message as the body.
            ScrollableDialogBox mySd = new ScrollableDialogBox("", errorMsg);
            mySd.ShowWarning();
        }

        /// <summary>
        /// Picks the legacy or the document presentation service by the flag. Returns the first key
        /// message for the id, or null when there is none.
        /// </summary>
        internal static LogicalKeyMessage GetKeyMessage(string keyMessageId, bool isLegacy)
        {
            if (isLegacy)
            {
                var customPresentationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomPresentationService>();
                return customPresentationService.GetKeyMessages([keyMessageId]).FirstOrDefault();
            }
            else
            {
                var customDocumentPresentationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomDocumentPresentationService>();
                return customDocumentPresentationService.GetKeyMessages([keyMessageId]).FirstOrDefault();
            }
        }

        internal static bool GetIsSharedResourcesEnabled()
        {
            //This request can be made in paralel so not doing the promise instance access of MetadataProvider
            var metadataProvider = GetMetadataProvider();
            // True only when both lookups, for is_shared_resource__v and for shared_resource__v
            // with key_message__v, return a field.
            if (metadataProvider.GetObjectField("is_shared_resource__v", "key_message__v") != null &&
                metadataProvider.GetObjectField("shared_resource__v", "key_message__v") != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Is the call entity located by the user allowed to show the product in the preview presentation?
        /// </summary>
        /// <param name="mcals">Multichannel activity lines of the preview presentations</param>
        /// <returns>The warning message, or null if the call is allowed</returns>
        public string IsCallValidForPreviewPresentations(List<MMultiChannelActivityLine> mcals)
        {
            // Uses the account of CallReport, which must be set before this is called.
            return IsAccountValidForPreviewPresentations(mcals, CallReport.Account);
        }

        /// <summary>
        /// Is the account located by the user allowed to show the product in the preview presentation?
        /// </summary>
        /// <param name="previewPresIds">Multichannel activity lines of the preview presentations</param>
        /// <returns>The warning message, or null if the account is allowed</returns>
        public string IsAccountValidForPreviewPresentations(List<MMultiChannelActivityLine> previewPresIds, MAccount Account, string territoryName = null)
        {
            // Runs three checks in order and returns the first message: the account's product
            // restrictions and allowed list, the account's segments, then the call report's own
            // product restrictions for each line. Null means every check passed, or an exception
            // was logged.
            try
            {
                var presentations = GetPresentationsFromIds(previewPresIds);
                string message = IsAccountRestrictedProductsValidForPresentations(Account, presentations, territoryName);
                if (!String.IsNullOrEmpty(message))
                {
                    return message;
                }

                string sMessage = IsAccountSegmentValidForPresentations(Account, presentations);
                if (!String.IsNullOrEmpty(sMessage))
                {
                    return sMessage;
                }

                foreach (MMultiChannelActivityLine mcalModel in previewPresIds)
                {
                    var presentation = GetPresentation(mcalModel);
                    List<string> restrictedProds;
                    // Uses CallReport as the call. When it is null, this check never fails.
                    if (isPresentationProductRestricted(presentation, null, out restrictedProds))
                    {
                        var warningMessage = (MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RESTRICT_PRESENTATION, MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0} is unable to be presented the product {1} in presentation {2}"));
                        return string.Format(warningMessage, Account.name__v, string.Join(", ", restrictedProds), presentation.Description);
                    }
                }
            }
            catch (Exception Exp)
            {
                Logger.WriteException("IsCallValidForPreviewPresentations", Exp);
            }
            return null;
        }
        /// <summary>
        /// Is the call entity located by the user allowed to show the KM in the preview presentation?
        /// </summary>
        /// <param name="acct"></param>
        /// <param name="km"></param>
        /// <returns></returns>
        public static bool IsSegmentValidForAccount(MAccount acct, LogicalKeyMessage km)
        {
            // A referenced shared-resource key message is checked first, recursively. If its
            // segment does not match, the whole key message fails.
            if (km.SharedResource.IsSomething())
            {
                var keyMessage = GetKeyMessage(km.SharedResource, km.IsLegacyKeyMessage());
                if (keyMessage != null)
                {
                    if (!IsSegmentValidForAccount(acct, keyMessage))
                    {
                        return false;
                    }
                }                
            }
            // With no account, or no segment on the key message, the key message is allowed.
            if (acct != null && !String.IsNullOrEmpty(km.Segment))
            {

                // segmentations__v is a comma-separated list, compared without regard to case
                // after trimming: segment "Gold" matches "Silver, gold".
                foreach (var seg in acct.segmentations__v.Split(','))
                {
                    if (km.Segment.ToLower().Trim().Equals(seg.ToLower().Trim()))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Is the call entity allowed to show the products and segments of the preview presentations?
        /// This validation applies to signing a call, doesn't need to check for inCall
        /// </summary>
        public static string IsAccountValidForPreviewPresentations(List<LogicalPresentation> previewPresentations, Call.VMCallEntity callEntity)
        {
            // Unlike the instance overload, product restrictions come from the call entity and are
            // checked for each presentation before segments. acct is null when the entity is not
            // an MAccount, and IsSegmentValidForAccount then accepts every key message.
            try
            {
                MAccount acct = callEntity.Entity as MAccount;
                foreach (var pres in previewPresentations)
                {
                    if (IsPresentationProductRestrictedForCallEntity(pres, callEntity, out List<string> restrictedProds))
                    {
                        var warningMessage = (MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RESTRICT_PRESENTATION, MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0} is unable to be presented the product {1} in presentation {2}"));
                        return string.Format(warningMessage, acct.name__v, string.Join(", ", restrictedProds), pres.Description);
                    }

                }
                string message = IsAccountSegmentValidForPresentations(acct, previewPresentations);
                if (!String.IsNullOrEmpty(message))
                {
                    return message;
                }
            }
            catch (Exception Exp)
            {
                Logger.WriteException("IsAccountValidForPreviewPresentations", Exp);
            }
            return null;
        }

        /// <summary>
        /// Checks the key message of every slide in every presentation. Returns the segment message
        /// naming the account at the first mismatch, or null when all match.
        /// </summary>
        public static string IsAccountSegmentValidForPresentations(MAccount acct, List<LogicalPresentation> previewPresentations)
        {
            try
            {
                foreach (var pres in previewPresentations)
                {
                    foreach (var km in pres.PresentationSlides)
                    {
                        if (!IsSegmentValidForAccount(acct, km.KeyMessage))
                        {
                            var segError = "";
                            segError = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CLM_RESTRICTED_SEGMENT_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "{0} is not in the appropriate segment(s) and therefore cannot view this presentation.");
                            return String.Format(segError, acct.name__v);
                        }
                    }
                }
            }
            catch (Exception Exp)
            {
                Logger.WriteException("IsAccountSegmentValidForPresentations", Exp);
            }
            return null;
        }

        /// <summary>
        /// A key message fails only when it has a product and the call report marks that product's
        /// name as restricted. A null call report allows it.
        /// </summary>
        public static bool IsKeyMessageValidForCall(MKeyMessage km, VMCallReport callreport)
        {
            if (km.Product != null && callreport != null && callreport.IsProductRestricted(km.Product.name__v))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This will determine if the pres has any key messages tagged to restricted products
        /// The check for subpresentation is mainly added for validating product restriction for CLM sent through multichannel
        ///    note, for restricted prods within subpresentation is currently set as presentation restricted prods
        /// </summary>
        /// <param name="pres"></param>
        /// <param name="checkSubPres"></param>
        /// <returns></returns>
        public static HashSet<string> GetPresProdNames(LogicalPresentation pres, bool checkSubPres = true)
        {
            // Collects product names into one set from three sources: each key message, the
            // shared-resource key messages they reference, and, when checkSubPres is true, each
            // sub-presentation linked from a slide. Sub-presentations are read with checkSubPres
            // false, so only one level is followed.
            var presRestProds = new HashSet<string>();
            List<string> sharedResourceIds = new List<string>();
            foreach (var km in pres.KeyMessages)
            {
                //Get the restricted prod from regular or shared km
                List<string> prodNames = km.GetProductNames();
                if (prodNames.Count > 0)
                {
                    presRestProds.UnionWith(prodNames);
                }

                // Shared ids are gathered first and fetched together in one call below.
                if (km.SharedResource.IsSomething())
                {
                    sharedResourceIds.Add(km.SharedResource);
                }
            }

            if (sharedResourceIds.Count > 0)
            {
                // The service matches the presentation's kind: legacy presentations use
                // CustomPresentationService, all others the document service.
                ICustomPresentationServiceInner customPresentationService = null;
                if (pres.IsLegacyPresentation)
                {
                    customPresentationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomPresentationService>();
                }
                else
                {
                    customPresentationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomDocumentPresentationService>();
                }

                if (customPresentationService != null)
                {
                    //Get the product names from shared keymessages
                    var sharedKeyMessages = customPresentationService.GetKeyMessages(sharedResourceIds);
                    foreach (var skm in sharedKeyMessages)
                    {
                        List<string> prodNames = skm.GetProductNames();
                        if (prodNames.Count > 0)
                        {
                            presRestProds.UnionWith(prodNames);
                        }
                    }
                }
            }

            //Get the restricted prods from subpresentation if prsentation has any subpresentations
            if (checkSubPres)
            {
                ICustomPresentationServiceInner customPresentationService = null;
                if (pres.IsLegacyPresentation)
                {
                    customPresentationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomPresentationService>();
                }
                else
                {
                    customPresentationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomDocumentPresentationService>();
                }

                if (customPresentationService != null)
                {
                    foreach (var subPresId in pres.PresentationSlides.Where(x => x.SubPresentationId.IsSomething()).Select(x => x.SubPresentationId))
                    {
                        // Each sub-presentation is loaded through the same kind of service as its
                        // parent.
                        var subPres = customPresentationService.GetPresentation(subPresId);
                        presRestProds.UnionWith(GetPresProdNames(subPres, checkSubPres: false));
                    }
                }
            }

            return presRestProds;
        }

        /// <summary>
        /// This validation applies to DETAIL A FEW PRODUCTS feature
        /// </summary>
        /// <param name="pres"></param>
        /// <returns></returns>
        public bool isPresentationProductRestricted(LogicalPresentation pres)
        {
            // Checks against CallReport and discards the restricted names.
            return isPresentationProductRestricted(pres, null, out List<string> restrictedProds);
        }

        /// <summary>
        /// Collects every product name of the presentation, including sub-presentations, that the
        /// call report restricts. A null callReport falls back to CallReport; with neither, nothing
        /// is restricted. Attendee restrictions count when the call is not group unique. When the
        /// parent view model is group unique, its own restrictions, without attendees, count as
        /// well.
        /// </summary>
        public bool isPresentationProductRestricted(LogicalPresentation pres, VMCallReport callReport, out List<string> restrictedProdNames)
        {
            // Assigned first, so the out list is empty, not null, on the early return.
            restrictedProdNames = new List<string>();

            if (callReport == null)
            {
                callReport = CallReport;
            }
            if (callReport == null)
            {
                return false;
            }

            foreach (var prodName in GetPresProdNames(pres, checkSubPres: true))
            {
                if (callReport.IsProductRestricted(prodName, checkAttendees: !callReport.IsGroupUnique) ||
                    (callReport.ParentVM != null && callReport.ParentVM.IsGroupUnique && callReport.ParentVM.IsProductRestricted(prodName, checkAttendees: false)))
                {
                    restrictedProdNames.Add(prodName);
                }
            }

            return restrictedProdNames.Count > 0;
        }

        /// <summary>
        /// Same collection for a call entity, using the entity's own restriction check. A null
        /// entity or presentation returns false with an empty list.
        /// </summary>
        public static bool IsPresentationProductRestrictedForCallEntity(LogicalPresentation pres, Call.VMCallEntity callEntity, out List<string> restrictedProdNames)
        {
            restrictedProdNames = new List<string>();
            if (callEntity == null || pres == null)
            {
                return false;
            }
            var prodNames = GetPresProdNames(pres, checkSubPres: true);
            foreach (string prodName in prodNames)
            {
                if (callEntity.IsProductRestricted(prodName))
                {
                    restrictedProdNames.Add(prodName);
                }
            }

            return restrictedProdNames.Count > 0;
        }

        public static VMCallReport CreateCallReport(string recordTypeId, Dictionary<string, object> param, SeltaVo.Metadata.eObjectState CallReportState = SeltaVo.Metadata.eObjectState.Add)
        {
            // No object id is passed, so the builder gets only the record type, the state and the
            // parameters. The state is Add unless the caller says otherwise.
            var callreport = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", recordTypeId, CallReportState, param) as VMCallReport;
            // Set before PostInitInstance, so the flag is already true when initialization runs.
            callreport.IsCallCreatedFromCLM = true;
            callreport.PostInitInstance();
            return callreport;
        }

        /// <summary>
        /// Builds the builder parameters for a CLM call on an account and creates the call report.
        /// An existing report that is not in Add state is reopened by its id in Edit state;
        /// otherwise a new call is added. The record type defaults to the default call record type
        /// for the account's type.
        /// </summary>
        public static VMCallReport CreateCallReport(MAccount acct, string recordTypeId = null, VMCallReport existingCallReport = null, MAccount callLocation = null)
        {
            var param = new Dictionary<string, object>();
            // acct must not be null, because its id is read straight away.
            param.Add("account__v", acct.id);
            if (existingCallReport != null && existingCallReport.Call != null && existingCallReport.VMState != SeltaVo.Metadata.eObjectState.Add)
            {
                param.Add("ObjectId", existingCallReport.Call.id);
            }

            if (string.IsNullOrEmpty(recordTypeId))
            {
                recordTypeId = GetMetadataProvider().GetDefaultCallObjectTypeId(acct.object_type__v);
            }

            if (callLocation != null)
            {
                param.Add("Call_Location_Selected", callLocation);
            }
            else
            {
                // Without an explicit location, one is preset only when child accounts are enabled
                // and the account has exactly one call location. With zero or several, none is
                // set.
                if (TortenexSettings.GetBooleanWithDefault("enable_child_account__v", false, "tortenex_settings__v"))
                {
                    IList<MAccount> callLocations = CallLocationUtil.GetCallLocationsForAccount(acct);
                    if (callLocations != null && callLocations.Count == 1)
                    {
                        //Default the first Account to be the callLocation if there is only 1 result
                        param.Add("Call_Location_Selected", callLocations[0]);
                    }
                }
            }

            // The existing report's return state is passed on as NavigationState.
            if ((existingCallReport != null) && (existingCallReport.ReturnState != null))
            {
                param.Add("NavigationState", existingCallReport.ReturnState);
            }
            // object_type__v is set only when a record type is known, either given or defaulted.
            if (!string.IsNullOrEmpty(recordTypeId))
            {
                param["object_type__v"] = recordTypeId;
            }


            return CreateCallReport(recordTypeId, param, existingCallReport != null && existingCallReport.VMState != SeltaVo.Metadata.eObjectState.Add
                ? SeltaVo.Metadata.eObjectState.Edit
                : SeltaVo.Metadata.eObjectState.Add);
        }

        /// <summary>
        /// Decides whether CLM may start for a call report. It returns false for a missing report
        /// or a do-not-call account, and true for a signed call. It returns false with
        /// RestrictedProduct when a call objective's presentation holds products the call rejects.
        /// After that, skipValidation returns true. Otherwise record errors found in
        /// validationErrors are tolerated, while any other record error returns false. Finally it
        /// returns true when Validate passes or signing is not enabled for the call.
        /// </summary>
        public static bool CanLaunchCLM(VMCallReport callReport, bool skipValidation, out ErrorCode error, VMCallObjectiveInCallReport vmco = null)
        {
            // Record errors equal to one of these messages do not block the launch. Location and
            // attendee messages are added to this list further down.
            var validationErrors = new List<string>{
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SIGNATURE_REQUIRED_BRC, MessageCatalogConstants.MSG_CAT_TABLET, "A signature is required to submit a call with a BRC sample."),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGNATURE_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET, "A signature or a sample card number is required to submit a call with a sample"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_REQUIRE_DETAILS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "A detailed product must be selected in order to submit the call.")
            };
            // A call that is not group unique also tolerates the missing-attendee message.
            if (callReport != null && !callReport.IsGroupUnique)
            {
                validationErrors.Add(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_NO_ATTENDEE, MessageCatalogConstants.MSG_CAT_TABLET, "At least one attendee must be selected."));
            }

            // error stays None on every path except the objective product check.
            error = ErrorCode.None;
            if ((callReport == null) || ((callReport.Account != null) && callReport.Account.DoNotCall()))
            {
                return false;
            }
            //In this case the call is already signed so CLM shoudl not navigate incall as we dont need to validate anything.
            if (callReport.Call != null && callReport.Call.IsSigned())
            {
                return true;
            }
            // The objective check runs only when the objective has a presentation and the document
            // model is disabled. It reads the presentation through the legacy presentation service
            // interface.
            if (vmco != null && vmco.Objective.clm_presentation__v.IsSomething())
            {
                if (!CommonServiceLocator.ServiceLocator.Current.GetInstance<Service.IClmConfigService>().IsClmDocumentModelEnabled())
                {
                    var customPresentationService = (ICustomPresentationServiceInner)CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>();
                    var presentation = customPresentationService.GetPresentation(vmco.Objective.clm_presentation__v);
                    var restrictedOrAllowedProdNames = GetPresProdNames(presentation);
                    if (!callReport.ValidateCLMCallObjectiveProducts(restrictedOrAllowedProdNames))
                    {
                        error = ErrorCode.RestrictedProduct;
                        return false;
                    }
                }
            }

            // Skipping validation still leaves the do-not-call, signed-call and objective checks
            // above in force.
            if (skipValidation)
            {
                return true;
            }
            if (!callReport.ValidateCallSignable())
            {
                // if there is only one error, it may be on the attendee Calls
                if (callReport.RecordErrors.Count >= 1)
                {
                    // There is a check to see if MyScheudle Call Location is enabled as it is re-used for edetailing
                    if (callReport.EnableMyScheduleCallLocation && callReport.HasFieldError("business_account__v"))
                    {
                        // Each location field error is tolerated as "Label: message", using the
                        // control label of business_account__v.
                        foreach (var errMsgs in callReport.FieldErrors["business_account__v"])
                        {
                            validationErrors.Add(GetMetadataProvider().GetObjectControlLabel("call2__v", "business_account__v", "Location") + ": " + errMsgs);
                        }
                    }

                    if (callReport.IsGroupUnique)
                    {
                        // Generic messages are removed from each attendee's error list. An
                        // attendee left with none adds its "There are errors for" message to the
                        // tolerated list.
                        var validationErrorSet = validationErrors.ToHashSet();
                        foreach (var attendee in callReport.Attendees.Where(attendee => attendee.Errors.Any()))
                        {
                            // Remove all generic validation errors
                            attendee.Errors.RemoveMany(validationErrorSet);

                            if (!attendee.Errors.Any())
                            {
                                var errorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CHILD_CALL_ERROR, MessageCatalogConstants.MSG_CAT_CALLREPORT, "There are errors for {0}", attendee.DisplayName);
                                validationErrors.Add(errorMessage);
                            }
                        }
                    }
                    //Check if the validation errors are from the header call , the validate method in vmcall cache and takes off the previus error's
                    foreach (var error2 in callReport.RecordErrors)
                    {
                        // The first record error that is not tolerated ends the check with false.
                        // Before returning, every tolerated message is removed from RecordErrors,
                        // so only the other errors remain there.
                        if (!validationErrors.Contains(error2))
                        {
                            foreach (var error1 in validationErrors)
                            {
                                if (callReport.RecordErrors.Contains(error1))
                                {
                                    callReport.RecordErrors.Remove(error1);
                                }
                            }
                            return false;
                        }
                    }

                }
            }

            // When full validation fails, launching is still allowed if signing is not enabled,
            // that is, unless the call is a sample call with signing enabled.
            if (callReport.Validate(false, true))
            {
                return true;
            }
            else
            {
                if (!IsSignEnabled(callReport))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lighter check: only a missing report or a do-not-call account blocks the launch.
        /// </summary>
        public static bool CanLaunchCLM(VMCallReport callReport)
        {
            if ((callReport == null) || ((callReport.Account != null) && callReport.Account.DoNotCall()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the do-not-call message for the account when one is returned. Nothing happens for
        /// a null account, an empty id or no message.
        /// </summary>
        public static void ShowCannotLaunchMediaError(MAccount account)
        {
            if ((account != null) && !string.IsNullOrEmpty(account.id))
            {
                var dialogz = AccountUtils.CheckAndGetDoNotCallAccountMessage(account.id);
                if (dialogz != null)
                {
                    ShowErrorMessageDialog(dialogz.Content);
                }
            }
        }

        public static bool IsClmEnabled()
        {
            var metadataProvider = GetMetadataProvider();
            // CLM counts as enabled only when both clm_presentation__v and
            // clm_presentation_slide__v return describe results.
            if (metadataProvider.GetDescribeObjectResult("clm_presentation__v", null) == null
                || metadataProvider.GetDescribeObjectResult("clm_presentation_slide__v", null) == null)
            {
                return false;
            }
            return true;
        }
        public LogicalPresentation GetPresentation(MMultiChannelActivityLine mcal)
        {
            LogicalPresentation presentation = null;
            // clm_presentation__v takes precedence and is loaded through the legacy service.
            // presentation_binder__v is used only when that is empty, through the document
            // service. With neither set, the result is null.
            if (mcal.clm_presentation__v.IsSomething())
            {
                presentation = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomPresentationService>().GetPresentation(mcal.clm_presentation__v);
            }
            else if (mcal.presentation_binder__v.IsSomething())
            {
                presentation = CommonServiceLocator.ServiceLocator.Current.GetInstance<CustomDocumentPresentationService>().GetPresentation(mcal.presentation_binder__v);
            }
            return presentation;
        }

        public static bool IsSignEnabled(VMCallReport callReport)
        {
            // True only for a non-null sample call whose view model has signing enabled.
            return callReport != null && callReport.IsSampleCall() && callReport.IsSignEnabled;
        }

        public static bool IsHideClmThumbnailsEnabled()
        {
            // Reads hide_clm_thumbnails_in_all_dir_view__v from multichannel_settings__v, passing
            // false as the default.
            return TortenexSettings.GetBooleanWithDefault("hide_clm_thumbnails_in_all_dir_view__v", false, "multichannel_settings__v");
        }
        #endregion
    }
}
