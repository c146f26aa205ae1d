/*
 * Builds the event material records an event should have, from its event rules and its topic and
 * product materials, and brings the stored records in line with them. GenerateEventMaterials
 * collects the expected catalog items and approved documents through GetExpectedReferences,
 * compares them by ReferenceId with the records already linked to the event, and returns what to
 * create and what to remove. GenerateAndSaveEventMaterials runs the validation rules on the new
 * records, then deletes and saves. The default-value helpers fill each new record from mapped
 * fields, same-named custom fields and the event, keeping only fields the user may edit.
 * GetDependentEventMaterialFieldNames and UpdateHasAttachment support later updates of these
 * records.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.Repository.EM;
using SeltaVo.Validation;

namespace SeltaVo.ViewModel.EM.Materials;

public class EMEventMaterialService : IEMEventMaterialService
{
    private readonly IEMDatabaseServiceProviding _database;
    private readonly IMetadataProvider _metadata;

    // cached static values
    private readonly string _requiredAttachmentObjTypeId;

    public EMEventMaterialService(IEMDatabaseServiceProviding database, IMetadataProvider metadata)
    {
        _database = database;
        _metadata = metadata;

        // The object type id for required attachments is looked up once here and reused by
        // UpdateHasAttachment, which only updates records of this type.
        _requiredAttachmentObjTypeId = _metadata.GetObjectTypeIdByApi("required_attachment__v", "em_event_material__v");
    }

    public bool GenerateAndSaveEventMaterials(MEMEvent emEvent, bool shouldDeleteOutdatedRecords,
        HashSet<string>? objectTypes = null)
    {
        // The data service is configured for event materials and gets every field the metadata
        // describes as its select list before it deletes or saves.
        var dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = RepositoryConstant.eventMaterialObject;

        // Fetch valid field names
        var describeResult = _metadata.GetDescribeObjectResult(RepositoryConstant.eventMaterialObject, null);
        dataService.SelectFields =
            describeResult?.Fields.Select(x => x.Name).ToHashSet() ??
            new HashSet<string>(); // Empty hashset should not happen, but just to satisfy compiler as describeResult is nullable

        // Generation only builds records in memory; nothing is written until all of them pass
        // validation below.
        var (eventMaterialsToCreate, eventMaterialsToDelete) =
            GenerateEventMaterials(emEvent, shouldDeleteOutdatedRecords, objectTypes);
        var validationRules =
            RepoValidationRules.GetValidationRules(RepositoryConstant.eventMaterialObject, RepositoryConstant.EM);

        foreach (var eventMaterial in eventMaterialsToCreate)
        {
            // The event reference and the formula fields are set before validation so rules that
            // read them see the final values.
            eventMaterial.References["event__vr"] = emEvent;
            eventMaterial.CalculateFormulaFields();
            foreach (var validationRule in validationRules)
            {
                // Returning here comes before any delete or save, so one failing record leaves all
                // existing records untouched and creates none.
                if (ValidationHelpers.RunValidationRule(validationRule, eventMaterial).IsSomething())
                {
                    // Don't create event materials if validation fails for just a single event material
                    return false;
                }
            }
        }

        // Outdated records are deleted first, and the new records are saved in one call
        // afterwards.
        foreach (var eventMaterial in eventMaterialsToDelete)
        {
            dataService.Delete(eventMaterial);
        }

        dataService.Save(eventMaterialsToCreate.Cast<SObject>().ToList(), new HashSet<string>());
        return true;
    }

    public (List<MEMEventMaterial> eventMaterialsToCreate, List<MEMEventMaterial> eventMaterialsToDelete)
        GenerateEventMaterials(MEMEvent emEvent, bool shouldDeleteOutdatedRecords,
            HashSet<string>? objectTypes = null)
    {
        // With the event field hidden or the event locked, both lists come back empty, so callers
        // create and delete nothing.
        if (!_metadata.Verify(FieldPermission.isVisible, new[] { "event__v" }, "em_event_material__v")
            || emEvent.lock__v)
        {
            return (new List<MEMEventMaterial>(), new List<MEMEventMaterial>());
        }

        var (possibleEventMaterialCatalogItems, approvedDocuments, refIdsToRuleName) =
            GetExpectedReferences(emEvent, objectTypes);

        // Catalog items and documents are turned into ReferenceId records, so a catalog id and a
        // document id with the same string stay different set entries, because record equality
        // also compares the record type.
        var expectedReferences = new HashSet<ReferenceId>();
        // Only catalog items and documents that survived the status and object type checks count
        // as expected, so a rule pointing to an unapproved item makes an existing record for it
        // outdated.
        expectedReferences.UnionWith(possibleEventMaterialCatalogItems.Select(x => new ReferenceId.EMCatalog(x.id)));
        expectedReferences.UnionWith(approvedDocuments.Select(x => new ReferenceId.ApprovedDocument(x.id)));
        var existingEventMaterials = GetExistingEventMaterials(emEvent, objectTypes);
        var existingReferences = new HashSet<ReferenceId>();
        existingReferences.UnionWith(existingEventMaterials.Choose(x => x.material__v)
            .Select(x => new ReferenceId.EMCatalog(x))
        );
        existingReferences.UnionWith(existingEventMaterials.Choose(x => x.email_template__v)
            .Select(x => new ReferenceId.ApprovedDocument(x))
        );

        var eventMaterialsToRemove = new List<MEMEventMaterial>();
        // Removal also needs delete permission and a visible rule field, since the rule field is
        // what marks a record as generated.
        if (shouldDeleteOutdatedRecords &&
            _metadata.CanDelete("em_event_material__v") &&
            _metadata.Verify(FieldPermission.isVisible, new[] { "generated_by_em_rule__v" },
                "em_event_material__v"))
        {
            // Example: expected {EMCatalog A, ApprovedDocument B} and existing {EMCatalog A,
            // EMCatalog C} give outdated {EMCatalog C}; only records pointing to C that were never
            // used and carry a rule name are removed.
            var outdatedReferences = existingReferences.Except(expectedReferences)
                .ToHashSet();
            eventMaterialsToRemove = existingEventMaterials
                .Where(m => !m.material_used__v &&
                            !string.IsNullOrEmpty(m.generated_by_em_rule__v) &&
                            outdatedReferences.Overlaps(new ReferenceId[]
                            {
                                new ReferenceId.EMCatalog(m.material__v),
                                new ReferenceId.ApprovedDocument(m.email_template__v)
                            })
                ).ToList();
        }

        var eventMaterialsToCreate = new List<MEMEventMaterial>();
        if (_metadata.CanCreate("em_event_material__v"))
        {
            // With the same example, missing is {ApprovedDocument B}, so one event material is
            // created for document B and none for A.
            var missingReferences = expectedReferences.Except(existingReferences)
                .ToHashSet();

            var missingCatalogItems = possibleEventMaterialCatalogItems
                .Where(c => missingReferences.Contains(new ReferenceId.EMCatalog(c.id))).ToList();
            var missingDocuments = approvedDocuments
                .Where(d => missingReferences.Contains(new ReferenceId.ApprovedDocument(d.id))).ToList();

            eventMaterialsToCreate.AddRange(CreateEventMaterials(missingCatalogItems, emEvent, refIdsToRuleName));
            eventMaterialsToCreate.AddRange(CreateEventMaterials(missingDocuments, emEvent, refIdsToRuleName));
        }

        return (eventMaterialsToCreate, eventMaterialsToRemove);
    }

    private (List<MEMCatalog> catalogItems, List<MApprovedDocument> documents,
        Dictionary<ReferenceId, string> refIdsToRuleName)
        GetExpectedReferences(MEMEvent emEvent, HashSet<string>? objectTypes)
    {
        // Event rule entries go in first and TryAdd never overwrites, so when a rule and a topic
        // material name the same reference, the rule's name is kept.
        var refIdsToRuleName = GetEventRuleReferenceIds(emEvent);
        // refIdsToRuleName has higher precedence
        var topicMaterialIdsToRuleName = GetTopicMaterialReferenceIds(emEvent.topic__v, emEvent.product__v);
        foreach (var (refId, ruleName) in topicMaterialIdsToRuleName)
        {
            refIdsToRuleName.TryAdd(refId, ruleName);
        }

        // The keys are split by kind: catalog ids go to the catalog query and document ids to the
        // approved document query.
        var expectedReferenceIdsList = refIdsToRuleName.Keys.ToList();

        var catalogItems = GetExpectedEMCatalogItems(
            expectedReferenceIdsList.Choose(r => r.EMCatalogItemId).ToArray(),
            objectTypes
        );
        var approvedDocuments = GetExpectedApprovedDocuments(
            expectedReferenceIdsList.Choose(r => r.ApprovedDocumentId).ToArray(),
            objectTypes
        );
        return (
            catalogItems,
            approvedDocuments,
            refIdsToRuleName
        );
    }

    public Dictionary<ReferenceId, string> GetEventRuleReferenceIds(MEMEvent emEvent)
    {
        // Only rules of the material object type are read; each gives at most one reference.
        var eventRules = EMUtils.FetchEventRules(emEvent, MEMEventRule.ObjectType.material__v, _database);
        var refIdsToRuleName = new Dictionary<ReferenceId, string>();
        foreach (var eventRule in eventRules)
        {
            SetReferenceIdAndRuleName(refIdsToRuleName, eventRule.name__v, eventRule.material__v,
                eventRule.email_template__v);
        }

        return refIdsToRuleName;
    }

    public Dictionary<ReferenceId, string> GetTopicMaterialReferenceIds(string? topicId, string? productId)
    {
        // Topic and product materials share one object, told apart by object type, so both type
        // ids are needed before querying.
        var objectTypes = _metadata.GetObjectTypes("em_topic_material__v").ToList();
        if (objectTypes.Count == 0)
        {
            // Should not happen, but just in case counteract metadata failure (returning empty object type list)
            return [];
        }

        var topicObjTypeId = objectTypes.FirstOrDefault(x => x.ApiName == "topic_material__v")?.id;
        var productObjTypeId = objectTypes.FirstOrDefault(x => x.ApiName == "product_material__v")?.id;

        // Only the type ids that were found are used in the query predicate.
        var possibleObjTypeIds = new[] { topicObjTypeId, productObjTypeId }.Choose(id => id).ToArray();
        if (possibleObjTypeIds.Length == 0)
        {
            return []; // Should not happen, after validation that there is at least one object type
        }

        // Fetch topic and product materials
        var objTypePredicate = new EMPredicate("object_type__v", PredComp.In, possibleObjTypeIds);
        // A record counts when it is of the topic type and matches the event's topic, or of the
        // product type and matches its product; a null topic or product id disables that branch.
        var topicMaterials = _database.GetObjects<MEMTopicMaterial>("em_topic_material__v",
                objTypePredicate).Where(topicMaterial =>
                    (topicId != null && topicMaterial.object_type__v == topicObjTypeId &&
                     topicMaterial.topic__v == topicId) ||
                    (productId != null && topicMaterial.object_type__v == productObjTypeId &&
                     topicMaterial.product__v == productId))
            .OrderByDescending(t => t.object_type__v == topicObjTypeId)
            .ToList();

        // Generate dict with reference IDs and rule names
        var refIdToRuleName = new Dictionary<ReferenceId, string>();
        foreach (var topicMaterial in topicMaterials)
        {
            SetReferenceIdAndRuleName(refIdToRuleName, topicMaterial.name__v, topicMaterial.material__v,
                topicMaterial.email_template__v);
        }

        return refIdToRuleName;
    }

    private List<MEMCatalog> GetExpectedEMCatalogItems(string[] catalogItemIds, HashSet<string>? objectTypes)
    {
        // Without a visible status field the approved filter cannot be applied, so no catalog
        // items are expected.
        if (!_metadata.Verify(FieldPermission.isVisible, new[] { "em_catalog_status__v" },
                "em_catalog__v"))
        {
            return new List<MEMCatalog>();
        }

        // Only approved catalog items among the referenced ids are fetched.
        var predicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
            new EMPredicate("id", PredComp.In, catalogItemIds),
            new EMPredicate("em_catalog_status__v", PredComp.Equals, "approved__v"));
        var catalogItems = _database.GetObjects<MEMCatalog>("em_catalog__v", predicate);
        // When object types are given as API names, each is resolved to a catalog object type id
        // and items of other types are dropped; a null set keeps every type.
        if (objectTypes != null)
        {
            var catalogObjTypeIds = objectTypes.Choose(t =>
                _metadata.GetObjectTypeIdByApi(t, "em_catalog__v")
            ).ToHashSet();
            return catalogItems.Where(c => catalogObjTypeIds.Contains(c.object_type__v)).ToList();
        }

        return catalogItems;
    }

    private List<MApprovedDocument> GetExpectedApprovedDocuments(string[] documentIds, HashSet<string>? objectTypes)
    {
        // Documents are skipped when a type filter is given without "email_template__v", or when
        // their status field is hidden.
        if ((objectTypes != null && !objectTypes.Contains("email_template__v")) ||
            !_metadata.Verify(FieldPermission.isVisible, new[] { "approved_document_status__v" },
                "approved_document__v"))
        {
            return new List<MApprovedDocument>();
        }

        // Both approved and staged documents count as expected.
        var expectedStatuses = new[] { "approved__v", "staged__v" };

        var predicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
            new EMPredicate("id", PredComp.In, documentIds),
            new EMPredicate("approved_document_status__v", PredComp.In, expectedStatuses));
        return _database.GetObjects<MApprovedDocument>("approved_document__v",
            predicate);
    }

    /// <summary>
    /// Determines which of either the material or email template reference ID have a non-empty value, and sets the rule name for the reference ID in the given dictionary.<br></br>
    /// The material value is evaluated first and checked for higher priority in case both values are set.
    /// </summary>
    /// <param name="refIdsToRuleName">Dictionary that maps reference IDs to the rule name that specified them</param>
    /// <param name="ruleName">Name of the rule</param>
    /// <param name="materialValue">Value of the material field on the rule item</param>
    /// <param name="emailTemplateValue">Value of the email template field on the rule item</param>
    private void SetReferenceIdAndRuleName(Dictionary<ReferenceId, string> refIdsToRuleName, string ruleName,
        string? materialValue,
        string? emailTemplateValue)
    {
        // Material wins when both values are set, and a reference already in the dictionary keeps
        // its first rule name.
        ReferenceId? referenceId = null;
        if (!string.IsNullOrEmpty(materialValue))
        {
            referenceId = new ReferenceId.EMCatalog(materialValue);
        }
        else if (!string.IsNullOrEmpty(emailTemplateValue))
        {
            referenceId = new ReferenceId.ApprovedDocument(emailTemplateValue);
        }

        if (referenceId != null && !refIdsToRuleName.ContainsKey(referenceId))
        {
            refIdsToRuleName[referenceId] = ruleName;
        }
    }

    public List<MEMEventMaterial> GetExistingEventMaterials(MEMEvent emEvent, HashSet<string>? objectTypes)
    {
        // Records are matched on either the event's id or its mobile id.
        var eventIds = new[] { emEvent.id, emEvent.mobile_id__v };
        var predicate = new EMPredicate("event__v", PredComp.In, eventIds);
        var materials = _database.GetObjects<MEMEventMaterial>("em_event_material__v", predicate);

        // The API names are resolved against the event material object here, unlike the catalog
        // filter, which resolves them against the catalog object.
        if (objectTypes != null)
        {
            var materialObjTypeIds = objectTypes
                .Choose(t => _metadata.GetObjectTypeIdByApi(t, "em_event_material__v"))
                .ToHashSet();
            return materials.Where(m => materialObjTypeIds.Contains(m.object_type__v)).ToList();
        }

        return materials;
    }

    public List<MEMEventMaterial> CreateEventMaterials(List<MEMCatalog> catalogItems, MEMEvent emEvent,
        Dictionary<ReferenceId, string> refIdsToRuleName)
    {
        // A reference with no entry in the dictionary gives a null rule name, so the new record
        // gets no generated_by_em_rule__v value.
        var emEventId = emEvent.id;
        // Choose keeps only the records that CreateObject returned.
        return catalogItems.Choose(catalogItem =>
        {
            var ruleName =
                refIdsToRuleName.GetValueOrDefault(new ReferenceId.EMCatalog(catalogItem.id));
            var defVals = GetEventMaterialDefaultValues(catalogItem, emEventId, ruleName);
            return _database.CreateObject<MEMEventMaterial>("em_event_material__v", defVals);
        }).ToList();
    }

    public List<MEMEventMaterial> CreateEventMaterials(List<MApprovedDocument> documents, MEMEvent emEvent,
        Dictionary<ReferenceId, string> refIdsToRuleName)
    {
        var emEventId = emEvent.id;
        return documents.Choose(document =>
        {
            var ruleName =
                refIdsToRuleName.GetValueOrDefault(new ReferenceId.ApprovedDocument(document.id));
            var defVals = GetEventMaterialDefaultValues(document, emEventId, ruleName);
            return _database.CreateObject<MEMEventMaterial>("em_event_material__v", defVals);
        }).ToList();
    }

    /// <summary>
    /// Maps event material fields to catalog values; a null catalog value leaves the field out
    /// instead of writing null.
    /// </summary>
    private static readonly Dictionary<string, Func<MEMCatalog, string?>> EMCatalogFieldMapping =
        new()
        {
            { "event_material_name__v", c => c.em_catalog_name__v },
            { "material__v", c => c.id },
            { "description__v", c => c.description__v },
            { "base_language_name__v", c => c.base_language_name__v },
        };

    /// <summary>
    /// Per Metadata's recommendation, custom fields are copied over if they represent the same field, indicated by the same name and field type.<br></br> 
    /// </summary>
    /// <param name="catalogItem">Catalog item</param>
    /// <param name="emEventId">ID of the current event</param>
    /// <param name="ruleName">Name of the event rule, if a rule is responsible for this EM catalog item to event material generation</param>
    /// <returns>Valid data fields and their value to set on the event material record</returns>
    public Dictionary<string, object> GetEventMaterialDefaultValues(MEMCatalog catalogItem, string emEventId,
        string? ruleName = null)
    {
        // Without a catalog describe the custom fields cannot be matched, so an empty dictionary
        // is returned.
        var describeResult =
            _metadata.GetDescribeObjectResult("em_catalog__v", null);
        if (describeResult == null)
        {
            return new Dictionary<string, object>();
        }

        var initialVals = new Dictionary<string, object>();
        foreach (var (eventMaterialFieldName, getCatalogValue) in EMCatalogFieldMapping)
        {
            var value = getCatalogValue(catalogItem);
            if (value is not null)
            {
                initialVals[eventMaterialFieldName] = value;
            }
        }

        // The catalog item's object type API name serves both as material type and as the event
        // material object type to look up.
        var typeApiName = _metadata.GetObjectTypeApiNameById(catalogItem.object_type__v,
            "em_catalog__v");
        return GetEventMaterialDefaultValues(catalogItem, initialVals, describeResult, emEventId, ruleName,
            typeApiName,
            typeApiName);
    }

    /// <summary>
    /// Maps event material fields to approved document values in the same way as the catalog
    /// mapping; a null value is skipped.
    /// </summary>
    private static readonly Dictionary<string, Func<MApprovedDocument, string>> ApprovedDocumentFieldMapping =
        new()
        {
            { "event_material_name__v", d => d.Name },
            { "email_template__v", d => d.id },
            { "description__v", d => d.document_description__v },
            { "subtype__v", d => d.events_management_subtype__v },
        };

    /// <summary>
    /// Per Metadata's recommendation, custom fields are copied over if they represent the same field, indicated by the same name and field type.<br></br> 
    /// </summary>
    /// <param name="document">Approved document (e.g. email template)</param>
    /// <param name="emEventId">ID of the current event</param>
    /// <param name="ruleName">Name of the event rule, if a rule is responsible for this approved document to event material generation</param>
    /// <returns>Valid data fields and their value to set on the event material record</returns>
    public Dictionary<string, object> GetEventMaterialDefaultValues(MApprovedDocument document, string emEventId,
        string? ruleName = null)
    {
        var describeResult = _metadata.GetDescribeObjectResult("approved_document__v", null);
        if (describeResult == null)
        {
            return new Dictionary<string, object>();
        }

        var initialVals = new Dictionary<string, object>();
        foreach (var (eventMaterialFieldName, getCatalogValue) in ApprovedDocumentFieldMapping)
        {
            var value = getCatalogValue(document);
            if (value is not null)
            {
                initialVals[eventMaterialFieldName] = value;
            }
        }

        // The document's type name becomes the material type, while the event material object type
        // is always looked for as "email_template__v".
        var typeApiName = _metadata.GetObjectTypeApiNameById(document.object_type__v,
            "approved_document__v");
        return GetEventMaterialDefaultValues(document, initialVals, describeResult, emEventId, ruleName, typeApiName,
            "email_template__v");
    }

    private Dictionary<string, object> GetEventMaterialDefaultValues(SObject relatedObject,
        Dictionary<string, object> initialVals, DescribeObjectResult relatedObjectDescribe, string emEventId,
        string? ruleName, string? materialTypeApiName, string? objectTypeApiName)
    {
        var emMaterialDescribeResult = _metadata.GetDescribeObjectResult("em_event_material__v", null);
        if (emMaterialDescribeResult == null)
        {
            return new Dictionary<string, object>();
        }

        // The mapped values are copied so the caller's dictionary is left as it was.
        var defVals = new Dictionary<string, object>(initialVals);

        defVals["event__v"] = emEventId;
        if (ruleName is not null)
        {
            defVals["generated_by_em_rule__v"] = ruleName;
        }

        if (materialTypeApiName is not null)
        {
            defVals["material_type__v"] = materialTypeApiName;
        }

        // The object type is resolved with the default event material type as fallback; it is also
        // used for the per-type permission check at the end.
        ObjectType? objectType = null;
        if (objectTypeApiName is not null)
        {
            var defaultObjectType = _metadata.GetDefaultObjectType("em_event_material__v", true);
            objectType = _metadata.GetObjectTypeByApiWithFallback(objectTypeApiName, "em_event_material__v",
                ObjectTypeFilter.All, defaultObjectType, false);
            if (objectType != null)
            {
                defVals["object_type__v"] = objectType.id;
            }
        }

        // Both timestamps get the same value, so a new record starts with matching created and
        // modified times.
        var formattedNow =
            LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now);
        defVals["mobile_created_datetime__v"] = formattedNow;
        defVals["mobile_last_modified_datetime__v"] = formattedNow;

        // Custom fields are copied only when the related object has a value; their names end in
        // "__c", so they never overwrite the mapped "__v" fields.
        foreach (var customFieldName in GetMatchingCustomFieldNames(relatedObjectDescribe, true))
        {
            var value = relatedObject.GetValue(customFieldName);
            if (value != null)
            {
                defVals[customFieldName] = value;
            }
        }

        // Filter fields on permissions - it's possible that remapped fields become invalid, e.g. due to permission changes
        return defVals.Where(kvp => kvp.Key == "object_type__v" ||
                (objectType == null
                    ? _metadata.Verify(FieldPermission.isEditable, new[] { kvp.Key },
                        "em_event_material__v")
                    : _metadata.Verify(FieldPermission.isEditable, new[] { kvp.Key },
                        "em_event_material__v", objectType)))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    public List<string> GetMatchingCustomFieldNames(DescribeObjectResult relatedObjectDesc, bool checkFieldTypes)
    {
        // A related field matches when event material has a field of the same name that ends in
        // "__c", is not a formula field and, when checkFieldTypes is true, has the same type.
        return relatedObjectDesc.Fields.Choose(relatedObjectField =>
            {
                var eventMaterialFieldDesc =
                    _metadata.GetFieldDefn("em_event_material__v", relatedObjectField.Name);
                if (eventMaterialFieldDesc != null && eventMaterialFieldDesc.Name.EndsWith("__c")
                                                   && !eventMaterialFieldDesc.FormulaField &&
                                                   (!checkFieldTypes ||
                                                    eventMaterialFieldDesc.Type == relatedObjectField.Type))
                {
                    return eventMaterialFieldDesc.Name;
                }

                return null;
            })
            .ToList();
    }

    /// <summary>
    /// Returns the event material fields whose values come from the given related object, as a
    /// field list for updating existing records; any other object name gives an empty set.
    /// </summary>
    public HashSet<string> GetDependentEventMaterialFieldNames(string relatedObjectName)
    {
        var fields = new HashSet<string>();
        if (relatedObjectName == "em_catalog__v")
        {
            fields.UnionWith(EMCatalogFieldMapping.Keys);
            // The reference field is taken out so an update never repoints a record to another
            // catalog item.
            fields.Remove("material__v"); // Special case when updating, do not update references
        }
        else if (relatedObjectName == "approved_document__v")
        {
            fields.UnionWith(ApprovedDocumentFieldMapping.Keys);
            // The reference field is taken out so an update never repoints a record to another
            // document.
            fields.Remove("email_template__v"); // Special case when updating, do not update references
        }
        else
        {
            return new HashSet<string>();
        }

        // material_type__v is derived from the related object's type and is always included.
        fields.Add("material_type__v");

        var relatedObjectDescribe = _metadata.GetDescribeObjectResult(relatedObjectName, null);
        if (relatedObjectDescribe != null)
        {
            // Custom fields are matched here without the type check, so same-named custom fields
            // count even if their types differ.
            fields.UnionWith(GetMatchingCustomFieldNames(relatedObjectDescribe, false));
        }

        return fields;
    }

    /// <summary>
    /// Closed set of reference kinds; value equality makes two references equal only with the same
    /// kind and the same value.
    /// </summary>
    public abstract record ReferenceId
    {
        public record EMCatalog(string Value) : ReferenceId;

        public record ApprovedDocument(string Value) : ReferenceId;

        /// <summary>
        /// Each accessor is null for the other kind, which lets callers split a mixed list into
        /// catalog ids and document ids.
        /// </summary>
        public string? EMCatalogItemId => (this as EMCatalog)?.Value;
        public string? ApprovedDocumentId => (this as ApprovedDocument)?.Value;
    }

    public void UpdateHasAttachment(MEMEventMaterial eventMaterial, bool hasAttachments,
        EMUpdateMode mode = EMUpdateMode.SaveAndUpload)
    {
        // Only required-attachment records are updated, and only when the stored value differs, so
        // repeated calls with the same flag write nothing.
        var valueToSave = hasAttachments ? "yes__v" : "no__v";
        if (eventMaterial.object_type__v != _requiredAttachmentObjTypeId ||
            eventMaterial.has_attachment__v == valueToSave)
            return;
        _database.UpdateObject(eventMaterial, new Dictionary<string, object>
        {
            ["has_attachment__v"] = valueToSave
        }, mode);
    }
}
