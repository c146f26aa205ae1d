using System.Collections.Generic;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Models.Database;

namespace Tortenex.CrmDesktop.Services.Interfaces
{
    /// <summary>
    /// Pending DCRs are read in two shapes, full records or IDs only, and their lines either as a
    /// flat list or grouped by field API name.
    /// </summary>
    public interface IDataChangeRequestService : IService
    {
        /// <summary>
        /// Check if DCR can be created for given object.
        /// </summary>
        bool CanCreateDCRRecords(VObjectTypeName vObjectTypeName = VObjectTypeName.None);

        /// <summary>
        /// Get all Pending and Pending Acceptance DCR for an object.
        /// </summary>
        IList<data_change_request__v> GetPendingDCRs(VObjectName vObjectName, string id);

        /// <summary>
        /// Get all Pending and Pending Acceptance DCR IDs for an object.
        /// </summary>
        IList<string> GetPendingDCRIds(VObjectName vObjectName, string id);

        /// <summary>
        /// Get data_change_request_line records associated with given data_change_request IDs.
        /// </summary>
        IList<data_change_request_line__v> GetDCRLinesByDCRId(params string[] dataChangeRequestIds);

        /// <summary>
        /// Get DCR lines by field API name for quick lookup.
        /// Returns a dictionary with API name as key and list of DCR lines as value.
        /// </summary>
        Dictionary<string, List<data_change_request_line__v>> GetDCRLinesByApiName(params string[] dataChangeRequestIds);

        /// <summary>
        /// Get all dcr_field_type__v records for given object.
        /// </summary>
        IList<dcr_field_type__v> GetDCRFieldTypesByObjectApiName(VObjectName vObjectName);

        /// <summary>
        /// Get all dcr_field_type__v records for given object, object type and country.
        /// </summary>
        IList<dcr_field_type__v> GetDCRFieldTypesByCountryCode(
            VObjectName vObjectName,
            string objectTypeId,
            string countryCode,
            bool allowEmptyRecordType = true
            );

        /// <summary>
        /// check if dcr metadata exist
        /// </summary>
        /// <returns>True is at least one metadata record exist. Otherwise, false.</returns>
        bool HasDCRMetadata();
    }
}
