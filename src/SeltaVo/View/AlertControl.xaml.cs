/*
 * Holds shared alert background brushes read from application resources: transparent for normal,
 * and the critical and caution system brushes for urgent and important.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View
{
    public class AlertColors
    {
        public static Brush colorNormal = Microsoft.UI.Xaml.Application.Current.Resources["Transparent"] as SolidColorBrush;
        public static Brush colorUrgent = Microsoft.UI.Xaml.Application.Current.Resources["SystemFillColorCriticalBrush"] as SolidColorBrush;
        public static Brush colorImportant = Microsoft.UI.Xaml.Application.Current.Resources["SystemFillColorCautionBrush"] as SolidColorBrush;
    }
}
