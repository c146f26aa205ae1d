/*
 * Maps an activity type from the account overview to its timeline icon for one-way bindings. The
 * twelve icons are built once as static BitmapImage fields from ms-appx package URIs, so every
 * binding and every converter instance shares the same image objects. Convert only selects one of
 * these cached fields by enum value and never loads anything itself. Inputs that are not an
 * ActivityType, and enum values without a case here, give null, which leaves the bound image
 * empty. To add an icon, you need both a new static field and a new case.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.Converter
{
    public sealed class ActivityTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null or any non-enum value stops here with null, before the switch.
            if (!(value is ViewModel.Account.Overview.ActivityType type))
            {
                return null;
            }

            // Null stays the result for enum values with no case below, such as Blank.
            BitmapImage returnValue = null;

            // Each case returns a shared cached instance, not a new image.
            switch (type)
            {
                case ViewModel.Account.Overview.ActivityType.Call:
                    returnValue = _CallImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.ApprovedEmail:
                    returnValue = _ApprovedEmailImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.MultiChannel:
                    returnValue = _MultiChannelImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.MedicalInquiry:
                    returnValue = _MedicalInquiryImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.MedicalEvent:
                    returnValue = _MedicalEventImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.Order:
                    returnValue = _OrderImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.InventoryMonitoring:
                    returnValue = _InventoryMonitoringImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.ClinicalTrial:
                    returnValue = _ClinicalTrialImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.Publication:
                    returnValue = _PublicationImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.Marketing:
                    returnValue = _MarketingImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.Case:
                    returnValue = _CaseImage;
                    break;
                case ViewModel.Account.Overview.ActivityType.OutboundAttempt:
                    returnValue = _OutboundAttemptImage;
                    break;
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // ConvertBack throws, so this converter only works in one-way bindings.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Static initializers run once, when the type is first used. Each icon is then reused
        /// everywhere the converter is bound.
        /// </summary>
        private static BitmapImage _CallImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_call.png"));

        private static BitmapImage _ApprovedEmailImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_email.png"));

        private static BitmapImage _MultiChannelImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_engage.png"));

        private static BitmapImage _MedicalInquiryImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_medinq.png"));

        private static BitmapImage _MedicalEventImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_medevt.png"));

        private static BitmapImage _OrderImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_om.png"));

        private static BitmapImage _InventoryMonitoringImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_im.png"));

        private static BitmapImage _ClinicalTrialImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_trial.png"));

        private static BitmapImage _PublicationImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_pub.png"));

        private static BitmapImage _MarketingImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_marketing.png"));

        private static BitmapImage _CaseImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_case.png"));

        private static BitmapImage _OutboundAttemptImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_outbound.png"));
    }
}
