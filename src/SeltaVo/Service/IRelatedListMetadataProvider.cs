/*
 * Supplies related list data for a layout section and the settings that disable the New button,
 * and can be cleared.
 */
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.Service
{
    public interface IRelatedListMetadataProvider
    {
        TortenexRelatedListData GetRelatedListData(DescribeLayoutRelatedObjectSection section);
        IEnumerable<DisableRLNew> GetNewBtnSettings();
        void Clear();
    }
}
