/*
 * Defines a user control whose text and image can be set through XAML bindings or styles, while
 * its visual layout comes from its markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.EM
{
    public sealed partial class EMEmptyContentOverlay : UserControl
    {
        /// <summary>
        /// These are registered as dependency properties so that bindings and styles can set them.
        /// The CLR wrappers below only read and write these stores. Unset, Text holds an empty
        /// string and ImageSource holds null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(EMEmptyContentOverlay), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(EMEmptyContentOverlay), new PropertyMetadata(null));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public EMEmptyContentOverlay()
        {
            InitializeComponent();
        }
    }
}
