/*
 * Chooses the template for a location search history entry: an entry flagged as the current
 * location gets CurrentLocationTemplate, while any other history entry, and any object of another
 * type or null, gets HistoryItemTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Network;

namespace SeltaVo.View.Controls.NAW
{
    public class LocationSearchHistoryDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CurrentLocationTemplate { get; set; }
        public DataTemplate HistoryItemTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item != null && item is LocationSearchHistoryItem)
            {
                if ((item as LocationSearchHistoryItem).IsCurrentLocation)
                {
                    return CurrentLocationTemplate;
                }
                else
                {
                    return HistoryItemTemplate;
                }
            }
            return HistoryItemTemplate;
        }

    }
}
