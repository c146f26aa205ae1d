/*
 * Holds XAML value converters for the home page. Two of them map a home page VM to its full widget
 * or to the widget's zoomed-out tile, and the third turns a DateTime into a localized
 * date-and-time string. Each one's ConvertBack returns its input unchanged, so these bindings are
 * meant to run one way.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.View.HomePage;
using SeltaVo.View.HomePage.MultiChannel;

namespace SeltaVo.ViewModel.HomePage
{
	public class HomePageContentConverter : IValueConverter
	{
		public object Convert(object obj, Type targetType, object parameter, string language)
		{
			object result;
			// Any input that is not an IHomePageVM, null included, binds to no content.
			if (obj is IHomePageVM)
			{
				result = (obj as IHomePageVM).HomePageWidget;
			}
			else
			{
				result = null;
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			return value;
		}
	}
	public class HomePageZoomContentConverter : IValueConverter
	{
		public object Convert(object obj, Type targetType, object parameter, string language)
		{
			object result;
			if (obj is IHomePageVM)
			{
				// This reads TileUI straight off HomePageWidget, so every VM bound here must have
				// a widget.
				result = (obj as IHomePageVM).HomePageWidget.TileUI;
			}
			else
			{
				// Input that is not a VM gets a new, empty HPZoomTile, so the zoomed view always
				// has an element to show.
				result = new HPZoomTile();
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			return value;
		}
	}
	public class DateToDateTimeStringConverter : IValueConverter
	{
		public object Convert(object obj, Type targetType, object parameter, string language)
		{
			bool flag = false;
			DateTime dateTime = DateTime.Today;
			// A boxed DateTime also passes the DateTime? test, so any non-null DateTime is handled
			// in this branch; null and any other type end up as an empty string.
			bool flag2 = obj is DateTime?;
			if (flag2)
			{
				DateTime? dateTime2 = obj as DateTime?;
				bool hasValue = dateTime2.HasValue;
				if (hasValue)
				{
					dateTime = dateTime2.Value;
					flag = true;
				}
			}
			else
			{
				bool flag3 = obj is DateTime;
				if (flag3)
				{
					dateTime = (DateTime)obj;
					flag = true;
				}
			}
			bool flag4 = flag;
			string result;
			if (flag4)
			{
				// The text is the culture's short date ("d"), then two spaces, then the culture's
				// short time pattern, both formatted with the app's localization culture rather
				// than the binding's language argument.
				result = Localization.LocalizationUtils.DateToString(dateTime, "d") + "  " + Localization.LocalizationUtils.DateToString(dateTime, Localization.LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
			}
			else
			{
				result = "";
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			return value;
		}
	}
}
