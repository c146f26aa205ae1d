/*
 * Chooses one of three LinearGradientBrush properties for an AttainmentType, mirroring the
 * solid-brush converter but with gradient brushes. The brushes are assigned where the converter is
 * declared, and ConvertBack throws, so use it only in one-way bindings.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.Converters
{
    public class AttainmentToTrailBrushConverter : IValueConverter
    {
        public LinearGradientBrush IsOnTrackBrush { get; set; }
        public LinearGradientBrush IsAtRiskBrush { get; set; }
        public LinearGradientBrush IsBelowBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
                return IsBelowBrush;

            switch ((AttainmentType)value)
            {
                case AttainmentType.OnTrack:
                    return IsOnTrackBrush;

                case AttainmentType.AtRisk:
                    return IsAtRiskBrush;

                // IsBelow and any unnamed enum value both return the below-target gradient, the
                // same as null or unset input.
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
