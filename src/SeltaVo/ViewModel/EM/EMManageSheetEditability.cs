/*
 * Decides which rows and fields of one object a grid may let the user edit, across a set of that
 * object's types. The constructor gathers data for each object type once: the layout's fields
 * without duplicates, the fields that metadata enables, whether the Edit button is visible, and
 * the active layout rules, which are compiled. IsRowEditable and IsEditable answer from that
 * cached data. DetermineReadOnlyFieldsByRule evaluates the compiled rules against one record to
 * find the fields that are hidden or read-only for that record. Each distinct evaluation error
 * message is logged once for the lifetime of an instance.
 */
using System;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Service;
using SeltaVo.ViewModel.EM.PLE;
using SeltaVo.Validation;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.ViewModel.EM;

public sealed class EMManageSheetEditability
{
    // Line Item object types e.g. em_event_speaker__v have required fields we don't want to encourage a user to edit like the event speaker on an event speaker line item.
    private static readonly Dictionary<string, HashSet<string>> ExcludedFieldsByObject = new()
    {
        ["em_attendee__v"] = ["account__v", "attendee_name__v", "child_account__v", "event__v", "person__v", "object_type__v", "signature__v", "signature_datetime__v", "signee__v",
            "user__v"],
        ["em_event__v"] = ["start_time__v", "end_time__v", "em_event_status__v"],
        ["em_event_budget__v"] = ["budget__v", "event__v", "object_type__v"],
        ["em_event_material__v"] = ["clm_presentation__v", "email_template__v", "event__v", "material__v", "object_type__v"],
        ["em_event_session__v"] = ["event__v", "object_type__v"],
        ["em_event_speaker__v"] = ["distance_unit_type__v", "event__v", "object_type__v", "signature__v", "signature_datetime__v", "speaker__v", "speaker_lodging_nights__v", "speaker_lodging_type__v", "speaker_transportation_method__v",
            "speaker_travel_distance__v"],
        ["em_event_team_member__v"] = ["event__v", "first_name__v", "group_name__v", "last_name__v", "object_type__v", "signature__v", "signature_datetime__v", "team_member__v", "team_member_type__v", "virtual_role__v"],
        ["em_expense_estimate__v"] = ["event__v", "event_budget__v", "event_speaker__v", "expense_type__v", "object_type__v"],
    };

    /// <summary>
    /// Keyed by object type id, then by field name. Object types the layout engine does not return
    /// have no entry, so none of their fields are editable.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, PageLayoutFieldData>> _layoutFieldDataByObjectType;
    /// <summary>
    /// Field names that metadata lists for each requested object type. A field missing from its
    /// type's set is not editable.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _enabledFieldsByObjectType;
    /// <summary>
    /// Filled only when the object name maps to an owner type and the layout engine returns a
    /// layout for that object type.
    /// </summary>
    private readonly Dictionary<string, List<CompiledRule>> _layoutRulesByObjectType;
    private readonly HashSet<string> _editableObjectTypeIds;
    private readonly HashSet<string> _excludedFieldNames;
    /// <summary>
    /// Messages already written to the activity log, so a rule that keeps failing on later records
    /// is logged only once.
    /// </summary>
    private readonly HashSet<string> _loggedEvaluationErrors = [];
    private readonly IActivityLogWrapper _activityLog = ServiceLocator.Current.GetInstance<IActivityLogWrapper>();

    // Calculate which rows and fields are editable from Page Layouts and Object Type restrictions.
    public EMManageSheetEditability(
        IPageLayoutEngine pageLayoutEngine,
        IMetadataProvider metadata,
        MEMEvent emEvent,
        string objectName,
        HashSet<string> objectTypeIds)
    {
        // Objects not listed in ExcludedFieldsByObject get an empty set, so none of their fields
        // are excluded by name.
        _excludedFieldNames = ExcludedFieldsByObject.GetValueOrDefault(objectName, []);
        _layoutFieldDataByObjectType = [];
        foreach ((string objectTypeId, List<PageLayoutFieldData> layoutFieldData) in pageLayoutEngine.GetLayoutFieldDataByObjectTypeId(emEvent, objectName, objectTypeIds))
        {
            // DistinctBy keeps the first entry for each field name, so ToDictionary cannot throw
            // when the layout repeats a field.
            var distinctLayoutFieldData = layoutFieldData.DistinctBy(field => field.FieldName);
            _layoutFieldDataByObjectType[objectTypeId] = distinctLayoutFieldData.ToDictionary(field => field.FieldName, field => field);
        }
        _layoutRulesByObjectType = [];
        _editableObjectTypeIds = [];
        _enabledFieldsByObjectType = objectTypeIds.ToDictionary(objectTypeId => objectTypeId, objectTypeId => metadata.GetObjectTypeFields(objectName, objectTypeId).Select(field => field.Name).ToHashSet());
        // With no owner type, no row is editable and no rules apply, but the layout and metadata
        // field data above are still filled.
        if (PLEObjectTypeExtensions.FromObjectName(objectName) is not { } ownerType)
            return;
        foreach (string objectTypeId in objectTypeIds)
        {
            PLECriteria criteria = pageLayoutEngine.CreatePLECriteria(emEvent, ownerType, objectTypeId, null);
            if (pageLayoutEngine.IsButtonVisible(PLEButton.Edit, criteria))
                _editableObjectTypeIds.Add(objectTypeId);
            if (pageLayoutEngine.GetVLayout(criteria) is { } layout)
                _layoutRulesByObjectType[objectTypeId] = CompileRules(layout);
        }
    }

    /// <summary>
    /// Depends only on whether the Edit button was visible for this object type when the
    /// constructor ran.
    /// </summary>
    public bool IsRowEditable(string objectTypeId) => _editableObjectTypeIds.Contains(objectTypeId);

    public bool IsEditable(Field field, string objectTypeId)
    {
        // Checks on the field's own properties run first, then the field must be enabled for this
        // object type in metadata.
        if (!field.Editable || field.AutoNumber || field.FormulaField || !IsAllowedType(field) || _excludedFieldNames.Contains(field.Name) ||
            !_enabledFieldsByObjectType.TryGetValue(objectTypeId, out HashSet<string>? enabledFieldNames) || !enabledFieldNames.Contains(field.Name))
            return false;
        // A field the layout does not list for this object type, or lists as read-only, is not
        // editable.
        return _layoutFieldDataByObjectType.TryGetValue(objectTypeId, out Dictionary<string, PageLayoutFieldData>? layoutFields) &&
               layoutFields.TryGetValue(field.Name, out PageLayoutFieldData layoutField) && !layoutField.IsReadOnly;
    }

    public HashSet<string> DetermineReadOnlyFieldsByRule(SObject record)
    {
        // An object type with no compiled rules returns an empty set, meaning no rule restricts
        // the record.
        if (!_layoutRulesByObjectType.TryGetValue(record.object_type__v, out List<CompiledRule>? rules))
            return [];

        HashSet<string> hiddenFields = [];
        HashSet<string> hiddenSectionFields = [];
        HashSet<string> readOnlyFields = [];
        Dictionary<string, RuleEvaluation> conditionEvaluationsByExpression = new();
        List<string> evaluationErrors = new();
        foreach (CompiledRule rule in rules)
        {
            // The cache lives for this call only: rules that share an expression are evaluated
            // once per record.
            RuleEvaluation evaluation = conditionEvaluationsByExpression.GetOrAdd(rule.Expression, _ => EvaluateRuleConditionForRecord(rule.Condition, record));
            // A failed evaluation leaves all three sets unchanged for this rule.
            if (evaluation.Errored)
            {
                evaluationErrors.Add(evaluation.Error!);
                continue;
            }

            (HashSet<string> destination, HashSet<string> source)[] fieldSets = [(hiddenFields, rule.HiddenFields), (hiddenSectionFields, rule.HiddenSectionFields), (readOnlyFields, rule.ReadOnlyFields)];
            fieldSets.ForEach(pair =>
            {
                // Rules apply in order: a true condition adds its fields and a false one removes
                // them. For example, if rule A is true and hides {x, y}, and rule B is false and
                // hides {y}, the hidden set ends as {x}.
                if (evaluation.IsValid)
                    pair.destination.UnionWith(pair.source);
                else
                    pair.destination.ExceptWith(pair.source);
            });
        }

        LogEvaluationErrors(evaluationErrors);
        // The three categories are merged, so callers cannot tell hidden fields from read-only
        // ones.
        HashSet<string> affectedFields = [];
        foreach (string field in hiddenFields)
            affectedFields.Add(field);
        foreach (string field in hiddenSectionFields)
            affectedFields.Add(field);
        foreach (string field in readOnlyFields)
            affectedFields.Add(field);
        return affectedFields;
    }

    private void LogEvaluationErrors(List<string> evaluationErrors)
    {
        // Add both filters and records: only messages not yet seen by this instance pass. ToList
        // runs the filter exactly once.
        List<string> loggableEvaluationErrors = evaluationErrors.Where(error => _loggedEvaluationErrors.Add(error)).ToList();
        if (loggableEvaluationErrors.Count == 0)
            return;
        // All new messages go into a single log entry, joined by semicolons.
        _activityLog.WriteToActivityLog("LayoutRule", $"A Layout Rule could not be evaluated because {string.Join("; ", loggableEvaluationErrors)}", string.Empty);
    }

    /// <summary>
    /// A non-null Error marks a failed evaluation, and IsValid is false in every such case.
    /// </summary>
    private readonly record struct RuleEvaluation(bool IsValid, string? Error)
    {
        internal bool Errored => Error is not null;
    }

    private static RuleEvaluation EvaluateRuleConditionForRecord(FunctionBase condition, SObject record)
    {
        try
        {
            // One parsed condition is shared by all records and calls, so error info from the
            // previous evaluation must be cleared first.
            condition.ClearErrorInfo();
            // Any result other than true, including null, counts as false.
            bool isValid = condition.Result(record, false) is true;
            // Missing read access to a field, or a missing related record, turns the evaluation
            // into an error even if the condition returned true.
            if (condition.MissingFLS.Count > 0)
                return new RuleEvaluation(false, $"the user is missing FLS Read to the following field(s): {string.Join(",", condition.MissingFLS)}");
            if (condition.MissingObjects.Count > 0)
                return new RuleEvaluation(false, $"the record referenced by the following relationship(s) was not available: {string.Join(",", condition.MissingObjects)}");
            return new RuleEvaluation(isValid, null);
        }
        catch (Exception exception)
        {
            // Any exception becomes an error carrying its message, so one bad rule does not stop
            // the others.
            return new RuleEvaluation(false, exception.Message);
        }
    }

    private sealed record CompiledRule(string Expression, FunctionBase Condition, HashSet<string> HiddenFields, HashSet<string> HiddenSectionFields, HashSet<string> ReadOnlyFields)
    {
        /// <summary>
        /// Rules that would neither hide nor lock any field are dropped when rules are compiled.
        /// </summary>
        internal bool AffectsAnyField => HiddenFields.Count > 0 || HiddenSectionFields.Count > 0 || ReadOnlyFields.Count > 0;
    }

    private static List<CompiledRule> CompileRules(DescribeLayout layout)
    {
        List<CompiledRule> rules = [];
        Dictionary<string, FunctionBase?> conditionsByExpression = new();
        // Only active rules are considered. Rules with an empty expression are skipped next.
        foreach (DescribeLayoutRule rule in layout.Rules.Where(rule => rule.Status == "active__v"))
        {
            if (string.IsNullOrEmpty(rule.Expression))
                continue;
            // The parse result, including null on failure, is cached per expression, so each
            // expression is parsed only once per layout.
            FunctionBase? condition = conditionsByExpression.GetOrAdd(rule.Expression, _ => ParseCondition(rule));
            if (condition is null)
                continue;
            // Hidden sections become the field names of their items. Items without a field are
            // skipped.
            IEnumerable<string> sectionFields = layout.DetailSections.Where(section => rule.SectionsToHide.Contains(section.Name))
                .SelectMany(section => section.Items).Select(item => item.Field).Where(field => !string.IsNullOrEmpty(field))!;
            CompiledRule compiledRule = new(rule.Expression, condition, [.. rule.FieldsToHide], [.. sectionFields], [.. rule.DisplayedAsReadOnlyFields]);
            if (compiledRule.AffectsAnyField)
                rules.Add(compiledRule);
        }
        return rules;
    }

    private static FunctionBase? ParseCondition(DescribeLayoutRule rule)
    {
        try
        {
            return ParsingEngine.ParseValidationString(rule.Expression!);
        }
        catch (ParsingExecption)
        {
            // Only ParsingExecption is caught; returning null makes CompileRules skip this rule.
            // Other exceptions propagate.
            return null;
        }
    }

    // Complicated Field Types or types that don't make sense in the SLE grid. Note Metadata might return fields we're filtering out, so we have this filter.
    private static bool IsAllowedType(Field field)
    {
        // A string field is allowed when it is time-only or is not a URL. Number, currency,
        // picklist and boolean fields are allowed. All other types are rejected.
        return field.Type switch
        {
            FieldType.String => field.IsTimeOnly || !field.IsUrl,
            FieldType.Number or FieldType.Currency or FieldType.Picklist or FieldType.Boolean => true,
            _ => false
        };
    }
}
