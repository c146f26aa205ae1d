/*
 * Picks a yes or no status icon for a DEA status value. Each conversion also tells the sample
 * status control's license update view model to refresh its update button. The icons load from app
 * package assets, and converting back is not supported.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Controls.Call;
using ValroNor;
using SeltaVo.ViewModel;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.ViewModel.Call;

using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    public class DEAStatusImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            
            // The converter parameter is expected to be the sample status control. Each time the
            // status binding re-evaluates, its view model is prompted to re-raise the
            // update-button change before the icon is chosen.
            VCallSampleStatus sampleStatus = parameter as VCallSampleStatus;
            if (sampleStatus.DataContext != null && sampleStatus.DataContext is VMCallSampleUpdateLicense)
            {
                (sampleStatus.DataContext as VMCallSampleUpdateLicense).RaiseShowUpdateButtonPropertyChanged();
            }

            // Only the exact strings "Valid" or "valid__v" count as valid. Null, other casing and
            // any other value show the no icon.
            if (("Valid".Equals(value) || ("valid__v".Equals(value))))
            {
                // A new image source is built on every call rather than shared between calls.
                return new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-dea-status-yes.svg"));
            }
            else
            {
                return new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-dea-status-no.svg"));
            }               
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }


        #endregion
    }
}
