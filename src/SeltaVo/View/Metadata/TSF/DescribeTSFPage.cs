using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.AccountTerritoryInfo;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.TSF
{
    /// <summary>
    /// Territory field page that reuses the account territory info section as a standalone page,
    /// with bInsideAccountPage set to false.
    /// </summary>
    internal class DescribeTSFPage : DescribePageConfigBase
    {
        public DescribeTSFPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
        {
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            // The TSF page is not inside an account page.
            return new View.Metadata.AccountTerritoryInfo.DescribeAcctTerrInfoSection(this, bInsideAccountPage: false, section);
        }
    }
}
