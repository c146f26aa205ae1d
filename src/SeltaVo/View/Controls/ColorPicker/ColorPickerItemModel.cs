/*
 * Wraps one swatch: it resolves a brush from the application resources by key and carries the
 * picklist name and a selection flag. Each property raises a change notification only on a real
 * change, so bindings and the template selector react. IconToColorPickerItemModelConverter turns a
 * bound value into a fresh item through AccountList and the picker's reverse map. It converts back
 * through the item's ColorName.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using System.Diagnostics;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.ColorPicker
{
    [DebuggerDisplay("ColorName = {ColorName}, IsSelected = {IsSelected}")]
    public class ColorPickerItemModel : TortenexObservableObject
	{
		/// <summary>
		/// Any exception here is swallowed. If the resource lookup throws, the name and flag
		/// assignments after it are skipped, leaving an item with no ColorName that matches no
		/// swatch.
		/// </summary>
		public ColorPickerItemModel(string brushName, string tortenexColorName, bool isSelected = false)
		{
			try
			{
				ColorBrush = Application.Current.Resources[brushName] as SolidColorBrush;
				ColorName = tortenexColorName;
				IsSelected = isSelected;
			}
			catch (Exception)
			{
			}
		}

		private SolidColorBrush _colorBrush;
		public SolidColorBrush ColorBrush
		{
			get
			{
				return _colorBrush;
			}
			set
			{
				if (_colorBrush != value)
				{
					_colorBrush = value;
					RaisePropertyChanged(nameof(ColorBrush));
				}
			}
		}

		private string _colorName;
		public string ColorName
		{
			get
			{
				return _colorName;
			}
			set
			{
				if (_colorName != value)
				{
					_colorName = value;
					RaisePropertyChanged(nameof(ColorName));
				}
			}
		}

		/// <summary>
		/// Assigning the current value raises nothing, so the template selector's handler fires
		/// only on a real change.
		/// </summary>
		private bool _isSelected;
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					RaisePropertyChanged(nameof(IsSelected));
				}
			}
		}
	}

	public class IconToColorPickerItemModelConverter : IValueConverter
	{
		/// <summary>
		/// Returns null for unset or null input, an empty name or a name missing from the reverse
		/// map. Otherwise it returns a new unselected item, which the picker matches to its own
		/// instance by ColorName.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, string language)
		{

			if (value == DependencyProperty.UnsetValue || value == null)
			{
				return null;
			}

			var colorName = AccountList.getColorName(value as string);
			string convertedValue;
			if (!string.IsNullOrEmpty(colorName) && ColorPicker.ColorPicklistValueToBrushName.TryGetValue(colorName, out convertedValue))
			{
				return new ColorPickerItemModel(convertedValue, colorName, false);
			}
			return null;
		}
		/// <summary>
		/// Yields the string "0" for null, unset or non-item input, and otherwise the value
		/// AccountList gives for the item's ColorName.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{

			if (value == DependencyProperty.UnsetValue || value == null)
			{
				return "0";
			}

			var colorPickerItemModel = value as ColorPickerItemModel;
			if (colorPickerItemModel != null)
			{
				return AccountList.getColorValue(colorPickerItemModel.ColorName);
			}
			return "0";
		}
	}
}
