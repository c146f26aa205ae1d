/*
 * Supplies the default behaviour for manage-sheet rows: record naming, deletion, the create
 * payload, and bulk saving of edited rows. Subclasses override the virtual members to change
 * images, row height, navigation or create data. SaveObjects saves each request on a clone through
 * an edit-mode view model. It validates the clone, saves it, and copies the result back only on
 * success. A layout cache that lasts for one call lets rows with the same object, type and event
 * reuse the first layout resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.EM;

public class EMManageSheetObjectStrategyBase : IEMManageSheetObjectStrategy
{
    /// <summary>
    /// These services are resolved from the service locator when the strategy is constructed, so
    /// one must be registered first.
    /// </summary>
    protected readonly INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
    protected readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    private readonly IViewModelBuilder _viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();

    // Record struct provides structural equality for dictionary lookups.
    private readonly record struct LayoutKey(
        string ObjectName,
        string ObjectTypeId,
        string EventId);

    public Action RecordsChanged { get; set; }
    public virtual bool ShowImages => false;
    public virtual bool UseAvatarStyleImage => true;
    public virtual double RowHeight => 40;

    public virtual void LoadData(VMEMManageSheet.Row[] rows)
    {
    }

    public virtual void ApplyIcons(VMEMManageSheet.Row[] rows)
    {
    }

    /// <summary>
    /// A null or empty display name falls back to the record id.
    /// </summary>
    public string ResolveRecordName(SObject model)
    {
        var displayName = model.DisplayName;
        return string.IsNullOrEmpty(displayName) ? model.id : displayName;
    }

    /// <summary>
    /// Null means no override here; the same convention holds for ResolveRowActions.
    /// </summary>
    public virtual bool? CanCreateOverride()
    {
        return null;
    }

    public virtual (bool IsEditable, bool IsDeleteable)? ResolveRowActions(SObject model)
    {
        return null;
    }

    public virtual bool HandlesOpen(SObject model)
    {
        return false;
    }

    public virtual void DeleteRecord(SObject model)
    {
        // Deletion goes through a view-state view model built for the record, and the view model
        // must be post-initialised before Delete is called.
        var viewModel = _viewModelBuilder.CreateInstance(model.id, model.SObjName, model.object_type__v, eObjectState.View);
        viewModel.PostInitInstance();
        viewModel.Delete(false);
    }

    public IReadOnlyList<EMManageSheetSaveResult> SaveObjects(
        IReadOnlyList<EMManageSheetSaveRequest> requests,
        IReadOnlySet<string> columnFieldNames)
    {
        // This cache is created fresh on every call, so a layout is reused only among requests in
        // the same batch.
        Dictionary<LayoutKey, EMResolvedLayout> resolvedLayouts = new();
        List<EMManageSheetSaveResult> results = new();
        // Each request is saved in order and gives exactly one result, whether or not it failed.
        results.AddRange(requests.Select(request => SaveObject(request, columnFieldNames, resolvedLayouts)));
        return results;
    }

    private EMManageSheetSaveResult SaveObject(
        EMManageSheetSaveRequest request,
        IReadOnlySet<string> columnFieldNames,
        Dictionary<LayoutKey, EMResolvedLayout> resolvedLayouts)
    {
        SObject originalModel = request.Model;
        try
        {
            // A model that is not an MEMObject throws here; the catch below turns that into an
            // error result.
            var original = (MEMObject)originalModel;
            // Edits go to a clone, so a failed validation or save leaves the original model
            // unchanged.
            var clone = original.CloneForBulkSave();
            LayoutKey layoutKey = new(
                clone.SObjName,
                clone.object_type__v,
                EMUtils.GetEmEventId(clone));
            EMResolvedLayout knownLayout = resolvedLayouts.GetValueOrDefault(layoutKey);
            var viewModel = (VMEMObject)_viewModelBuilder.CreateInstanceForBulkSave(
                clone.id,
                clone.SObjName,
                clone.object_type__v,
                eObjectState.Edit,
                new Dictionary<string, object> { ["Model"] = clone },
                viewModel => ApplyKnownLayout((VMEMObject)viewModel, knownLayout));
            viewModel.PostInitInstance();
            // Only the first request for a key resolves a layout; a null layout is not cached, so
            // the next request with that key tries again.
            if (knownLayout == null)
            {
                EMResolvedLayout resolvedLayout = viewModel.GetResolvedLayout();
                if (resolvedLayout != null)
                {
                    resolvedLayouts[layoutKey] = resolvedLayout;
                }
            }

            bool isValid = viewModel.Validate(false, false);
            // Required-column checks are skipped only when the event is locked; a null event or
            // null lock still runs them.
            if (viewModel.Event?.lock__v != true)
            {
                // The &= keeps a failure from Validate even when the column check passes.
                isValid &= ValidateRequiredColumns(viewModel, columnFieldNames, request.ReadOnlyFieldNames);
            }
            if (!isValid)
            {
                return new EMManageSheetSaveResult(
                    originalModel,
                    [.. UnwrapFieldErrors(viewModel)]);
            }

            // A failed save reports one generic message rather than field errors.
            if (!viewModel.DoSave(false))
            {
                return new EMManageSheetSaveResult(originalModel, [TabletMessageManager.ErrorOccurredMessage]);
            }

            // The original takes the saved values only after DoSave succeeds; an empty error list
            // marks success.
            original.ApplySaveFrom(clone);
            return new EMManageSheetSaveResult(originalModel, []);
        }
        catch (Exception ex)
        {
            // Any exception becomes that request's error, so the remaining requests are still
            // processed.
            return new EMManageSheetSaveResult(originalModel, [ex.Message]);
        }
    }

    private bool ValidateRequiredColumns(
        VMEMObject viewModel,
        IReadOnlySet<string> columnFieldNames,
        IReadOnlySet<string> readOnlyFieldNames)
    {
        // Without a page descriptor no column rule can be checked, so the row counts as valid.
        if (viewModel.DescrPageControl == null)
        {
            return true;
        }

        // A field is missing when it is shown as a column, not read-only for this row, required,
        // and has no value. A picklist with no available options is excused because nothing could
        // be picked.
        List<global::Metadata.SeltaVo.Metadata.VaultObject.Field> missingFields = viewModel.DescrPageControl.VSections
            .SelectMany(section => section.PageFields.OfType<DescribeFieldConfig>())
            .Where(fieldDesc => !readOnlyFieldNames.Contains(fieldDesc.DefnField.Name))
            .Where(fieldDesc => columnFieldNames.Contains(fieldDesc.DefnField.Name))
            .Where(fieldDesc => fieldDesc.Required)
            .Select(fieldDesc => fieldDesc.DefnField)
            .Where(field => !viewModel.HasRequiredValue(field.Name))
            .Where(field => !IsPicklistWithNoAvailableValues(viewModel, field.Name))
            .ToList();

        foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in missingFields)
        {
            string error = $"{field.Label}: {MessageManager.ErrFieldRequired}";
            // The error is added only if that exact text is not already present, which avoids
            // duplicate messages.
            if (!viewModel.RecordErrors.Contains(error))
            {
                viewModel.RecordErrors.Add(error);
            }
        }

        return missingFields.Count == 0;
    }

    private static bool IsPicklistWithNoAvailableValues(VMEMObject viewModel, string fieldName)
    {
        // A field absent from the picklist dictionary is not treated as an empty picklist.
        return viewModel.PickListDictionary.TryGetValue(fieldName, out var picklist) && picklist.Count == 0;
    }

    private static void ApplyKnownLayout(VMEMObject viewModel, EMResolvedLayout knownLayout)
    {
        if (knownLayout == null)
        {
            return;
        }

        viewModel.ApplyResolvedLayout(knownLayout);
    }

    /// <summary>
    /// Maps each record error back to the raw field error it was formatted from; record errors with
    /// no matching field error pass through unchanged. If two raw errors format to the same text,
    /// the last one wins.
    /// </summary>
    private static IEnumerable<string> UnwrapFieldErrors(VMBase viewModel)
    {
        Dictionary<string, string> rawByFormatted = new();
        foreach ((string fieldName, var errors) in viewModel.FieldErrors)
        {
            foreach (string rawError in errors)
            {
                string formatted = viewModel.GetRecordErrorFromFieldError(fieldName, rawError);
                rawByFormatted[formatted] = rawError;
            }
        }

        return viewModel.RecordErrors.Select(error => rawByFormatted.GetValueOrDefault(error, error));
    }

    public virtual void CustomizeColumn(VMEMManageSheet.Column column)
    {
    }

    public virtual EMRowFlyoutAction[] GetAdditionalRowActions()
    {
        return [];
    }

     public virtual object PrepareEditContext(SObject model)
     {
         return null;
     }

     public virtual (Type TargetType, object Parameter)? ResolveCreateNavigation(MEMEvent emEvent)
     {
         return null;
     }

     public virtual object PrepareCreate(MEMEvent emEvent, string objectName, string eventFieldName)
     {
         // The payload always carries SObjName and NavigationState; the event link and its
         // reference are added only when the event field definition is found.
         Dictionary<string, object> prepared = new Dictionary<string, object>
         {
             ["SObjName"] = objectName
         };

         global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetFieldDefn(objectName, eventFieldName, true);
         if (field != null)
         {
             prepared[field.Name] = emEvent.id;
             // The reference is keyed by the field's relationship name and holds the event object
             // looked up by its id.
             prepared["References"] = new Dictionary<string, SObject> { [field.RelationshipOutboundName] = DataServiceUtils.GetObjectFromId("em_event__v", emEvent.id, null) };
         }

         // Peek records the current navigation state into the payload.
         prepared["NavigationState"] = _navigationService.Peek();
         return prepared;
     }
}
