using Microsoft.UI.Xaml.Data;
using System;

namespace ClmPlayer.View.Converter;

/// <summary>
/// The margin of the left drop indicator: inset at top and bottom (DropIndicatorMargins).
/// </summary>
public sealed class LeftDropIndicatorMargin : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		return DropIndicatorMargins.LeftRightDropIndicatorMargin;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		throw new NotSupportedException();
	}
}

/// <summary>
/// The margin of the top and bottom drop indicators (DropIndicatorMargins).
/// </summary>
public sealed class TopBottomDropIndicatorMargin : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		return DropIndicatorMargins.TopBottomDropIndicatorMargin;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		throw new NotSupportedException();
	}
}
