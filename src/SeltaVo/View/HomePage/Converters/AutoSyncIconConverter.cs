/*
 * Selects a DataTemplate icon for a WidgetSyncStatus from six template properties that are
 * assigned where the converter is declared. Convert maps each named status to its own template,
 * and ConvertBack throws, so the binding must be one-way.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.Converters
{
    public class AutoSyncIconConverter : IValueConverter
    {
        public DataTemplate SyncCompleteIcon { get; set; }
        public DataTemplate PendingChangesIcon { get; set; }
        public DataTemplate PendingChangesWarnIcon { get; set; }
        public DataTemplate NoInternetWarnIcon { get; set; }
        public DataTemplate ErrorsIcon { get; set; }
        public DataTemplate SyncInProgressIcon { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null or unset input gets the same icon as WidgetSyncStatus.SyncComplete.
            if (value == null || value == DependencyProperty.UnsetValue)
                return SyncCompleteIcon;

            switch ((WidgetSyncStatus)value)
            {
                case WidgetSyncStatus.SyncComplete:
                    return SyncCompleteIcon;

                case WidgetSyncStatus.PendingChanges:
                    return PendingChangesIcon;
                case WidgetSyncStatus.Errors:
                    return ErrorsIcon;
                case WidgetSyncStatus.SyncInProgress:
                    return SyncInProgressIcon;
                case WidgetSyncStatus.PendingChangesWarn:
                    return PendingChangesWarnIcon;
                case WidgetSyncStatus.NoInternetWarn:
                    return NoInternetWarnIcon;
                // Unnamed enum values also fall back to the sync-complete icon, so a status added
                // to WidgetSyncStatus without a case here shows that icon instead of failing.
                default:
                    return SyncCompleteIcon;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
