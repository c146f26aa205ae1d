/*
 * Draws one week tile of the cycle zoom view, showing a week label and a call count. It is orange
 * with white text when selected and shaded otherwise. The owning grid creates it with its week
 * number and calls UpdateVisuals whenever the data changes.
 */
using System;
using System.Runtime.CompilerServices;
using SeltaVo.View.MySchedule;
using SeltaVo.ViewModel.MySchedule;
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
using Tortenex.CrmDesktop.Common;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class CycleViewZoomItem : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        public static global::Microsoft.UI.Xaml.Controls.SemanticZoom semanticZoomProxy;
        /// <summary>
        /// The tile's week of the cycle, 1 to 12 when CycleViewZoom creates it. It is used both for
        /// the label and for the date set when the tile is tapped.
        /// </summary>
        public int weekNumber = 1;

        public CycleViewZoomItem(int weekNumber)
        {
            this.InitializeComponent();
            this.weekNumber = weekNumber;
        }

        public void UpdateVisuals(bool isSelected, int callCount)
        {
            if (isSelected)
            {
                mainGrid.Background = SchedulerViewInfo.BrushOrange;
                labelWeek.Foreground = SchedulerViewInfo.BrushWhite;
                labelCount.Foreground = SchedulerViewInfo.BrushWhite;
            }
            else
            {
                mainGrid.Background = SchedulerViewInfo.BrushShadeDark;
                labelWeek.Foreground = SchedulerViewInfo.BrushText;
                labelCount.Foreground = SchedulerViewInfo.BrushText;
            }

            labelWeek.Text = SchedulerInfo.LABEL_WEEK + " " + weekNumber.ToString();
            // Only a count of exactly one uses the singular label. Zero and larger counts go
            // through the plural format string, so 0 gives the plural text with 0.
            if (callCount == 1)
                labelCount.Text = SchedulerInfo.LABEL_SingleCall;
            else
                labelCount.Text = String.Format(SchedulerInfo.LABEL_PluralCalls, callCount);
        }
    }
}
