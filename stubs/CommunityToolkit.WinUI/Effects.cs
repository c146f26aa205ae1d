// Stand-in for CommunityToolkit.WinUI (package CommunityToolkit.WinUI.Media, not served): the attached
// Effects.Shadow property and the shadow base classes (AttachedShadowBase, AttachedDropShadow) that the
// project's XAML and code use. A shadow is drawn with a Composition DropShadow on a SpriteVisual placed
// behind the element it is attached to (AttachedDropShadow: in its CastTo element). Corner radii are kept as
// properties; the shadow itself is drawn rectangular.
using System.Numerics;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;
using Windows.UI;

namespace CommunityToolkit.WinUI
{
    public static class Effects
    {
        public static readonly DependencyProperty ShadowProperty =
            DependencyProperty.RegisterAttached("Shadow", typeof(AttachedShadowBase), typeof(Effects), new PropertyMetadata(null, OnShadowChanged));

        public static AttachedShadowBase GetShadow(FrameworkElement obj) => (AttachedShadowBase)obj.GetValue(ShadowProperty);

        public static void SetShadow(FrameworkElement obj, AttachedShadowBase value) => obj.SetValue(ShadowProperty, value);

        /// <summary>
        /// The stub connects the shadow as soon as the property is set and removes it only when the
        /// property changes again. The toolkit instead sets the shadow up and tears it down with
        /// the element's Loaded and Unloaded events.
        /// </summary>
        private static void OnShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element)
            {
                return;
            }

            (e.OldValue as AttachedShadowBase)?.Disconnect(element);
            (e.NewValue as AttachedShadowBase)?.Connect(element);
        }
    }

    public abstract class AttachedShadowBase : DependencyObject
    {
        public static readonly DependencyProperty BlurRadiusProperty =
            DependencyProperty.Register(nameof(BlurRadius), typeof(double), typeof(AttachedShadowBase), new PropertyMetadata(12d, OnShadowPropertyChanged));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(nameof(Color), typeof(Color), typeof(AttachedShadowBase), new PropertyMetadata(Microsoft.UI.Colors.Black, OnShadowPropertyChanged));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register(nameof(Offset), typeof(string), typeof(AttachedShadowBase), new PropertyMetadata(string.Empty, OnShadowPropertyChanged));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register(nameof(Opacity), typeof(double), typeof(AttachedShadowBase), new PropertyMetadata(1d, OnShadowPropertyChanged));

        // One container visual per host element holds the shadows of every element that casts into it.
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<UIElement, ContainerVisual> s_hostContainers = new();
        private readonly Dictionary<FrameworkElement, SpriteVisual> _visuals = new();

        public double BlurRadius
        {
            get => (double)GetValue(BlurRadiusProperty);
            set => SetValue(BlurRadiusProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>"x, y[, z]" in pixels.</summary>
        public string Offset
        {
            get => (string)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        /// <summary>The element the shadow visual is placed in; by default the element the shadow is attached to.</summary>
        protected virtual UIElement GetHost(FrameworkElement element) => element;

        internal void Connect(FrameworkElement element)
        {
            if (_visuals.ContainsKey(element))
            {
                return;
            }

            UIElement host = GetHost(element) ?? element;
            Compositor compositor = ElementCompositionPreview.GetElementVisual(host).Compositor;
            SpriteVisual visual = compositor.CreateSpriteVisual();
            visual.Shadow = compositor.CreateDropShadow();
            _visuals[element] = visual;
            if (!s_hostContainers.TryGetValue(host, out ContainerVisual container))
            {
                container = compositor.CreateContainerVisual();
                s_hostContainers.Add(host, container);
                ElementCompositionPreview.SetElementChildVisual(host, container);
            }

            container.Children.InsertAtBottom(visual);
            element.SizeChanged += OnElementSizeChanged;
            Update(element, visual);
        }

        internal void Disconnect(FrameworkElement element)
        {
            if (!_visuals.Remove(element, out SpriteVisual visual))
            {
                return;
            }

            element.SizeChanged -= OnElementSizeChanged;
            if (s_hostContainers.TryGetValue(GetHost(element) ?? element, out ContainerVisual container))
            {
                container.Children.Remove(visual);
            }

            visual.Dispose();
        }

        private void OnElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is FrameworkElement element && _visuals.TryGetValue(element, out SpriteVisual visual))
            {
                Update(element, visual);
            }
        }

        private static void OnShadowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AttachedShadowBase)d).UpdateAll();
        }

        protected void UpdateAll()
        {
            foreach (KeyValuePair<FrameworkElement, SpriteVisual> pair in _visuals)
            {
                Update(pair.Key, pair.Value);
            }
        }

        private void Update(FrameworkElement element, SpriteVisual visual)
        {
            UIElement host = GetHost(element) ?? element;
            Vector2 position = Vector2.Zero;
            if (!ReferenceEquals(host, element))
            {
                var pt = element.TransformToVisual(host).TransformPoint(new global::Windows.Foundation.Point(0, 0));
                position = new Vector2((float)pt.X, (float)pt.Y);
            }

            visual.Offset = new Vector3(position, 0);
            visual.Size = new Vector2((float)element.ActualWidth, (float)element.ActualHeight);
            if (visual.Shadow is DropShadow shadow)
            {
                shadow.BlurRadius = (float)BlurRadius;
                shadow.Color = Color;
                shadow.Opacity = (float)Opacity;
                shadow.Offset = ParseOffset(Offset);
            }
        }

        private static Vector3 ParseOffset(string offset)
        {
            if (string.IsNullOrWhiteSpace(offset))
            {
                return Vector3.Zero;
            }

            string[] parts = offset.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            float Part(int i) => i < parts.Length && float.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : 0f;
            return parts.Length == 1 ? new Vector3(Part(0)) : new Vector3(Part(0), Part(1), Part(2));
        }
    }

    /// <summary>A drop shadow cast into another element (CastTo), typically a Border behind the content.</summary>
    public sealed class AttachedDropShadow : AttachedShadowBase
    {
        public static readonly DependencyProperty CastToProperty =
            DependencyProperty.Register(nameof(CastTo), typeof(UIElement), typeof(AttachedDropShadow), new PropertyMetadata(null, (d, e) => ((AttachedDropShadow)d).UpdateAll()));

        /// <summary>
        /// Changing the radius only reruns Update, which never reads it, so the visual stays
        /// rectangular. The toolkit's AttachedDropShadow shapes the shadow with this radius.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(double), typeof(AttachedDropShadow), new PropertyMetadata(4d, (d, e) => ((AttachedDropShadow)d).UpdateAll()));

        public UIElement CastTo
        {
            get => (UIElement)GetValue(CastToProperty);
            set => SetValue(CastToProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        protected override UIElement GetHost(FrameworkElement element) => CastTo ?? element;
    }
}
