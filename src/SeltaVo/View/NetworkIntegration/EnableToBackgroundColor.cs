/*
 * Maps an enabled flag to a background brush from the application resources. True picks the ColorV
 * brush, while false, null or any non-bool value picks ColorD.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.NetworkIntegration
{
  public class EnableToBackgroundColor : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, string language)
    {
      var l = value as bool?;
      if (l != null && (bool)l) return Application.Current.Resources["ColorV"] as SolidColorBrush;
      return Application.Current.Resources["ColorD"] as SolidColorBrush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
      throw new NotSupportedException();
    }
  }
}
