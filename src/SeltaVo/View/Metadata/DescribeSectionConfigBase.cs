/*
 * Holds what every section configuration shares: the page it belongs to and a set of bound custom
 * property names. The parameterless constructor leaves ParentPage null until it is assigned.
 */
using System.Collections.Generic;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata.AccountTerritoryInfo;
using SeltaVo.View.Metadata.UserDetail;

namespace SeltaVo.View.Metadata
{
    public abstract class DescribeSectionConfigBase
    {
        public DescribePageConfigBase ParentPage { get; set; }
        internal HashSet<string> BoundCustomProperties = new HashSet<string>();

        public DescribeSectionConfigBase()
        {
        }

        public DescribeSectionConfigBase(DescribePageConfigBase parentPage)
        {
            ParentPage = parentPage;
        }
    }
}
