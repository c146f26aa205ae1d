/*
 * Describes one related list, including its object, name, label, displayed fields and sort
 * columns, and configures a data service to load its rows. InitDataService selects id, name__v and
 * every listed field. For each lookup field it attaches a parent data service, so the referenced
 * record's id and name can be loaded alongside.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Logging;
using SeltaVo.Database;
using SeltaVo.Exceptions;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.UpserterTableDataLoad;
using static SQLite.SQLite3;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel
{
    public class TortenexRelatedListData
    {
        public string? ObjectName { get; set; }

        public string? Name { get; set; }

        public string? Label { get; set; }

        public List<Field?> Fields { get; } = new List<Field?>();

        public List<RelatedSortColumn> SortedColumns { get; } = new List<RelatedSortColumn>();

        public TortenexRelatedListData(string objectName, string name, string label)
        {
            ObjectName = objectName;
            Name = name;
            Label = label;
        }

        /// <summary>
        /// Null entries in Fields are skipped, and the HashSet drops duplicate field names.
        /// </summary>
        internal void InitDataService(IDataService childDataSvc)
        {
            childDataSvc.ObjectName = ObjectName;
            childDataSvc.SelectFields = new HashSet<string> { "id", "name__v" };

            foreach (var f in Fields)
            {
                if (f != null)
                {
                    childDataSvc.SelectFields.Add(f.Name);

                    // Only fields with both an outbound relationship name and a target object get
                    // a parent service.
                    if (!string.IsNullOrEmpty(f.RelationshipOutboundName) && !string.IsNullOrEmpty(f.ReferenceTo))
                    {
                        // Uses the child's current Key, so child key K with relationship R gives a
                        // parent keyed "K.R".
                        string relationship = childDataSvc.Key + "." + f.RelationshipOutboundName;
                        var parentDataSvc = DataServiceFactory.GetInstance(relationship);
                        parentDataSvc.Key = relationship;
                        parentDataSvc.ObjectName = f.ReferenceTo;

                        parentDataSvc.SelectFields = new HashSet<string> { "id", "name__v" };
                        childDataSvc.AddParent(f.RelationshipOutboundName, parentDataSvc);
                    }
                }
            }
        }
    }

}
