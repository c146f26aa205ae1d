using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using System;

namespace ClmPlayer.View.Converter;

public class ThemeToPaneBackgroundConverter : IValueConverter
{
    public object Convert( object value, Type targetType, object parameter, string language)
    {
        // An open pane uses the theme brush; a closed pane or non-bool value is transparent.
        if (value is bool isPaneOpen && isPaneOpen)
        {
            // Get the theme-based brush
            return GetThemeBrush("PaneFillColor", "#FFFFFFFF");
        }

        return new SolidColorBrush(Colors.Transparent);
    }

    public object ConvertBack( object value, Type targetType, object parameter, string language)
    {
        return new SolidColorBrush(Colors.Transparent);
    }

    /// <summary>
    /// Retrieves a SolidColorBrush from the ThemeResources or falls back to a default.
    /// </summary>
    /// <param name="colorKey">The key for the color resource.</param>
    /// <param name="fallbackColor">The fallback color if the resource isn't found.</param>
    public static SolidColorBrush GetThemeBrush( string colorKey, string fallbackColor)
    {
        // Application resources are looked up at conversion time, so a theme change is picked up
        // on the next conversion.
        if (Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue(colorKey, out var brush))
        {
            // The resource may be declared as a Color or as a SolidColorBrush; a Color is wrapped
            // in a new brush, and a brush resource is returned as the shared instance.
            if (brush is global::Windows.UI.Color)
            {
                return new SolidColorBrush((global::Windows.UI.Color)XamlBindingHelper.ConvertValue(typeof(global::Windows.UI.Color), brush));
            }
            else if (brush is SolidColorBrush solidBrush)
            {
                return solidBrush;
            }
        }

        // Fallback if the resource is missing
        return new SolidColorBrush((global::Windows.UI.Color)XamlBindingHelper.ConvertValue(typeof(global::Windows.UI.Color), fallbackColor));
    }
}


    ///<summary>
    /// Converts a Texteditor Actual Height and a defined margin (0.2 for 20%) to a
    /// new Height value to display the Notes along their youngest brothers.
    /// Slide Notes can display 20% of the Texteditrois height
    /// </summary>
    public class SlideNotesMaxHeightConverter : IValueConverter
    {
        public double DefaultHeight { get; set; }
        public double MaxHeightPercentage { get; set; }

        /// <summary>
        /// The result is the bound height times MaxHeightPercentage, e.g. 500 with 0.2 gives 100; a
        /// non-double value returns DefaultHeight.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            try
            {
                // Both properties default to 0 unless set in XAML, which would give a height of 0.
                if (value is not double height)
                {
                    return DefaultHeight;
                }

                // Cap height at MaxHeightPercentage of the parent container
                return height * MaxHeightPercentage;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
