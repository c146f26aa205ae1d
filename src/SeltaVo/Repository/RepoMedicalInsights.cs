/*
 * Loads every medical insight record with all fields the metadata knows for that object. Parent
 * records are joined only for reference fields that also appear in the caller's page fields. One
 * query is built on a fresh data service and executed, and its records are returned as
 * MMedicalInsight models.
 */
namespace SeltaVo.Repository
{
    using CommonServiceLocator;
    using System.Collections.Generic;
    using System.Linq;
    using SeltaVo.Model;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using SeltaVo.View.Metadata;

    internal class RepoMedicalInsights
    {
        private static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        /// <summary>
        /// pageFields decides which lookups get a parent join: a reference field that is not in the
        /// list is still selected, but its related record is not loaded. No where clause is set, so
        /// every record the service returns is included.
        /// </summary>
        public static List<MMedicalInsight> GetMedicalInsights(List<DescribeFieldConfig> pageFields)
        {
            List<MMedicalInsight> result = new List<MMedicalInsight>();

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "medical_insight__v";
            dataService.SelectFields = new HashSet<string>();

            var fields = MetadataProvider.GetObjectFields("medical_insight__v");
            foreach (var field in fields)
            {
                dataService.SelectFields.Add(field.Name);

                // Only fields with both an outbound relationship name and a target object qualify.
                // The first page field with the same name supplies the target object.
                if (!string.IsNullOrEmpty(field.RelationshipOutboundName) && !string.IsNullOrEmpty(field.ReferenceTo))
                {
                    var objectPageFields = pageFields.Where(x => x.GetFieldName() == field.Name);
                    var objectPageField = objectPageFields.FirstOrDefault();
                    if (objectPageField != null)
                    {
                        // The key joins the object name and the relationship name, so a
                        // relationship named x__vr gives medical_insight__v.x__vr. The same key is
                        // passed to the factory and set on the service.
                        var parentDataServiceKey = dataService.ObjectName + "." + field.RelationshipOutboundName;
                        IDataService parentService = DataServiceFactory.GetInstance(parentDataServiceKey);
                        parentService.Key = parentDataServiceKey;
                        
                        parentService.ObjectName = objectPageField.GetFieldCorrectReferenceTo();
                        parentService.SelectFields = new HashSet<string>();
                        // The same fixed field set is requested whatever parent object the page
                        // field resolves to.
                        parentService.SelectFields.Add("id");
                        parentService.SelectFields.Add("Name");
                        parentService.SelectFields.Add("CaseNumber");
                        parentService.SelectFields.Add("Alias");

                        dataService.AddParent(field.RelationshipOutboundName, parentService);
                    }
                }
            }

            dataService.Execute();

            IList<SObject> objects = dataService.GetSObjects();
            foreach (SObject record in objects)
            {
                MMedicalInsight wrappedObject = record as MMedicalInsight;
                result.Add(wrappedObject);
            }

            return result;
        }
    }
}
