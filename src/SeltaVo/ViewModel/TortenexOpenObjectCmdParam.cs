/*
 * Command parameters for opening a record by id, object name and record type. When the caller
 * supplies no record type, the constructor looks it up in the local database by reading
 * object_type__v for that id. It does so only when the object defines that field. The connected
 * subclass builds the same parameters from an SObject and adds a display name.
 */
using CommonServiceLocator;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Model;

namespace SeltaVo.ViewModel
{

    public class TortenexOpenObjectCmdParam
    {
        public string? Id { get; set; }
        public string? SObjectName { get; set; }
        public string? RecordTypeId { get; set; }

        /// <summary>
        /// Resolved from the service locator at construction; field initializers run before the
        /// constructor body, so it is ready for the lookup below.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public TortenexOpenObjectCmdParam(string? id, string? sObjectName, string? recordTypeId)
        {
            Id = id;
            SObjectName = sObjectName;
            RecordTypeId = recordTypeId;

            // The lookup happens only when the record type is null or empty and both the id and
            // the object name are present.
            if (string.IsNullOrEmpty(recordTypeId) && !string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(sObjectName))
            {
                var conn = DbFunc.NewPooledConn;
                using (conn.Lock(false))
                {
                    if(_metadataProvider.GetFieldDefn(sObjectName, "object_type__v") != null)
                    {
                        var cmd = conn.CreateCommand("Select object_type__v from " + sObjectName + " Where id = ?", id);
                        // Any exception from the query is swallowed, leaving RecordTypeId as
                        // passed in. If several rows match, the last one read wins.
                        try
                        {
                            using (var dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    RecordTypeId = dr.ValString(0);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

    }

    public class TortenexOpenObjectCmdParamConnected : TortenexOpenObjectCmdParam
    {
        public string DisplayName { get; set; } = string.Empty;
        public TortenexOpenObjectCmdParamConnected(SObject connectedSObj)
                    : base(connectedSObj.id, connectedSObj.SObjName, connectedSObj.object_type__v)
        {
            // A null name becomes empty, so DisplayName is never null after this constructor.
            DisplayName = connectedSObj.name__v ?? string.Empty;
        }

    }

}
