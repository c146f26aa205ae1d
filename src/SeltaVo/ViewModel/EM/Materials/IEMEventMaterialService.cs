using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.Core;
using SeltaVo.Repository.EM;

namespace SeltaVo.ViewModel.EM.Materials;

/// <summary>
/// Reads, generates and saves the materials of an event, and fills in the default values for new
/// materials.
/// </summary>
public interface IEMEventMaterialService
{
    /// <summary>
    /// Fetches already created EM Event Materials that are linked to a specific EM Event
    /// </summary>
    /// <param name="emEvent">EM Event related to the Event Material</param>
    /// <param name="objectTypes">Optional HashSet to specify object types to retrieve</param>
    /// <returns>List of existing EM Event Materials</returns>
    List<MEMEventMaterial> GetExistingEventMaterials(MEMEvent emEvent, HashSet<string> objectTypes);

    /// <summary>
    /// Generates all possible Event Materials for an EM Event.
    /// </summary>
    /// <param name="emEvent">EM Event related to the Event Material</param>
    /// <param name="shouldDeleteOutdatedRecords">Decides if outdated EM Event Materials should be purged</param>
    /// <param name="objectTypes">Optional HashSet to specify object types to retrieve</param>
    /// <returns>Tuple of Lists of two types of Event Materials: Fully Initialized Objects (In case, the 'related object' will be added locally and 'requires section' = TRUE)
    /// as well as Partially Initialized Objects (In case, the final approved doc version will be resolved, the related EM Event Material set to 'PENDING',
    // and Metadata Sync or 'Get related Approved Document' command should be issued from the base page.</returns>
    (List<MEMEventMaterial> eventMaterialsToCreate, List<MEMEventMaterial> eventMaterialsToDelete) GenerateEventMaterials(MEMEvent emEvent, bool shouldDeleteOutdatedRecords,
        HashSet<string> objectTypes = null);

    /// <summary>
    /// Generates and saves all possible Event Materials for an EM Event.
    /// </summary>
    /// <param name="emEvent">EM Event related to the Event Material</param>
    /// <param name="shouldDeleteOutdatedRecords">Decides if outdated EM Event Materials should be purged</param>
    /// <param name="objectTypes">Optional HashSet to specify object types to retrieve</param>
    /// <returns>True if Event Materials are saved, false if otherwise</returns>
    bool GenerateAndSaveEventMaterials(MEMEvent emEvent, bool shouldDeleteOutdatedRecords,
        HashSet<string> objectTypes = null);

    /// <summary>
    /// Gets default object values for an Event Material to be used in ItemEditViewModel.initializeSection()
    /// </summary>
    /// <param name="catalogItem">(Optional) Catalog related to the Event Material. Can be null if the Event Material records are for approved_document__v</param>
    /// <param name="emEventId">ID of EM Event related to the Event Material</param>
    /// <param name="ruleName">(Optional) String containing Event Material rule name</param>
    /// <returns>Dictionary obtained from values to be passed to ItemEditViewModel.initializeSection()</returns>
    Dictionary<string, object> GetEventMaterialDefaultValues(MEMCatalog catalogItem, string emEventId,
        string ruleName = null);

    /// <summary>
    /// Gets default object values for an Event Material to be used in ItemEditViewModel.initializeSection()
    /// </summary>
    /// <param name="document">Document related to the Event Material </param>
    /// <param name="emEventId">ID of EM Event related to the Event Material</param>
    /// <param name="ruleName">(Optional) String containing Event Material rule name</param>
    /// <returns>Dictionary obtained from values to be passed to ItemEditViewModel.initializeSection()</returns>
    Dictionary<string, object> GetEventMaterialDefaultValues(MApprovedDocument document, string emEventId,
        string ruleName = null);

    /// <summary>
    /// Get a collection of field names that be retrieved from the related object
    /// </summary>
    /// <param name="relatedObjectName">Name of the related object, catalog__v or approved_document__v</param>
    /// <returns>Collection of field names</returns>
    HashSet<string> GetDependentEventMaterialFieldNames(string relatedObjectName);

    /// <summary>
    /// Updates whether the material has attachments; by default the change is saved and then
    /// uploaded.
    /// </summary>
    void UpdateHasAttachment(MEMEventMaterial eventMaterial, bool hasAttachments, EMUpdateMode mode = EMUpdateMode.SaveAndUpload);
}
