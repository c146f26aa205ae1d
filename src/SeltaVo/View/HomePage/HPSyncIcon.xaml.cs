/*
 * Shows a glyph icon placed on a Canvas inside a circle and can spin that icon. Whenever
 * CircleDiameter, CircleStrokeThickness or IconFontSize changes, the icon is moved so it sits
 * centered in the circle. The constructor also runs that placement once for the starting values.
 * The rotation helper is created on Loaded, which may start the spin at once when
 * AutoBeginRotateAnimation is set; BeginRotateAnimation and StopRotateAnimation then act through
 * that helper.
 */
namespace SeltaVo.View.HomePage
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Media;
    using System.Runtime.InteropServices.WindowsRuntime;
    using SeltaVo.View.Utility;
    using SeltaVo.ViewModel.Utility;
    using Windows.Foundation;
    using Windows.Foundation.Collections;

    public sealed partial class HPSyncIcon : Page
    {
        /// <summary>
        /// Default value of GlyphSource.
        /// </summary>
        private const string GLYPH_SOURCE_CHECK_MARK = "\uE73E";

        /// <summary>
        /// CircleDiameter, CircleStrokeThickness and IconFontSize all share DiameterChanged as
        /// their change callback, so changing any of them moves the icon again.
        /// </summary>
        public static readonly DependencyProperty CircleDiameterProperty = DependencyProperty.Register(
            "CircleDiameter",
            typeof(double),
            typeof(HPSyncIcon),
            new PropertyMetadata(100d, DiameterChanged));

        public static readonly DependencyProperty CircleStrokeThicknessProperty = DependencyProperty.Register(
            "CircleStrokeThickness",
            typeof(double),
            typeof(HPSyncIcon),
            new PropertyMetadata(8d, DiameterChanged));

        public static readonly DependencyProperty IconFontSizeProperty = DependencyProperty.Register(
            "IconFontSize",
            typeof(double),
            typeof(HPSyncIcon),
            new PropertyMetadata(64d, DiameterChanged));

        public static readonly DependencyProperty GlyphSourceProperty = DependencyProperty.Register(
            "GlyphSource",
            typeof(string),
            typeof(HPSyncIcon),
            new PropertyMetadata(GLYPH_SOURCE_CHECK_MARK));

        /// <summary>
        /// Defaults to null, so no brush is set until one is assigned.
        /// </summary>
        public static readonly DependencyProperty CircleBrushProperty = DependencyProperty.Register(
            "CircleBrush",
            typeof(Brush),
            typeof(HPSyncIcon),
            new PropertyMetadata(null));

        /// <summary>
        /// Read only in the Loaded handler, so setting it after the page has loaded does not start
        /// the spin.
        /// </summary>
        public static readonly DependencyProperty AutoBeginRotateAnimationProperty = DependencyProperty.Register(
            "AutoBeginRotateAnimation",
            typeof(bool),
            typeof(HPSyncIcon),
            new PropertyMetadata(false));

        /// <summary>
        /// Stays null until Loaded fires, so BeginRotateAnimation and StopRotateAnimation must not
        /// be called before then.
        /// </summary>
        private RotateAnimationHelper _rotateAnimationHelper;

        public HPSyncIcon()
        {
            this.InitializeComponent();
            // Icon exists only after InitializeComponent, and the change callbacks do not run for
            // default values, so the first placement is done here by hand. The event args are not
            // read, so null is passed.
            DiameterChanged(this, null);
            this.Loaded += HPSyncIcon_Loaded;
        }

        public double CircleDiameter
        {
            get { return (double)GetValue(CircleDiameterProperty); }
            set { SetValue(CircleDiameterProperty, value); }
        }

        /// <summary>
        /// Uses only CircleDiameter and IconFontSize. Half the spare space goes on each side: with
        /// the defaults 100 and 64, left and top are both (100 - 64) / 2 = 18. A font size larger
        /// than the diameter gives negative offsets.
        /// </summary>
        private static void DiameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HPSyncIcon item = (HPSyncIcon)d;
            double leftValue = (item.CircleDiameter - item.IconFontSize) / 2;
            double topValue = (item.CircleDiameter - item.IconFontSize) / 2;
            item.Icon.SetValue(Canvas.LeftProperty, leftValue);
            item.Icon.SetValue(Canvas.TopProperty, topValue);
        }

        public double CircleStrokeThickness
        {
            get { return (double)GetValue(CircleStrokeThicknessProperty); }
            set { SetValue(CircleStrokeThicknessProperty, value); }
        }

        public double IconFontSize
        {
            get { return (double)GetValue(IconFontSizeProperty); }
            set { SetValue(IconFontSizeProperty, value); }
        }

        public string GlyphSource
        {
            get { return (string)GetValue(GlyphSourceProperty); }
            set { SetValue(GlyphSourceProperty, value); }
        }

        public Brush CircleBrush
        {
            get { return (Brush)GetValue(CircleBrushProperty); }
            set { SetValue(CircleBrushProperty, value); }
        }

        public bool AutoBeginRotateAnimation
        {
            get { return (bool)GetValue(AutoBeginRotateAnimationProperty); }
            set { SetValue(AutoBeginRotateAnimationProperty, value); }
        }

        private void HPSyncIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // A new helper is made each time Loaded fires and replaces the one before it.
            _rotateAnimationHelper = new SeltaVo.View.Utility.RotateAnimationHelper(Icon);
            if (AutoBeginRotateAnimation)
            {
                this.BeginRotateAnimation();
            }
        }

        public void BeginRotateAnimation()
        {
            _rotateAnimationHelper.BeginRotate();
        }

        public void StopRotateAnimation()
        {
            _rotateAnimationHelper.StopRotate();
        }
    }
}
