/*
 * Shows an SVG icon that switches among four image URIs according to a visual state. Setting State
 * stores the state and rebuilds ImageSource from the matching URI. Pointer enter shows the hover
 * image without changing State, and pointer exit restores the image for the stored State.
 * ImageSource is built on its first read, so the URIs may be assigned after construction as long
 * as that happens before the first read.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.CodeDom.Compiler;

namespace SeltaVo.View.Controls
{
    public sealed partial class TortenexSunriseIcon : UserControl
    {
        public enum IconState
        {
            DefaultBlue,
            DisabledGrey,
            Hover,
            White
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(TortenexSunriseIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty IconStateProperty =
            DependencyProperty.Register(nameof(State), typeof(IconState), typeof(TortenexSunriseIcon), new PropertyMetadata(IconState.DefaultBlue));

        public Uri ImageSourceDefault { get; set; }
        public Uri ImageSourceDisabled { get; set; }
        public Uri ImageSourceHover { get; set; }
        public Uri ImageSourceWhite { get; set; }

        public IconState State
        {
            get => (IconState)GetValue(IconStateProperty);
            // Only assignments through this property rebuild the image. The dependency property
            // has no change callback, so a value set directly with SetValue or by a binding
            // updates State without refreshing ImageSource.
            set
            {
                SetValue(IconStateProperty, value);
                update(State);
            }
        }

        private ImageSource _imageSource = null;

        public ImageSource ImageSource
        {
            get
            {
                // this might be called before one of the above properties is assigned
                if (_imageSource == null)
                {
                    update(State);
                }
                return _imageSource;
            }
            private set
            {
                _imageSource = value;
                SetValue(ImageSourceProperty, value);
            }
        }

        public TortenexSunriseIcon()
        {
            this.InitializeComponent();
        }

        private void update(IconState state)
        {
            switch (state)
            {
                case IconState.DisabledGrey:
                    setImageSource(ImageSourceDisabled);
                    break;

                case IconState.Hover:
                    setImageSource(ImageSourceHover);
                    break;

                case IconState.White:
                    setImageSource(ImageSourceWhite);
                    break;

                // DefaultBlue and any value outside the enum fall here.
                default:
                    setImageSource(ImageSourceDefault);
                    break;
            }
        }

        private void setImageSource(Uri uri)
        {
            if (uri != null)
            {
                ImageSource = new SvgImageSource(uri);
            }
            else
            {
                ImageSource = new SvgImageSource();
            }
        }

        private void PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // Hover only swaps the picture and leaves State unchanged, which lets PointerExited
            // put back the right image. A disabled icon ignores hover.
            if (State != IconState.DisabledGrey)
                update(IconState.Hover);
        }

        private void PointerExited(object sender, PointerRoutedEventArgs e)
        {
            update(State);
        }
    }
}
