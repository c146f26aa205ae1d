/*
 * Maps a HealthStatus value to a brush for binding: green for Healthy, red for a non-empty sync
 * queue, rejected data or an unsafe upload, and black otherwise.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.ViewModel.SettingsPane;

namespace SeltaVo.View.SettingsPane;

public class DbHealthStatusColorConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		switch ((HealthStatus)value)
		{
			case HealthStatus.Healthy:
				return new SolidColorBrush(Microsoft.UI.Colors.Green);
			case HealthStatus.SyncQueueNonEmpty:
			case HealthStatus.DataRejected:
			case HealthStatus.NotSafeForUpload:
				return new SolidColorBrush(Microsoft.UI.Colors.Red);
			default:
				return new SolidColorBrush(Microsoft.UI.Colors.Black);
		}
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		// The reverse conversion returns a black brush whatever the input.
		return new SolidColorBrush(Microsoft.UI.Colors.Black);
	}
}
