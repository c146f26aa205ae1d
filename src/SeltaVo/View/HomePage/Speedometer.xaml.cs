/*
 * Draws a half-dial gauge whose settings are dependency properties the markup can bind to.
 * SetProperties is the one place that turns a value range into a needle angle: it stores the brush
 * and the range, then maps the current value onto 0 to 180 degrees in RotationAngle. Setting
 * MinValue, MaxValue or CurValue on their own registers no change callback, so RotationAngle keeps
 * its old angle until SetProperties runs again.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using DependencyProperty = Microsoft.UI.Xaml.DependencyProperty;
using DependencyObject = Microsoft.UI.Xaml.DependencyObject;
using CornerRadius = Microsoft.UI.Xaml.CornerRadius;
using GridLength = Microsoft.UI.Xaml.GridLength;
using Thickness = Microsoft.UI.Xaml.Thickness;
using Colors = Microsoft.UI.Colors;

namespace SeltaVo.View.HomePage
{
    public sealed partial class Speedometer : UserControl
    {
        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int CurValue
        {
            get { return (int)GetValue(CurValueProperty); }
            set { SetValue(CurValueProperty, value); }
        }

        /// <summary>
        /// Needle angle in degrees. The default of 90 matches the other defaults, since 50 within 0
        /// to 100 maps to half of 180.
        /// </summary>
        public double RotationAngle
        {
            get { return (double)GetValue(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }

        public Brush DialColor
        {
            get { return (Brush)GetValue(DialColorProperty); }
            set { SetValue(DialColorProperty, value); }
        }

        /// <summary>
        /// Static brushes shared by every instance for callers to pass to SetProperties. brushGreen
        /// is also the DialColor default.
        /// </summary>
        public static Brush brushGreen = new SolidColorBrush(ColorHelper.FromArgb(0xff, 0x7c, 0xbf, 0x33));
        public static Brush brushOrange = new SolidColorBrush(ColorHelper.FromArgb(0xff, 0xf8, 0x97, 0x00));
        public static Brush brushRed = new SolidColorBrush(ColorHelper.FromArgb(0xff, 0xff, 0x00, 0x00));

        public static readonly DependencyProperty ShowLabelProperty =
            DependencyProperty.Register("ShowLabel", typeof(bool), typeof(Speedometer), new PropertyMetadata(true));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int), typeof(Speedometer), new PropertyMetadata(0));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int), typeof(Speedometer), new PropertyMetadata(100));

        public static readonly DependencyProperty CurValueProperty =
            DependencyProperty.Register("CurValue", typeof(int), typeof(Speedometer), new PropertyMetadata(50));

        public static readonly DependencyProperty RotationAngleProperty =
            DependencyProperty.Register("RotationAngle", typeof(double), typeof(Speedometer), new PropertyMetadata(90.0));

        public static readonly DependencyProperty DialColorProperty =
            DependencyProperty.Register("DialColor", typeof(Brush), typeof(Speedometer), new PropertyMetadata(brushGreen));

        public Speedometer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Updates the colour and range properties and recomputes the needle angle from them in a
        /// single call.
        /// </summary>
        public void SetProperties(Brush color, int minValue, int maxValue, int curValue)
        {
            this.DialColor = color;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.CurValue = curValue;

            double rotAngle = 0;

            // Worked example: min 0, max 200, cur 50 gives total 200 and cur 50, so 180 × 0.25 =
            // 45 degrees. The 1.0 factor makes the division floating point, because integer
            // division would give 0 here.
            int total = (maxValue - minValue);
            int cur = (curValue - minValue);
            rotAngle = 180 * (cur * 1.0 / total);
            // Values below minValue give negative angles and values above maxValue give angles
            // past 180, so both are pinned to the ends of the dial. When maxValue equals minValue,
            // total is zero and the division yields an infinity, which is clamped here, or NaN
            // when curValue also equals minValue, which neither comparison catches.
            if (rotAngle <= 0)
            {
                rotAngle = 0;
            }
            else if (rotAngle >= 180)
            {
                rotAngle = 180;
            }
            this.RotationAngle = rotAngle;
        }
    }
}
