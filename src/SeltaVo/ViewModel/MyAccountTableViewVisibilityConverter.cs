/*
 * Collapses a column when its index (given as the converter parameter) has no HeaderColumn, no
 * field metadata, or zero width, and shows it otherwise; the bound value is ignored.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.ViewModel
{
	public class MyAccountTableViewVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, string language)
		{
			int columnIndex = int.Parse(parameter.ToString());
			HeaderColumn column = MyAccountValueConverter.HeaderData.GetHeaderColumnByIndex(columnIndex);
			if (column == null || column.FieldInfo == null || column.Width.Value == 0)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			throw new NotSupportedException();
		}
	}
}
