/*
 * A field configuration for the overview account detail that adds no behaviour of its own. Both
 * constructors pass straight to DescribeFieldConfig, so it differs from its base only by type.
 */
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata.OverviewAccountDetail
{
    internal class DescribeOverviewAccountDetailField : DescribeFieldConfig
    {
        public DescribeOverviewAccountDetailField() : base()
        {
        }

        internal DescribeOverviewAccountDetailField(VaultObject.Field field, DescribeLayoutItem item, DescribeSectionConfig section) : base(field, item, section)
        {
        }
    }
}
