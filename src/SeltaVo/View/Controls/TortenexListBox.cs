/*
 * ListBox that takes its style from application resources when it is constructed. When
 * ShowAlternatingRowColors is set, it colours each item container as the container is prepared:
 * even indexes get white, and odd indexes get the ColorC resource brush.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls
{
    internal class TortenexListBox : ListBox
    {
        internal SolidColorBrush color1Brush = new SolidColorBrush(Colors.White);
        internal SolidColorBrush color2Brush = Application.Current.Resources["ColorC"] as SolidColorBrush;

        public TortenexListBox() : base()
        {
            Style = Application.Current.Resources["TortenexListBoxStyle"] as Style;
        }

        public bool ShowAlternatingRowColors { get; set; }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            if (ShowAlternatingRowColors)
            {
                // The container's index decides the colour: indexes 0 and 2 get color1Brush
                // (white), and indexes 1 and 3 get color2Brush.
                int index = IndexFromContainer(element);
                var listBoxItem = element as ListBoxItem;
                if (index % 2 == 0)
                {
                    listBoxItem.Background = color1Brush;
                }
                else
                {
                    listBoxItem.Background = color2Brush;
                }
            }
        }
    }
}
