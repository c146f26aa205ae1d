/*
 * Checkbox that, when tapped, writes its checked state into the metric field named by its Tag. It
 * records the change for saving and updates the fields controlled by that one.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.Service;
using System;

namespace SeltaVo.View.Controls.ProductRatings
{
    class TortenexCheckboxMetric : CheckBox
    {
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // Extraenous code preserved incase we need to add something here in the future
            base.OnContentChanged(oldContent, newContent);
        }

        protected override void OnTapped(TappedRoutedEventArgs e)
        {
            try
            {
                Metrics metrics = ((e.OriginalSource as FrameworkElement).DataContext as Metrics);

                // The prior value is taken as the opposite of the current state, written as
                // lowercase text like the new value.
                var originalValue = (!this.IsChecked).ToString().ToLower();
                metrics.Metric.SetValue(this.Tag.ToString(), this.IsChecked.ToString().ToLower());
                metrics.Metric.AddModifiedField(this.Tag.ToString(), originalValue, this.IsChecked.ToString().ToLower());
                metrics.UpdateControlledFields(this.Tag.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, such as a DataContext that is not Metrics, is logged and swallowed,
                // so the tap still reaches the base handler.
                Logger.WriteException("ProductRatings TortenexCheckboxMetric.Tapped", ex);
            }
            base.OnTapped(e);
        }
    }
}
