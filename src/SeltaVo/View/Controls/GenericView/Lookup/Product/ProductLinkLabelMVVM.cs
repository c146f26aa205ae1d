/*
 * Search-layout lookup for products that always excludes deleted records.
 */
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Controls.GenericView.Lookup.Product
{
    public class ProductLinkLabelMVVM : TortenexLinkLabelSearchLayout
    {
        public ProductLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override string WhereClause()
        {
            // Replaces the inherited clause instead of combining with it.
            return "IsDeleted = 'false'";
        }
    }
}
