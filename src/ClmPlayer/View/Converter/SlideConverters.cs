/*
 * Turns slide-thumbnail view-model values into XAML display values: font weights, visibilities,
 * grid heights, corner radii, margins, brushes, images and list selection modes. Apart from
 * brushes or a file service created once per instance, the converters hold no state, so one
 * instance can serve every thumbnail bound to it. Input of an unexpected type falls through to a
 * neutral result, such as Collapsed, zero size, Normal weight or a default brush. The four drop
 * indicator converters pass a fixed side to the shared DropIndicatorToColor helper, and the margin
 * converter picks between thickness values defined in DropIndicatorMargins. Every ConvertBack
 * ignores its input and returns a fixed value.
 */
using CommonServiceLocator;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Models;
using MelneDor.Common.Wrappers.Handler;
using System;
using Windows.UI;
using Microsoft.UI.Xaml.Markup;
using ClmPlayer.ViewModel;

namespace ClmPlayer.View.Converter;

/// <summary>
/// A converter that converts a boolean value to FontWeight.
/// True converts to SemiBold, False converts to Normal.
/// </summary>
public sealed class SelectedToIndexFontWeightConverter : IValueConverter
{
	public object Convert( object value, Type targetType, object parameter, string language )
	{
		// Both the type test and the value must hold: null, a non-bool or false all give Normal
		// weight.
		if (value is bool && (bool)value)
			return FontWeights.SemiBold;

		return FontWeights.Normal;
	}

    /// <summary>
    /// Not used. Always returns the normal font weight.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="language"></param>
    /// <returns></returns>
    public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return FontWeights.Normal;
	}
}

/// <summary>
/// This converter converts the current thumbnail state to the visibility of the slide number
/// </summary>
public sealed class ThumbState2SlideNumberVisibility : IValueConverter
{
    /// <summary>
    /// This value comes from MainThumbnailState.
    /// Returns visible, if the state ==> MainPresSlide
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="language"></param>
    /// <returns></returns>
    public object Convert( object value, Type targetType, object parameter, string language )
	{
		// Only the MainPresSlide state shows the number; every other state, null or a value of
		// another type collapses it.
		if (value is PresenterViewThumbnailState)
		{
			PresenterViewThumbnailState currentValue = (PresenterViewThumbnailState)value;

			if (currentValue == PresenterViewThumbnailState.MainPresSlide)
				return Visibility.Visible;
		}

		return Visibility.Collapsed;
	}

	/// <summary>
	/// Not used
	/// </summary>
	/// <param name="value"></param>
	/// <param name="targetType"></param>
	/// <param name="parameter"></param>
	/// <param name="language"></param>
	/// <returns></returns>
	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return PresenterViewThumbnailState.MainPresSlide;
	}
}

/// <summary>
/// This converter delivers the height base on the thumb state 
/// </summary>
public sealed class ThumbState2GroupedImageHeight : IValueConverter
{
	public object Convert( object value, Type targetType, object parameter, string language )
	{
		if (value is PresenterViewThumbnailState)
		{
			PresenterViewThumbnailState currentValue = (PresenterViewThumbnailState)value;
			// A grouped sub-presentation slide gets a fixed 9-pixel row; every other state or type
			// gives a zero-height row, so the grouped image area takes no space.
			if (currentValue == PresenterViewThumbnailState.GroupedSubPresSlide)
				return new GridLength(9);
		}

        return new GridLength(0);
    }

	/// <summary>
	/// not used
	/// </summary>
	/// <param name="value"></param>
	/// <param name="targetType"></param>
	/// <param name="parameter"></param>
	/// <param name="language"></param>
	/// <returns></returns>
	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return PresenterViewThumbnailState.GroupedSubPresSlide;
	}
}

public sealed class SubPresSlideBorder2Visibility : IValueConverter
{
    public object Convert( object value, Type targetType, object parameter, string language )
	{
		if (value is SubPresSlideGrouping)
		{
			SubPresSlideGrouping currentValue = (SubPresSlideGrouping)value;
			// Any grouping member other than None, such as FirstInGroup or LastInGroup, shows the
			// border.
			if (currentValue != SubPresSlideGrouping.None)
				return Visibility.Visible;
		}

		return Visibility.Collapsed;
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return SubPresSlideGrouping.None;
	}
}

public sealed class SubPresSlideBorder2CornerRadius : IValueConverter
{
	public object Convert( object value, Type targetType, object parameter, string language )
	{
		double topLeft = 0, bottomLeft = 0, topRight = 0, bottomRight = 0;
		// Only FirstInGroup and LastInGroup assign radii of 16; None, any other member or a
		// non-grouping value leaves all four at zero.
		if (value is SubPresSlideGrouping)
		{
			switch ((SubPresSlideGrouping)value)
			{
				case SubPresSlideGrouping.None:
					break;
				case SubPresSlideGrouping.FirstInGroup:
					topLeft = 16;
					topRight = 16;
					break;
				case SubPresSlideGrouping.LastInGroup:
					bottomLeft = 16;
					bottomRight = 16;
					break;
			}
		}
		// The four values are passed by position to the CornerRadius constructor in the order
		// written here, so reordering the arguments changes which corners are rounded.
		return new CornerRadius(topLeft, bottomLeft, bottomRight, topRight);
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return SubPresSlideGrouping.None;
	}
}

public sealed class ThumbMargingThicknesConverter : IValueConverter
{
	public object Convert( object value, Type targetType, object parameter, string language )
	{
		if (value is double)
		{
			double topMargin = (double)value;
			// The same number feeds both the top and the right edge; for example 8 gives left 0,
			// top 8, right 8, bottom 0.
			return new Thickness(0, topMargin, topMargin, 0);
		}

		// Non-double input, including null or a boxed int, gives zero margin on all sides.
		return new Thickness(0);
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return 0;
	}
}

public sealed class Path2Thumb : IValueConverter
{
	/// <summary>
	/// Resolved once when the converter is constructed, so the service locator must already be
	/// configured before XAML creates this converter.
	/// </summary>
	IFileSystemService _fileSystemHelper = ServiceLocator.Current.GetInstance<IFileSystemService>();

	public object Convert( object value, Type targetType, object parameter, string language )
	{
		try
		{
			// Only string input is rendered from a file; null or another type falls through to the
			// placeholder below.
			if (value as string is string thumbPath)
			{
				return renderThumb(thumbPath);
			}
		}
		catch (Exception)
		{
            // Any failure during rendering falls back to the placeholder image instead of
            // propagating into the binding.
            return renderThumb("", true);
		}

        return renderThumb("", true);
    }

    private ImageSource renderThumb( string thumbPath, bool useDefaultImg = false)
	{
		ImageSource source = new BitmapImage();
		try
		{
			//start and stop rendering until the file is loaded
			BitmapImage bm = new BitmapImage();

			// The placeholder is used when the path is null or empty, or when the caller forces
			// it.
			if (string.IsNullOrEmpty(thumbPath) | useDefaultImg)
			{
				bm = LoadPlaceholder(VMThumbnail.THUMB_RENDER_HEIGHT);
			}
			else
			{
				// Loads through the file service at the same render height used for the
				// placeholder, so both kinds of thumbnail are decoded to one height.
				bm = _fileSystemHelper.GetBitmapImageFromFile(thumbPath, VMThumbnail.THUMB_RENDER_HEIGHT, true);
			}

			// A null result from the service leaves the empty BitmapImage created at the start as
			// the source, so the binding still receives a non-null image.
			if (bm != null)
				source = bm;
		}
		catch ( Exception)
		{
            // If loading the file throws, the method calls itself in placeholder mode.
            return renderThumb("", true);
		}

		return source;
	}

    private static BitmapImage LoadPlaceholder(int decodeHeight = 0)
    {
        // A DecodePixelHeight of 0, the default, decodes at the image's natural height, while a
        // positive value decodes to that height; the packaged image loads asynchronously once
        // UriSource is set.
        var bitmap = new BitmapImage
        {
            DecodePixelHeight = decodeHeight,
            UriSource = new Uri("ms-appx:///CRMDesktopResources/Presentation/media_disabled4096x3072.png", UriKind.RelativeOrAbsolute)
        };

        return bitmap;
    }

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return "";
	}
}

//Border around thumbnails
public sealed class ThumbBorderConverter : IValueConverter
{
	/// <summary>
	/// The four brushes are built once per converter instance, and the same objects are returned
	/// for every thumbnail, so changing a returned brush changes it for all of them.
	/// </summary>
	SolidColorBrush _keyboardFocusBorderBrush;
	SolidColorBrush _selectedBorderBrush;
	SolidColorBrush _unselectedBorderBrush;
	SolidColorBrush _hoverBorderBrush;

	public ThumbBorderConverter()
	{
		_keyboardFocusBorderBrush = new SolidColorBrush( Color.FromArgb(255, 0, 76, 147));
		_selectedBorderBrush = new SolidColorBrush( Color.FromArgb(255, 0, 122, 255));
		// Zero opacity gives the unselected state a brush that draws nothing.
		_unselectedBorderBrush = new SolidColorBrush()
		{
			Opacity = 0
		};
		_hoverBorderBrush = new SolidColorBrush( Microsoft.UI.Colors.White);
	}

	public object Convert( object value, Type targetType, object parameter, string language )
	{
		// This fresh brush is the result for a non-border value or an unlisted member.
		SolidColorBrush returnBrush = new SolidColorBrush();

		if (value is PresenterViewThumbBorder)
		{
			switch ((PresenterViewThumbBorder)value)
			{
				case PresenterViewThumbBorder.Selected:
					returnBrush = _selectedBorderBrush;
					break;
				case PresenterViewThumbBorder.Unselected:
					returnBrush = _unselectedBorderBrush;
					break;
				case PresenterViewThumbBorder.KeyboardFocus:
					returnBrush = _keyboardFocusBorderBrush;
					break;
				case PresenterViewThumbBorder.Hover:
					returnBrush = _hoverBorderBrush;
					break;
				default:
					break;
			}
		}

		return returnBrush;
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return PresenterViewThumbBorder.Unselected;
	}
}

public static class DropIndicatorToColor
{
	/// <summary>
	/// sourcePos is the side the calling converter stands for; value is the currently active drop
	/// position.
	/// </summary>
	public static object ConvertEx( DropIndicatorPosition sourcePos, object value, Type targetType, object parameter, string language )
	{
		SolidColorBrush returnBrush = new SolidColorBrush();

		//color depends on value
		if (value is DropIndicatorPosition)
		{
			DropIndicatorPosition currentValue = (DropIndicatorPosition)value;

			// Only a matching side is painted blue; a mismatch or a value that is not a position
			// returns the uncoloured brush created above.
			if (sourcePos == currentValue)
			{
				returnBrush = new SolidColorBrush( Microsoft.UI.Colors.Blue);
			}
		}

		return returnBrush;
	}

	public static object ConvertBackEx( DropIndicatorPosition sourcePos, object value, Type targetType, object parameter, string language )
	{
		return false;
	}
}

public sealed class LeftDropIndicatorToColor : IValueConverter
{
	/// <summary>
	/// The fixed side this converter reports to the shared helper; the Right, Top and Bottom
	/// converters differ only in this value.
	/// </summary>
	private DropIndicatorPosition DropIndicator
	{
		get { return DropIndicatorPosition.Left; }
	}

	public object Convert( object value, Type targetType, object parameter, string language )
	{
		return DropIndicatorToColor.ConvertEx(DropIndicator, value, targetType, parameter, language);
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return DropIndicatorToColor.ConvertBackEx(DropIndicator, value, targetType, parameter, language);
	}
}

public sealed class RightDropIndicatorToColor : IValueConverter
{
	private DropIndicatorPosition DropIndicator
	{
		get { return DropIndicatorPosition.Right; }
	}

	public object Convert( object value, Type targetType, object parameter, string language )
	{
		return DropIndicatorToColor.ConvertEx(DropIndicator, value, targetType, parameter, language);
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return DropIndicatorToColor.ConvertBackEx(DropIndicator, value, targetType, parameter, language);
	}
}

public sealed class TopDropIndicatorToColor : IValueConverter
{
	private DropIndicatorPosition DropIndicator
	{
		get { return DropIndicatorPosition.Top; }
	}

	public object Convert( object value, Type targetType, object parameter, string language )
	{
		return DropIndicatorToColor.ConvertEx(DropIndicator, value, targetType, parameter, language);
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return DropIndicatorToColor.ConvertBackEx(DropIndicator, value, targetType, parameter, language);
	}
}

public sealed class BottomDropIndicatorToColor : IValueConverter
{
	private DropIndicatorPosition DropIndicator
	{
		get { return DropIndicatorPosition.Bottom; }
	}

	public object Convert( object value, Type targetType, object parameter, string language )
	{
		return DropIndicatorToColor.ConvertEx(DropIndicator, value, targetType, parameter, language);
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return DropIndicatorToColor.ConvertBackEx(DropIndicator, value, targetType, parameter, language);
	}
}

public static class DropIndicatorMargins
{
	/// <summary>
	/// Pixel offset in y-axis for visual drag symbol.
	/// Offset depends on presenetr view layout. This value changes, depending on displayed elements,
	/// like the header
	/// </summary>
	private static double LeftRightOffset
	{
		get { return 20; } //y-offest == #notes
	}

	private static double RighDropIndicatorLeftOffset
	{
		get { return 20; } //x-offest
	}


	/// <summary>
	/// Thickness takes left, top, right, bottom, so with both offsets at 20 this gives 20, 20, 0,
	/// 20, which also pushes the sorter-mode indicator 20 pixels from the left.
	/// </summary>
	public static Thickness RightDropIndicatorMarginSlideSorterMode
	{
		get { return new Thickness(RighDropIndicatorLeftOffset, LeftRightOffset, 0, LeftRightOffset); }
	}


	public static Thickness LeftRightDropIndicatorMargin
	{
		// Same vertical insets as sorter mode but no left offset: 0, 20, 0, 20.
		get { return new Thickness(0, LeftRightOffset, 0, LeftRightOffset); }
	}


	public static Thickness TopBottomDropIndicatorMargin
	{
		// Top and bottom indicators are only indented 40 from the left, with no vertical offset.
		get { return new Thickness(40, 0, 0, 0); }
	}
}

/// <summary>
/// Converter to calc different thickness depending on value
/// </summary>
public sealed class SlideSorterModeToRightDropIndicatorMargin : IValueConverter
{
	public object Convert( object value, Type targetType, object parameter, string language )
	{
		// True selects the sorter-mode margin; false, null or a non-bool selects the plain
		// left/right margin.
		if (value is bool && (bool)value)
		{
			return DropIndicatorMargins.RightDropIndicatorMarginSlideSorterMode;
		}


		return DropIndicatorMargins.LeftRightDropIndicatorMargin;
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return false;
	}
}

/// <summary>
/// Converter used to enable multi-selectino for Panorma List-View (drag thumbnails kike ppt)
/// </summary>
public sealed class SlideListSelectionModeConverter : IValueConverter
{
	public object Convert( object value, Type targetType, object parameter, string language )
	{
		// True allows extended selection of several thumbnails; false or non-bool input keeps
		// single selection.
		if (value is bool && (bool)value)
		{
			return ListViewSelectionMode.Extended;
		}

		return ListViewSelectionMode.Single;
	}

	public object ConvertBack( object value, Type targetType, object parameter, string language )
	{
		return false;
	}
}
