/*
 * Section configuration for account partner layouts. It only chooses how the section renders: as
 * an AccountPartnerSection linked back to this config.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;

namespace SeltaVo.View.Metadata.AccountPartner
{
    class DescribeAccountPartnerSection : DescribeSectionConfig
    {
        #region constructors
        public DescribeAccountPartnerSection(DescribePageConfigBase parentPage, DescribeLayoutSection section)
            : base(parentPage, section) { }
        #endregion
        internal override TortenexSection CreateTortenexSection(View.TortenexPage tortenexPage)
        {
            return new SeltaVo.View.AccountPartner.AccountPartnerSection(tortenexPage, this);
        }
    }
}
