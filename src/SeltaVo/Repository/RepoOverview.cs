/*
 * Caches thumbnail images for key messages, keyed by KeyMessageId, so each key's thumbnail file is
 * loaded once until Clear is called. An async lock guards the load. The key is checked both before
 * and after taking the lock, so concurrent callers for the same key do not load it twice.
 */
namespace SeltaVo.Repository
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Tortenex.CrmDesktop.Common.Features;
    using MelneDor.Common.Applications.Models;
    using Windows.Storage;
    using Microsoft.UI.Xaml.Media.Imaging;

    internal class RepoOverview
    {
        private static readonly AsyncLock syncLock = new AsyncLock();
        private static Dictionary<string, BitmapImage> _ImageLookup = new Dictionary<string, BitmapImage>();

        /// <summary>
        /// Returns the cached image. It is null when the message has no media file name or when
        /// loading threw. That null is cached as well, so a failed load is not retried before
        /// Clear.
        /// </summary>
        public static async Task<BitmapImage> getStoredThumbnail(LogicalKeyMessage keyMsg)
        {
            if (!_ImageLookup.ContainsKey(keyMsg.KeyMessageId))
            {
                using (await syncLock.LockAsync())
                {
                    if (!_ImageLookup.ContainsKey(keyMsg.KeyMessageId))
                    {
                        BitmapImage bmpImg = null;
                        if (keyMsg != null && keyMsg.MediaFileName.IsSomething())
                        {
                            try
                            {
                                keyMsg.SetMediaThumbFilePath();

                                // Only send the page the storage file if it actually exists
                                FileInfo fileInfo = new FileInfo(keyMsg.MediaThumbFilePath);
                                if (fileInfo != null)
                                {
                                    // Convert it to a BitmapImage before handing it back
                                    bmpImg = new BitmapImage();
                                    // Only the decode height is set, so the width follows the
                                    // image's aspect ratio and the stored bitmap stays small.
                                    bmpImg.DecodePixelHeight = 210;
                                    bmpImg.SetSource(fileInfo.OpenRead().AsRandomAccessStream());
                                }

                            }
                            catch (Exception)
                            {
                                bmpImg = null;
                            }
                        }
                        _ImageLookup[keyMsg.KeyMessageId] = bmpImg;
                    }
                }
            }
            return _ImageLookup[keyMsg.KeyMessageId];
        }

        /// <summary>
        /// Empties the cache, so the next request for any key reads its thumbnail from disk again.
        /// </summary>
        public static void Clear()
        {
            _ImageLookup.Clear();
        }
    }
}
