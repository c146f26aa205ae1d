using Metadata.SeltaVo.Metadata.VaultLayout;

using SeltaVo.ViewModel.EM.PLE;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// Pairs a PLECriteria with the DescribeLayout resolved for it, so consumers can read either
    /// the criteria or the layout from one value.
    /// </summary>
    internal record EMResolvedLayout(PLECriteria Criteria, DescribeLayout Layout);
}
