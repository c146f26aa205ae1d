/*
 * Chooses a data template for each alert item from flags on HPDataAlertItem, and falls back to
 * AlertTemplate when no flag matches.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage
{
    public class AlertTemplateSelector : DataTemplateSelector
    {

        public DataTemplate AlertTemplate { get; set; }

        public DataTemplate DCRTemplate { get; set; }
        public DataTemplate ContentAlertTemplate { get; set; }
        public DataTemplate ApprovedDocEmailAlertTemplate { get; set; }

        

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            //default to this template
            if (item is HPDataAlertItem newItem)
            {
                // The flags are checked in order, so an item that is both a DCR alert and a
                // content alert gets DCRTemplate.
                if (newItem.IsDCRAlert)
                {
                    return DCRTemplate;
                }
                else if (newItem.IsContentAlert)
                {
                    return ContentAlertTemplate;
                }else if(newItem.IsEmailContentAlert)
                {
                    return ApprovedDocEmailAlertTemplate;
                }

            }
            // Reached for null items, for items that are not HPDataAlertItem, and for items with
            // none of the three flags set.
            return AlertTemplate;
        }
    }
}
