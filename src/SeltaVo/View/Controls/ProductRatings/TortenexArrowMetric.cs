/*
 * Numeric input for one product metric that shows a red, orange or green arrow according to two
 * threshold settings and records each edit on the bound Metrics model. Setting MetricName loads
 * the field definition and sets formatting, decimals, range and label. Each ValueChanged picks an
 * icon and passes the value to UpdateMetrics, which calls AddModifiedField. The icons are
 * application resources read once in the constructor.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Globalization;
using Metadata.SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Localization;
using SeltaVo.Model;
using NumericControlTextFormatting = SeltaVo.View.Controls.NumericControlTextFormatting;
using SeltaVo.ViewModel;
using SeltaVo.Utils;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Controls.ProductRatings
{
    /// <summary>
    /// Numeric metric whose arrow icon reflects the value relative to the RedYellow and YellowGreen
    /// thresholds. Edits are recorded against the first seen value of each model, the same way as in
    /// ProductMetricNumberPicker.
    /// </summary>
    public class TortenexArrowMetric : NumericControl
    {
        public static readonly DependencyProperty ArrowBrushProperty =
            DependencyProperty.Register("ArrowBrush", typeof(Brush), typeof(TortenexArrowMetric), new PropertyMetadata(null));

        /// <summary>
        /// Holds the icon picked by updateArrow. It is set to the default icon in the constructor
        /// and whenever the new value is not a decimal.
        /// </summary>
        public static readonly DependencyProperty ArrowImageSourceProperty =
            DependencyProperty.Register("ArrowImageSource", typeof(SvgImageSource), typeof(TortenexArrowMetric), new PropertyMetadata(null));

        public static readonly DependencyProperty MetricNameProperty = DependencyProperty.Register("MetricName", typeof(string), typeof(TortenexArrowMetric), new PropertyMetadata(string.Empty, MetricNamePropertyChangedCallBack));

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Resource keys for the arrow icons. Each must map to an SvgImageSource in the application
        /// resources, or the matching field below is null.
        /// </summary>
        public const string RED_DOWN_ARROW_ICON_SOURCE_NAME = "RedDownArrowIconSource";
        public const string GREEN_UP_ARROW_ICON_SOURCE_NAME = "GreenUpArrowIconSource";
        public const string ORANGE_DASH_ARROW_ICON_SOURCE_NAME = "OrangeDashArrowIconSource";
        public const string DEFAULT_ARROW_ICON_SOURCE_NAME = "DefaultArrowIconSource";

        private readonly SvgImageSource _redDownArrowIconSource;
        private readonly SvgImageSource _greenUpArrowIconSource;
        private readonly SvgImageSource _orangeDashArrowIconSource;
        private readonly SvgImageSource _defaultArrowIconSource;

        /// <summary>
        /// Loaded value of MetricName for the model held in _originalValueModel. It is replaced
        /// when the DataContext points to a different Metrics object.
        /// </summary>
        private bool _originalValueSet;
        private object _originalValue;
        private Metrics _originalValueModel;

        /// <summary>
        /// Thresholds kept as text and parsed with the invariant culture on each arrow update. A
        /// null or unparsable value counts as 0.
        /// </summary>
        public string RedYellow { get; set; }
        public string YellowGreen { get; set; }

        public TortenexArrowMetric()
        {
            _defaultArrowIconSource = Application.Current.Resources[DEFAULT_ARROW_ICON_SOURCE_NAME] as SvgImageSource;
            _greenUpArrowIconSource = Application.Current.Resources[GREEN_UP_ARROW_ICON_SOURCE_NAME] as SvgImageSource;
            _orangeDashArrowIconSource = Application.Current.Resources[ORANGE_DASH_ARROW_ICON_SOURCE_NAME] as SvgImageSource;
            _redDownArrowIconSource = Application.Current.Resources[RED_DOWN_ARROW_ICON_SOURCE_NAME] as SvgImageSource;

            ArrowImageSource = _defaultArrowIconSource;

            ValueChanged += TortenexArrowMetric_TextChanged;
        }

        /// <summary>
        /// The sender is the new value itself: a boxed decimal picks an icon, and anything else,
        /// including null, resets to the default icon. UpdateMetrics runs in both cases, so
        /// clearing the field still records a null edit.
        /// </summary>
        private void TortenexArrowMetric_TextChanged(object sender, EventArgs e)
        {
            if (sender is decimal)
            {
                decimal number = (decimal)sender;
                this.updateArrow(number);
            }
            else
            {
                ArrowImageSource = _defaultArrowIconSource;
            }

            UpdateMetrics(this);
        }

        protected override void OnApplyTemplate()
        {
            // The arrow refresh is handed to ThreadingUtil.ForceOnUILow so that a Value set before
            // the template was applied also gets its icon.
            ThreadingUtil.ForceOnUILow(async () =>
            {
                RunUpdateArrowBackgroundTask();
            });

            base.OnApplyTemplate();
        }

        private void RunUpdateArrowBackgroundTask()
        {
            // A null Value leaves the current icon unchanged.
            if (Value is not null)
            {
                updateArrow(Value.Value);
            }
        }

        public Brush ArrowBrush
        {
            get { return (Brush)GetValue(ArrowBrushProperty); }
            set { SetValue(ArrowBrushProperty, value); }
        }

        public SvgImageSource ArrowImageSource
        {
            get { return (SvgImageSource)GetValue(ArrowImageSourceProperty); }
            set { SetValue(ArrowImageSourceProperty, value); }
        }

        public string MetricName
        {
            get => (string)GetValue(MetricNameProperty);
            set => SetValue(MetricNameProperty, value);
        }


        /// <summary>
        /// Configures the display from the product_metrics__v field definition named by the new
        /// value. For a currency field with scale 2, both minimum and maximum decimals become 2,
        /// while a percent field with scale 2 allows 0 to 2. With no definition, the scale is 0,
        /// the range is the full decimal range and the label is empty.
        /// </summary>
        private static void MetricNamePropertyChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = d as TortenexArrowMetric;

            if (source is not null)
            {
                // This is fired whenever the DataContext/DataContext.DataContext/DataContext.DataContext.MetricName returns a different string
                // which should match a MProductMetrics field name.
                if (e.NewValue is string fieldName)
                {
                    var fieldDefn = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetFieldDefn("product_metrics__v", fieldName, true);

                    NumericControlTextFormatting textFormatting = NumericControlTextFormatting.Default;
                    int numberScale = fieldDefn?.Scale ?? 0;
                    int minDecimalPlaces = 0;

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

        /// <summary>
        /// Example with RedYellow "2" and YellowGreen "4": 1.5 and 2 give the red arrow, 3 gives
        /// orange, and 4 and 7 give green.
        /// </summary>
        private void updateArrow(decimal value)
        {
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            //use the settings to determine where the transition between the three states should occur
            decimal.TryParse(RedYellow, NumberStyles.Any, invariantCulture, out var redYellow);
            decimal.TryParse(YellowGreen, NumberStyles.Any, invariantCulture, out var yellowGreen);

            // Red is tested first, so if the thresholds overlap, a value at or below RedYellow is
            // red even when it also reaches YellowGreen.
            if (value <= redYellow)
            {
                ArrowImageSource = _redDownArrowIconSource;
            }
            else if (value >= yellowGreen)
            {
                ArrowImageSource = _greenUpArrowIconSource;
            }
            else if (value > redYellow && value < yellowGreen)
            {
                ArrowImageSource = _orangeDashArrowIconSource;
            }
        }

        /// <summary>
        /// Records the control's current Value as a modified field on the bound Metrics, against
        /// the original value kept for that model.
        /// </summary>
        private void UpdateMetrics(NumericControl tb)
        {
            // value is null if there's a validation error ("not a valid number") or "Clear" was clicked
            Metrics metrics = tb.DataContext as Metrics;

            // Nothing is recorded while the DataContext is not a Metrics object or
            // MetricName.IsSomething() is false.
            if ((metrics is not null) &&
                this.MetricName.IsSomething())
            {
                // Read once per model, before the first write to it, so all later edits are
                // compared with that model's loaded value.
                if (this._originalValueSet == false || !ReferenceEquals(this._originalValueModel, metrics))
                {
                    this._originalValue = metrics.Metric.GetValue(this.MetricName);
                    this._originalValueSet = true;
                    this._originalValueModel = metrics;
                }

                // The definition is looked up on every edit to choose between the rounded and the
                // raw value.
                var metricDefn = this._metadataProvider.GetFieldDefn("product_metrics__v", this.MetricName, true);
                var metricScale = metricDefn?.Scale ?? 0;

                // Rating is a number but behaves like a picklist, round value to the correct scale
                if (metricDefn?.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number)
                {
                    // Math.Round rounds half to even, so with scale 0 a value of 2.5 is stored as
                    // 2 and 3.5 as 4. With scale 1, 3.46 becomes 3.5.
                    decimal? roundedValue = (tb.Value is not null) ? Math.Round(tb.Value.Value, metricScale) : null;

                    metrics.Metric.AddModifiedField(this.MetricName, this._originalValue, roundedValue); 
                }
                else
                {
                    // Other field types record the value unrounded, including null.
                    metrics.Metric.AddModifiedField(this.MetricName, this._originalValue, tb.Value);
                }
            }
        }
    }
}
