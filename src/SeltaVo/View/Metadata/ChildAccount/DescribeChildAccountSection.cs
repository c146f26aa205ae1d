/*
 * Builds child account sections. Three placeholder field names become page flags or full-width
 * fields, and all other fields become plain DescribeChildAccountField configs. The TSF placeholder
 * always sets HasTSF. The ratings placeholder never yields a field; when its conditions hold it
 * sets HasRatings and hides this section. The best-times placeholder yields a field only when its
 * conditions hold. The owning page must be a DescribeChildAccountPage, because the flags are set
 * through a null-forgiving cast.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;

namespace SeltaVo.View.Metadata.ChildAccount;


internal class DescribeChildAccountSection : DescribeSectionConfig
{
    public DescribeChildAccountSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) 
        : base(parentPage, section)
    {
    }
    
    internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem? item, DescribeSectionConfig section)
    {
        var ownerPage = ParentPage as DescribeChildAccountPage;
        if (field.Name == "zvod_ChildAccount_TSF_vod__c")
        {
            ownerPage!.HasTSF = true;
            return new DescribeChildAccountField(field, item, section){SpanAllColumns = true};
        }

        // Ratings apply only when the product metrics object has its parent, child and location
        // fields and the placeholder is the section's only item.
        if (field.Name == "zvod_Child_Account_Ratings_vod__c")
        {
            var parentField =
                _metadataProvider.GetObjectField("location_parent__v", "product_metrics__v");
            var childField =
                _metadataProvider.GetObjectField("location_child__v", "product_metrics__v");
            var locationField =
                _metadataProvider.GetObjectField("location__v", "product_metrics__v");
            if (section.DescrSection is DescribeLayoutDetailSection descrSection &&
                parentField != null && childField != null && locationField != null &&
                descrSection.Items.Length == 1)
            {
                ownerPage!.HasRatings = true;
                ToRender = false;
            }
            return null;
        }

        // Best times need the child account best_times__v field, the child account setting
        // enabled, and the placeholder alone in its section; otherwise the placeholder is dropped.
        if (field.Name == "zvod_Best_Time_Page_vod__c")
        {
            var childBestTimesField = _metadataProvider.GetObjectField("best_times__v",
                "child_account__v");
            if (section.DescrSection is DescribeLayoutDetailSection descrSection &&
                childBestTimesField != null && TortenexSettings.EnableChildAccount && 
                descrSection.Items.Length == 1)
            {
                return new DescribeChildAccountField(field, item, section){SpanAllColumns = true};
            }
            return null;
        }

        return new DescribeChildAccountField(field, item, section);
    }

    private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
        CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
}
