/*
 * Shows an element while a remote signature capture is in progress, judged from the
 * SignatureStatus passed as the bound value.
 */
using DataModelsShared.RemoteSignature;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public class SignatureStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is CheckForSignatureCaptureResult.SignatureStatus status)
            {
                switch (status)
                {
                    // Sending, Started and Waiting are the only statuses that show the element;
                    // every other status falls out of the switch to Collapsed.
                    case CheckForSignatureCaptureResult.SignatureStatus.Sending:
                    case CheckForSignatureCaptureResult.SignatureStatus.Started:
                    case CheckForSignatureCaptureResult.SignatureStatus.Waiting:
                        return Visibility.Visible;
                }
            }

            // Null and non-status values also collapse.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
