/*
 * Attached properties that keep a Border's corner radius in proportion to its size. Setting
 * IsRounded to true on a Border subscribes to SizeChanged and applies the radius at once; setting
 * it to false unsubscribes. The radius is the smaller of ActualWidth and ActualHeight multiplied
 * by RoundCornerRatio, which defaults to 0.5. Changing the ratio applies the new radius straight
 * away.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Email
{
    public static class BorderAutomaticRoundCorner
    {
        #region IsRounded
        public static readonly DependencyProperty IsRoundedProperty =
            DependencyProperty.RegisterAttached(
                "IsRounded",
                typeof(bool),
                typeof(BorderAutomaticRoundCorner),
                new PropertyMetadata(false, IsRoundedChanged));

        public static bool GetIsRounded(DependencyObject Border)
        {
            return (bool)Border.GetValue(IsRoundedProperty);
        }

        public static void SetIsRounded(DependencyObject Border, bool value)
        {
            Border.SetValue(IsRoundedProperty, value);
        }
        #endregion


        #region RoundCornerRatio
        public static readonly DependencyProperty RoundCornerRatioProperty =
            DependencyProperty.RegisterAttached(
                "RoundCornerRatio",
                typeof(double),
                typeof(BorderAutomaticRoundCorner),
                new PropertyMetadata(0.5, RoundCornerRatioChanged));

        public static double GetRoundCornerRatio(DependencyObject border)
        {
            return (double)border.GetValue(RoundCornerRatioProperty);
        }

        public static void SetRoundCornerRatio(DependencyObject d, double value)
        {
            d.SetValue(RoundCornerRatioProperty, value);
        }
        #endregion

        /// <summary>
        /// Targets that are not a Border are ignored in both branches. The callback runs only when
        /// the value actually changes, so the handler is not added twice.
        /// </summary>
        private static void IsRoundedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)d.GetValue(IsRoundedProperty))
            {
                var border = d as Border;
                if (null == border)
                {
                    return;
                }

                border.SizeChanged += RectSizeChanged;
                // Before the first layout pass the actual sizes are 0, which gives a radius of 0
                // until SizeChanged fires.
                UpdateBorder(border);
            }
            else
            {
                var border = d as Border;
                if (null == border)
                {
                    return;
                }
                border.SizeChanged -= RectSizeChanged;
            }
        }
        private static void RectSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var border = sender as Border;
            if (null == border)
            {
                return;
            }
            UpdateBorder(border);
        }

        private static void UpdateBorder(Border border)
        {
            var ratio = (double)border.GetValue(RoundCornerRatioProperty);
            // Example: a 40 by 120 border with ratio 0.5 gets a radius of 20 on every corner, so
            // its short ends become full semicircles.
            border.CornerRadius = new CornerRadius(Math.Min(border.ActualHeight, border.ActualWidth) * ratio);
        }

        /// <summary>
        /// This applies the radius even when IsRounded is false, but in that case later resizes are
        /// not followed.
        /// </summary>
        private static void RoundCornerRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var border = d as Border;
            if (null == border)
            {
                return;
            }
            UpdateBorder(border);
        }
    }
}
