/*
 * Translates the app's ItemsSelectionMode into the selection mode of either the CommunityToolkit
 * DataGrid or the WinUI ItemsView. Both converters end in a single fallback return for other
 * input, and both convert back to Multi whatever they receive.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace Tortenex.CrmDesktop.Views.Converters;

public class DataGridSelectionModeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is ItemsSelectionMode)
        {
            switch ((ItemsSelectionMode)value)
            {
                case ItemsSelectionMode.Single:
                    return CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Single;
                case ItemsSelectionMode.Multi:
                    // Multi maps to Extended, which lets users grow a selection with modifier
                    // keys.
                    return CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Extended;
            }
        }

        // Input that is not an ItemsSelectionMode, and unmapped values, also get Extended.
        return CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Extended;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Ignores the incoming value and always reports Multi.
        return ItemsSelectionMode.Multi;
    }
}

public class ItemsViewSelectionModeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is ItemsSelectionMode)
        {
            switch ((ItemsSelectionMode)value)
            {
                case ItemsSelectionMode.Single:
                    return Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Single;
                case ItemsSelectionMode.Multi:
                    return Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Multiple;
            }
        }

        // Values other than Single and Multi, and input that is not an ItemsSelectionMode, reach
        // this return.
        return CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Extended;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Like the data-grid converter, always reports Multi.
        return ItemsSelectionMode.Multi;
    }
}
