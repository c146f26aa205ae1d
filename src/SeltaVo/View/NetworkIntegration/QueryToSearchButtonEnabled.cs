/*
 * Enables search only for a query that, after trimming, has at least two characters or matches
 * AppConst.CjkRegex. Null, empty or whitespace-only input disables it, so " a " stays disabled.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.NetworkIntegration
{
  public class QueryToSearchButtonEnabled : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, string language)
    {
      var q = value as string;
      if (string.IsNullOrWhiteSpace(q)) return false;
      q = q.Trim();
      if (q.Length >= 2 || AppConst.CjkRegex.IsMatch(q)) return true;
      return false;
    }
    
    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
      throw new NotSupportedException();
    }
  }
}
