using System;
using Metadata.SeltaVo.Metadata;
using Microsoft.UI.Xaml;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using NumericControlTextFormatting = SeltaVo.View.Controls.NumericControlTextFormatting;
using ModelMetrics = SeltaVo.Model.MProductMetrics;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.ProductRatings
{
    /// <summary>
    /// Numeric input bound to the product_metrics__v field named by MetricName. Every edit is
    /// recorded against the value the field held before the first edit.
    /// </summary>
    public sealed class ProductMetricNumberPicker : NumericControl 
    {
        public static readonly DependencyProperty MetricNameProperty = DependencyProperty.Register("MetricName", typeof(string), typeof(ProductMetricNumberPicker), new PropertyMetadata(string.Empty, MetricNamePropertyChangedCallBack));
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private bool _originalValueSet;
        private object _originalValue;
        private Metrics _originalValueModel;

        public ProductMetricNumberPicker()
        {
            // Reuses the NumericControl template instead of requiring a style keyed on this type.
            this.DefaultStyleKey = typeof(NumericControl);
            ValueChanged += NumericControl_OnValueChanged;
        }

        public string MetricName
        {
            get => (string)GetValue(MetricNameProperty);
            set => SetValue(MetricNameProperty, value);
        }

        private static void MetricNamePropertyChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = d as ProductMetricNumberPicker;

            if (source is not null)
            {
                // This is fired whenever the DataContext/DataContext.DataContext/DataContext.DataContext.MetricName returns a different string
                // which should match a MProductMetrics field name.
                if (e.NewValue is string fieldName)
                {
                    // When no definition is found, the defaults apply: no decimals, the full
                    // decimal range and an empty label.
                    var fieldDefn = source._metadataProvider.GetFieldDefn("product_metrics__v", fieldName, true);

                    NumericControlTextFormatting textFormatting = NumericControlTextFormatting.Default;
                    int numberScale = fieldDefn?.Scale ?? 0;
                    int minDecimalPlaces = 0;

                    // Currency always shows the full scale, so with scale 2, 5 shows as 5.00.
                    // Percent and plain numbers allow up to the scale but pad nothing.
                    if (fieldDefn?.IsCurrency is true)
                    {
                        textFormatting = NumericControlTextFormatting.Currency;
                        minDecimalPlaces = numberScale;
                    }
                    else if (fieldDefn?.IsPercent is true)
                    {
                        textFormatting = NumericControlTextFormatting.Percent;
                    }

                    source.NumericControlTextFormatting = textFormatting;
                    source.MinimumDecimalPlaces = minDecimalPlaces;
                    source.MaximumDecimalPlaces = numberScale;
                    source.Minimum = fieldDefn?.MinValue ?? decimal.MinValue;
                    source.Maximum = fieldDefn?.MaxValue ?? decimal.MaxValue;
                    source.FormattingCulture = LocalizationUtils.Culture;
                    source.FieldLabel = fieldDefn?.Label ?? string.Empty;
                }
            }
        }

        private void NumericControl_OnValueChanged(object newValue, EventArgs e)
        {
            // value is null if there's a validation error ("not a valid number") or "Clear" was clicked
            decimal? number = newValue as decimal?;

            // These are always fired if the models on the screen change, it's not specific to a specific number picker,
            // but I did notice stuff is still NULL earlier on than this.
            // I had to ensure DataContext was not NULL or the DataContext.DataContext was not NULL (which points to the selected timeframe), but the
            // DataContext.DataContext.DataContext was NULL.
            if ((this.DataContext is Metrics modelMetrics) &&
                this.MetricName.IsSomething())
            {
                // Captured once per model, before this control first writes to that model, so later
                // edits are still compared with the loaded value and not with the previous edit.
                if (this._originalValueSet == false || !ReferenceEquals(this._originalValueModel, modelMetrics))
                {
                    this._originalValue = modelMetrics.Metric.GetValue(this.MetricName);
                    this._originalValueSet = true;
                    this._originalValueModel = modelMetrics;
                }

                // number is null for an invalid entry or after Clear, so that case records null as
                // the new value.
                modelMetrics.Metric.AddModifiedField(this.MetricName, _originalValue, number);
            }
        }
    }
}
