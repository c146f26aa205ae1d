/*
 * Button subclass that adds image, disabled-state text and icon-size settings as dependency
 * properties so a style or template can bind to them; the class itself stores these values and
 * adds no behavior of its own. Each property is a CLR wrapper over GetValue and SetValue on its
 * static registration, so values set in XAML, by binding or in code all go to the same store.
 * Defaults come from each registration's PropertyMetadata.
 */
using System;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.UI.Text;

namespace SeltaVo.View.Controls.IconActionButton
{
    // https://docs.microsoft.com/en-us/windows/winui/api/microsoft.ui.xaml.controls.button?view=winui-3.0
    public class IconActionButton : Button
    {        
        // NormalImage
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register(nameof(NormalImage), typeof(Uri), typeof(IconActionButton), new PropertyMetadata(default));
        /// <summary>
        /// Like the other three state images, this defaults to null, because the metadata is given
        /// the default literal typed as object.
        /// </summary>
        public Uri NormalImage
        {
            get { return (Uri)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        // PointerOverImage
        public static readonly DependencyProperty PointerOverImageProperty = DependencyProperty.Register(nameof(PointerOverImage), typeof(Uri), typeof(IconActionButton), new PropertyMetadata(default));
        public Uri PointerOverImage
        {
            get { return (Uri)GetValue(PointerOverImageProperty); }
            set { SetValue(PointerOverImageProperty, value); }
        }

        // PressedImage
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register(nameof(PressedImage), typeof(Uri), typeof(IconActionButton), new PropertyMetadata(default));
        /// <summary>
        /// Image address for the pressed state; it is null until assigned.
        /// </summary>
        public Uri PressedImage
        {
            get { return (Uri)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        // DisabledImage
        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.Register(nameof(DisabledImage), typeof(Uri), typeof(IconActionButton), new PropertyMetadata(default));
        public Uri DisabledImage
        {
            get { return (Uri)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        // DisabledStateForeground
        public static readonly DependencyProperty DisabledStateForegroundProperty = DependencyProperty.Register(nameof(DisabledStateForeground), typeof(Microsoft.UI.Xaml.Media.Brush), typeof(IconActionButton), new PropertyMetadata(default));
        /// <summary>
        /// Brush for the disabled state; it defaults to null, so no brush is set until one is
        /// assigned.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Brush DisabledStateForeground
        {
            get { return (Microsoft.UI.Xaml.Media.Brush)GetValue(DisabledStateForegroundProperty); }
            set { SetValue(DisabledStateForegroundProperty, value); }
        }

        // DisabledStateFont
        public static readonly DependencyProperty DisabledStateFontProperty =
            DependencyProperty.Register(
                "DisabledStateFont",
                typeof(FontFamily),
                typeof(IconActionButton),
                new PropertyMetadata(FontFamily.XamlAutoFontFamily));
        /// <summary>
        /// The registration uses the literal name "DisabledStateFont" rather than nameof, so
        /// renaming this property means editing that string as well, or bindings by name stop
        /// matching; the weight and size registrations below work the same way. It defaults to the
        /// XAML automatic font family.
        /// </summary>
        public FontFamily DisabledStateFont
        {
            get { return (FontFamily)GetValue(DisabledStateFontProperty); }
            set { SetValue(DisabledStateFontProperty, value); }
        }
        // DisabledStateFontWeight
        public static readonly DependencyProperty DisabledStateFontWeightProperty =
            DependencyProperty.Register(
                "DisabledStateFontWeight",
                typeof(FontWeight),
                typeof(IconActionButton),
                new PropertyMetadata(FontWeights.Normal)
            );

        /// <summary>
        /// Defaults to Normal weight when not set.
        /// </summary>
        public FontWeight DisabledStateFontWeight
        {
            get { return (FontWeight)GetValue(DisabledStateFontWeightProperty); }
            set { SetValue(DisabledStateFontWeightProperty, value); }
        }

        // DisabledStateFontSize
        public static readonly DependencyProperty DisabledStateFontSizeProperty =
            DependencyProperty.Register(
                "DisabledStateFontSize",
                typeof(double),
                typeof(IconActionButton),
                new PropertyMetadata(17d)
            );

        /// <summary>
        /// Defaults to 17; the d suffix makes the boxed default a double, matching the registered
        /// type.
        /// </summary>
        public double DisabledStateFontSize
        {
            get { return (double)GetValue(DisabledStateFontSizeProperty); }
            set { SetValue(DisabledStateFontSizeProperty, value); }
        }

        // IconWidth
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register(
                nameof(IconWidth),
                typeof(double),
                typeof(IconActionButton),
                new PropertyMetadata(28d)
            );

        /// <summary>
        /// Width and height both default to 28 and are set separately, so a non-square icon needs
        /// both values.
        /// </summary>
        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        // IconHeight
        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register(
                nameof(IconHeight),
                typeof(double),
                typeof(IconActionButton),
                new PropertyMetadata(28d)
            );

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        // Pressed State background
        public static readonly DependencyProperty PressedStateBackgroundProperty =
            DependencyProperty.Register(nameof(PressedStateBackground),
                typeof(Brush),
                typeof(IconActionButton),
                new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.Transparent))
            );

        /// <summary>
        /// The transparent default brush is created once in the static registration, so every
        /// button that leaves this property unset shares that one brush instance.
        /// </summary>
        public Brush PressedStateBackground
        {
            get { return (Brush)GetValue(PressedStateBackgroundProperty); }
            set { SetValue(PressedStateBackgroundProperty, value); }
        }
    }
}
