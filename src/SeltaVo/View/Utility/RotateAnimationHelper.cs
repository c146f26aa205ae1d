/*
 * Spins a target's PlaneProjection around Z with an endless storyboard that can be started and
 * stopped repeatedly.
 */
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Utility
{
    public class RotateAnimationHelper
    {
        /// <summary>
        /// The target must have a PlaneProjection as its Projection, or this path cannot resolve.
        /// </summary>
        private const string ROTATE_TARGET_PROPERTY_NAME = "(UIElement.Projection).(PlaneProjection.RotationZ)";

        private DependencyObject _target;
        private Storyboard _rotation = new Storyboard();
        
        public RotateAnimationHelper(DependencyObject target)
        {
            _target = target;
        }

        /// <summary>
        /// Rebuilt before each start; clearing first leaves the storyboard with exactly one
        /// animation.
        /// </summary>
        private void AddAnimation(DependencyObject target)
        {
            DoubleAnimation rotation = new DoubleAnimation()
            {
                From = 360,
                To = 0,
                RepeatBehavior = RepeatBehavior.Forever
            };

            Storyboard.SetTarget(rotation, target);
            Storyboard.SetTargetProperty(rotation, ROTATE_TARGET_PROPERTY_NAME);

            _rotation.Children.Clear();
            _rotation.Children.Add(rotation);
        }

        public void BeginRotate()
        {
            // Only a stopped storyboard is restarted, so repeated calls while it runs keep the
            // current spin.
            if (_rotation.GetCurrentState() == Microsoft.UI.Xaml.Media.Animation.ClockState.Stopped)
            {
                AddAnimation(_target);
                _rotation.Begin();
            }
        }

        public void StopRotate()
        {
            _rotation.Stop();
        }

    }
}
