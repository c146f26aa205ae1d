/*
 * Formats a count for display, capped at Limit. With Limit 99, 42 shows as "42", while 99 or 150
 * show as "99+". The value must be a boxed int.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.NetworkIntegration
{
  public class CountToCountPlus : IValueConverter
  {
    public int Limit { get; set; }
    public object Convert(object value, Type targetType, object parameter, string language)
    {
      if ((int)value < Limit) return $"{value}";
      return $"{Limit}+";
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
      throw new NotSupportedException();
    }
  }
}
