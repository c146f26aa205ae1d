/*
 * Maps object names to view-model types and builds initialized view models for them. The
 * constructor fills a name-to-type table and a reverse type-to-name table. The CreateInstance
 * overloads resolve the type from either side, create it through its parameterless constructor,
 * and pass it to InitializeViewModel. That method sets identity and state, resolves the object
 * type id, then supplies Model from initParams, a new instance, or a data query. Names with no
 * entry fall back to VMEMObject or VMBase.
 */
namespace SeltaVo.ViewModel;

using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.ViewModel.AccountPlan;
using SeltaVo.ViewModel.AccountProfiling;
using SeltaVo.ViewModel.AOC;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Call.CallFollowup;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.ViewModel.DocumentedInterest;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.EM;
using SeltaVo.ViewModel.EM.Materials;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.InventoryMonitor;
using SeltaVo.ViewModel.MCCP;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.ViewModel.MedicalInqFF;
using SeltaVo.ViewModel.MedicalInsights;
using SeltaVo.ViewModel.MySample;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.ViewModel.Suggestions;
using SeltaVo.ViewModel.Survey;
using SeltaVo.ViewModel.UserDetail;
using SeltaVo.View.MedicalInquiry;

public class ViewModelBuilder : IViewModelBuilder
{
    /// <summary>
    /// Each object name must appear once, because Add throws on a duplicate key.
    /// </summary>
    private readonly Dictionary<string, Type> _vmTypes = new();
    /// <summary>
    /// A snapshot of _vmTypes, so only registered types map back to a name. The fallback types
    /// VMBase and VMEMObject have no entry.
    /// </summary>
    private readonly Dictionary<Type, string> _vmTypesReverseDictionary;

    public ViewModelBuilder()
    {
        _vmTypes.Add("account__v", typeof(VMAccountDetail));
        _vmTypes.Add("call2__v", typeof(VMCallReport));
        _vmTypes.Add("address__v", typeof(VMAddress));
        _vmTypes.Add("call2_discussion__v", typeof(VMCallDiscussion));

        _vmTypes.Add("medical_inquiry__v", typeof(VMMedicalInquiry));
        _vmTypes.Add("tsf__v", typeof(VMTSF));
        _vmTypes.Add("affiliation__v", typeof(VMAffiliation));
        _vmTypes.Add("order__v", typeof(VMOrder));
        _vmTypes.Add("order_line__v", typeof(VMOrderLine));
        _vmTypes.Add("medical_event__v", typeof(VMMedicalEvent));
        _vmTypes.Add("event_attendee__v", typeof(VMEventAttendee));
        _vmTypes.Add("coaching_report__v", typeof(VMCoachReport));
        _vmTypes.Add("child_account__v", typeof(VMChildAccount));
        _vmTypes.Add("call_objective__v", typeof(VMCallObjectiveInCallReport));
        _vmTypes.Add("contract__v", typeof(VMContract));
        _vmTypes.Add("contract_partner__v", typeof(VMContractPartner));
        _vmTypes.Add("contract_line__v", typeof(VMContractLine));
        _vmTypes.Add("inventory_monitoring__v", typeof(VMInvMon));
        _vmTypes.Add("inventory_monitoring_line__v", typeof(VMInvMonLine));
        _vmTypes.Add("call2_expense__v", typeof(VMCallExpense));
        _vmTypes.Add("sent_email__v", typeof(VMApprovedEmail));
        _vmTypes.Add("survey_target__v", typeof(VMSurveyTarget));
        _vmTypes.Add("suggestion__v", typeof(VMSuggestionsDetail));
        _vmTypes.Add("mc_cycle_plan__v", typeof(VMMCCyclePlan));
        _vmTypes.Add("multichannel_activity__v", typeof(VMMultichannelActivity));
        _vmTypes.Add("multichannel_activity_line__v", typeof(VMMultichannelActivityLine));
        _vmTypes.Add("content_acknowledgement__v", typeof(VMAOC));
        _vmTypes.Add("content_acknowledgement_item__v", typeof(VMAOCItem));
        _vmTypes.Add("user_detail__v", typeof(VMUserDetail));
        _vmTypes.Add("user__sys", typeof(VMUserMetrics));
        _vmTypes.Add("medical_discussion__v", typeof(VMMedicalDiscussion));
        _vmTypes.Add("medical_inquiry_fulfillment__v", typeof(VMMedicalInqFF));
        _vmTypes.Add("medical_inquiry_fulfillment_response__v", typeof(VMMedicalInqFFResponse));
        _vmTypes.Add("account_plan__v", typeof(VMAccountPlan));
        _vmTypes.Add("sample_inventory__v", typeof(VMSampleInventory));
        _vmTypes.Add("medical_insight__v", typeof(VMMedicalInsight));
        _vmTypes.Add("Task", typeof(VMTask));
        _vmTypes.Add("action_item__v", typeof(VMActionItem));
        _vmTypes.Add("call_followup_template__v", typeof(VMCallFollowup));
        _vmTypes.Add("documented_interest__v", typeof(VMDocumentedInterest));
        _vmTypes.Add("em_attendee__v", typeof(VMEMAttendee));
        _vmTypes.Add("em_event__v", typeof(VMEMEventDetail));
        _vmTypes.Add("em_event_speaker__v", typeof(VMEMEventSpeaker));
        _vmTypes.Add("em_event_team_member__v", typeof(VMEMEventTeamMember));
        _vmTypes.Add("em_event_session__v", typeof(VMEMEventSession));
        _vmTypes.Add("em_event_session_attendee__v", typeof(VMEMEventSessionAttendee));
        _vmTypes.Add("em_event_material__v", typeof(VMEMEventMaterial));
        _vmTypes.Add("commercial_insight__v", typeof(VMCommercialInsight));
        _vmTypes.Add("profiling_sheet__v", typeof(VMProfilingSheet));
        _vmTypes.Add("key_stakeholder__v", typeof(VMKeyStakeholder));
        // Must run after every Add above. ToDictionary throws if two names share one view-model
        // type, so each type may be registered only once.
        _vmTypesReverseDictionary = _vmTypes.ToDictionary(x => x.Value, x => x.Key);
    }

    /// <summary>
    /// Untyped entry point that forwards to the name-based overload. Note the argument order: id,
    /// object name, type id, state.
    /// </summary>
    public object CreateInstanceObject(string id, string sobject, string recordTypeId, eObjectState state, Dictionary<string, object>? initParams = null)
    {
        return CreateInstance(id, sobject, recordTypeId, state, initParams);
    }

    public T? CreateInstance<T>(eObjectState state, string? id = null, string? objectTypeId = null,
        Dictionary<string, object>? initParams = null) where T : VMBase
    {
        // Works only for types registered in the constructor. A fallback type such as VMBase has
        // no reverse entry, so the method returns null.
        var objectName = GetObjectNameFromViewModelType(typeof(T));
        if (objectName.IsNothing())
            return null; // development error

        // T needs a public parameterless constructor. The generic constraint does not require one,
        // so a missing constructor fails at run time.
        var viewModel = Activator.CreateInstance<T>();

        InitializeViewModel(viewModel, id, objectName, objectTypeId, state, initParams);

        return viewModel;
    }

    public VMBase? CreateInstance(string? id, string objectName, string? objectTypeId = null, eObjectState state = eObjectState.View,
        Dictionary<string, object>? initParams = null)
    {
        // Null comes back only for a null or empty name, since other unknown names resolve to a
        // fallback type.
        var type = GetViewModelType(objectName);
        if (type == null)
            return null; // development error
        var viewModel = Activator.CreateInstance(type) as VMBase;

        InitializeViewModel(viewModel, id, objectName, objectTypeId, state, initParams);

        return viewModel;
    }

    /// <summary>
    /// Same flow as CreateInstance, plus populateViewModel. That callback runs after identity,
    /// state, ReturnState and CountryCode are set, but before GetDataService and model loading.
    /// </summary>
    public VMBase? CreateInstanceForBulkSave(string? id, string objectName, string? objectTypeId, eObjectState state,
        Dictionary<string, object>? initParams, Action<VMBase>? populateViewModel)
    {
        var type = GetViewModelType(objectName);
        if (type == null)
            return null; // development error
        var viewModel = Activator.CreateInstance(type) as VMBase;

        InitializeViewModel(viewModel!, id, objectName, objectTypeId, state, initParams, populateViewModel);

        return viewModel;
    }

    private void InitializeViewModel(VMBase viewModel, string? id, string objectName, string? objectTypeId,
        eObjectState state,
        Dictionary<string, object>? initParams, Action<VMBase>? populateViewModel = null)
    {
        var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        // With no type id: a new record (no id) gets the object's default, and an existing record
        // has object_type__v read from storage, but only if the object defines that field.
        // Otherwise the id becomes empty. If the lookup finds no record, objectTypeId keeps its
        // passed value.
        if (string.IsNullOrEmpty(objectTypeId))
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                objectTypeId = metadataProvider.GetDefaultObjectTypeId(objectName);
            }
            else if (metadataProvider.GetObjectField("object_type__v", objectName) != null)
            {
                var obj = DataServiceUtils.GetObjectFromId(objectName, id, new[] { "object_type__v" });
                if (obj != null)
                    objectTypeId = obj.object_type__v;
            }
            else
                objectTypeId = string.Empty;
        }

        viewModel.SObjectName = objectName;
        viewModel.SObjectId = id;
        viewModel.RecordTypeId = objectTypeId;
        viewModel.VMState = state;
        object? navigationState = null, modelObject = null;
        // An entry that isn't a TortenexNavigationState leaves ReturnState null because of the as
        // cast.
        if (initParams != null && initParams.TryGetValue("NavigationState", out navigationState))
            viewModel.ReturnState = navigationState as TortenexNavigationState;
        object? dcrCountryCode = null;
        if (initParams != null && initParams.TryGetValue("DCRCountryCode", out dcrCountryCode))
            viewModel.CountryCode = dcrCountryCode?.ToString();
        // At this point identity fields are set but Model is not yet assigned.
        populateViewModel?.Invoke(viewModel);
        viewModel.GetDataService();
        // A caller-supplied Model skips both creation and loading. A value that isn't an SObject
        // leaves Model null.
        if (initParams != null && initParams.TryGetValue("Model", out modelObject))
            viewModel.Model = modelObject as SObject;
        else
        {
            if (state == eObjectState.New)
            {
                viewModel.Model = SObjectBuilder.CreateNewInstance(objectName, objectTypeId);
            }
            else
            {
                object? objectId = null;

                // An ObjectId entry in initParams overrides the id argument. Otherwise the id
                // passes through the view model's GetObjectId.
                if (initParams != null && initParams.TryGetValue("ObjectId", out objectId))
                    id = objectId as string;
                else
                    id = viewModel.GetObjectId(id);

                // Ids longer than 20 characters are first resolved to the stored record's id. If
                // no record matches, the long id is used as it is.
                if (!string.IsNullOrEmpty(id) && id.Length > 20)
                {
                    var sObject = DataServiceUtils.GetObjectFromId(objectName, id, new HashSet<string> { "id" });
                    if (sObject != null) id = sObject.id;
                }

                // DataSvc comes from GetDataService above, and the id is its only bind variable.
                // The first returned record becomes Model; with no rows, Model stays null.
                viewModel.DataSvc.SetBindVariables(new List<object> { id! });

                viewModel.DataSvc.Execute(true);
                var sobjects = viewModel.DataSvc.GetSObjects();
                if (sobjects.Count > 0)
                    viewModel.Model = sobjects[0];
            }
        }

        if (viewModel.Model != null)
            SObjectBuilder.SetLocalCurrency(viewModel.Model);

        // Call reports get an extra mode adjustment after Model is in place.
        if (objectName == "call2__v")
            VMCallReport.ChangeViewModeToEditForCall(viewModel);

        // Runs after Model is set, so it can rely on the loaded or created record. It receives the
        // same initParams.
        viewModel.InitInstance(initParams);

        // Query results are cleared only at the end, so they stay available while InitInstance
        // runs.
        viewModel.DataSvc.CleanupResult();
    }

    public Type? GetViewModelType(string sobj)
    {
        if (string.IsNullOrEmpty(sobj))
            return null;

        if (!_vmTypes.TryGetValue(sobj, out var vmType))
        {
            // For example, a name missing from the table whose model type derives from MEMObject
            // gets VMEMObject, and any other name gets VMBase.
            var objType = SObjectBuilder.GetModelType(sobj);

            vmType = objType.IsAssignableTo(typeof(MEMObject))
                ? typeof(VMEMObject)
                : typeof(VMBase);
        }

        return vmType;
    }

    public string? GetObjectNameFromViewModelType(Type? objectType)
    {
        // Returns null for any type not registered in the constructor.
        _vmTypesReverseDictionary.TryGetValue(objectType, out var objectName);
        return objectName;
    }
}
