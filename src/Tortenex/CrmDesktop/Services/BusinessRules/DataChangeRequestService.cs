/*
 * Answers questions about data change requests (DCRs) from local data and metadata: whether the
 * user may create them, which ones are still open for a record, which lines belong to them, and
 * which DCR field types apply to an object, country and record type. Reads go through the injected
 * CRUD services with filter expressions. Permission checks combine field metadata with a numeric
 * mode setting.
 */
using System.Linq.Expressions;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Applications.Services;

namespace Tortenex.CrmDesktop.Services.BusinessRules;

public class DataChangeRequestService : Base.ServiceBase, IDataChangeRequestService
{
    private IMetadataProviderCommon _metadataProviderCommon;
    private ISettingsService _settingsService;
    private IDbCrudService<data_change_request__v> _DCRCrudService;
    private IDbCrudService<data_change_request_line__v> _DCRLineCrudService;
    private IDbCrudService<dcr_field_type__v> _DCRFieldTypeCrudService;

    public DataChangeRequestService(IMetadataProviderCommon MetadataProviderCommon,
                                    ISettingsService SettingsService,
                                    IDbCrudService<data_change_request__v> DCRCrudService,
                                    IDbCrudService<data_change_request_line__v> DCRLineCrudService,
                                    IDbCrudService<dcr_field_type__v> DCRFieldTypeCrudService)
    {
        _metadataProviderCommon = MetadataProviderCommon;
        _settingsService = SettingsService;
        _DCRCrudService = DCRCrudService;
        _DCRLineCrudService = DCRLineCrudService;
        _DCRFieldTypeCrudService = DCRFieldTypeCrudService;
    }

    /// <summary>
    /// Returns true only when both parent-DCR field definitions exist and are creatable and the
    /// mode setting is All or CallDiscussionOnly; the setting falls back to Disabled when absent,
    /// which returns false.
    /// </summary>
    public bool CanCreateDCRRecords(VObjectTypeName vObjectTypeName = VObjectTypeName.None)
    {
        Field? parentDCRObject = _metadataProviderCommon.GetFieldDefn(VObjectName.DataChangeRequest, VFieldName.ParentDataChangeRequestObject);
        Field? DCRObject = _metadataProviderCommon.GetFieldDefn(VObjectName.DataChangeRequestLine, VFieldName.ParentDataChangeRequestObject);

        int DCRMode = _settingsService.GetIntegerWithDefault("data_change_request_mode__v", null, null, (int)DataChangeRequestMode.Disabled, "tortenex_settings__v");

        if (parentDCRObject != null && parentDCRObject.Creatable &&
            DCRObject != null && DCRObject.Creatable &&
            (DCRMode == (int)DataChangeRequestMode.All || DCRMode == (int)DataChangeRequestMode.CallDiscussionOnly))
        {
            // With None any type is accepted; otherwise the named DCR object type must exist among
            // the creatable types.
            var t = vObjectTypeName == VObjectTypeName.None || _metadataProviderCommon.GetObjectTypeByApiName(VObjectName.DataChangeRequest, vObjectTypeName, ObjectTypeFilter.Creatable) != null;
            return t;
        }

        return false;
    }

    public IList<data_change_request__v> GetPendingDCRs(VObjectName vObjectName, string id)
    {
        // Only DCRs whose status is pending or submitted count as open; a null status never
        // matches.
        var statuses = new List<string> { "pending__v", "submitted__v" };

        switch (vObjectName)
        {
            case (VObjectName.Account):
                {
                    return _DCRCrudService.LoadItems((x => x.account__v == id && x.data_change_request_status__v != null && statuses.Contains(x.data_change_request_status__v)));
                }

            case (VObjectName.Address):
                {
                    return _DCRCrudService.LoadItems((x => x.address__v == id && x.data_change_request_status__v != null && statuses.Contains(x.data_change_request_status__v)));
                }

            case (VObjectName.Healthcare_Professional):
                {
                    // Healthcare professionals are matched on child_account__v rather than
                    // account__v.
                    return _DCRCrudService.LoadItems((x => x.child_account__v == id && x.data_change_request_status__v != null && statuses.Contains(x.data_change_request_status__v)));
                }

            // Objects other than account, address and healthcare professional have no pending DCRs
            // and get an empty list.
            default:
                {
                    return new List<data_change_request__v>();
                }
        }
    }

    public IList<string> GetPendingDCRIds(VObjectName vObjectName, string id)
    {
        var u = GetPendingDCRs(vObjectName, id);

        // Collects each DCR's id and mobile_id__v into one list; nulls and values IsSomething
        // rejects are dropped, and duplicates appear once.
        return u.Select(x => x.id).Union(u.Select(x => x.mobile_id__v)).Where(x => x is not null && x.IsSomething()).Distinct().Cast<string>().ToList();
    }

    public IList<data_change_request_line__v> GetDCRLinesByDCRId(params string[] dataChangeRequestIds)
    {
        var dcrIds = dataChangeRequestIds.ToList<string>();

        // Lines are matched on data_change_request__v against the given ids; an empty argument
        // list yields no lines.
        var lines = _DCRLineCrudService.LoadItems((x => dcrIds.Contains(x.data_change_request__v)));

        return lines;
    }

    // gets the DCR lines for the specified DCRs and returns them in a dictionary with the api name of the fields as the key and the DCR lines as the value
    public Dictionary<string, List<data_change_request_line__v>> GetDCRLinesByApiName(params string[] dataChangeRequestIds)
    {
        return GetDCRLinesByDCRId(dataChangeRequestIds)
                .Where(x => x.field_api_name__v != null)
                .GroupBy(x => x.field_api_name__v)
                .ToDictionary(x => x.Key, x => x.ToList());
    }

    public IList<dcr_field_type__v> GetDCRFieldTypesByObjectApiName(VObjectName vObjectName)
    {
        string vObjectNameStr = vObjectName.ToVaultObjectString();

        return _DCRFieldTypeCrudService.LoadItems((x => x.object_api_name__v == vObjectNameStr));
    }

    /// <summary>
    /// Filters the object's DCR field types first by country and then by record type; an unknown
    /// objectTypeId keeps only types with an empty record type, whatever allowEmptyRecordType says.
    /// </summary>
    public IList<dcr_field_type__v> GetDCRFieldTypesByCountryCode(VObjectName vObjectName, string objectTypeId, string countryCode, bool allowEmptyRecordType = true)
    {
        IList<dcr_field_type__v> filteredDCRFieldTypes = new List<dcr_field_type__v>();

        // country__v may list several codes split by ';' or ','. Each code is trimmed and
        // uppercased, but countryCode is not, so "us; CA" matches "CA" and "US" but never "ca".
        // Entries with a null country are dropped.
        var filteredFieldTypes = GetDCRFieldTypesByObjectApiName(vObjectName)
                                    .Where(x => x.country__v != null && (x.country__v.Split(new char[] { ';', ',' })).Any(y => y.Trim().ToUpper() == countryCode))
                                    .ToList();

        var recordType = _metadataProviderCommon.GetObjectTypeById(objectTypeId, vObjectName.ToVaultObjectString());

        if (recordType == null)
        {
            // A null record_type__v does not equal String.Empty, so such types are excluded here
            // and in the branch below.
            filteredDCRFieldTypes = filteredFieldTypes.Where(x => x.record_type__v == String.Empty).ToList();
        }
        else
        {
            // If more than one record type is applicable to the DCR type record,
            // then override the filtered result with the record types exactly equal to objectTypeId

            filteredDCRFieldTypes = filteredFieldTypes.Where(x => x.record_type__v == recordType.ApiName || (allowEmptyRecordType && x.record_type__v == string.Empty)).ToList();
        }

        return filteredDCRFieldTypes;
    }

    public bool HasDCRMetadata()
    {
        // Both the DCR and DCR line object describes must be present.
        return _metadataProviderCommon.GetDescribeObjectResult("data_change_request__v") != null && _metadataProviderCommon.GetDescribeObjectResult("data_change_request_line__v") != null;
    }
}
