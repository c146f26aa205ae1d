/*
 * Holds the colors, border thickness and font weight for styling a calendar item; a new instance
 * starts as black text on white with a 1-unit white border and normal weight.
 */
using System;
using Microsoft.UI.Xaml.Media;
using Windows.UI.Text;
using SeltaVo.View.Utility;

namespace SeltaVo.View.Controls
{
    public class CalendarItemStyleInfo
    {
        public CalendarItemStyleInfo()
        {
            this.Foreground = ColorUtils.ColorBlack;
            this.Background = ColorUtils.ColorWhite;
            this.Border = ColorUtils.ColorWhite;
            this.BorderThickness = 1;
            this.FontWeight = Microsoft.UI.Text.FontWeights.Normal;
        }

        public Brush Foreground;
        public Brush Background;
        public Brush Border;
        public Int32 BorderThickness;
        public FontWeight FontWeight;
    }
}
