/*
 * Builds the columns of an order line related list from a child page layout: it records the
 * relationship details from the section, builds the child object's page config, and turns that
 * page's custom fields into list columns. When the section, object name, related list data or
 * child page config is missing, the method returns before adding any column. ColumnCount and the
 * default sort are set only after every column is in place.
 */
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Service;

namespace SeltaVo.View.Metadata.OrderManagement
{
    internal class DescribeOrderLineRelatedListByChildPage : DescribeRelatedListConfigByChildPage
    {
        private readonly IRelatedListMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IRelatedListMetadataProvider>();

        public DescribeOrderLineRelatedListByChildPage(DescribePageConfigBase page, string childRecordType) : 
            base(page, childRecordType)
        {
        }
        
        public override void InitializeRelatedlistFromMetadata(DescribeLayoutRelatedObjectSection relatedObjectSection)
        {
            DescrSection = relatedObjectSection;
            ObjectName = relatedObjectSection?.RelatedObject;
            Name = relatedObjectSection?.Relationship;
            Title = relatedObjectSection?.Title;

            if (string.IsNullOrEmpty(ObjectName) || DescrSection == null)
                return;

            var relatedListData = _metadataProvider.GetRelatedListData(DescrSection);           

            if (relatedListData == null)
                return;

            DescribePage = DescribePageBuilder.CreatePageConfig(ObjectName, ChildRecordType, ParentPage.ViewMode);

            if (DescribePage == null)
                return;
            
            foreach (var section in DescribePage.VSections)
            {
                foreach (var fieldConfig in section.PageFields.OfType<DescribeFieldConfig>())
                {
                    var field = fieldConfig.DefnField;
                    // Only custom fields become columns; a lookup whose target is the parent
                    // page's object is skipped, as is any field ToHide rejects.
                    if (!field.IsCustom)
                        continue;

                    if (!string.IsNullOrEmpty(field.ReferenceTo) && string.Equals(field.ReferenceTo, ParentPage.ObjectName))
                        continue;

                    if (ToHide(fieldConfig))
                        continue;

                    // A new config ties each field to this list and to the parent page's view
                    // mode; fields listed among MOrderLine's product fields or product information
                    // fields are shown read-only.
                    var config = new DescribeFieldConfig(field, this, ParentPage.ViewMode);
                    var metadataField = config.DefnField;
                    var orderLinesProductFields = MOrderLine.GetZvodOrderLineProductFields();
                    if (orderLinesProductFields.ContainsKey(metadataField.Name))
                    {
                        config.ReadOnly = true;
                    }
                    else
                    {
                        var orderLinesProductInformationFields = MOrderLine.GetZvodOrderLineProductInformation();
                        if (orderLinesProductInformationFields.ContainsKey(metadataField.Name))
                        {
                            config.ReadOnly = true;
                        }
                    }
                    PageFields.Add(config);
                }
            }
            ColumnCount = PageFields.Count;

            // The default sort column is taken from the related list data fetched above.
            InitDefaultSortColumn(relatedListData);
        }
    }
}
