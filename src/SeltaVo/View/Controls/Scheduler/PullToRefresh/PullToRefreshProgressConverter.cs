/*
 * Turns a pull-to-refresh progress value into a two-entry dash pattern whose first entry, the
 * visible dash length, grows once the pull passes a threshold.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.Scheduler.PullToRefresh;

internal class PullToRefreshProgressConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, string? language)
    {
        double threshold = 0.2;
        double percentage = 0;
        if (value != null)
        {
            try { percentage = System.Convert.ToDouble(value); }
            catch (Exception) { }
        }
        // Example: progress 0.6 gives (0.6 - 0.2) / 0.8 = 0.5, times 87 = 43.5; anything up to 0.2
        // gives 0, and 1.0 or more caps at 87.
        double travel = Math.Min(1.0, Math.Max(0.0, percentage - threshold) / (1.0 - threshold)) * 87.0;
        DoubleCollection returnValue = new ();
        returnValue.Add(travel);
        returnValue.Add(200);
        return returnValue;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, string? language)
    {
        throw new NotImplementedException();
    }
}
