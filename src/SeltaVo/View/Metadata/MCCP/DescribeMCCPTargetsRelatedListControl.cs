/*
 * Related list for MCCP targets that prepares the data service behind the list. A fixed set of
 * target columns is selected and the target lookup is added to the page fields. Every lookup
 * column gets a parent data service, so its referenced record's name fields are loaded with the
 * row.
 */
namespace SeltaVo.View.Metadata.MCCP
{
    using System.Collections.Generic;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using SeltaVo.Repository;
    
    public class DescribeMCCPTargetsRelatedListControl : DescribeRelatedListConfig
    {
        
        public DescribeMCCPTargetsRelatedListControl(DescribePageConfigBase pageCtrl) : 
                base(pageCtrl)
        {
        }
        
        internal override void InitDataService(IDataService childDataSvc, bool isSpecial=false)
        {
            childDataSvc.ObjectName = ObjectName;
            // Replaces any existing selection. The set ignores duplicates when page field names
            // are added below.
            childDataSvc.SelectFields = new HashSet<string>()
            {
                "id",
                "name__v",
                "CurrencyIsoCode",
                "channel_status__v",
                "product_status__v",
                "team_channel_status__v",
                "team_product_status__v",
                "location__v",
                "child_account__v",
                "parent_child_name__v",
                "furigana__v",
                "team_channel_attainment__v",
                "team_channel_interactions_actual__v"
            };
            // target__v is added as a page field whenever a config can be built for it, so its
            // lookup is joined like any layout column.
            DescribeFieldConfig fieldConfig = this.CreateDescribeFieldConfig("target__v");
            if ((fieldConfig != null))
            {
                PageFields.Add(fieldConfig);
            }
            foreach (DescribeFieldConfig pageField in PageFields)
            {
                Field defnField = pageField.DefnField;
                childDataSvc.SelectFields.Add(defnField.Name);
                // A parent service is wired only for fields with both a relationship name and a
                // reference target.
                if (!string.IsNullOrEmpty(defnField.RelationshipOutboundName))
                {
                    if (!string.IsNullOrEmpty(defnField.ReferenceTo))
                    {
                        // The parent service key nests under the child key: a child key K and a
                        // relationship R give K.R.
                        string strGrandChildKey = childDataSvc.Key + "." + defnField.RelationshipOutboundName;
                        IDataService grandChildDataSvc = DataServiceFactory.GetInstance(strGrandChildKey);
                        grandChildDataSvc.Key = strGrandChildKey;
                        // The referenced object comes from the field config, and the parent
                        // service selects a fixed set of name-style columns.
                        grandChildDataSvc.ObjectName = pageField.GetFieldCorrectReferenceTo();
                        grandChildDataSvc.SelectFields = new HashSet<string>()
                        {
                            "id",
                            "name__v",
                            "CaseNumber",
                            "Alias",
                            "formatted_name__v"
                        };
                        childDataSvc.AddParent(defnField.RelationshipOutboundName, grandChildDataSvc);
                    }
                }
            }
        }
    }
}
