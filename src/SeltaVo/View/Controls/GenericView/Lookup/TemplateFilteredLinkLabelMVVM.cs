/*
 * Lookup link label whose search filter is a predicate built for the given object name; when that
 * predicate is an empty string, the base layout's own where clause is used instead.
 */
using SeltaVo.Metadata;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Controls.GenericView.Lookup
{
    public class TemplateFilteredLinkLabelMVVM : TortenexLinkLabelSearchLayout
    {
        private readonly string _objectName;

        public TemplateFilteredLinkLabelMVVM(
            DescribeFieldConfig descr,
            string objectName) : base(descr)
        {
            _objectName = objectName;
        }
        protected override string WhereClause()
        {
            var where = TemplateExclusionQuery.NotTemplatePredicate(_objectName);
            if (where.Length>0)
            {
                return where;
            }
            return base.WhereClause();
        }
    }
}
