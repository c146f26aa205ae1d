/*
 * Related list for inventory monitoring lines that keeps the base default sort parameters but
 * clears the sort field name.
 */
using SeltaVo.ViewModel;

namespace SeltaVo.View.InventoryMonitor
{
    class InvMonLineRelatedListView : TortenexRelatedList
    {
        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            var param = base.GetDefaultSortColumn();
            param.SortFieldName = string.Empty;
            return param;
        }
    }
}
