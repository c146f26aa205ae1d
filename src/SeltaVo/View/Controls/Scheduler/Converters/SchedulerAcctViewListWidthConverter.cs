/*
 * Sizes the columns of the list scheduler from the current ListSchedulerMode. The account list
 * gets a fixed pixel width that widens for the 5 and 7 day views when a business professional
 * object type is active. The day data area gets a star width, and the last activity dates area
 * gets a star width only in LastActivityDates mode and zero pixels otherwise. ConvertBack returns
 * null for all three.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using CommonServiceLocator;
using SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    public class SchedulerAcctViewListWidthConverter : IValueConverter
    {
        #region Fields
        /// <summary>
        /// The metadata provider is resolved when the converter is constructed, so the service
        /// locator must be configured before XAML creates this converter.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        #endregion

        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Evaluated on every Convert call, so a change in the active type is picked up the
            // next time the binding updates.
            bool isBPEnabled = !string.IsNullOrEmpty(_metadataProvider.GetActiveBusinessProfessionalObjectTypeId());
            // The default of 360 pixels also covers non-mode values and modes without a case.
            // Example: Days7 with an active business professional type gives 472, and Days14 gives
            // 280.
            double value2 = 360;
            if (value is ListSchedulerMode mode)
            {
                switch (mode)
                {
                    case ListSchedulerMode.Days5:
                    case ListSchedulerMode.Days7:
                        value2 = isBPEnabled ? 472 : 360;
                        break;
                    case ListSchedulerMode.Days10:
                    case ListSchedulerMode.Days14:
                    case ListSchedulerMode.LastActivityDates:
                        value2 = 280;
                        break;
                }
            }
            return new GridLength(value2, GridUnitType.Pixel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }
    public class SchedulerDayDataListWidthConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Star widths are relative to sibling star columns. The 5 and 7 day views and non-mode
            // values keep this default, Days10 and Days14 widen it, and LastActivityDates roughly
            // halves it; SchedulerDayColumnWidthConverter divides these values by the day count.
            GridLength defaultWidth = new GridLength(842.6645599999999, GridUnitType.Star);
            if (value is ListSchedulerMode mode)
            {
                switch(mode)
                {
                    case ListSchedulerMode.Days10:
                    case ListSchedulerMode.Days14:
                        return new GridLength(949.3309599999999, GridUnitType.Star);
                    case ListSchedulerMode.LastActivityDates:
                        return new GridLength(475.99881, GridUnitType.Star);
                }
            }
            return defaultWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }

    public class SchedulerLastActivityDatesWidthConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Zero pixels hides the last activity dates column in every mode except
            // LastActivityDates.
            var defaultWidth = new GridLength(0, GridUnitType.Pixel);
            if (value is ListSchedulerMode mode && mode == ListSchedulerMode.LastActivityDates)
            {
                return new GridLength(473.33214999999996, GridUnitType.Star);
            }
            return defaultWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }
}
