// Stands in for the library TiledBackgroundControl (not served): its TiledBrush, the brush that repeats an image
// over the area it paints, which the scheduler views use for the planned-call tile.
using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace TiledBackgroundControl
{
    /// <summary>
    /// A brush that repeats an image (ImageSourceUri) from the top-left corner of the area it paints, as
    /// the scheduler's planned calls show their background tile. Without an image, or until it has
    /// loaded, it paints nothing (its transparent fallback colour).
    /// </summary>
    public class TiledBrush : XamlCompositionBrushBase
    {
        public static readonly DependencyProperty ImageSourceUriProperty = DependencyProperty.Register(
            nameof(ImageSourceUri), typeof(Uri), typeof(TiledBrush), new PropertyMetadata(null, OnImageSourceUriChanged));

        /// <summary>
        /// The tiles are repeated until they cover this many device-independent pixels each way; a
        /// larger area shows them up to there.
        /// </summary>
        private const float CoveredLength = 2048f;

        /// <summary>
        /// One tiled surface per image and compositor, shared by every brush that paints that image
        /// (the scheduler makes one brush per calendar item).
        /// </summary>
        private static readonly Dictionary<(Compositor, Uri), TiledSurface> Surfaces = new Dictionary<(Compositor, Uri), TiledSurface>();

        private bool _isConnected;
        private TiledSurface _tiledSurface;

        public Uri ImageSourceUri
        {
            get => (Uri)GetValue(ImageSourceUriProperty);
            set => SetValue(ImageSourceUriProperty, value);
        }

        protected override void OnConnected()
        {
            _isConnected = true;
            Attach();
        }

        protected override void OnDisconnected()
        {
            _isConnected = false;
            Detach();
        }

        private static void OnImageSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Before the brush is connected the new image is only picked up by OnConnected.
            if (d is TiledBrush brush && brush._isConnected)
            {
                brush.Detach();
                brush.Attach();
            }
        }

        private void Attach()
        {
            if (ImageSourceUri == null)
            {
                return;
            }

            Compositor compositor = CompositionTarget.GetCompositorForCurrentThread();
            var key = (compositor, ImageSourceUri);
            if (!Surfaces.TryGetValue(key, out _tiledSurface))
            {
                _tiledSurface = new TiledSurface(compositor, ImageSourceUri);
                Surfaces[key] = _tiledSurface;
            }
            _tiledSurface.WhenReady(OnSurfaceReady);
        }

        private void OnSurfaceReady(TiledSurface tiledSurface)
        {
            // A brush disconnected or given another image while the image loaded keeps what it has.
            if (!_isConnected || tiledSurface != _tiledSurface)
            {
                return;
            }

            CompositionSurfaceBrush brush = tiledSurface.Compositor.CreateSurfaceBrush(tiledSurface.Surface);
            brush.Stretch = CompositionStretch.None;
            brush.HorizontalAlignmentRatio = 0f;
            brush.VerticalAlignmentRatio = 0f;
            CompositionBrush = brush;
        }

        private void Detach()
        {
            _tiledSurface = null;
            CompositionBrush?.Dispose();
            CompositionBrush = null;
        }

        /// <summary>
        /// The image loaded once, then repeated by doubling: each step shows the previous surface two
        /// times across and/or down in a visual surface, so a few steps cover the whole length.
        /// </summary>
        private sealed class TiledSurface
        {
            private readonly LoadedImageSurface _image;
            private List<Action<TiledSurface>> _waiting = new List<Action<TiledSurface>>();
            private bool _failed;

            public TiledSurface(Compositor compositor, Uri uri)
            {
                Compositor = compositor;
                _image = LoadedImageSurface.StartLoadFromUri(uri);
                _image.LoadCompleted += Image_LoadCompleted;
            }

            public Compositor Compositor { get; }

            /// <summary>Null until the image has loaded.</summary>
            public ICompositionSurface Surface { get; private set; }

            public void WhenReady(Action<TiledSurface> action)
            {
                if (Surface != null)
                {
                    action(this);
                }
                else if (!_failed)
                {
                    _waiting.Add(action);
                }
            }

            private void Image_LoadCompleted(LoadedImageSurface sender, LoadedImageSourceLoadCompletedEventArgs args)
            {
                var waiting = _waiting;
                _waiting = new List<Action<TiledSurface>>();
                // An image that does not load leaves the brushes that wait for it empty.
                if (args.Status != LoadedImageSourceLoadStatus.Success)
                {
                    _failed = true;
                    return;
                }

                Surface = Repeat(sender);
                foreach (var action in waiting)
                {
                    action(this);
                }
            }

            private ICompositionSurface Repeat(LoadedImageSurface image)
            {
                ICompositionSurface surface = image;
                var size = new Vector2((float)image.DecodedSize.Width, (float)image.DecodedSize.Height);
                if (size.X <= 0 || size.Y <= 0)
                {
                    return surface;
                }

                while (size.X < CoveredLength || size.Y < CoveredLength)
                {
                    int across = size.X < CoveredLength ? 2 : 1;
                    int down = size.Y < CoveredLength ? 2 : 1;
                    CompositionSurfaceBrush tileBrush = Compositor.CreateSurfaceBrush(surface);
                    ContainerVisual tiles = Compositor.CreateContainerVisual();
                    for (int x = 0; x < across; x++)
                    {
                        for (int y = 0; y < down; y++)
                        {
                            SpriteVisual tile = Compositor.CreateSpriteVisual();
                            tile.Brush = tileBrush;
                            tile.Size = size;
                            tile.Offset = new Vector3(x * size.X, y * size.Y, 0);
                            tiles.Children.InsertAtTop(tile);
                        }
                    }

                    size = new Vector2(size.X * across, size.Y * down);
                    tiles.Size = size;
                    CompositionVisualSurface visualSurface = Compositor.CreateVisualSurface();
                    visualSurface.SourceVisual = tiles;
                    visualSurface.SourceSize = size;
                    surface = visualSurface;
                }
                return surface;
            }
        }
    }
}
