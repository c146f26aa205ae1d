/*
 * A Button with an extra ImageSource dependency property, null by default, that XAML can set or
 * bind.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace ClmPlayer.View.Controls;

public class PresenterViewImageButton : Button
{
    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    /// <summary>
    /// Registering this property is what makes binding, styling and change notification work for
    /// ImageSource.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(PresenterViewImageButton), new PropertyMetadata(null));
}
