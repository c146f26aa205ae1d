/*
 * Maps a SyncStatus to one of four DataTemplate icons assigned where the converter is declared; it
 * is the four-state counterpart of the widget sync icon converter. ConvertBack throws, so bindings
 * must be one-way.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage.Converters
{
    public class SyncIconConverter : IValueConverter
    {
        public DataTemplate NoPendingChangesIcon { get; set; }
        public DataTemplate PendingChangesIcon { get; set; }
        public DataTemplate ErrorsIcon { get; set; }
        public DataTemplate WarnIcon { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null or unset input gets the no-pending-changes icon, the same as
            // SyncStatus.NoPendingChanges itself.
            if (value == null || value == DependencyProperty.UnsetValue)
                return NoPendingChangesIcon;

            switch ((SyncStatus)value)
            {
                case SyncStatus.NoPendingChanges:
                    return NoPendingChangesIcon;

                case SyncStatus.PendingChanges:
                    return PendingChangesIcon;
                case SyncStatus.Errors:
                    return ErrorsIcon;
                case SyncStatus.SyncWarn:
                    return WarnIcon;
                // Any unnamed SyncStatus value also shows the no-pending-changes icon.
                default:
                    return NoPendingChangesIcon;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
