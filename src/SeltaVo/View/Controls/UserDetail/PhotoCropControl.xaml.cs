/*
 * Lets the user choose a square region of an image by moving and resizing a box over a scaled
 * preview. LoadImageAsync must run first: it decodes the bytes, sets the scale and preview size,
 * and places the first box. After that, the pointer handlers change the box and DrawCropOverlay
 * redraws it. The box is held in preview units in _cropLeft, _cropTop and _cropSize.
 * GetCropProperties turns it back into image pixels as "(x,y,w,h)", the same form that
 * TryParseCropProperties reads when a previous crop is restored.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace SeltaVo.View.Controls.UserDetail
{
    public sealed partial class PhotoCropControl : UserControl
    {
        /// <summary>
        /// Longest side of the preview in display units. The image is scaled up or down so that its
        /// larger dimension equals this value.
        /// </summary>
        private const int MaxDisplaySize = 480;
        private const int HandleSize = 14;   // visual size of corner handle
        private const int HandleHitRadius = 20; // tap target radius

        /// <summary>
        /// Preview size and _scale = preview / image pixels. Dividing a preview coordinate by
        /// _scale gives an image pixel coordinate.
        /// </summary>
        private double _displayWidth;
        private double _displayHeight;
        private double _scale;
        /// <summary>
        /// Image size in pixels after the decoder applies the image's orientation; crop output is
        /// expressed in this space.
        /// </summary>
        private uint _naturalWidth;
        private uint _naturalHeight;

        /// <summary>
        /// Crop box in preview units. It has a single size, so it is always square.
        /// </summary>
        private double _cropLeft;
        private double _cropTop;
        private double _cropSize;

        /// <summary>
        /// _dragMode is set on press and cleared on release or capture loss. The anchor and
        /// AtDragStart fields record the pointer and box at press, so each move is computed from
        /// that snapshot rather than the previous move, and rounding does not build up.
        /// </summary>
        private DragMode _dragMode = DragMode.None;
        private Point _dragAnchor;
        private double _cropLeftAtDragStart;
        private double _cropTopAtDragStart;
        private double _cropSizeAtDragStart;

        private enum DragMode { None, Move, ResizeTL, ResizeTR, ResizeBL, ResizeBR }

        public PhotoCropControl()
        {
            this.InitializeComponent();
        }

        public async Task LoadImageAsync(byte[] imageBytes, string? existingCropProperties = null)
        {
            using var stream = new System.IO.MemoryStream(imageBytes);
            var randomAccessStream = stream.AsRandomAccessStream();

            // The decoder reads from the stream, so the stream is rewound below before the same
            // bytes are fed to the BitmapImage.
            var decoder = await BitmapDecoder.CreateAsync(randomAccessStream);
            _naturalWidth = decoder.OrientedPixelWidth;
            _naturalHeight = decoder.OrientedPixelHeight;

            // Example: a 1920x1080 image gives scaleW 0.25 and scaleH 0.444. _scale is 0.25 and
            // the preview is 480x270; a 200x100 image is enlarged by 2.4 to 480x240.
            var scaleW = (double)MaxDisplaySize / _naturalWidth;
            var scaleH = (double)MaxDisplaySize / _naturalHeight;
            _scale = Math.Min(scaleW, scaleH);

            _displayWidth = Math.Round(_naturalWidth * _scale);
            _displayHeight = Math.Round(_naturalHeight * _scale);

            // Sizing the canvas to the preview means canvas pointer positions share the crop box's
            // units.
            imageContainer.Width = _displayWidth;
            imageContainer.Height = _displayHeight;
            cropCanvas.Width = _displayWidth;
            cropCanvas.Height = _displayHeight;

            // Without rewinding, SetSourceAsync would start reading where the decoder stopped.
            randomAccessStream.Seek(0);
            var bitmapImage = new BitmapImage();
            await bitmapImage.SetSourceAsync(randomAccessStream);
            photoImage.Source = bitmapImage;

            // A stored crop is used only if it is non-empty and parses into four numbers;
            // otherwise a default box is centred.
            if (!string.IsNullOrEmpty(existingCropProperties) &&
                TryParseCropProperties(existingCropProperties, out var cx, out var cy, out var cw, out _))
            {
                // Image pixels are converted to preview units. Only x, y and width are used,
                // because the box is square.
                _cropLeft = cx * _scale;
                _cropTop = cy * _scale;
                _cropSize = cw * _scale;
            }
            else
            {
                // Example for a 480x270 preview: size = 270 * 0.8 = 216, left = (480 - 216) / 2 =
                // 132, top = (270 - 216) / 2 = 27.
                var initialSize = Math.Min(_displayWidth, _displayHeight) * 0.8;
                _cropLeft = (_displayWidth - initialSize) / 2.0;
                _cropTop = (_displayHeight - initialSize) / 2.0;
                _cropSize = initialSize;
            }

            DrawCropOverlay();
        }

        /// <summary>
        /// Example at _scale 0.25 with left 132, top 27 and size 216: returns "(528,108,864,864)".
        /// Width is repeated as height because the box is square.
        /// </summary>
        public string GetCropProperties()
        {
            var cropX = (int)Math.Round(_cropLeft / _scale);
            var cropY = (int)Math.Round(_cropTop / _scale);
            var cropW = (int)Math.Round(_cropSize / _scale);
            return $"({cropX},{cropY},{cropW},{cropW})";
        }

        // -------------------------------------------------------------------------
        // Drawing
        // -------------------------------------------------------------------------

        private void DrawCropOverlay()
        {
            // Local copies keep the layout arithmetic below short. They read the current box, so
            // call this after every change to it.
            var dw = _displayWidth;
            var dh = _displayHeight;
            var cl = _cropLeft;
            var ct = _cropTop;
            var cs = _cropSize;

            // Top and bottom strips span the full width, while left and right strips cover only
            // the crop's rows. Together the four tile the area outside the box without
            // overlapping.
            SetRect(dimTop,    0,      0,        dw, ct);
            SetRect(dimBottom, 0,      ct + cs,  dw, dh - ct - cs);
            SetRect(dimLeft,   0,      ct,       cl, cs);
            SetRect(dimRight,  cl + cs, ct,      dw - cl - cs, cs);

            Canvas.SetLeft(cropBorder, cl);
            Canvas.SetTop(cropBorder, ct);
            cropBorder.Width = cs;
            cropBorder.Height = cs;

            // Center handles on corners
            var hOffset = HandleSize / 2.0;
            // Each handle is moved up and left by half its size (7) so that its centre sits on the
            // box corner.
            SetHandle(handleTL, cl - hOffset,          ct - hOffset);
            SetHandle(handleTR, cl + cs - hOffset,     ct - hOffset);
            SetHandle(handleBL, cl - hOffset,          ct + cs - hOffset);
            SetHandle(handleBR, cl + cs - hOffset,     ct + cs - hOffset);
        }

        private static void SetRect(Microsoft.UI.Xaml.Shapes.Rectangle rect, double left, double top, double width, double height)
        {
            Canvas.SetLeft(rect, left);
            Canvas.SetTop(rect, top);
            // Math.Max keeps a strip's size from going negative when the box touches or slightly
            // passes an edge.
            rect.Width = Math.Max(0, width);
            rect.Height = Math.Max(0, height);
        }

        private static void SetHandle(Microsoft.UI.Xaml.Shapes.Rectangle handle, double left, double top)
        {
            Canvas.SetLeft(handle, left);
            Canvas.SetTop(handle, top);
        }

        // -------------------------------------------------------------------------
        // Pointer events
        // -------------------------------------------------------------------------

        private void CropCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            var pt = e.GetCurrentPoint(cropCanvas).Position;

            // A press outside the box and handles leaves the event unhandled, so it passes on.
            _dragMode = HitTest(pt);
            if (_dragMode == DragMode.None) return;

            _dragAnchor = pt;
            _cropLeftAtDragStart = _cropLeft;
            _cropTopAtDragStart = _cropTop;
            _cropSizeAtDragStart = _cropSize;

            // Capturing the pointer keeps move and release events coming to the canvas even when
            // the pointer leaves it.
            cropCanvas.CapturePointer(e.Pointer);
            e.Handled = true;
        }

        private void CropCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (_dragMode == DragMode.None) return;

            var pt = e.GetCurrentPoint(cropCanvas).Position;
            var dx = pt.X - _dragAnchor.X;
            var dy = pt.Y - _dragAnchor.Y;

            if (_dragMode == DragMode.Move)
            {
                // The upper bound, preview size minus box size, keeps the far edge inside the
                // preview.
                _cropLeft = Clamp(_cropLeftAtDragStart + dx, 0, _displayWidth - _cropSize);
                _cropTop  = Clamp(_cropTopAtDragStart  + dy, 0, _displayHeight - _cropSize);
            }
            else
            {
                ApplyResize(dx, dy);
            }

            DrawCropOverlay();
            e.Handled = true;
        }

        private void CropCanvas_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            _dragMode = DragMode.None;
            cropCanvas.ReleasePointerCapture(e.Pointer);
        }

        private void CropCanvas_PointerCaptureLost(object sender, PointerRoutedEventArgs e)
        {
            // Clearing the mode here stops a drag from staying active when capture is lost without
            // a release.
            _dragMode = DragMode.None;
        }

        // -------------------------------------------------------------------------
        // Hit testing and resize math
        // -------------------------------------------------------------------------

        private void ApplyResize(double dx, double dy)
        {
            // Smallest allowed box side in preview units.
            const double minSize = 40;

            switch (_dragMode)
            {
                case DragMode.ResizeBR:
                {
                    // The axis that moved more drives the resize, which keeps the box square: dx =
                    // 30, dy = -10 gives delta 30. The limit is the room to the right or bottom
                    // edge, whichever is smaller.
                    var delta = Math.Abs(dx) >= Math.Abs(dy) ? dx : dy;
                    var maxSize = Math.Min(_displayWidth - _cropLeftAtDragStart, _displayHeight - _cropTopAtDragStart);
                    _cropSize = Clamp(_cropSizeAtDragStart + delta, minSize, maxSize);
                }
                break;

                case DragMode.ResizeTL:
                {
                    // Dragging left or up enlarges the box, hence the negated delta. For dx = -20
                    // the size grows by 20 and shrink is -20, so left and top both move by -20
                    // while the bottom-right corner stays fixed. The limit keeps left and top at
                    // or above 0.
                    var delta = Math.Abs(dx) >= Math.Abs(dy) ? -dx : -dy;
                    var maxSize = Math.Min(_cropLeftAtDragStart + _cropSizeAtDragStart, _cropTopAtDragStart + _cropSizeAtDragStart);
                    _cropSize = Clamp(_cropSizeAtDragStart + delta, minSize, maxSize);
                    var shrink = _cropSizeAtDragStart - _cropSize;
                    _cropLeft = _cropLeftAtDragStart + shrink;
                    _cropTop  = _cropTopAtDragStart  + shrink;
                }
                break;

                case DragMode.ResizeTR:
                {
                    // The bottom-left corner stays fixed: left is unchanged, and top moves by
                    // shrink. Dragging right or up enlarges the box.
                    var delta = Math.Abs(dx) >= Math.Abs(dy) ? dx : -dy;
                    var maxSize = Math.Min(_displayWidth - _cropLeftAtDragStart, _cropTopAtDragStart + _cropSizeAtDragStart);
                    _cropSize = Clamp(_cropSizeAtDragStart + delta, minSize, maxSize);
                    var shrink = _cropSizeAtDragStart - _cropSize;
                    _cropTop = _cropTopAtDragStart + shrink;
                }
                break;

                case DragMode.ResizeBL:
                {
                    // The top-right corner stays fixed: top is unchanged, and left moves by
                    // shrink. Dragging left or down enlarges the box.
                    var delta = Math.Abs(dx) >= Math.Abs(dy) ? -dx : dy;
                    var maxSize = Math.Min(_cropLeftAtDragStart + _cropSizeAtDragStart, _displayHeight - _cropTopAtDragStart);
                    _cropSize = Clamp(_cropSizeAtDragStart + delta, minSize, maxSize);
                    var shrink = _cropSizeAtDragStart - _cropSize;
                    _cropLeft = _cropLeftAtDragStart + shrink;
                }
                break;
            }

            // Final clamp keeps the whole box inside the preview whichever mode ran.
            _cropLeft = Clamp(_cropLeft, 0, _displayWidth - _cropSize);
            _cropTop  = Clamp(_cropTop,  0, _displayHeight - _cropSize);
        }

        private DragMode HitTest(Point pt)
        {
            // Hit range is 20 + 7 = 27 units from a corner centre.
            var r = HandleHitRadius + HandleSize / 2.0;

            // Corners are checked before the interior, so a press near a corner resizes rather
            // than moves. When the box is small enough for corner zones to overlap, the corner
            // tested first (TL, TR, BL, BR) wins.
            if (IsNear(pt, _cropLeft, _cropTop, r)) return DragMode.ResizeTL;
            if (IsNear(pt, _cropLeft + _cropSize, _cropTop, r)) return DragMode.ResizeTR;
            if (IsNear(pt, _cropLeft, _cropTop + _cropSize, r)) return DragMode.ResizeBL;
            if (IsNear(pt, _cropLeft + _cropSize, _cropTop + _cropSize, r)) return DragMode.ResizeBR;

            if (pt.X >= _cropLeft && pt.X <= _cropLeft + _cropSize &&
                pt.Y >= _cropTop && pt.Y <= _cropTop + _cropSize)
                return DragMode.Move;

            return DragMode.None;
        }

        private static bool IsNear(Point pt, double cx, double cy, double radius)
        {
            // Tests a square zone (each axis within radius), not a circle.
            return Math.Abs(pt.X - cx) <= radius && Math.Abs(pt.Y - cy) <= radius;
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        private static bool TryParseCropProperties(string? props, out double x, out double y, out double w, out double h)
        {
            x = y = w = h = 0;
            // Trim drops any leading and trailing parentheses, so "(528,108,864,864)" splits into
            // four parts. Any other count fails with all outputs left at 0.
            var parts = props!.Trim('(', ')').Split(',');
            if (parts.Length != 4) return false;
            // Invariant culture makes "." the decimal separator whatever the user's locale. The &&
            // chain stops at the first part that fails to parse.
            return double.TryParse(parts[0].Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out x)
                && double.TryParse(parts[1].Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out y)
                && double.TryParse(parts[2].Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out w)
                && double.TryParse(parts[3].Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out h);
        }
    }
}
