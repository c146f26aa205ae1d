/*
 * Lets a bindable bool start or stop the Storyboard it is attached to: true begins it and false
 * stops it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Animation;

namespace SeltaVo.View.Utility
{
    public class StoryboardPropertyEx
    {        
        /// <summary>
        /// Defaults to false, so the callback runs only on an actual change, and an initial false
        /// does nothing.
        /// </summary>
        public static readonly DependencyProperty BeginIfProperty =
        DependencyProperty.RegisterAttached("BeginIf", typeof(bool), typeof(StoryboardPropertyEx), new PropertyMetadata(false, OnBeginIfPropertyChanged));

        public static bool GetBeginIf(DependencyObject obj)
        {
            return (bool)obj.GetValue(BeginIfProperty);
        }

        public static void SetBeginIf(DependencyObject obj, bool value)
        {
            obj.SetValue(BeginIfProperty, value);
        }

        private static void OnBeginIfPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On anything other than a Storyboard, the value is stored but ignored.
            Storyboard storyboard = d as Storyboard;
            if (storyboard == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                storyboard.Begin();
            }
            else
            {
                storyboard.Stop();
            }
        }
    }
}
