/*
 * Picks a needle image URI for an AttainmentType, with the same three-way mapping and fallback as
 * the brush converters but returning a string path. ConvertBack throws, so only one-way bindings
 * work.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.Converters
{
    public class AttainmentToNeedleIconPathConverter : IValueConverter
    {
        public AttainmentToNeedleIconPathConverter()
        {
            IsOnTrackNeedleIconPath = "ms-appx:///CRMDesktopResources/Assets/crm-ios-my-plan-chart-pointer-lg-green@3x.png";
            IsBelowNeedleIconPath = "ms-appx:///CRMDesktopResources/Assets/crm-ios-my-plan-chart-pointer-lg-red@3x.png";
            IsAtRiskNeedleIconPath = "ms-appx:///CRMDesktopResources/Assets/crm-ios-my-plan-chart-pointer-lg-orange@3x.png";
        }
        public string IsOnTrackNeedleIconPath { get; set; }
        public string IsAtRiskNeedleIconPath { get; set; }
        public string IsBelowNeedleIconPath { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null or unset input yields the below-target path.
            if (value == null || value == DependencyProperty.UnsetValue)
                return IsBelowNeedleIconPath;

            switch ((AttainmentType)value)
            {
                case AttainmentType.OnTrack:
                    return IsOnTrackNeedleIconPath;

                case AttainmentType.AtRisk:
                    return IsAtRiskNeedleIconPath;

                // Values outside the three named members also reach this branch.
                case AttainmentType.IsBelow:
                default:
                    return IsBelowNeedleIconPath;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
