/*
 * Lets a control flag itself as a custom related-list control and supply its
 * DescribeRelatedListConfig.
 */
using SeltaVo.View.Metadata;

namespace SeltaVo.ViewModel.ConnectedMode;

public interface ICustomDescRelatedListCtrl
{
    bool IsCustomDescRelatedListCtrl { get; set; }

    DescribeRelatedListConfig GetCustomDescRelatedListCtrl();
}
