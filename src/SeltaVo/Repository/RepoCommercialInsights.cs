/*
 * Loads commercial insight records with a caller-chosen field list, in one data service execution.
 * Each requested field becomes a select field. A field that has both a relationship name and a
 * target object also gets a parent data service, keyed by object and relationship name. That
 * parent pulls the related record's id and name__v so they arrive with the insight.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Repository
{
    public static class RepoCommercialInsights
    {
        public static List<MCommercialInsight> GetCommercialInsights(IEnumerable<Field> fields)
        {
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "commercial_insight__v";
            ds.SelectFields = new HashSet<string>() { };
            foreach(var field in fields)
            {
                ds.SelectFields.Add(field.Name);

                if(!string.IsNullOrEmpty(field.RelationshipOutboundName) && !string.IsNullOrEmpty(field.ReferenceTo))
                {
                    string key = ds.ObjectName + "." + field.RelationshipOutboundName;
                    IDataService relatedNameDS = DataServiceFactory.GetInstance(key);
                    relatedNameDS.Key = key;
                    relatedNameDS.ObjectName = field.ReferenceTo;
                    relatedNameDS.SelectFields = new HashSet<string>() { nameof(SObject.id), nameof(SObject.name__v) };
                    ds.AddParent(field.RelationshipOutboundName, relatedNameDS);
                }
            }
            // Parents must be attached before this call so that related names are fetched in the
            // same run.
            ds.Execute(true);
           return  ds.GetSObjects().OfType<MCommercialInsight>().ToList();
        }
    }
}
