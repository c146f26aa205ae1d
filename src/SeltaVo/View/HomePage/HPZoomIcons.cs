using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.HomePage
{
    /// <summary>
    /// The small icons the home page zoom tiles show in their icon area (AccountDeltaIconContentConverter,
    /// CyclePlanIconContentConverter, TaskIconContentConverter): a count in a coloured badge with its label, the
    /// territory adds and drops, the cycle plan mark, and the plain text shown when a tile has nothing to count.
    /// </summary>
    public abstract class HPZoomIconBase : UserControl
    {
        protected static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HPZoomIconBase)?.Build();
        }

        protected abstract void Build();

        protected static FontIcon GlyphIcon(string glyph) => new FontIcon
        {
            Glyph = glyph,
            FontSize = 32,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        protected static TextBlock CountText(string text) => new TextBlock
        {
            Text = text,
            FontSize = 24,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        protected static TextBlock LabelText(string text) => new TextBlock
        {
            Text = text ?? string.Empty,
            TextWrapping = TextWrapping.WrapWholeWords,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
    }

    /// <summary>
    /// A count in a round badge of BackgroundColor, with Text below it.
    /// </summary>
    public sealed class HPZoomIconTask : HPZoomIconBase
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(HPZoomIconTask), new PropertyMetadata(null, Refresh));
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register(nameof(Count), typeof(int), typeof(HPZoomIconTask), new PropertyMetadata(0, Refresh));
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(nameof(BackgroundColor), typeof(Brush), typeof(HPZoomIconTask), new PropertyMetadata(null, Refresh));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }
        public Brush BackgroundColor { get => (Brush)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

        public HPZoomIconTask() => Build();

        protected override void Build()
        {
            var panel = new StackPanel { Spacing = 4, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new Border
            {
                Width = 48,
                Height = 48,
                CornerRadius = new CornerRadius(24),
                Background = BackgroundColor,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = CountText(Count.ToString())
            });
            panel.Children.Add(LabelText(Text));
            Content = panel;
        }
    }

    /// <summary>
    /// The number of accounts added to the territory, shown as "+Count".
    /// </summary>
    public sealed class HPZoomIconAccountDeltaAdd : HPZoomIconBase
    {
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register(nameof(Count), typeof(int), typeof(HPZoomIconAccountDeltaAdd), new PropertyMetadata(0, Refresh));

        public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }

        public HPZoomIconAccountDeltaAdd() => Build();

        protected override void Build() => Content = CountText("+" + Count);
    }

    /// <summary>
    /// The number of accounts dropped from the territory, shown as "-Count".
    /// </summary>
    public sealed class HPZoomIconAccountDeltaDrop : HPZoomIconBase
    {
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register(nameof(Count), typeof(int), typeof(HPZoomIconAccountDeltaDrop), new PropertyMetadata(0, Refresh));

        public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }

        public HPZoomIconAccountDeltaDrop() => Build();

        protected override void Build() => Content = CountText("-" + Count);
    }

    /// <summary>
    /// The cycle plan mark (a calendar glyph).
    /// </summary>
    public sealed class HPZoomIconCyclePlan : HPZoomIconBase
    {
        public HPZoomIconCyclePlan() => Build();

        protected override void Build() => Content = GlyphIcon("\uE787");
    }

    /// <summary>
    /// The text a tile shows when it has nothing to count.
    /// </summary>
    public sealed class HPZoomIconNone : HPZoomIconBase
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(HPZoomIconNone), new PropertyMetadata(null, Refresh));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public HPZoomIconNone() => Build();

        protected override void Build()
        {
            var text = LabelText(Text);
            text.VerticalAlignment = VerticalAlignment.Center;
            Content = text;
        }
    }
}
