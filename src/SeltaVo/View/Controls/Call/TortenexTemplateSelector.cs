/*
 * Three template selectors, each picking one of two templates that are assigned in XAML. The first
 * ignores the item and follows a global monitoring setting. The second returns the edit template
 * only for a VMCallOtherSampleGroup whose report says it is in edit mode. The third walks up the
 * visual tree from the container to tell a dropdown entry from the combo box's closed selection
 * display.
 */
using CommunityToolkit.WinUI.Converters;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public class SampleTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemTemplate { get; set; }

        public DataTemplate SLItemTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // The item is not consulted, so every item gets the same template for the setting's
            // current value.
            if (TortenexSettings.EnableSLMonitoring)
            {
                return SLItemTemplate;
            }
            else
            {
                return ItemTemplate;
            }
        }
    }

    public class OthersSampleTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ViewModeTemplate { get; set; }

        public DataTemplate EditModeTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            VMCallOtherSampleGroup otherSamples = (item as VMCallOtherSampleGroup);
            // A non-group item or a null link anywhere in the CallSampling to CallReport chain
            // falls back to ViewModeTemplate.
            if (otherSamples != null && otherSamples.CallSampling != null && otherSamples.CallSampling.CallReport != null && otherSamples.CallSampling.CallReport.IsEditMode() == true)
            {
                return EditModeTemplate;
            }
            return ViewModeTemplate;
        }
    }

    public class AddressTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedTemplate { get; set; }

        public DataTemplate DropDownTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            DependencyObject v = container;
            // With no ComboBoxItem ancestor, v ends up null, meaning the item is shown in the
            // combo box's selected-value area rather than in its dropdown list.
            while (v != null && !(v is ComboBoxItem))
            {
                v = VisualTreeHelper.GetParent(v);
            }
            if (v == null)
            {
                return this.SelectedTemplate;
            }
            else
            {
                return this.DropDownTemplate;
            }
        }
    }
}
