/*
 * Chooses a thumbnail image for ThumbnailData, either a packaged placeholder or the item's own
 * thumbnail file, decoded at the converter's RenderHeight. Every image goes into one static
 * dictionary that all instances share under a single lock. The key is the source path plus the
 * height, so repeated bindings reuse the same BitmapImage until ClearCache empties the dictionary.
 * File thumbnails are loaded through the file system service from the service locator. When that
 * load returns null for a website presentation, the website placeholder is used and is also cached
 * under the file's key.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Collections.Generic;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public class ThumbnailConverter : IValueConverter
    {
        /// <summary>
        /// Set per instance and part of the cache key, so the same path at 110 and at 330 is cached
        /// twice.
        /// </summary>
        public int RenderHeight { get; set; } = THUMB_RENDER_HEIGHT;
        private const int THUMB_RENDER_HEIGHT = 110;
        public const int THUMB_LARGE_RENDER_HEIGHT = 330;
        /// <summary>
        /// Entries are removed only by ClearCache, so a file changed at the same path keeps its old
        /// image until then.
        /// </summary>
        private static readonly Dictionary<string, BitmapImage> _ImageCache = new();
        private static readonly object _lockObj = new();
        private const string DOWNLOAD_THUMB_PATH = "ms-appx:///CRMDesktopResources/Presentation/media_download74x56.png";
        private const string LARGE_DOWNLOAD_THUMB_PATH = "ms-appx:///CRMDesktopResources/Presentation/win_media_download96.png";
        private const string THUMB_PATH = "ms-appx:///CRMDesktopResources/Presentation/media_disabled4096x3072.png";
        private const string WEBSITE_THUMB_PATH = "ms-appx:///CRMDesktopResources/Presentation/website-fallback.png";

        public static void ClearCache()
        {
            lock (_lockObj)
            {
                _ImageCache.Clear();
            }
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            BitmapImage image = null;
            // Any other value, and an item still downloading unless website presentation is
            // supported, gets null.
            if (value is ThumbnailData data && (!data.IsDownloading || data.WebsitePresentationSupported))
            {
                try
                {
                    if (String.IsNullOrEmpty(data.ThumbnailPath))
                    {
                        // With the download button enabled, a null converter parameter picks the
                        // small download icon and any non-null parameter the large one; otherwise
                        // the disabled placeholder is used.
                        var path = data.IsDownloadButtonEnabled ? parameter == null ? DOWNLOAD_THUMB_PATH : LARGE_DOWNLOAD_THUMB_PATH : THUMB_PATH;
                        // The website placeholder overrides both choices.
                        if (data.WebsitePresentationSupported)
                        {
                            path = WEBSITE_THUMB_PATH;
                        }
                        // For example, the website placeholder at RenderHeight 110 is keyed as its
                        // path followed by _110.
                        var cachedKey = $"{path}_{RenderHeight}";
                        lock (_lockObj)
                        {
                            if (_ImageCache.ContainsKey(cachedKey))
                            {
                                image = _ImageCache[cachedKey];
                            }
                            else
                            {
                                image = new BitmapImage();
                                image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                                image.DecodePixelHeight = RenderHeight;
                                _ImageCache.Add(cachedKey, image);
                            }
                        }
                    }
                    else
                    {
                        var cachedKey = $"{data.ThumbnailPath}_{RenderHeight}";
                        lock (_lockObj)
                        {
                            if (_ImageCache.ContainsKey(cachedKey))
                            {
                                image = _ImageCache[cachedKey];
                            }
                            else
                            {
                                // The load runs inside the lock, so concurrent conversions wait
                                // for it.
                                image = ServiceLocator.Current.GetInstance<IFileSystemService>().GetBitmapImageFromFile(data.ThumbnailPath, RenderHeight, true);
                                // A null result is not cached, so the next conversion retries the
                                // load unless the website fallback applies.
                                if (image != null)
                                {
                                    _ImageCache.Add(cachedKey, image);
                                }
                                else if (data.WebsitePresentationSupported)
                                {
                                    var cachedWebsiteKey = $"{WEBSITE_THUMB_PATH}_{RenderHeight}";
                                    if (!_ImageCache.TryGetValue(cachedWebsiteKey, out image))
                                    {
                                        image = new BitmapImage();
                                        image.UriSource = new Uri(WEBSITE_THUMB_PATH, UriKind.RelativeOrAbsolute);
                                        image.DecodePixelHeight = RenderHeight;
                                        _ImageCache[cachedWebsiteKey] = image;
                                    }
                                    // Caching the fallback under the file's key means later calls
                                    // for this path skip the file load.
                                    _ImageCache[cachedKey] = image;
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            // Exceptions are swallowed; the result is whatever image held when one occurred, or
            // null if nothing was assigned.
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Binding back to ThumbnailData is not supported.
            throw new NotSupportedException();
        }
    }
}
