using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation;

namespace SeltaVo.Utils
{
    public class DropDownTemplateSelectionHider
    {
        /// <summary>
        /// Hides only the selected item, and only when the predicate marks it as a template. Every
        /// other realized item is set visible again, so calling this after each selection change
        /// undoes the previous hiding.
        /// </summary>
        public static void HideTemplateSelectionFromDropDown(ComboBox comboBox, Func<object, bool> isTemplateSelection)
        {
            // Make sure the dropdown has loaded the uielements for each ComboBoxItem as well.
            comboBox.UpdateLayout();

            var selectedItem = comboBox.SelectedItem;
            bool isControlTemplateSelected = selectedItem != null && isTemplateSelection(selectedItem);

            // Go through each object in the ComboBox items collection.
            foreach (var itemObject in comboBox.Items)
            {
                // Get ComboBoxItem from the ComboBox by passing in the itemObject.
                var docItem = comboBox.ContainerFromItem(itemObject) as ComboBoxItem;
                if (docItem != null)
                {
                    // The comparison is by reference, so the item must be the same instance as
                    // SelectedItem.
                    docItem.Visibility = isControlTemplateSelected && itemObject == selectedItem ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }
    }
}
