/*
 * Maps an account-overview activity type to its accent brush. Most brushes are read from
 * Application.Current.Resources by key each time Convert runs. ColorV is the fallback for enum
 * values without a case. Blank gets a freshly created white brush instead of a resource. Non-enum
 * input gives null rather than the fallback.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    public class ActivityTypeToSolidBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null or non-ActivityType input returns null. The ColorV default applies only to enum
            // values.
            if (!(value is ViewModel.Account.Overview.ActivityType type))
            {
                return null;
            }

            // This lookup runs before the switch on every call, even when a case then replaces it.
            Brush returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["ColorV"];

            // Each (Brush) cast throws InvalidCastException if the resource under that key is not
            // a Brush.
            switch (type)
            {
                case ViewModel.Account.Overview.ActivityType.Call:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["TortenexBrandOrange"];
                    break;
                case ViewModel.Account.Overview.ActivityType.ApprovedEmail:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["Yellow"];
                    break;
                case ViewModel.Account.Overview.ActivityType.MultiChannel:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["DarkTeal"];
                    break;
                case ViewModel.Account.Overview.ActivityType.MedicalInquiry:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["DarkGreen"];
                    break;
                case ViewModel.Account.Overview.ActivityType.MedicalEvent:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["MedicalEventImage"];
                    break;
                case ViewModel.Account.Overview.ActivityType.Order:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["BrightBlue"];
                    break;
                case ViewModel.Account.Overview.ActivityType.InventoryMonitoring:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["InventoryMonitoringImage"];
                    break;
                case ViewModel.Account.Overview.ActivityType.Publication:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["Fuchsia"];
                    break;
                case ViewModel.Account.Overview.ActivityType.ClinicalTrial:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["ClinicalTrialImage"];
                    break;
                // Blank skips the resource dictionary and builds a new white brush on every call.
                case ViewModel.Account.Overview.ActivityType.Blank:
                    returnValue = new SolidColorBrush(Microsoft.UI.Colors.White);
                    break;
                case ViewModel.Account.Overview.ActivityType.Marketing:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["TortenexBrandGrey"];
                    break;
                case ViewModel.Account.Overview.ActivityType.Case:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["CaseImage"];
                    break;
                case ViewModel.Account.Overview.ActivityType.OutboundAttempt:
                    returnValue = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["OutboundAttemptImage"];
                    break;
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // ConvertBack throws, so this converter only works in one-way bindings.
            throw new NotImplementedException();
        }
    }
}
