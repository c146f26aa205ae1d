/*
 * Maps an AttainmentType from the view model to one of three SolidColorBrush properties, which are
 * set where the converter is declared, usually as a XAML resource. Convert picks the brush, and
 * ConvertBack throws, so bindings that use this converter can only flow from source to target.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.Converters
{
    public class AttainmentToBrushConverter : IValueConverter
    {
        public SolidColorBrush IsOnTrackBrush { get; set; }
        public SolidColorBrush IsAtRiskBrush { get; set; }
        public SolidColorBrush IsBelowBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A missing or unset value falls back to the below-target brush, the same result as
            // AttainmentType.IsBelow.
            if (value == null || value == DependencyProperty.UnsetValue)
                return IsBelowBrush;

            switch ((AttainmentType)value)
            {
                case AttainmentType.OnTrack:
                    return IsOnTrackBrush;

                case AttainmentType.AtRisk:
                    return IsAtRiskBrush;

                case AttainmentType.IsBelow:
                default:
                    return IsBelowBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
