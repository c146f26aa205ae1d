/*
 * Picks the item template for an order-line list: VMBundleSeparator items get the separator
 * template, MOrderLine items get the bundle-line or plain template by IsBundleLine, and null or
 * any other item falls back to OrderLineTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.View.OrderManagement
{
    public class BundleLineSelector : DataTemplateSelector
    {
        public DataTemplate OrderLineTemplate { get; set; }

        public DataTemplate BundleOrderLineTemplate { get; set; }

        public DataTemplate BundleSeparatorTemplate { get; set; }


        protected override DataTemplate SelectTemplateCore(object item)
        {
            if (item != null)
            {
                if (item is VMBundleSeparator)
                {
                    return BundleSeparatorTemplate;
                }
                else if (item is MOrderLine)
                {
                    if (((MOrderLine)item).IsBundleLine)
                    {
                        return BundleOrderLineTemplate;
                    }
                    else
                    {
                        return OrderLineTemplate;
                    }
                }
            }

            return OrderLineTemplate;
        }

        /// <summary>
        /// The container is ignored and the call is delegated, so both overloads pick the same
        /// template for the same item.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            return SelectTemplateCore(item);
        }

    }
}
