/*
 * Builds the print-template list for one event's materials of a given object type from the local
 * database, tracks which template is selected and whether the vault is reachable, and requests PDF
 * generation for the selection. InitializeTemplates calls BuildTemplateList, which queries event
 * materials, keeps those whose catalog record is approved, and pairs each with its newest
 * supported attachment. TemplateSelected refreshes connectivity before it sets SelectedTemplate,
 * so the attachment flags and the error message are computed against the current connection.
 * GeneratePDFForSelectedTemplate re-reads the selected event material and sets its print
 * generation status to awaiting_rendition__v.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using SeltaVo.Extensions;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.ViewModel.Base;
using SeltaVo.Repository.EM;
using static SeltaVo.Model.EM.MEMEvent;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Extensions;

namespace SeltaVo.ViewModel.EM.Materials;

public partial class VMEMPrintMaterials : ObservableObject
{
    private readonly IEMDatabaseServiceProviding _database = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
    private readonly IMetadataProvider _metadata = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
    private readonly IAuthService _authService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAuthService>();
    /// <summary>
    /// These extensions are turned into content types when attachments are queried. An attachment
    /// in any other format is not matched, so its template counts as having no attachment.
    /// </summary>
    private static readonly List<string> SUPPORTED_FILE_TYPES = ["doc", "docx"];
    private MEMEvent _emEvent;
    private string  _materialObjTypeName;

    [ObservableProperty] 
    [NotifyPropertyChangedFor(nameof(AreTemplatesAvailable))]
    private ObservableCollection<MaterialTemplate> _templates = [];

    [ObservableProperty]
    private bool _isValidationErrorOpen;
    
    /// <summary>
    /// Changing the selection raises change notifications for every flag and message derived from
    /// it, so the bound view refreshes them together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTemplateSelected))]
    [NotifyPropertyChangedFor(nameof(IsTemplateWithAttachmentSelected))]
    [NotifyPropertyChangedFor(nameof(IsTemplateWithoutAttachmentSelected))]
    [NotifyPropertyChangedFor(nameof(ErrorInfoBarMessage))]
    private MaterialTemplate? _selectedTemplate = null;

    /// <summary>
    /// This starts as true, so the view shows no connection error until RefreshInternetConnection
    /// has run and reported otherwise.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTemplateWithAttachmentSelected))]
    [NotifyPropertyChangedFor(nameof(IsTemplateWithoutAttachmentSelected))]
    [NotifyPropertyChangedFor(nameof(ErrorInfoBarMessage))]
    private bool _hasInternetConnection = true;
    

    public VMEMPrintMaterials(MEMEvent emEvent, string materialObjTypeName, bool isValidationErrorOpen = false)
    {
        _emEvent = emEvent;
        _materialObjTypeName = materialObjTypeName;
        _isValidationErrorOpen = isValidationErrorOpen;
    }
    
    public string HeaderAndPrimaryButtonText
    {
        get
        {
            // Enum.Parse throws if _materialObjTypeName is not the name of an ObjectType member.
            // If the layout action has no label, the getter returns an empty string.
            var materialType = MEMEventMaterial.GetGenerateActionForObjectType(Enum.Parse<MEMEventMaterial.ObjectType>(_materialObjTypeName));
            var headerAndPrimaryButtonText = _metadata.GetDescribeLayoutAction(ApiDefinition.emEventObjectType, _emEvent.object_type__v, materialType?.ToString())?.Label;

            return headerAndPrimaryButtonText ?? "";
        }
    }

    public bool AreTemplatesAvailable => Templates.Any();
    
    public bool IsTemplateSelected => SelectedTemplate is not null;

    /// <summary>
    /// Both an attachment and a connection are needed. A selected template that has an attachment
    /// while the device is offline gives false here and true for
    /// IsTemplateWithoutAttachmentSelected.
    /// </summary>
    public bool IsTemplateWithAttachmentSelected => (SelectedTemplate?.HasAttachment ?? false) && HasInternetConnection;
    
    public bool IsTemplateWithoutAttachmentSelected => IsTemplateSelected && !IsTemplateWithAttachmentSelected; 

    public string ErrorInfoBarMessage
    {
        get
        { 
            // The missing-connection message takes precedence. Otherwise the no-file message is
            // used, with an empty template name when nothing is selected.
            if (HasInternetConnection == false)
            {
                return CommonMessageManager.ConnectionRequiredMessage;
            }
            return EMMessageManager.FormatNoGenerateFileMessage(SelectedTemplate?.TemplateName ?? "");
        }
    }

    private bool IsFeatureEnabled()
    {
        // All three permission checks must pass. The event material and catalog fields must be
        // readable, and the print generation status and error fields must be writable.
        var eventMaterialFieldAccess = _metadata.Verify(FieldPermission.READABLE, ["event__v", 
                                            "material__v", 
                                            "event_material_name__v"], ApiDefinition.emEventMaterialObjectType);
        
        var printGenerationStatusField = _metadata.Verify(FieldPermission.WRITABLE, ["em_print_generation_status__v", 
                                               "em_print_generation_error__v"], ApiDefinition.emEventMaterialObjectType);

        var emCatalogFieldAccess = _metadata.Verify(FieldPermission.READABLE, ["em_catalog_name__v",
                                     "description__v", 
                                     "em_catalog_status__v"], ApiDefinition.emCatalogObjectType);
                                     
        return eventMaterialFieldAccess && printGenerationStatusField && emCatalogFieldAccess;
    }

    public void InitializeTemplates()
    {
        Templates = new ObservableCollection<MaterialTemplate>(BuildTemplateList());
    }

    internal List<MaterialTemplate> BuildTemplateList()
    {
        var getObjectTypeId = _metadata.GetObjectTypeIdByApi(_materialObjTypeName, ApiDefinition.emEventMaterialObjectType);
        // An empty object type id or a failed permission check yields an empty list, so
        // AreTemplatesAvailable becomes false.
        if (string.IsNullOrEmpty(getObjectTypeId) || !IsFeatureEnabled())
        {
            return [];
        }

        // Both the server id and the mobile id are matched, so materials linked to the event by
        // either one are found.
        string[] eventIds = [_emEvent.id, _emEvent.mobile_id__v];
        
        var eventMaterialsPred = new EMCompoundPredicate(EMCompoundPredicateType.And, 
                        new EMPredicate(MEMEventMaterial.EventField, PredComp.In, eventIds),
                        new EMPredicate("object_type__v", PredComp.Equals, getObjectTypeId));

        // The results are sorted newest first so that the later DistinctBy keeps the most recent
        // event material for each catalog.
        var eventMaterials = _database.GetObjects<MEMEventMaterial>(ApiDefinition.emEventMaterialObjectType, eventMaterialsPred).OrderByDescending(x => x.created_date__v)
                                      .ToList();
        
        var approvedCatalogIds = FetchEMCatalogIDsFromEventMaterials(eventMaterials);
        var attachmentsByCatalogId = FetchAttachmentsFromEMCatalogIDs(approvedCatalogIds);

        // For example, if materials A (newer) and B (older) both reference approved catalog C1,
        // only A becomes a template. Its attachment is C1's entry in the dictionary, or null if C1
        // has none. The templates are then ordered by name using ordinal comparison.
        return eventMaterials.Where(x => approvedCatalogIds.Contains(x.material__v))
                              .DistinctBy(x => x.material__v)
                              .Select(eventMaterial =>
                              {
                                  var attachment = attachmentsByCatalogId.GetValueOrDefault(eventMaterial.material__v);
                                  return new MaterialTemplate(eventMaterial, attachment);
                              })
                              .OrderBy(x => x.TemplateName, StringComparer.Ordinal)
                              .ToList();
    }

    private List<string> FetchEMCatalogIDsFromEventMaterials(List<MEMEventMaterial> eventMaterials)
    {
        var catalogIds = eventMaterials.Choose(x => !string.IsNullOrEmpty(x.material__v) ? x.material__v : null);

        var catalogPredicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
                                                       new EMPredicate("id", PredComp.In, catalogIds.ToArray()),
                                                       new EMPredicate("em_catalog_status__v", PredComp.Equals, "approved__v")); 
        
        // Only catalog records with approved__v status are returned, so materials that reference
        // unapproved catalogs are dropped from the template list.
        return _database.GetObjects<MEMCatalog>(ApiDefinition.emCatalogObjectType, catalogPredicate)
                        .Choose(x => x.id)
                        .ToList();    
    }

    private Dictionary<string, MAttachment> FetchAttachmentsFromEMCatalogIDs(List<string> catalogIds)
    {
        var supportedMimeTypes = SUPPORTED_FILE_TYPES.Choose(x => AttachmentAndContentDocumentUtil.GetContentTypeFromFileExtension(x));

        var attachmentPredicate = new EMCompoundPredicate(
                 EMCompoundPredicateType.And,
                 new EMPredicate("object_record_id__sys", PredComp.In, catalogIds.ToArray()), 
                 new EMPredicate("format__sys", PredComp.In, supportedMimeTypes.ToArray()));
                 
        // Attachments are sorted by ascending modified date, and the loop overwrites entries by
        // catalog id. If C1 has attachments modified at t1 and t2, the t2 attachment is the one
        // kept.
        var attachments = _database.GetObjects<MAttachment>("attachment__sys", attachmentPredicate)                             
                                .OrderBy(x => x.modified_date__sys)
                                .ToList();
        
        var latestAttachmentByEMCatalog = new Dictionary<string, MAttachment>();
        foreach (var attachment in attachments)
        {
            latestAttachmentByEMCatalog[attachment.object_record_id__sys] = attachment;
        }

        return latestAttachmentByEMCatalog; 
    }
 
    public async void TemplateSelected(MaterialTemplate template)
    {
        // The connectivity check is awaited first, so the notifications raised by setting
        // SelectedTemplate reflect the refreshed HasInternetConnection.
        await RefreshInternetConnection();

        SelectedTemplate = template;
    }

    public async Task RefreshInternetConnection()
    {
        HasInternetConnection = await _authService.HasInternetConnectionToVault();
    }
    
    public void GeneratePDFForSelectedTemplate()
    {
        // With no template selected, the method does nothing.
        if (SelectedTemplate is not { } template) 
            return;
        
        // The event material is reloaded by id so the update applies to the stored record. If that
        // record is no longer found, nothing is updated.
        var eventMaterial = _database.GetObject<MEMEventMaterial>(ApiDefinition.emEventMaterialObjectType, template.EventMaterialId);
        if (eventMaterial is null)
            return;

        // Only the print generation status field is written. The SaveAndUpload mode passes the
        // change to the database service to be saved and uploaded.
        var updateFieldDict = new Dictionary<string, object?>(){{ nameof(MEMEventMaterial.em_print_generation_status__v), "awaiting_rendition__v" }};
        _database.UpdateObject(eventMaterial, updateFieldDict, EMUpdateMode.SaveAndUpload);
    }
}
