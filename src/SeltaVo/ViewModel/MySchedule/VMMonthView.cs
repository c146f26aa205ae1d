/*
 * Keeps the month view's sidebar visibility as a bindable property. Each new instance starts from
 * a static flag shared by all instances, and the parent scheduler view model is stored when the
 * instance is constructed.
 */
using DynamicData;
using SeltaVo.DataAccess;
using SeltaVo.Localization;
using SeltaVo.Location;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Search;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using SeltaVo.Repository.Repositories;
using SeltaVo.Services.Analytics;
using SeltaVo.Utilities.Settings;
using SeltaVo.View;
using SeltaVo.View.Call;
using SeltaVo.View.MyScheduler;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Utilities;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Universal.Services;

namespace SeltaVo.ViewModel.MySchedule
{
    public class VMMonthView : TortenexObservableObject
    {
        private VMScheduler _parentVM;
        private bool _isSideBarVisible;
        /// <summary>
        /// Static, so one value is shared by every instance and outlives any single view model; it
        /// is read only in the constructor, and changing IsSideBarVisible does not write back to it
        /// here.
        /// </summary>
        public static bool IsSidebarOpenedPreviously = false;

        public VMMonthView(VMScheduler parentVM)
        {
            _parentVM = parentVM;
            // Seeding from the shared flag lets a newly built month view reopen the sidebar if the
            // flag was set before this instance existed.
            _isSideBarVisible = IsSidebarOpenedPreviously;
        }

        public bool IsSideBarVisible
        {
            get => _isSideBarVisible;
            set => SetProperty(ref _isSideBarVisible, value);
        }
    }
}
