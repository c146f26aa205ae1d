/*
 * A WinUI layout-transform container that lets its child be zoomed in preset steps, panned by
 * dragging and rotated in 90-degree steps. On Loaded, when enabled, the child gets a
 * TransformGroup holding a ScaleTransform and then a TranslateTransform. Zoom steps come from an
 * IZoomLevel resolved through the service locator. Rotation replaces this control's own layout
 * Transform with a RotateTransform. Pointer drags and double-taps are turned into translate
 * offsets, and each offset is mapped through the current rotation into the child's unrotated
 * frame. Zoom is reset before every rotation and whenever the size changes while zoomed.
 */
using ClmPlayer.Utils;
using CommonServiceLocator;
using CommunityToolkit.WinUI.Controls;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Linq;
using Windows.Foundation;

namespace ClmPlayer.View.Controls
{
    public class ZoomAndPanCtrl : LayoutTransformControl, IZoomAndPan, IZoom
    {
        /// <summary>
        /// Registered with default false and no change callback, so SetupZoomAndPan runs only from
        /// the CLR setter below or from Loaded.
        /// </summary>
        public static readonly DependencyProperty EnableZoomProperty =
            DependencyProperty.Register("IsZoomAndPanEnabled", typeof(bool), typeof(ZoomAndPanCtrl), new PropertyMetadata(false));

        /// <summary>
        /// The translate offset that a drag starts from. Pan computes each new offset relative to
        /// it, and ClampZoomOffset refreshes it after every zoom.
        /// </summary>
        private Point _origin;
        /// <summary>
        /// Pointer position at press time, in this control's coordinates. Each move measures the
        /// drag distance from here.
        /// </summary>
        private Point _start;
        private IZoomLevel _zoomLevel;
		private RotationState _rotation;
        /// <summary>
        /// Taken from ProtectedCursor at construction and restored whenever the content is not
        /// zoomed.
        /// </summary>
        private InputCursor _cursorNormal;
        private InputCursor _cursorPanning;
        private InputCursor _cursorZoomed;

		/// <summary>
		/// The three derived constants are 90, 180 and 270. GetRotationState uses them, and their
		/// negatives, as exact case labels.
		/// </summary>
		private const double RotationIncrement = 90;
		private const double RotationAngleRight = RotationIncrement;
		private const double RotationAngleDown = RotationAngleRight * 2;
		private const double RotationAngleLeft = RotationAngleRight * 3;

		/// <summary>
		/// Stays null until Loaded finds a Child. Every handler checks it, so they do nothing
		/// before then.
		/// </summary>
		private FrameworkElement _ChildFE = null;
		/// <summary>
		/// Updated on every PointerMoved, whether or not a drag is in progress.
		/// </summary>
		public PointerPoint CurrentPointerPoint { get; set; }

		/// <summary>
		/// Call this only when the control is finished with, because many members read _zoomLevel
		/// without checking it for null.
		/// </summary>
		public void CleanUp()
        {
            _zoomLevel?.CleanUp();
            _zoomLevel = null; //free-up reference as to enable garbage collection

            _cursorNormal?.Dispose();
            _cursorNormal = null;

            _cursorPanning?.Dispose();
            _cursorPanning = null;

            _cursorZoomed?.Dispose();
            _cursorZoomed = null;
        }

        /// <summary>
        /// The child is picked up only here, so no transforms exist before the control is loaded.
        /// </summary>
        private void ZoomAndPanCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Child != null)
            {
                _ChildFE = this.Child;
                this.Initialize(_ChildFE);
            }
        }

        /// <summary>
        /// Returns null unless RenderTransform is a TransformGroup. If the group exists but has no
        /// TranslateTransform, First throws InvalidOperationException.
        /// </summary>
        private Microsoft.UI.Xaml.Media.TranslateTransform GetTranslateTransform(UIElement element)
		{
            if (element != null)
            {
                TransformGroup transformGroup = element.RenderTransform as TransformGroup;
                if (transformGroup != null)
                    return (TranslateTransform)transformGroup.Children.First(tr => tr is TranslateTransform);
            }
            return null;
		}

        private Microsoft.UI.Xaml.Media.ScaleTransform GetScaleTransform(UIElement element)
		{
            if (element != null)
            {
                TransformGroup transformGroup = element.RenderTransform as TransformGroup;
                if (transformGroup != null)
                    return (ScaleTransform)transformGroup.Children.First(tr => tr is ScaleTransform);
            }
            return null;
		}

        /// <summary>
        /// Both cursors are created up front, and CleanUp disposes them.
        /// </summary>
        public ZoomAndPanCtrl()
        {
            _zoomLevel = ServiceLocator.Current.GetInstance<IZoomLevel>();

			this.Loaded += ZoomAndPanCtrl_Loaded;
            this.Unloaded += ZoomAndPanCtrl_Unloaded;

			_cursorNormal = this.ProtectedCursor;
			_cursorPanning = InputSystemCursor.Create(InputSystemCursorShape.SizeAll);
			_cursorZoomed = InputSystemCursor.Create(InputSystemCursorShape.Hand);

        }

        /// <summary>
        /// It also detaches its own Loaded and Unloaded handlers, so a later Loaded on this same
        /// instance does not set up zoom again.
        /// </summary>
        private void ZoomAndPanCtrl_Unloaded(object sender, RoutedEventArgs e)
        {
            SetupEvents(false);

            this.Loaded -= ZoomAndPanCtrl_Loaded;
            this.Unloaded -= ZoomAndPanCtrl_Unloaded;
        }

        public void Initialize(Microsoft.UI.Xaml.UIElement element)
        {
            SetupZoomAndPan();
        }


        /// <summary>
        /// Enabling rebuilds the child's transforms. Disabling resets zoom and rotation, then
        /// removes the input handlers.
        /// </summary>
        private void SetupZoomAndPan()
        {
            if (_ChildFE != null)
            {
                if (IsZoomAndPanEnabled)
                {
                    TransformGroup group = new TransformGroup();

                    // Scale comes before translate in the group, so the translate offsets are in
                    // this control's unscaled pixels. The pan formulas in ApplyZoomAction depend
                    // on that.
                    ScaleTransform zoomTransform = new ScaleTransform();
                    group.Children.Add(zoomTransform);

                    TranslateTransform tt = new TranslateTransform();
                    group.Children.Add(tt);


                    _ChildFE.RenderTransform = group;
                    // With the origin at the top-left, scaling grows the child from its top-left
                    // corner, which the cursor-anchored zoom math assumes.
                    _ChildFE.RenderTransformOrigin = new Point(0.0, 0.0);

                    // Unsubscribing first means that enabling twice does not attach every handler
                    // twice.
                    SetupEvents(false);
                    SetupEvents(true);
                }
                else
                {
                    if (IsZoomed)
                    {
                        ResetZoom();
                    }
					if (IsRotated)
					{
						// Rotate does nothing unless IsRotationEnabled is true, so a rotation can
						// survive here when rotation is disabled.
						Rotate(RotateAction.Reset);
					}

					SetupEvents(false);

				}
			}
        }

        private void SetupEvents(bool isSubscribe)
        {
            if (isSubscribe)
            {
                this.DoubleTapped += OnDoubleTapped;
                this.PointerPressed += child_MouseLeftButtonDown;
                this.PointerReleased += child_MouseLeftButtonUp;
                this.PointerMoved += child_MouseMove;

				SizeChanged += child_SizeChanged;
            }
            else
            {
                this.DoubleTapped -= OnDoubleTapped;
                this.PointerPressed -= child_MouseLeftButtonDown;
                this.PointerReleased -= child_MouseLeftButtonUp;
                this.PointerMoved -= child_MouseMove;

				SizeChanged -= child_SizeChanged;
            }
        }

        public void ResetZoom()
        {
            // Does nothing until SetupZoomAndPan has installed a TransformGroup on the child.
            if (_ChildFE != null && _ChildFE.RenderTransform is TransformGroup)
            {
                SetZoom(true, true);
                SetPan(0, 0);
            }
        }

        private void SetPan(double panX, double panY)
        {
            if (_ChildFE != null)
            {
                FrameworkElement fe = _ChildFE;
                if (fe != null && fe.IsLoaded)
                {
                    TranslateTransform tt = GetTranslateTransform(_ChildFE);
                    if (tt != null)
                    {
                        tt.X = panX;
                        tt.Y = panY;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the zoom level one step, or back to 1.0 on reset, and applies the new factor to
        /// both axes equally. It then refreshes the cursor, since the zoomed state may have
        /// changed.
        /// </summary>
        private void SetZoom(bool isZoomIn, bool isReset = false)
        {
            if (isReset)
            {
                _zoomLevel.ResetZoom();
            }
            else
            {
                _zoomLevel.SetZoom(isZoomIn);
            }

            ScaleTransform st = GetScaleTransform(_ChildFE);
            if (st != null)
            {
                st.ScaleX = _zoomLevel.CurrentZoomLevel;
                st.ScaleY = _zoomLevel.CurrentZoomLevel;
            }

            SetCursor();
        }

		/// <summary>
		/// Works by adding or subtracting 90 from the current angle. For example, Left from None
		/// gives -90, which maps to Left. Right from Left gives 360, which wraps to 0 and maps to
		/// None.
		/// </summary>
		public static RotationState GetNewRotation(RotationState currentRotation, RotateAction action)
		{
			double currentAngle = GetRotationAngle(currentRotation);
			switch (action)
			{
				case RotateAction.Reset:
					return RotationState.None;
				case RotateAction.Left:
					return GetRotationState(currentAngle - RotationIncrement);
				case RotateAction.Right:
					return GetRotationState(currentAngle + RotationIncrement);
				default:
					return RotationState.None;
			}
		}

		private void RotateLayout()
		{
			RotateTransform rotation = new RotateTransform();
			rotation.Angle = RotationAngle;
			Transform = rotation;
		}
		private double RotationAngle => GetRotationAngle(_rotation);

		public static double GetRotationAngle(RotationState rotation)
		{
			// The angle starts at 0, which is the result for None and for any unlisted state.
			double rotationAngle = RotationIncrement * 0;
			switch (rotation)
			{
				case RotationState.Right:
					rotationAngle = RotationAngleRight;
					break;
				case RotationState.Down:
					rotationAngle = RotationAngleDown;
					break;
				case RotationState.Left:
					rotationAngle = RotationAngleLeft;
					break;
			}
			return rotationAngle;
		}

		private static RotationState GetRotationState(double angle)
		{
			RotationState rotationState = RotationState.None;
			// C#'s % keeps the sign of the dividend, so the angle lands between -360 and 360
			// exclusive. That is why negative labels are needed: -90 maps to Left and -270 maps to
			// Right.
			angle = angle % 360;
			switch (angle)
			{
				case RotationAngleRight:
				case -RotationAngleLeft:
					rotationState = RotationState.Right;
					break;
				case RotationAngleLeft:
				case -RotationAngleRight:
					rotationState = RotationState.Left;
					break;
				case RotationAngleDown:
				case -RotationAngleDown:
					rotationState = RotationState.Down;
					break;
			}
			return rotationState;
		}


		#region IZoomAndPan Members
		public bool IsZoomAndPanEnabled
        {
            get => (bool)GetValue(EnableZoomProperty);
            set
            {
                SetValue(EnableZoomProperty, value);
                SetupZoomAndPan();
            }
        }

        /// <summary>
        /// Another name for IsZoomAndPanEnabled. Setting it runs the same setup.
        /// </summary>
        public bool IsZoomEnabled { get => IsZoomAndPanEnabled;
                                                   set => IsZoomAndPanEnabled = value;
                                     }
        /// <summary>
        /// Any factor above 1.0 counts as zoomed. That enables panning, the zoomed cursor and the
        /// reset options.
        /// </summary>
        private bool IsZoomed => _zoomLevel.CurrentZoomLevel > 1.0;

        public bool IsZoomInAvailable
        {
            get
            {
                double nextZoomLevel;
                int nextZoomLevelIdx;
                return IsZoomAndPanEnabled && _zoomLevel.GetNextZoomLevel(true, out nextZoomLevel, out nextZoomLevelIdx);
            }
        }

        public bool IsZoomOutAvailable
        {
            get
            {
                double nextZoomLevel;
                int nextZoomLevelIdx;
                return IsZoomAndPanEnabled && _zoomLevel.GetNextZoomLevel(false, out nextZoomLevel, out nextZoomLevelIdx);
            }
        }

        public bool IsZoomResetAvailable => IsZoomAndPanEnabled && IsZoomed;

        private bool IsRotated => Rotation != RotationState.None;

        private void child_MouseWheel(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            if (_ChildFE != null)
            {
            }
        }

        /// <summary>
        /// Zooms one step so the content point under controlPoint stays where it is. Reset is
        /// handled by ResetZoom, and any other action is ignored.
        /// </summary>
        public void ApplyZoomAction(ZoomAction zoomAction, IPresenterView presenterView = null, Point controlPoint = default)
        {
            if (!IsZoomAndPanEnabled)
                return;
            switch (zoomAction)
            {
                case ZoomAction.Reset:
                    ResetZoom();
                    return;
                case ZoomAction.ZoomIn:
                case ZoomAction.ZoomOut:
                    break;
                default:
                    //we support Zoom In, Zoom Out and Zoom Reset
                    return;
            }

            bool isZoomIn = zoomAction == ZoomAction.ZoomIn;

            double newZoomLvl;
            // When no further step exists in that direction, nothing changes.
            if (!_zoomLevel.GetNextZoomLevel(isZoomIn, out newZoomLvl, out _))
                return;

            // Stepping out to 1.0 goes through ResetZoom, so the pan offset also returns to 0.
            if (newZoomLvl == 1.0 && !isZoomIn && IsZoomed) //having zoom reset options handling in a single place
            {
                ResetZoom();
                return;
            }

            var cursorPos = GetCursorPos(presenterView, controlPoint);

            // Save this to translate properly after scaling
            var positionX = cursorPos.X;
            var positionY = cursorPos.Y;


            var tt = GetTranslateTransform(_ChildFE);

            // Maps the control-space point into the child's unrotated frame by removing the
            // centering margin. For example, with no rotation, a control 800 wide, a child 600
            // wide and a click at x=300, the margin is 100 and X becomes 200. Rotated cases swap
            // the axes and mirror them against the child's size.
            switch (Rotation)
            {
                case RotationState.None:
                    cursorPos.X = positionX - (ActualWidth - _ChildFE.ActualWidth) / 2;
                    cursorPos.Y = positionY - (ActualHeight - _ChildFE.ActualHeight) / 2;
                    break;
                case RotationState.Left:
                    cursorPos.X = (ActualHeight - _ChildFE.ActualWidth) / 2 + _ChildFE.ActualWidth - positionY;
                    cursorPos.Y = positionX - (ActualWidth - _ChildFE.ActualHeight) / 2;
                    break;
                case RotationState.Right:
                    cursorPos.Y = (ActualWidth - _ChildFE.ActualHeight) / 2 + _ChildFE.ActualHeight - positionX;
                    cursorPos.X = positionY - (ActualHeight - _ChildFE.ActualWidth) / 2;
                    break;
                case RotationState.Down:
                    cursorPos.X = (ActualWidth - _ChildFE.ActualWidth) / 2 + _ChildFE.ActualWidth - positionX;
                    cursorPos.Y = (ActualHeight - _ChildFE.ActualHeight) / 2 + _ChildFE.ActualHeight - positionY;
                    break;
            }

            // Keeps the anchor point fixed with newPan = p - (p - pan) * ratio. For example,
            // zooming from 1.0 to 1.25 with p=200 and pan 0 gives a new pan of -50.
            var newZoomScale = newZoomLvl / _zoomLevel.CurrentZoomLevel;
            var newPanX = cursorPos.X - (cursorPos.X - tt.X) * newZoomScale;
            var newPanY = cursorPos.Y - (cursorPos.Y - tt.Y) * newZoomScale;

            // The ratio above reads the current level, so it has to be computed before SetZoom
            // changes that level.
            SetZoom(isZoomIn);

            tt.X = newPanX;
            tt.Y = newPanY;

            ClampZoomOffset(tt);
        }

        /// <summary>
        /// Returns the supplied control point unchanged.
        /// </summary>
        private Point GetCursorPos(IPresenterView presenterView, Point controlPoint)
        {
            return controlPoint;
        }

        /// <summary>
        /// Clamps both axes after a zoom and stores the result as the new drag origin. The
        /// control's width and height are swapped for quarter turns, because the child sits at 90
        /// degrees to it.
        /// </summary>
        private void ClampZoomOffset(TranslateTransform tt)
        {
            var childWidth = _ChildFE.ActualWidth;
            var childHeight = _ChildFE.ActualHeight;
            var currentWidth = IsChildHeightWidthSwapped ? ActualHeight : ActualWidth;
            var currentHeight = IsChildHeightWidthSwapped ? ActualWidth : ActualHeight;
            double xMargin = (currentWidth - childWidth) / 2;
            double yMargin = (currentHeight - childHeight) / 2;

            tt.X = ClampAxisToFill(tt.X, childWidth * _zoomLevel.CurrentZoomLevel, currentWidth, xMargin);
            tt.Y = ClampAxisToFill(tt.Y, childHeight * _zoomLevel.CurrentZoomLevel, currentHeight, yMargin);
            _origin = new Point(tt.X, tt.Y);
        }

        /// <summary>
        /// Clamps a single axis so the zoomed content cannot move past either edge of its slot.
        /// Valid offset range lies between -margin and (screenSize - zoomedSize) - margin.
        /// </summary>
        internal static double ClampAxisToFill(double offset, double zoomedSize, double screenSize, double margin)
        {
            // Example: screen 800, child 600, margin 100, zoom 2, so the zoomed size is 1200. The
            // range is then -500 to -100, keeping both edges of the content at or beyond the
            // screen edges. When the zoomed size is smaller than the screen, upper exceeds lower
            // and Min and Max put the range the right way round.
            double upper = (screenSize - zoomedSize) - margin;
            double lower = -margin;
            double minOffset = Math.Min(upper, lower);
            double maxOffset = Math.Max(upper, lower);
            if (offset < minOffset) return minOffset;
            if (offset > maxOffset) return maxOffset;
            return offset;
        }

        /// <summary>
        /// A double-tap only zooms in, anchored at the tap point. At the largest step it does
        /// nothing.
        /// </summary>
        private void OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            if (_ChildFE != null)
            {
                ApplyZoomAction(ZoomAction.ZoomIn, controlPoint: e.GetPosition(this));
            }
        }

        /// <summary>
        /// A drag starts only when zoomed. The child captures the pointer so that move and release
        /// keep arriving while the drag is active.
        /// </summary>
        private void child_MouseLeftButtonDown(object sender, PointerRoutedEventArgs e)
        {
            if (_ChildFE != null && IsZoomed)
            {
                TranslateTransform tt = GetTranslateTransform(_ChildFE);
                _start = e.GetCurrentPoint(this).Position;
                _origin = new Point(tt.X, tt.Y);

                SetCursor(true);
                _ChildFE.CapturePointer(e.Pointer);
            }
        }

        private void child_MouseLeftButtonUp(object sender, PointerRoutedEventArgs e)
        {
            if (_ChildFE != null)
            {
                // Only a press that started a drag has set a capture, so the cursor resets only in
                // that case.
                if (_ChildFE.PointerCaptures != null && _ChildFE.PointerCaptures.Count > 0)
                {
                    _ChildFE.ReleasePointerCaptures();
                    SetCursor(false);
                }
            }
        }

        private void SetCursor(bool isPanning = false)
        {
            if (isPanning)
            {
                ProtectedCursor = _cursorPanning;
            }
            else
            {
                ProtectedCursor = IsZoomed ? _cursorZoomed : _cursorNormal;
            }
        }

        private void child_MouseMove(object sender, PointerRoutedEventArgs e)
        {
            CurrentPointerPoint = e.GetCurrentPoint(this);

            if (_ChildFE != null)
            {
                if (_ChildFE.PointerCaptures != null && _ChildFE.PointerCaptures.Count > 0)
                {
                    Point mouse = CurrentPointerPoint.Position;
                    // The shift is start minus current, so dragging right gives a negative X
                    // shift. Pan subtracts it, which moves the content right.
                    Point shift = new Point(_start.X - mouse.X, _start.Y - mouse.Y);
                    // Turns the screen-space drag into the child's unrotated frame, so content
                    // follows the pointer at any rotation.
                    switch (Rotation)
                    {
                        case RotationState.Left:
                            shift = new Point(shift.Y * -1, shift.X);
                            break;
                        case RotationState.Right:
                            shift = new Point(shift.Y, shift.X * -1);
                            break;
                        case RotationState.Down:
                            shift = new Point(shift.X * -1, shift.Y * -1);
                            break;
                        case RotationState.None:
                            break;
                    }
                    Pan(shift);
                }
            }
        }

        /// <summary>
        /// Offsets computed for the old size are dropped by returning to 1.0 with no pan.
        /// </summary>
        private void child_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsZoomed)
            {
                ResetZoom();
            }
        }

        /// <summary>
        /// Each axis accepts a new offset only when the content either covers both edges of the
        /// slot or lies strictly inside both. Otherwise the move on that axis is dropped rather
        /// than clamped. For example, with width 800, margin 0 and zoomed width 1600, origin -400
        /// and shift 300 give -700, which is accepted. A shift of 500 gives -900, leaving the right
        /// edge at 700, so it is rejected.
        /// </summary>
        private void Pan(Point shift)
        {
            // A zero shift happens when the pointer has not yet moved from the press point. It
            // refreshes _origin from the current translate.
            bool isStartPoint = shift.X == 0 && shift.Y == 0;
			var tt = GetTranslateTransform(_ChildFE);
            if (isStartPoint)
            {
                _origin = new Point(tt.X, tt.Y);
            }

			// X adjust:
			double childWidth = _ChildFE.ActualWidth;
			double childHeight = _ChildFE.ActualHeight;
			double currentWidth = IsChildHeightWidthSwapped ? ActualHeight : ActualWidth;
			double currentHeight = IsChildHeightWidthSwapped ? ActualWidth : ActualHeight;

			double xMargin = (currentWidth - childWidth) / 2;
			double zoomedWidth = childWidth * _zoomLevel.CurrentZoomLevel;
			double newX = _origin.X - shift.X;
			double newXMax = newX + zoomedWidth;
			bool canPanLeftEdgeRight = (newX + xMargin < 0 || newXMax + xMargin < currentWidth);
			bool canPanRightEdgeLeft = (newX + xMargin > 0 || newXMax + xMargin > currentWidth);
			if (canPanLeftEdgeRight && canPanRightEdgeLeft)
			{
				tt.X = newX;
			}
			else if (isStartPoint && xMargin == 0)
			{
				if (canPanLeftEdgeRight)
				{
					tt.X += (currentWidth - newXMax - xMargin);
				}
				else if (canPanRightEdgeLeft)
				{
					tt.X = 0;
				}
			}

			// Y adjust:
			double yMargin = (currentHeight - childHeight) / 2;
			double zoomedHeight = childHeight * _zoomLevel.CurrentZoomLevel;
			double newY = _origin.Y - shift.Y;
			double newYMax = newY + zoomedHeight;
			bool canPanTopEdgeDown = (newY + yMargin < 0 || newYMax + yMargin < currentHeight);
			bool canPanBottomEdgeTop = (newY + yMargin > 0 || newYMax + yMargin > currentHeight);
			if (canPanTopEdgeDown && canPanBottomEdgeTop)
			{
				tt.Y = newY;
			}
			else if (isStartPoint && yMargin == 0)
			{
				if (canPanTopEdgeDown)
				{
					tt.Y += (currentHeight - newYMax - yMargin);
				}
				else if (canPanBottomEdgeTop)
				{
					tt.Y = 0;
				}
			}
		}

		/// <summary>
		/// Quarter turns swap the control's width and height relative to the child.
		/// </summary>
		private bool IsChildHeightWidthSwapped => Rotation == RotationState.Right || Rotation == RotationState.Left;

		#endregion IZoomAndPan Members

		#region IRotate Members

		/// <summary>
		/// Only Rotate checks this. Setting Rotation directly always applies the change.
		/// </summary>
		public bool IsRotationEnabled { get; set; }
		public RotationState Rotation
		{
			get => _rotation;
			set
			{
				_rotation = value;
				RotateLayout();
			}
		}

		/// <summary>
		/// Zoom is reset first because pan offsets are measured in the old orientation.
		/// </summary>
		public void Rotate(RotateAction rotateAction)
		{
			if (!IsRotationEnabled)
				return;

			if (IsZoomed)
			{
				ResetZoom();
			}
			Rotation = GetNewRotation(Rotation, rotateAction);
		}

		/// <summary>
		/// Only Reset is ever reported unavailable, and only when not rotated. Left and Right
		/// always report true, even with rotation disabled.
		/// </summary>
		public bool IsRotateActionAvailable(RotateAction rotateAction)
		{
			//having rotation reset options handling in a single place
			return !(rotateAction == RotateAction.Reset && !IsRotated);
		}
        #endregion
    }
}
