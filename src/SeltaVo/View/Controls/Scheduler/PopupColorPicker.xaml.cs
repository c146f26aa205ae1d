/*
 * Lets the user pick a color from a palette in a flyout, in one of two modes chosen by the
 * constructor used. For a calendar call, the tapped swatch's brush becomes the call's stored
 * color, which is saved, then a sync send is triggered and the hosting view is redrawn. For an
 * account list, a code taken from the tapped element's name is written to the list's Icon and
 * nothing is saved. Either way the flyout is hidden afterwards.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.Repository;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Utility;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.Sync;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupColorPicker : UserControl
    {
        private object parentView;
        private VMCalendarItem data;
        /// <summary>
        /// Brushes exposed for the XAML to bind swatches to; DataContext is the control itself, so
        /// these resolve.
        /// </summary>
        public Brush ColorCalendarRed => ColorUtils.ColorCalendarRed;
        public Brush ColorCalendarTeal => ColorUtils.ColorCalendarTeal;
        public Brush ColorCalendarSteel => ColorUtils.ColorCalendarSteel;
        public Brush ColorCalendarDarkRed => ColorUtils.ColorCalendarDarkRed;
        public Brush ColorCalendarDarkTeal => ColorUtils.ColorCalendarDarkTeal;
        public Brush ColorCalendarOrange => ColorUtils.ColorCalendarOrange;
        public Brush ColorCalendarOlive => ColorUtils.ColorCalendarOlive;
        public Brush ColorCalendarDarkSteel => ColorUtils.ColorCalendarDarkSteel;
        public Brush ColorCalendarDarkOrange => ColorUtils.ColorCalendarDarkOrange;
        public Brush ColorCalendarDarkOlive => ColorUtils.ColorCalendarDarkOlive;
        public Brush ColorCalendarPeach => ColorUtils.ColorCalendarPeach;
        public Brush ColorCalendarBlue => ColorUtils.ColorCalendarBlue;
        public Brush ColorCalendarGray => ColorUtils.ColorCalendarGray;
        public Brush ColorCalendarDarkPeach => ColorUtils.ColorCalendarDarkPeach;
        public Brush ColorCalendarDarkBlue => ColorUtils.ColorCalendarDarkBlue;
        public Brush ColorCalendarYellow => ColorUtils.ColorCalendarYellow;
        public Brush ColorCalendarPurple => ColorUtils.ColorCalendarPurple;
        public Brush ColorCalendarDarkGray => ColorUtils.ColorCalendarDarkGray;
        public Brush ColorCalendarDarkYellow => ColorUtils.ColorCalendarDarkYellow;
        public Brush ColorCalendarDarkPurple => ColorUtils.ColorCalendarDarkPurple;
        public Brush ColorCalendarGreen => ColorUtils.ColorCalendarGreen;
        public Brush ColorCalendarMaroon => ColorUtils.ColorCalendarMaroon;
        public Brush ColorCalendarBlack => ColorUtils.ColorCalendarBlack;
        public Brush ColorCalendarDarkGreen => ColorUtils.ColorCalendarDarkGreen;
        public Brush ColorCalendarDarkMaroon => ColorUtils.ColorCalendarDarkMaroon;
        public Brush ColorCalendarDefault => ColorUtils.ColorCalendarDefault;
        public Brush ColorOutlookCalendarDefault => ColorUtils.ColorOutlookCalendarDefault;
        public string DefaultColorText => ColorUtils.Text_Clear;
        /// <summary>
        /// Call mode: vmAccountData stays null, which is what both tap handlers test to send a pick
        /// to SetCallColor.
        /// </summary>
        public PopupColorPicker(VMCalendarItem data, Flyout parentFlyout, Object parentView)
        {
            this.data = data;
            this.parentFlyout = parentFlyout;
            this.parentView = parentView;
            this.DataContext = this;
            InitializeComponent();
        }
        private Flyout parentFlyout;
        /// <summary>
        /// Account mode: data and parentView stay null, so every tap must go to SetAccountListColor
        /// before SetCallColor could touch them.
        /// </summary>
        public PopupColorPicker(VMAccounts vmAccountData, AccountList accountList, Flyout parentFlyout)
        {
            this.vmAccountData = vmAccountData;
            this.accountList = accountList;
            this.parentFlyout = parentFlyout;
            this.DataContext = this;
            InitializeComponent();
            //账户列表不显示颜色是无色框
            ColorPickerGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
        }
        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Only taps whose original source is a StackPanel count; any other source does
            // nothing.
            StackPanel origin = e.OriginalSource as StackPanel;
            if(origin != null)
            {
                if(vmAccountData != null)
                {
                    // The color code is the element's name minus its first character, e.g. a name
                    // "c7" gives "7".
                    SetAccountListColor(origin.Name.Substring(1));
                    return;
                }
                // In call mode the swatch's own Background brush is the chosen color.
                SetCallColor(origin.Background);
            }
        }

        private void SetCallColor(Brush brush)
        {
            // The brush is translated to the stored color value, and the call is flagged as
            // changed before saving.
            data.CallData.color__v = ColorUtils.TranslateCustomColor(brush);
            data.CallData.IsChanged_vod = true;
            var dataService = DataServiceFactory.GetInstance();
            // ObjectName and SelectFields are set just before Save, naming the object and the one
            // field being saved.
            dataService.ObjectName = "call2__v";
            dataService.SelectFields = new HashSet<string>() { "color__v" };
            dataService.Save(data.CallData, null);
            RealTimeSyncUtils.TriggerAutoSend();
            // The flyout is hidden before the redraw; only the listed view types are refreshed,
            // and any other parentView is left as is.
            parentFlyout.Hide();
            if (parentView is WeekView)
            {
                ((WeekView)parentView).RefreshDisplay(false);
            }
            else if (parentView is MonthControl)
            {
                ((MonthControl)parentView).RefreshDisplay(false);
            }
            else if (parentView is MonthDayPopup)
            {
                ((MonthDayPopup)parentView).RefreshDisplay(false);
                // A day popup inside a month view also redraws that month; the as-cast yields null
                // and skips this when its ParentView is anything else.
                var w = ((MonthDayPopup)parentView).ParentView as MonthControl;
                if (w != null) w.RefreshDisplay(false);
            }
            else if (parentView is ListSchedulerView)
            {
                ((ListSchedulerView)parentView).RefreshDisplay(false);
            }
        }

        private VMAccounts vmAccountData;
        private AccountList accountList;
        private void SetAccountListColor(string colorNum)
        {
            // The account list's Icon takes the color code.
            accountList.Icon = colorNum;
            parentFlyout.Hide();
        }

        private void TextBlock_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Uses sender rather than OriginalSource, so a tap on any part of the text block
            // counts.
            var origin = sender as TextBlock;
            if (origin != null)
            {
                if (vmAccountData != null)
                {
                    SetAccountListColor(origin.Name.Substring(1));
                    return;
                }
                // In call mode this option resets the call to ColorCalendarDefault through the
                // same save and refresh path.
                SetCallColor(ColorCalendarDefault);
            }
        }
    }

}
