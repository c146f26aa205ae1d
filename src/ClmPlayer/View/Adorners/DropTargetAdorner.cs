/*
 * Draws one blue line, 3 units thick, on top of the adorned WPF element. The line's position
 * depends on Direction: it is vertical for Left and Right and horizontal for Up and Down. The
 * adorner ignores hit testing, so pointer and drag input still reach the elements underneath.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ClmPlayer.View.Adorners
{
    public class DropTargetAdorner : Adorner
    {
        /// <summary>
        /// Static, so every instance shares this one pen and its brush is built only once.
        /// </summary>
        private static Pen _BluePen = new Pen(new SolidColorBrush(Color.FromRgb(0, 122, 255)), 3);

        /// <summary>
        /// Specifies the expanding direction of items
        /// </summary>
        public ExpandDirection? Direction { get; set; }

        /// <summary>
        /// Constructor of the Adorner
        /// </summary>
        /// <param name="adornedElement"></param>
        /// <param name="expandDirection"></param>
        public DropTargetAdorner(UIElement adornedElement, ExpandDirection expandDirection) : base(adornedElement)
        {
            Direction = expandDirection;
            // Without this the adorner would take pointer and drop input that is meant for the
            // element below it.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Uses the adorned element's measured DesiredSize, not its arranged size.
            Rect adornedElementRect = new Rect(this.AdornedElement.DesiredSize);



            double xMargin = 0;
            double yMargin = 0;
            double middleX = 0;
            double middleY = 0;
            // If Direction is null or matches no case, all four values stay 0 and a zero-length
            // line is drawn at the origin. For example, with a 100x40 element and Down, the line
            // runs from (12,44) to (110,44).
            if (Direction != null)
            {
                switch (Direction)
                {
                    case ExpandDirection.Left:
                        xMargin = middleX = 10;
                        yMargin = 20;
                        middleY = adornedElementRect.Height;

                        break;
                    case ExpandDirection.Right:
                        xMargin = middleX = 216;
                        yMargin = 20;
                        middleY = adornedElementRect.Height;
                        break;
                    case ExpandDirection.Up:
                        xMargin = 12;
                        yMargin = middleY = 10;
                        middleX = adornedElementRect.Width + 10;
                        break;
                    case ExpandDirection.Down:
                        xMargin = 12;
                        yMargin = middleY = adornedElementRect.Height + 4;
                        middleX = adornedElementRect.Width + 10;
                        break;
                }
            }
            drawingContext.DrawLine(_BluePen, new Point(xMargin, yMargin), new Point(middleX, middleY));
        }
    }
}
