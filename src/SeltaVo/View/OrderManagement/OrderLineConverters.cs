/*
 * Binding converters that turn a LineIcon value into what an order line row shows for its icon.
 * Two converters map the same six LineIcon values to SVG image sources: one loads the _White
 * assets and the other the plain ones. The third converter returns a visibility that hides the
 * icon area when there is no icon. All three are one-way, and each ConvertBack throws.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using SeltaVo.ViewModel.OrderManagement.Assortment;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.View.OrderManagement {
	public class LineIconToImageSelectedConverter : IValueConverter {
		/// <summary>
		/// The image sources are static, so all instances of this converter and every row bound to
		/// the same icon share one SvgImageSource per asset, created when the class is first used.
		/// </summary>
		private static SvgImageSource _contractImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Knowledge_White.svg"));
		private static SvgImageSource _kitItemImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Unknown_White.svg"));
		private static SvgImageSource _upSellImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Up_White.svg"));
		private static SvgImageSource _multImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_PrintAllPages_White.svg"));
		private static SvgImageSource _warnImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Warning_White.svg"));
		private static SvgImageSource _errImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Error_White.svg"));

		public object Convert(object value, Type targetType, object parameter, string language) {
			// A value that is not a LineIcon, including null, yields null, which leaves the bound
			// image empty.
			if (!(value is LineIcon)) {
				return null;
			}
			LineIcon lineIcon  = (LineIcon)value;
			ImageSource imageSource = null;

			// Only six values are mapped; LineIcon.None or any unlisted value leaves imageSource
			// null, so no image is shown.
			switch (lineIcon) {
				case LineIcon.Contract:
					imageSource = _contractImage;
					break;
				case LineIcon.Error:
					imageSource = _errImage;
					break;
				case LineIcon.KitItem:
					imageSource = _kitItemImage;
					break;
				case LineIcon.Multiple:
					imageSource = _multImage;
					break;
				case LineIcon.UpSell:
					imageSource = _upSellImage;
					break;
				case LineIcon.Warning:
					imageSource = _warnImage;
					break;
			}

			return imageSource;
		}

		/// <summary>
		/// A two-way binding that writes back through this converter throws here.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, string language) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Uses the same mapping as LineIconToImageSelectedConverter but with the non-white assets, so
	/// a new LineIcon case has to be added to both switches to appear in both states.
	/// </summary>
	public class LineIconToImageConverter : IValueConverter {
		private static SvgImageSource _contractImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Knowledge.svg"));
		private static SvgImageSource _kitItemImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Unknown.svg"));
		private static SvgImageSource _upSellImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Up.svg"));
		private static SvgImageSource _multImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_PrintAllPages.svg"));
		private static SvgImageSource _warnImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Warning.svg"));
		private static SvgImageSource _errImage = new SvgImageSource(new System.Uri(@"ms-appx:///CRMDesktopResources/Assets/SVG_OMLine_Error.svg"));

		public object Convert(object value, Type targetType, object parameter, string language) {
			if (!(value is LineIcon)) {
				return null;
			}
			LineIcon lineIcon = (LineIcon)value;
			ImageSource imageSource = null;

			switch (lineIcon) {
				case LineIcon.Contract:
					imageSource = _contractImage;
					break;
				case LineIcon.Error:
					imageSource = _errImage;
					break;
				case LineIcon.KitItem:
					imageSource = _kitItemImage;
					break;
				case LineIcon.Multiple:
					imageSource = _multImage;
					break;
				case LineIcon.UpSell:
					imageSource = _upSellImage;
					break;
				case LineIcon.Warning:
					imageSource = _warnImage;
					break;
			}

			return imageSource;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Returns Collapsed for input that is not a LineIcon or is LineIcon.None, and Visible for
	/// every other LineIcon value.
	/// </summary>
	public class LineIconToVisibilityConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, string language) {
			if (!(value is LineIcon)) {
				return Microsoft.UI.Xaml.Visibility.Collapsed;
			}

			if ((LineIcon)value == LineIcon.None) {
				return Microsoft.UI.Xaml.Visibility.Collapsed;
			}

			return Microsoft.UI.Xaml.Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language) {
			throw new NotImplementedException();
		}
	}
}
