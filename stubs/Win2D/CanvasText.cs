// Stand-in for Win2D (Microsoft.Graphics.Canvas.Text, package Microsoft.Graphics.Win2D, not served): CanvasTextFormat,
// CanvasTextLayout. The layout measures text with WinUI's own text engine (a TextBlock); it draws nothing.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.Text
{
    /// <summary>Font of a text layout.</summary>
    public sealed class CanvasTextFormat : IDisposable
    {
        public float FontSize { get; set; } = 20;

        public string FontFamily { get; set; } = "Segoe UI";

        public void Dispose()
        {
        }
    }

    /// <summary>A laid-out text; DrawBounds is the area its glyphs cover.</summary>
    public sealed class CanvasTextLayout : IDisposable
    {
        /// <param name="requestedWidth">Width to wrap at; 0 or less: no limit.</param>
        /// <param name="requestedHeight">Height limit; 0 or less: no limit.</param>
        public CanvasTextLayout(CanvasDevice resourceCreator, string textString, CanvasTextFormat textFormat, float requestedWidth, float requestedHeight)
        {
            if (textFormat == null)
            {
                throw new ArgumentNullException(nameof(textFormat));
            }

            // Leading and trailing spaces cover no glyphs; an empty or blank text covers nothing.
            string text = (textString ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                DrawBounds = new Rect(0, 0, 0, 0);
                return;
            }

            var block = new TextBlock
            {
                Text = text,
                FontSize = textFormat.FontSize,
                FontFamily = new FontFamily(string.IsNullOrWhiteSpace(textFormat.FontFamily) ? "Segoe UI" : textFormat.FontFamily),
                TextWrapping = requestedWidth > 0 ? TextWrapping.Wrap : TextWrapping.NoWrap
            };
            block.Measure(new Size(
                requestedWidth > 0 ? requestedWidth : double.PositiveInfinity,
                requestedHeight > 0 ? requestedHeight : double.PositiveInfinity));
            DrawBounds = new Rect(0, 0, block.DesiredSize.Width, block.DesiredSize.Height);
        }

        public Rect DrawBounds { get; }

        public void Dispose()
        {
        }
    }
}
