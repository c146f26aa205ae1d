/*
 * A styled text box that edits one named metric field of a product rating and writes each
 * keystroke back into the bound Metrics object. The field's metadata, looked up by the metric's
 * object name and MetricName, picks the stored type. A number field with decimal places is stored
 * as a double, one without as an Int32, and any other field as the raw text. Every change sets the
 * value and records the old and new values as a modified field. Focusing a box that shows "0"
 * clears it so typing replaces the zero.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.ProductRatings
{
    class TortenexTextboxMetric : TextBox
    {
        /// <summary>
        /// Resolved from the service locator on every access rather than cached.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// The key for both the metadata lookup and the value read and written on the metric.
        /// </summary>
        public string MetricName { get; set; }

        public TortenexTextboxMetric()
        {
            Style = Microsoft.UI.Xaml.Application.Current.Resources["TortenexTextBox"] as Style;
        }

        #region UI events handling
        protected override void OnGotFocus(Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            try
            {
                TortenexTextboxMetric obj = (e.OriginalSource as TortenexTextboxMetric);
                // Only an exact "0" is cleared; "0.0" or " 0" stay as they are.
                if ("0".Equals(obj.Text))
                {
                    obj.Text = "";
                }
            }
            catch (Exception err)
            {
                Logger.WriteException("ProductRatings TortenexTextboxMetric.OnGotFocus", err);
            }
        }

        protected override void OnKeyUp(KeyRoutedEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);
                var textBox = e.OriginalSource as TortenexTextboxMetric;
                Metrics viewMetrics = (textBox.DataContext as Metrics);
                Field metricsFieldDefn = MetadataProvider.GetFieldDefn(viewMetrics.Metric.SObjName, MetricName, true);
                if (metricsFieldDefn != null)
                {
                    object newValue;
                    if (metricsFieldDefn.IsNumberFieldType)
                    {
                        // For example, with scale 2 the text "3.5" stores 3.5. With scale 0 the
                        // same text fails Int32 parsing and stores 0, as does empty text, since
                        // TryParse yields 0 on failure.
                        if (metricsFieldDefn.Scale > 0)
                        {
                            double.TryParse(textBox.Text, out double fieldValue);
                            newValue = fieldValue;
                        }
                        else
                        {
                            Int32.TryParse(textBox.Text, out Int32 fieldValue);
                            newValue = fieldValue;
                        }
                    }
                    else
                    {
                        newValue = textBox.Text;
                    }
                    // Read before SetValue so the modified-field record gets the prior value.
                    var oldValue = viewMetrics.Metric.GetValue(MetricName);
                    viewMetrics.Metric.SetValue(MetricName, newValue);
                    viewMetrics.Metric.AddModifiedField(MetricName, oldValue , newValue);
                }
            }
            catch (Exception err)
            {
                // Any failure, such as a DataContext that is not Metrics, is logged and swallowed
                // rather than rethrown.
                Logger.WriteException("ProductRatings TortenexTextboxMetric.OnKeyUp", err);
            }
        }
        #endregion
    }
}
