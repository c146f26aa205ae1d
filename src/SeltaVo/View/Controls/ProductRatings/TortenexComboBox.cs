/*
 * Combo box that, when its drop-down closes with an item selected, stores the chosen picklist
 * value into the metric field named by its Tag. It also records the change for saving.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Model;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.ProductRatings
{
    class TortenexComboBox : ComboBox
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        protected override void OnDropDownClosed(object e)
        {
            base.OnDropDownClosed(e);

            if (this.SelectedIndex != -1)
            {
                TortenexComboBox sourceControl = (e as RoutedEventArgs).OriginalSource as TortenexComboBox;
                Metrics metrics = sourceControl.DataContext as Metrics;

                if (metrics is not null)
                {
                    var item = this.ItemContainerGenerator.ContainerFromIndex(this.SelectedIndex);
                    // The value is picked by position, so AvailablePicklistValues for this Tag
                    // must list its values in the same order as the items.
                    var value = metrics.AvailablePicklistValues[this.Tag.ToString()][this.SelectedIndex];
                    // Read before SetValue, so the change is recorded against the value in place
                    // before this selection rather than a first-seen value.
                    var originalValue = metrics.Metric.GetValue(this.Tag.ToString());

                    metrics.Metric.SetValue(this.Tag.ToString(), value);
                    metrics.Metric.AddModifiedField(this.Tag.ToString(), originalValue, value);     // Keep track of changes when saving                     
                }
            }
        }
    }
}
