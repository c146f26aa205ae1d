using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel;
using SeltaVo.View.Controls;
using SeltaVo.Settings;
using SeltaVo.Localization;

namespace SeltaVo.View.Address
{
    public sealed partial class OfficeBestTimes : UserControl
    {
        private VMOfficeBestTimes _OBTData;

        public OfficeBestTimes(VMBase vmData)
        {
            this.InitializeComponent();

            // The view model gets the canvas so it can draw segments onto the grid overlay itself.
            _OBTData = new VMOfficeBestTimes(vmData, CanvasGridOverlay);
            this.DataContext = _OBTData;
            init();
        }

        private void init()
        {
            //Only editable if list and edit mode is available, otherwise hide edit button that is on top of grid
            editButton.Visibility = _OBTData.IsBestTimesEditable ? Visibility.Visible : Visibility.Collapsed;

            //move edit button up its own height so it is in the right location when 12-hour view is not in use
            if (!_OBTData.UseAMPM)
                editButtonGrid.Height = _OBTData.CellSize;

            // Seven rows, indexed 0-6, must line up with the numbered controls in the XAML and
            // with WeekdayBestTimeSegments.
            for (int i = 0; i < 7; i++)
            {
                var itemsControl = this.FindName("WeekdayItemsControl" + i.ToString()) as ItemsControl;
                // Binding the list itself lets segment additions and removals show without
                // rebinding.
                itemsControl.ItemsSource = _OBTData.WeekdayBestTimeSegments[i];

                var headerText = this.FindName("WeekdayHeaderText" + i.ToString()) as TextBlock;
                headerText.Text = _OBTData.DaysOfTheWeek[i]; //Monday, Tuesday, etc.

                var rowNameText = this.FindName("rowName" + i.ToString()) as TextBlock;
                // DOW maps DayOfWeek to grid row, so row i is labelled with the key whose value is
                // i; if no entry matches, FirstOrDefault yields Sunday.
                rowNameText.Text = LocalizationUtils.Culture.DateTimeFormat.GetAbbreviatedDayName(_OBTData.DOW.FirstOrDefault(x => x.Value == i).Key); //Mon, Tue, etc.

                var noRecordsText = this.FindName("noRecordsText" + i.ToString()) as TextBlock;
                noRecordsText.Text = MessageManager.getMessageCatalogWithDefault("NO_RECORDS", MessageCatalogConstants.MSG_CAT_TABLET, "No records to display");
            }

            L_AM.Text = MessageManager.getMessageCatalogWithDefault("L_AM", MessageCatalogConstants.MSG_CAT_OFFICEBESTTIMES, "am");
            L_PM.Text = MessageManager.getMessageCatalogWithDefault("L_PM", MessageCatalogConstants.MSG_CAT_OFFICEBESTTIMES, "pm");
        }

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            editPage.Visibility = Visibility.Visible;
            viewPage.Visibility = Visibility.Collapsed;
        }

        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            editPage.Visibility = Visibility.Collapsed;
            viewPage.Visibility = Visibility.Visible;
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The day index is the last character of the button name, so "addButton3" gives 3;
            // this only works while names end in a single digit 0-6 matching
            // WeekdayBestTimeSegments.
            int dayOfTheWeek = Convert.ToInt32(button.Name.Substring(button.Name.Length - 1, 1));
            var flyout = new TortenexFlyout()
            {
                PlacementTarget = sender as FrameworkElement,
                Placement = PlacementMode.Right,
                HorizontalOffset = 20
            };

            flyout.Closed += flyout_Closed; //We need to know when the flyout closes so we can add a 'no records to show' message if list is empty now
            flyout.Content = new OfficeBestTimePicker(flyout, _OBTData, dayOfTheWeek);
            flyout.IsOpen = true;
        }

        private void editSegment_Click(object sender, RoutedEventArgs e)
        {
            var dayOfTheWeekItemsControl = getDayOfTheWeekItemsControl(sender);
            var bestTimeSeg = (sender as Button).DataContext as VMOfficeBestTimes.OfficeBestTimeSegment;
            // The day comes from the enclosing ItemsControl's name, e.g. "WeekdayItemsControl4"
            // gives 4, not from the button, because template buttons carry no day in their name.
            int dayOfTheWeek = Convert.ToInt32(dayOfTheWeekItemsControl.Name.Substring(dayOfTheWeekItemsControl.Name.Length - 1, 1));
            var flyout = new TortenexFlyout()
            {
                PlacementTarget = sender as FrameworkElement,
                Placement = PlacementMode.Right,
                HorizontalOffset = 20
            };

            flyout.Closed += flyout_Closed; //We need to know when the flyout closes so we can add a 'no records to show' message if list is empty now
            flyout.Content = new OfficeBestTimePicker(flyout, _OBTData, bestTimeSeg, dayOfTheWeek);
            flyout.IsOpen = true;
        }

        private void flyout_Closed(object sender, object e)
        {
            var flyout = sender as TortenexFlyout;
            // Unsubscribe first so each flyout, created per click, is not kept alive by this
            // handler.
            flyout.Closed -= flyout_Closed;

            //When the flyout closes we have to check to see if we need to display the 'no records to show' message
            if (sender == null)
                return;

            // Only picker content knows which day was edited; anything else leaves the 'no
            // records' state unchanged.
            var content = flyout.Content as OfficeBestTimePicker;
            if (content == null)
                return;

            updateNoRecordsTextVisibility(content._dayOfTheWeek);
        }

        private void deleteSegment_Click(object sender, RoutedEventArgs e)
        {
            var dayOfTheWeekItemsControl = getDayOfTheWeekItemsControl(sender);
            var bestTimeSeg = (sender as Button).DataContext as VMOfficeBestTimes.OfficeBestTimeSegment;
            int dayOfTheWeek = Convert.ToInt32(dayOfTheWeekItemsControl.Name.Substring(dayOfTheWeekItemsControl.Name.Length - 1, 1));

            //remove segment from items control
            _OBTData.WeekdayBestTimeSegments[dayOfTheWeek].Remove(bestTimeSeg);
            //update 'no records to show' visibility
            updateNoRecordsTextVisibility(dayOfTheWeek);
            //Redraw canvas grid overlay
            _OBTData.redrawBestTimesSegmentsToCanvas();
            //Save best times field to database
            _OBTData.saveBestTimesFieldToDataBase();
        }

        /// <summary>
        /// Returns the ItemsControl that holds the clicked segment row.
        /// </summary>
        private ItemsControl getDayOfTheWeekItemsControl(object sender)
        {
            // Walks up the visual tree from the clicked template button to the first ItemsControl;
            // returns null if none is found, which the callers then dereference.
            DependencyObject parent = sender as DependencyObject;
            while (parent != null)
            {
                parent = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(parent);
                if (parent is ItemsControl)
                    break;
            }

            return parent as ItemsControl;
        }

        /// <summary>
        /// Shows the 'no records' grid only while the day has no segments.
        /// </summary>
        private void updateNoRecordsTextVisibility(int dayOfTheWeek)
        {
            if (_OBTData.WeekdayBestTimeSegments[dayOfTheWeek].Count == 0)
                (this.FindName("noRecordsGrid" + dayOfTheWeek.ToString()) as Grid).Visibility = Visibility.Visible;
            else
                (this.FindName("noRecordsGrid" + dayOfTheWeek.ToString()) as Grid).Visibility = Visibility.Collapsed;
        }
    }
}
