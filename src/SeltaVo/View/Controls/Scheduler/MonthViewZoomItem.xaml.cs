/*
 * A month picker shown as one view of a SemanticZoom, with a Border cell for each month placed by
 * Grid row and column. Tapping a cell turns its grid position into a month number, checks it
 * against the scheduler date range, stores the first day of that month in the shared
 * SemanticZoom's Tag and toggles the zoom. MonthViewZoomItemData supplies the year. The converters
 * take a zero-based month index from the binding parameter and return month names or brushes: the
 * month in SchedulerInfo.MonthViewDate is highlighted, out-of-range months are shaded, and today's
 * month gets an orange border.
 */
#nullable disable
namespace SeltaVo.View.Controls.Scheduler
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Input;
    using System;
    using SeltaVo.Localization;
    using SeltaVo.View.MySchedule;
    using SeltaVo.ViewModel;
    using SeltaVo.ViewModel.MySchedule;
    
    public sealed partial class MonthViewZoomItem : UserControl
    {
        /// <summary>
        /// Static, so every instance shares it; Month_Tapped dereferences it without a null check,
        /// so it must be assigned before any month can be tapped.
        /// </summary>
        public static SemanticZoom semanticZoomProxy;
        
        /// <summary>
        /// Width and height both come from 60% of the window width, so the control is square; they
        /// are read once in the constructor and do not follow later window resizes.
        /// </summary>
        public double ControlWidth
        {
            get { return App.Window.Bounds.Width * 0.6; }
        }
        
        public double ControlHeight
        {
            get { return App.Window.Bounds.Width * 0.6; }
        }
        
        public MonthViewZoomItem()
        {
            this.InitializeComponent();
            this.Height = ControlHeight;
            this.Width = ControlWidth;
        }
        
        void Month_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var border = sender as Border;
            if (border != null)
            {
                var item = border.DataContext as MonthViewZoomItemData;
                if (item != null)
                {
                    var row = Grid.GetRow(border);
                    var column = Grid.GetColumn(border);
                    // Month rows start at grid row 1 with four columns each, e.g. row 2, column 1
                    // gives (1*4)+1+1 = 6 (June); a cell outside rows 1 to 3 or columns 0 to 3
                    // yields a month outside 1 to 12 and the DateTime constructor throws.
                    var monthCode = ((row - 1) * 4) + column + 1;
                    // Months outside the allowed scheduler range are ignored: the view is not
                    // toggled and the Tag is left unchanged.
                    if (!SchedulerInfo.IsOverDateRangeInSchedulerMode(new DateTime(item.Year.Year, monthCode, 1)))
                    {
                        // The Tag carries the chosen month to whatever reacts to the zoom toggle,
                        // so it is set before ToggleActiveView.
                        semanticZoomProxy.Tag = new DateTime(item.Year.Year, monthCode, 1);
                        semanticZoomProxy.ToggleActiveView();
                    }
                }
            }
        }
    }
    
    public class MonthViewZoomItemData : SeltaVo.ViewModel.TortenexObservableObject
    {
        /// <summary>
        /// Only the Year component of this value is read by the converters and the tap handler;
        /// month and day are ignored.
        /// </summary>
        private DateTime _year = DateTime.Today;
        
        public DateTime Year
        {
            get
            {
                return this._year;
            }
            set
            {
                this._year = value;
                // Raising the change lets bindings on this item, including those running the
                // converters below, re-evaluate for the new year.
                this.RaisePropertyChanged("Year");
            }
        }
        
        public string LabelYear
        {
            get
            {
                return LocalizationUtils.LocaleGetYear(this.Year);
            }
        }
        
        private string GetMonthLabel(int month)
        {
            // MonthNames is zero-based, so index 0 is January.
            return LocalizationUtils.Culture.DateTimeFormat.MonthNames[month];
        }
    }
    
    public class LabelMonthConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            if (parameter != null)
            {
                // The parameter is the zero-based month index as text; a non-numeric parameter
                // makes int.Parse throw.
                int monthIndex = int.Parse(parameter.ToString());
                return LocalizationUtils.Culture.DateTimeFormat.MonthNames[monthIndex];
            }
            
            return null;
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            // Bindings using this converter are display-only, so the value is passed back
            // unchanged.
            return value;
        }
    }
    
    public class BackgroundColorConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            MonthViewZoomItemData data = obj as MonthViewZoomItemData;
            
            if (data != null && parameter != null)
            {
                var activeMonthYear = SchedulerInfo.MonthViewDate;
                
                if (activeMonthYear.Year.Equals(data.Year.Year))
                {
                    // The parameter is zero-based while DateTime.Month is one-based, hence the +1;
                    // parameter "2" matches March.
                    if ((int.Parse(parameter.ToString()) + 1) == SchedulerInfo.MonthViewDate.Month)
                    {
                        return SchedulerViewInfo.BrushOrange;
                    }
                }
            }
            
            // Only reached when the cell is not the active month, so the orange highlight takes
            // priority over the range shading.
            if (SchedulerInfo.IsSchedulerMode && data != null && parameter != null)
            {
                int monthCode = int.Parse(parameter.ToString()) + 1;
                if (SchedulerInfo.IsOverDateRangeInSchedulerMode(new DateTime(data.Year.Year, monthCode, 1)))
                {
                    return SchedulerViewInfo.BrushShadeLight;
                }
            }
            
            // The default brush covers a null item, a missing parameter, and in-range months that
            // are not active.
            return SchedulerViewInfo.BrushShadeDark;
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }
    
    public class ForegroundColorConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            MonthViewZoomItemData data = obj as MonthViewZoomItemData;
            
            if (data != null && parameter != null)
            {
                var activeMonthYear = SchedulerInfo.MonthViewDate;
                
                if (activeMonthYear.Year.Equals(data.Year.Year))
                {
                    if ((int.Parse(parameter.ToString()) + 1) == SchedulerInfo.MonthViewDate.Month)
                    {
                        return SchedulerViewInfo.BrushWhite;
                    }
                }
            }
            
            return SchedulerViewInfo.BrushText;
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }
    
    public class BorderColorConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            MonthViewZoomItemData data = obj as MonthViewZoomItemData;
            
            if (data != null && parameter != null)
            {
                // Unlike the other converters, this one compares against today's date rather than
                // SchedulerInfo.MonthViewDate.
                var todayYear = DateTime.Today;
                
                if (todayYear.Year.Equals(data.Year.Year))
                {
                    if ((int.Parse(parameter.ToString()) + 1) == DateTime.Today.Month)
                    {
                        return SchedulerViewInfo.BrushOrange;
                    }
                }
            }
            
            // Returning null leaves the cell without a border brush.
            return null;
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
