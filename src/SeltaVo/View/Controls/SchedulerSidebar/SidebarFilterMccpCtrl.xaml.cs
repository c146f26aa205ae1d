/*
 * Wraps a nested MCCP filter configuration control: height, refresh, row queries and clearing all
 * pass straight through to it. Its own logic decides which MCCP fields a given filter row may
 * still choose. InitFilterFields must run first, because it stores the view model that
 * GetAvailableFilterLines reads and gives that view model to the nested control before the first
 * refresh.
 */
namespace SeltaVo.View.Controls.SchedulerSidebar
{
    using SeltaVo.ViewModel;
    using SeltaVo.ViewModel.MySchedule;
    using Microsoft.UI.Xaml.Controls;
    using System.Collections.Generic;
    using System.Linq;

    public sealed partial class SidebarFilterMccpCtrl : UserControl
    {
        private VMSchedulerAccountsBase _vm;

        private List<SidebarFilterItem> MccpAvailableFields => _vm.AvailableMccpFilterFields;

        public double MaxContentHeight
        {
            get => mccpFilterConfigCtrl.MaxContentHeight;
            set => mccpFilterConfigCtrl.MaxContentHeight = value;
        }

        public SidebarFilterMccpCtrl()
        {
            this.InitializeComponent();
        }

        public void InitFilterFields(VMSchedulerAccountsBase vm)
        {
            _vm = vm;
            mccpFilterConfigCtrl.InitializeMccpData(_vm);
            RefreshFilterAssignments();
        }

        public void NotifyFieldChanged(SidebarFilterItem filterItem)
        {
            // The changed item is not inspected; any change just triggers a full refresh.
            RefreshFilterAssignments();
        }

        public void RefreshFilterAssignments()
        {
            mccpFilterConfigCtrl.RefreshFilterAssignments();
        }

        public List<SidebarFilterItem> GetCurrentFilterLines(bool bValidOnly = false)
        {
            return mccpFilterConfigCtrl.GetCurrentFilterLines(bValidOnly);
        }

        public List<SidebarFilterItem> GetAvailableFilterLines(SidebarFilterItem currentFilterItem = null)
        {
            // With no row, or a row without MCCP data, the view model's own list object is
            // returned unfiltered.
            if (currentFilterItem == null || !currentFilterItem.MCCP.HasData)
                return MccpAvailableFields;

            var allFilterLines = GetCurrentFilterLines();

            // Keeps fields no other row uses, plus the current row's own field so its existing
            // selection stays in the list.
            var retLines = MccpAvailableFields
                .Where(x => x.EqualsTableAndProperty(currentFilterItem) ||
                            !allFilterLines.Any(f => f.EqualsTableAndProperty(x)))
                .ToList();

            // An empty product or the all-products value hides product-table fields, while a
            // specific product hides channel-table fields instead.
            if (string.IsNullOrEmpty(currentFilterItem.MCCP.ProductId) ||
                currentFilterItem.MCCP.ProductId == "mc_cycle_product_all")
            {
                retLines = retLines.Where(x => x.TableName != "mc_cycle_plan_product__v").ToList();
            }
            else
            {
                retLines = retLines.Where(x => x.TableName != "mc_cycle_plan_channel__v").ToList();
            }

            return retLines;
        }

        public void Clear()
        {
            mccpFilterConfigCtrl.Clear();
        }
    }
}
