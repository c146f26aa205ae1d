/*
 * Lookup control for a user reference that keeps the search-layout columns and narrows candidates
 * by optional user fields.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Controls.GenericView.Lookup.User;

public class UserLinkLabelMVVM : TortenexLinkLabelSearchLayout
{
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public UserLinkLabelMVVM(DescribeFieldConfig descr)
        : base(descr)
    {
    }

    protected override string WhereClause()
    {
        var queries = new List<string>(1) { base.WhereClause() };
        // Each condition is added only when GetObjectField returns a definition for the given
        // pair; the kept terms pass the IsSomething filter and are joined with AND.
        if (_metadataProvider.GetObjectField("system_owned_user__sys", "user__sys") != null)
        {
            queries.Add("system_owned_user__sys = 'false'");
        }

        if (_metadataProvider.GetObjectField("status__v", "user__sys") != null)
        {
            queries.Add("status__v = 'active__v'");
        }

        return string.Join(" AND ", queries.Where(part => part.IsSomething()));
    }
}
