/*
 * Chooses a row template for consent editing from the runtime type of each item. The checks run in
 * a fixed order, and the first matching type wins. Each template comes from a settable property,
 * and items of no listed type get a fresh empty DataTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.ConsentCapture;

namespace SeltaVo.View.ConsentCapture
{
    //This selectore will check the item type and select the corresponding template type.
    public class ConsentEditDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ConsentType { get; set; }
        public DataTemplate ConsentSource { get; set; }

        public DataTemplate ConsentLine { get; set; }

        public DataTemplate ConsentGroup { get; set; }

        public DataTemplate ConsentGap { get; set; }
        public DataTemplate ConsentGroupGap { get; set; }
        public DataTemplate ConsentGroupStartGap { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // Checks use is, so an item whose type derives from an earlier-listed type receives
            // that earlier template.
            if (item is VMConsentType)
            {
                return ConsentType;
            }
            if (item is VMConsentSource)
            {
                return ConsentSource;
            }
            if (item is VMConsentGroup)
            {
                return ConsentGroup;
            }
            if (item is VMConsentLine)
            {
                return ConsentLine;
            }
            if (item is VMConsentGap)
            {
                return ConsentGap;
            }
            if (item is VMConsentGroupGap)
            {
                return ConsentGroupGap;
            }
            if (item is VMConsentGroupStartGap)
            {
                return ConsentGroupStartGap;
            }
            // Unmatched items get an empty template rather than null.
            return new DataTemplate();
        }
    }
}
