/*
 * Checks whether a dragged element stays inside an allowed rectangle as drag deltas arrive. The
 * constructor captures the element's current rectangle, and each call to IsWithinTheArea tests
 * that rectangle shifted by one delta. An accepted delta becomes the new baseline and is added to
 * the running total in DragCulumativePoint. Deltas must therefore be fed in drag order.
 */
using System;
using Microsoft.UI.Xaml;
using SeltaVo.View.Utility;
using Windows.Foundation;

namespace SeltaVo.View.MySchedule
{
    public class DragWithinArea
    {
        private FrameworkElement _element;
        private Point _dragPoint = new Point(0f, 0f);
        private Rect _allowedArea;
        private Rect _elementArea;
        private Boolean _valid;

        public DragWithinArea(FrameworkElement element, Rect allowedArea)
        {
            if (element != null)
            {
                _element = element;
                _allowedArea = allowedArea;
                _elementArea = ViewUtils.GetElementRect(_element);

                // The area counts as valid only with positive width and height and an X and Y
                // above zero, so an area whose corner sits at 0,0 turns checking off.
                if (_allowedArea.Width > 0 && _allowedArea.Height > 0 && _allowedArea.X > 0 &&
                    _allowedArea.Y > 0)
                {
                    _valid = true;
                }
            }
        }

        public Point DragCulumativePoint
        {
            get
            {
                return _dragPoint;
            }
        }

        public bool IsWithinTheArea(Point delta)
        {
            // Without a valid area every delta passes, and neither the cumulative point nor the
            // stored rectangle changes.
            if (!_valid)
            {
                return true;
            }

            Rect position = UpdatePosition(delta);

            // Top and bottom limits ease in the direction that moves back inside. With the allowed
            // top at 10, an element top at 5 and delta.Y = 3, the new top is 8. That fails
            // CheckTop, but the move still passes because delta.Y > 0. Left and right have no such
            // easing.
            if (CheckLeft(position) && CheckRight(position) && (CheckTop(position) || delta.Y > 0) &&
                (CheckBottom(position) || delta.Y < 0))
            {
                // Only accepted deltas add to the total, and a rejected one leaves all state as it
                // was.
                _dragPoint.X += delta.X;
                _dragPoint.Y += delta.Y;
                _elementArea = position;
                return true;
            }
            return false;
        }

        private Rect UpdatePosition(Point delta)
        {
            double Width = _elementArea.Width;
            double Height = _elementArea.Height;
            double X = _elementArea.X + delta.X;
            double Y = _elementArea.Y + delta.Y;

            return new Rect(X, Y, Width, Height);
        }

        private Boolean CheckLeft(Rect position)
        {
            return position.Left >= _allowedArea.Left;
        }

        private Boolean CheckRight(Rect position)
        {
            return position.Right <= _allowedArea.Right;
        }

        private Boolean CheckTop(Rect position)
        {
            return position.Top >= _allowedArea.Top;
        }

        private Boolean CheckBottom(Rect position)
        {
            return position.Bottom <= _allowedArea.Bottom;
        }
    }
}
