/*
 * A WPF Button subclass that exposes dependency properties for a control template or style to
 * bind. The image properties cover the normal, hover, disabled and pressed states. It also has an
 * IsHighlighted flag and the image width and height. The class holds no logic for choosing between
 * the images; each CLR property only forwards to GetValue and SetValue on its dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelneDor.HostApp.Presentation.Controls
{
    public class ImageButton : Button
    {
        public ImageButton()
            : base()
        {
        }

        /// <summary>
        /// The four image properties default to null through their metadata, so any state image
        /// that is never set shows nothing unless a template supplies a fallback.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty DisabledImageProperty =
            DependencyProperty.Register("DisabledImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Registered without metadata, so the default is false.
        /// </summary>
        public static DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(ImageButton));
        /// <summary>
        /// Registered without metadata, so the default is 0.0, and the same holds for ImageHeight
        /// below.
        /// </summary>
        public static DependencyProperty ImageWidthProperty =
            DependencyProperty.Register(nameof(ImageWidth), typeof(double), typeof(ImageButton));

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource HoverImage
        {
            get { return (ImageSource)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        public ImageSource DisabledImage
        {
            get { return (ImageSource)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        public ImageSource PressedImage
        {
            get { return (ImageSource)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public static DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(ImageButton));

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
    }
}
