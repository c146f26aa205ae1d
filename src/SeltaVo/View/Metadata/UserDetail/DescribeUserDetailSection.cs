/*
 * A user detail section configuration that builds fields like any section and renders them through
 * UserDetailSection instead of the default TortenexSection.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.View.Metadata.UserDetail;
using SeltaVo.View.UserDetail;

namespace SeltaVo.View.Metadata.UserDetail
{
    internal class DescribeUserDetailSection : DescribeSectionConfig
    {
        public DescribeUserDetailSection(DescribePageConfigBase parentPage, DescribeLayoutSection descrSection) : base(parentPage, descrSection)
        {
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new UserDetailSection(tortenexPage, this);
        }
    }
}
