/*
 * Captures a handwritten signature by turning pointer moves over a container element into short
 * black line segments on a canvas, and can render that canvas to a base64 PNG string. The caller
 * constructs it with the control, container, canvas, a grid for saved strokes and the number of
 * children the canvas starts with. It then calls LoadSignatureCanvas to attach pointer handlers,
 * remove drawn segments and draw any saved strokes into the grid. The pointer handlers share a
 * per-pointer anchor dictionary and an exited flag. A non-empty saved stroke string blocks drawing
 * until ClearStrokes empties it.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.View.Utility;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace SeltaVo.View.Controls.SignatureCtrl
{
    public class SignatureCanvasCaptureStrokes
    {
        private UIElement _canvasContainer;
        private Canvas _signatureCanvas;
        private string _strokes;
        private Microsoft.UI.Xaml.Controls.UserControl _userCtrl;
        private bool _isValid;
        public string Signee { get; private set; }
        private Grid _loadedSignatureGrid;
        private bool _exited = false;
        /// <summary>
        /// Maps each pointer id to the point where its last segment ended; only pointers present
        /// here can draw.
        /// </summary>
        private Dictionary<uint, Point> _dicPoint = new Dictionary<uint, Point>();

        // get the children count in XAML design
        int _initialChildrenOnCanvas;

        // minimum left signature length
        double _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;

        /// <summary>
        /// ClearStrokes raises it with false; each drawn segment raises it with true.
        /// </summary>
        public event Action<bool> StrokesChanged; // true when a stroke is added

        public SignatureCanvasCaptureStrokes(Microsoft.UI.Xaml.Controls.UserControl ctrl,
            UIElement canvasContainer, Canvas signatureCanvas, 
            Grid LoadedSignatureGrid, string inputStrokes, int canvasChildren)
        {
            _initialChildrenOnCanvas = canvasChildren;
            // A null input becomes empty, so the handlers' `_strokes != string.Empty` check allows
            // drawing when no saved strokes were passed.
            _strokes = inputStrokes ?? string.Empty;

            // post check
            _userCtrl = ctrl;
            _canvasContainer = canvasContainer;
            _signatureCanvas = signatureCanvas;
            // When false, IsEmptyStrokes reports true, capture returns an empty string, and load,
            // resume and unload do nothing.
            _isValid = _userCtrl != null && _canvasContainer != null && _signatureCanvas != null;

            _loadedSignatureGrid = LoadedSignatureGrid;
        }

        public SignatureCanvasCaptureStrokes(Microsoft.UI.Xaml.Controls.UserControl ctrl, 
            UIElement canvasContainer, Canvas signatureCanvas, 
            Grid LoadedSignatureGrid, int canvasChildren) 
            : this(ctrl, canvasContainer, signatureCanvas, LoadedSignatureGrid, null, canvasChildren)
        { }

        public void ClearStrokes()
        {
            // Emptying the string re-enables drawing, because every pointer handler returns early
            // while it is non-empty.
            _strokes = string.Empty;

            _loadedSignatureGrid.Children.Clear();
            // Removes from the end down to the constructor's child count, so design children
            // survive; with 2 design children and 5 segments, indices 6 to 2 go and 0 and 1 stay.
            for (int i = _signatureCanvas.Children.Count - 1; i >= _initialChildrenOnCanvas; i--)
                _signatureCanvas.Children.Remove(_signatureCanvas.Children[i]);


            // Restores the full remaining-length budget that PointerMoved counts down.
            _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
            StrokesChanged?.Invoke(false);
        }

        public bool IsEmptyStrokes()
        {
            if (!_isValid)
                return true;

            // Counts only drawn segments, not saved strokes in the grid; with 2 design children
            // and 12 total, 10 segments are compared with MINIMUM_SIGNATURE_POINTS.
            return _signatureCanvas.Children.Count - _initialChildrenOnCanvas < ConstantsAPI.MINIMUM_SIGNATURE_POINTS;
        }

        public async Task<string> CaptureStrokesToBase64()
        {
            try
            {
                if (!_isValid)
                    return string.Empty;
                // Renders the canvas as displayed, design children included; any failure here or
                // in conversion yields an empty string through the catch.
                var renderTargetBitmap = new RenderTargetBitmap();
                await renderTargetBitmap.RenderAsync(_signatureCanvas);
                var pixelBuffer = await renderTargetBitmap.GetPixelsAsync();

                return await ImageConversionHelper.ConvertRawBmpToPngBase64(pixelBuffer,
                    (uint)renderTargetBitmap.PixelWidth, (uint)renderTargetBitmap.PixelHeight);
            }
            catch (Exception) { return string.Empty; }
        }

        public async Task LoadSignatureCanvas()
        {
            try
            {
                if (!_isValid)
                    return;
               
                _canvasContainer.IsTapEnabled = true;
                SubscribeEvents(true);
                // Passing true means this handler still runs after the canvas handlers mark the
                // event handled.
                _userCtrl.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler(UserCtrl_PointerReleased), true);

                // Drawn segments are removed here, but the grid holding saved strokes is left as
                // it is.
                for (int i = _signatureCanvas.Children.Count - 1; i >= _initialChildrenOnCanvas; i--)
                    _signatureCanvas.Children.Remove(_signatureCanvas.Children[i]);
                _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
                _dicPoint.Clear();
                if (!string.IsNullOrEmpty(_strokes))
                {
                    try
                    {
                        // A parse failure is ignored and _strokes stays non-empty, so drawing
                        // stays blocked.
                        await CanvasUtils.StringToStrokesOnCanvas(_strokes, _loadedSignatureGrid);
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
            }
            catch (Exception)
            { return; }
        }

        public void ResumeSignatureCanvas()
        {
            if (!_isValid)
                return;
            SubscribeEvents(true);
        }

        public void UnloadSignatureCanvas()
        {
            if (!_isValid)
                return;
            SubscribeEvents(false);
        }

        private void SubscribeEvents(bool subscribe)
        {
            // Detaching first keeps each handler attached at most once across repeated calls;
            // detaching an unattached handler has no effect.
            _canvasContainer.PointerMoved -= SignatureCanvas_PointerMoved;
            _canvasContainer.PointerPressed -= SignatureCanvas_PointerPressed;
            _canvasContainer.PointerReleased -= SignatureCanvas_PointerReleased;
            _canvasContainer.PointerExited -= SignatureCanvas_PointerExited;

            if (subscribe)
            {
                _canvasContainer.PointerMoved += SignatureCanvas_PointerMoved;
                _canvasContainer.PointerPressed += SignatureCanvas_PointerPressed;
                _canvasContainer.PointerReleased += SignatureCanvas_PointerReleased;
                _canvasContainer.PointerExited += SignatureCanvas_PointerExited;
            }
        }

        private void SignatureCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                // not allow to modify the signature on canvas
                if (_strokes != string.Empty)
                    return;

                PointerPoint ptrPt = e.GetCurrentPoint(_signatureCanvas);
                // Moves from a pointer with no recorded press, such as a hovering mouse, draw
                // nothing.
                if (_dicPoint.ContainsKey(ptrPt.PointerId))
                {
                    // The first move after an exit only moves the anchor, so no segment bridges
                    // the exit point and the re-entry point.
                    if (_exited)
                    {
                        _dicPoint[ptrPt.PointerId] = ptrPt.Position;
                    }
                    else
                    {
                        Point current = ptrPt.Position;
                        Point last = _dicPoint[ptrPt.PointerId];

                        double dis = ViewUtils.ComputeDistance(current, last);
                        // Shorter moves keep the old anchor, so small steps add up: from (10,10),
                        // a move to (12,12) (about 2.83) draws nothing, then a move to (13,14)
                        // (distance 5) draws a line from (10,10).
                        if (dis > 4)
                        {
                            Line line = new Line()
                            {
                                X1 = last.X,
                                Y1 = last.Y,
                                X2 = current.X,
                                Y2 = current.Y,
                                StrokeThickness = 4,
                                Stroke = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                                    Microsoft.UI.Colors.Black)
                            };
                            _signatureCanvas.Children.Add(line);
                            _dicPoint[ptrPt.PointerId] = current;
                            StrokesChanged?.Invoke(true);

                            // Subtracts only while the budget is positive; once it reaches zero or
                            // below, it stays there.
                            if(_minLength > 0)
                                _minLength -= dis;
                        }
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); }
            finally
            {
                // Every move clears the flag, so an exit affects only the next move.
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                // not allow to modify the signature on canvas
                if (_strokes != string.Empty)
                    return;

                PointerPoint ptrPt = e.GetCurrentPoint(_signatureCanvas);
                // A press records the stroke's starting anchor and overwrites any anchor that
                // pointer already had.
                _dicPoint[ptrPt.PointerId] = ptrPt.Position;
            }
            catch (Exception ex) { ex.ToString(); }
            finally
            {
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                // not allow to modify the signature on canvas
                if (_strokes != string.Empty)
                    return;

                PointerPoint ptrPt = e.GetCurrentPoint(_signatureCanvas);
                // Dropping the entry ends that pointer's stroke; a later move draws nothing until
                // the next press.
                _dicPoint.Remove(ptrPt.PointerId);
            }
            catch (Exception ex) { ex.ToString(); }
            finally
            {
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                // not allow to modify the signature on canvas
                if (_strokes != string.Empty || _exited)
                    return;

                // exit out of the canvas
                _exited = true;

                PointerPoint ptrPt = e.GetCurrentPoint(_signatureCanvas);
            }
            catch (Exception ex) { ex.ToString(); }
            finally
            {
                // The dictionary is left untouched, so a pointer still held down resumes its
                // stroke on re-entry.
                e.Handled = true;
            }
        }

        private void UserCtrl_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            // a release anywhere in the control ends all pending strokes
            _exited = false;
            // Clears every pointer, which also ends strokes whose release happened outside the
            // container.
            _dicPoint.Clear();
        }
    }
}
