/*
 * Turns task counts into the content of a home page tile. It takes an HPDataTask, or a widget
 * whose RelatedVM is one, and builds a one-row Grid with an equal-width star column for each icon.
 * The Grid holds one icon for current tasks and one for overdue tasks when their counts are above
 * zero, or a single "none" icon otherwise. ConvertBack hands the value back unchanged.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage
{
    public class TaskIconContentConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            // Any other input, including null, leaves dataTasks null, so only the "none" icon is
            // built, with empty text.
            var dataTasks = obj as HPDataTask ?? (obj as IHomePageWidget)?.RelatedVM as HPDataTask;

            var grid = new Grid();
            SeltaVo.View.Utility.ViewUtils.AddRowDefinition(grid, 1, GridUnitType.Star);
            // Counts the columns added so far and doubles as the next column index. For example,
            // with 0 current and 3 overdue tasks, the overdue icon lands in column 0.
            int i = 0;
            if (dataTasks != null && dataTasks.TaskCountCurrent > 0)
            {
                SeltaVo.View.Utility.ViewUtils.AddColumnDefinition(grid, 1, GridUnitType.Star);

               var iconControl = new HPZoomIconTask { Text = dataTasks.LabelCurrent, Count = dataTasks.TaskCountCurrent, BackgroundColor = dataTasks.BrushCurrent };
                Grid.SetColumn(iconControl, i);
                grid.Children.Add(iconControl);
                i++;
            }

            if (dataTasks != null && dataTasks.TaskCountOverdue > 0)
            {
                SeltaVo.View.Utility.ViewUtils.AddColumnDefinition(grid, 1, GridUnitType.Star);
                
                var iconControl = new HPZoomIconTask { Text = dataTasks.LabelOverdue, Count = dataTasks.TaskCountOverdue, BackgroundColor = dataTasks.BrushOverdue };
                Grid.SetColumn(iconControl, i);
                grid.Children.Add(iconControl);
                i++;
            }

            // Reached when neither count is above zero or no task data was found, so the grid is
            // never returned empty.
            if (i == 0)
            {
                var labelNone = (dataTasks != null) ? dataTasks.LabelNone : String.Empty;

                SeltaVo.View.Utility.ViewUtils.AddColumnDefinition(grid, 1, GridUnitType.Star);
                
                var iconControl = new HPZoomIconNone { Text = labelNone };
                Grid.SetColumn(iconControl, i);
                grid.Children.Add(iconControl);
                i++;
            }
            return grid;            
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
