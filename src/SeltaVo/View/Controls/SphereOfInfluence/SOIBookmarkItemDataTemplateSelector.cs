using System;
using SeltaVo.Model;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
	/// <summary>
	/// Both templates are set from markup; a null one makes the item render without a template.
	/// </summary>
	public class SOIBookmarkItemDataTemplateSelector: DataTemplateSelector
	{
        public DataTemplate SelectedItemTemplate { get; set; }

        public DataTemplate DropdownItemsTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            DependencyObject currentElement = container;

            /* Find container type - combobox item or combobox */
            while (currentElement != null)
            {
                if (currentElement is ComboBoxItem || currentElement is ComboBox)
                {
                    break;
                }

                // Climbing the visual tree tells the two roles apart: an item rendered inside the
                // open list sits under a ComboBoxItem, while the closed box's selection view
                // reaches the ComboBox first. If neither is found, the loop ends with null and the
                // selected-item look is used.
                currentElement = VisualTreeHelper.GetParent(currentElement);
            }


            /* If we find combobox item container it means that we should show dropdown item */
            if (currentElement is ComboBoxItem)
            {
                return DropdownItemsTemplate;
            }
            /* If we don't have an id(or it is null?) it means that selected item is a custom item 'New Bookmark' 
             * we need to do the same in all cases:
             * - whether this isn't hovered over or chosen from dropdown (we want to see 'New Bookmark' style item in both cases)
             */
            else if ((item is MBookmark && String.IsNullOrEmpty((item as MBookmark).id)) 
                || (currentElement is ComboBox && (currentElement as ComboBox).SelectedIndex == 0))
            {
                // Index 0 gets the list look even when its bookmark has an id, so the first entry
                // looks the same open or closed.
                return DropdownItemsTemplate;
            }

            return SelectedItemTemplate;
        }

	} // end of SOIBookmarkItemDataTemplateSelector
}
