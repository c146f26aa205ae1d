/*
 * Hosts a given element inside a Grid in a Popup that slides in from the right edge, and can let
 * the user dismiss it by swiping right. The Grid carries a TranslateTransform that the drag
 * handlers move, clamp and reset. A drag past a tenth of the Grid width either runs the supplied
 * close action or closes the popup itself. Cleanup detaches the drag handlers and drops the close
 * action.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;

namespace SeltaVo.View.Controls
{
    public class TaskPanePopup
    {
        internal Popup popUp;
        Grid _grid;
        Action _closePanelAction;
        TranslateTransform _dragTranslation;

        public TaskPanePopup(FrameworkElement control, Action closePanelAction = null, bool allowManipulation = true)
        {
            _grid = new Grid();
            _grid.Children.Add(control);
            popUp = new Popup()
            {
                XamlRoot = App.XamlRoot,
                ChildTransitions = new TransitionCollection(),
                Child = _grid
            };
            popUp.ChildTransitions.Add(new PaneThemeTransition() { Edge = EdgeTransitionLocation.Right });
            _closePanelAction = closePanelAction;

            if (allowManipulation)
            {
                _grid.ManipulationStarted += _grid_ManipulationStarted;
                _grid.ManipulationCompleted += _grid_ManipulationCompleted;
                _grid.ManipulationDelta += _grid_ManipulationDelta;
                // TranslateX restricts the gesture to horizontal movement, which is the only
                // component the delta handler reads.
                _grid.ManipulationMode = ManipulationModes.TranslateX | ManipulationModes.System;
            }

            // The transform is attached even when dragging is disabled; it then simply stays at
            // zero.
            _dragTranslation = new TranslateTransform();
            _grid.RenderTransform = _dragTranslation;
        }

        public void Cleanup()
        {
            // Removing handlers that were never added has no effect, so Cleanup also works for
            // instances built with allowManipulation false.
            _grid.ManipulationStarted -= _grid_ManipulationStarted;
            _grid.ManipulationCompleted -= _grid_ManipulationCompleted;
            _grid.ManipulationDelta -= _grid_ManipulationDelta;
            _closePanelAction = null;
        }

        private void _grid_ManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
        {
            _dragTranslation.X = 0;
        }

        private void _grid_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
        {
            // Deltas accumulate over the gesture, and a net leftward drag is clamped to zero so
            // the pane cannot be pulled past its resting edge.
            _dragTranslation.X += e.Delta.Translation.X;
            if (_dragTranslation.X < 0.0)
            {
                _dragTranslation.X = 0.0;
            }
        }

        private void _grid_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            // The threshold scales with width: for a 400-pixel grid a drag beyond 40 pixels
            // dismisses the pane, while 30 pixels snaps it back to zero.
            if (_dragTranslation.X > _grid.ActualWidth * 0.1)
            {
                // Clearing the transitions first keeps the pane transition from animating this
                // dismissal; with a close action they are added back once the action returns.
                popUp.ChildTransitions.Clear();
                if (_closePanelAction != null)
                {
                    _closePanelAction();
                    popUp.ChildTransitions.Add(new PaneThemeTransition() { Edge = EdgeTransitionLocation.Right });
                }
                else
                {
                    popUp.IsOpen = false;
                }
                _dragTranslation.X = 0.0;
            }
            else
            {
                _dragTranslation.X = 0.0;
            }
        }

        public void SetPosition(double left, double top)
        {
            Canvas.SetLeft(popUp, left);
            Canvas.SetTop(popUp, top);
        }
    }
}
