/*
 * Shows a twelve-week cycle as a 3-by-4 grid of tiles. UpdateData totals the day entries per cycle
 * week and highlights the current date's week. Tapping a tile puts that week's start date in
 * semanticZoomProxy's Tag and toggles the zoom view.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using SeltaVo.View.MySchedule;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class CycleViewZoom : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// Must be set by the owner before any tile is tapped, since item_Tapped uses it without a
        /// null check.
        /// </summary>
        public global::Microsoft.UI.Xaml.Controls.SemanticZoom semanticZoomProxy;
        
        /// <summary>
        /// Tiles are kept in creation order, so a tile's list index equals its weekNumber minus 1,
        /// which UpdateData uses to pair tiles with counts.
        /// </summary>
        List<CycleViewZoomItem> listZoomItems = new List<CycleViewZoomItem>();

        public CycleViewZoom()
        {
            this.InitializeComponent();

            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    // Week numbers run row-major from 1 to 12: row 1, column 2 gives 1*4+2+1 = 7.
                    var zoomItem = new CycleViewZoomItem((row * 4) + col + 1);
                    Grid.SetRow(zoomItem, row);
                    Grid.SetColumn(zoomItem, col);
                    mainGrid.Children.Add(zoomItem);
                    zoomItem.Tapped += item_Tapped;

                    listZoomItems.Add(zoomItem);
                }
            }
        }

        public void UpdateData(ObservableCollection<DayViewData> data, DateTime curDate)
        {
            int[] counts = new int[12];
            int selectedIndex = SchedulerInfo.GetCycleWeek(curDate) - 1;

            foreach (var viewData in data)
            {
                int idx = viewData.CycleWeekNumber - 1;
                // Entries with a cycle week outside 1 to 12 are ignored.
                if(idx>= 0 && idx < 12)
                    counts[idx] += viewData.DayData.Count;
            }
            int index = 0;
            foreach (var zoomItem in listZoomItems)
            {
                zoomItem.UpdateVisuals(selectedIndex == (zoomItem.weekNumber-1), counts[index]);
                index++;
            }

        }

        void item_Tapped(object sender, TappedRoutedEventArgs e)
        {
            CycleViewZoomItem item = sender as CycleViewZoomItem;
            if(item!=null)
            {
                // Week n starts (n-1)*7 days after the cycle base date, so week 3 maps to the base
                // date plus 14 days.
                semanticZoomProxy.Tag = SchedulerInfo.BaseCycleDate.AddDays((item.weekNumber-1)*7); 
                semanticZoomProxy.ToggleActiveView();
            }
        }
    }
}
