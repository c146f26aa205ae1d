/*
 * Chooses the header template for a day group in the agenda: a group whose key reports data gets
 * DefaultTemplate, an empty day gets NoItemsTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public class AgendaItemsHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate NoItemsTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object obj, DependencyObject container)
        {
            if (obj is DayItemsGroup itemsGroup)
            {
                return itemsGroup.Key.HasData ? DefaultTemplate : NoItemsTemplate;
            }

            // Any item that is not a DayItemsGroup gets a new, empty DataTemplate rather than
            // null.
            return new DataTemplate();
        }
    }
}
