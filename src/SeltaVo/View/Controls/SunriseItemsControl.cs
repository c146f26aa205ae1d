/*
 * Displays items in rows that alternate between white and light-grey backgrounds, decided by each
 * item's index when its container is prepared. It also turns off the default container
 * transitions.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.Controls;
using Colors = Microsoft.UI.Colors;

public class SunriseItemsControl : ItemsControl
{
    private readonly SolidColorBrush _sunriseBrush = Application.Current.Resources["LightGrey"] as SolidColorBrush;
    private readonly SolidColorBrush _whiteBrush = new SolidColorBrush(Colors.White);

    public SunriseItemsControl()
    {
        // An empty collection replaces the default item animations, so containers appear without
        // transitions.
        ItemContainerTransitions = new TransitionCollection();
    }

    protected override void
        PrepareContainerForItemOverride(DependencyObject element, object item) // alternative how to prepare those items
    {
        base.PrepareContainerForItemOverride(element, item);
        if (element is ContentPresenter container)
        {
            // Index 0 is white, 1 is grey, 2 is white, and so on. The colour is set only while the
            // container is being prepared.
            var index = IndexFromContainer(element);
            container.Background = index % 2 == 0 ? _whiteBrush : _sunriseBrush;
            container.BorderThickness = new Thickness(0);
        }
    }
}
