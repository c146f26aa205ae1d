using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace ClmPlayer.View.Converter;

/// <summary>
/// Passes a value through, but turns null into DependencyProperty.UnsetValue so the target keeps
/// its own default (or the binding's fallback) instead of being set to null.
/// </summary>
public sealed class NullToDependencyPropertyUnsetConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		return value ?? DependencyProperty.UnsetValue;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		return value == DependencyProperty.UnsetValue ? null : value;
	}
}
