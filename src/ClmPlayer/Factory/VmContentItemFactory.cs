/*
 * Chooses and builds the view model for one slide from its media type. In static present mode,
 * video slides and HTML slides that have a usable preview image are shown as images instead. HTML
 * items also get the matching shared-resource key message. Any exception is logged, and the method
 * returns whatever item had already been built, or null.
 */
using ClmPlayer.Utils;
using ClmPlayer.ViewModel;
using Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.Factory
{
    public class VmContentItemFactory
    {
        public static VmContentItem GetVmContentItem(LogicalPresentationSlide slide, IEnumerable<LogicalKeyMessage> sharedResourceKeyMsgs, IFileSystemService fileSystemService, LogUtils logger, ClmPresentState presentMode, bool isFixedSize)
        {
            VmContentItem contentItem = null;
            try
            {
                MediaType mediaType = ClmUtils.GetMediaType(slide.KeyMessage, fileSystemService);
                // Holds the type actually rendered, which may differ from the detected mediaType
                // after the static-mode substitution below.
                MediaType mediaTypeCheckForWebImgExist = mediaType;
                if (presentMode == ClmPresentState.Static)
                {
                    switch (mediaType)
                    {
                        case MediaType.Html:
                            {
                                var webImgPath = ClmUtils.GetFirstValidPath(slide.KeyMessage, ClmUtils.GetValidPreviewImgFilenames(slide.KeyMessage));
                                // The comparison ignores case. A preview path such as
                                // "C:\km\Poster.png" switches the slide to an image, while
                                // "C:\km\Thumb.png" contains "\thumb." and leaves it as HTML. An
                                // empty or whitespace path also keeps HTML.
                                if (!string.IsNullOrWhiteSpace(webImgPath) && !webImgPath.ToLower().Contains("\\thumb.".ToLower()))
                                {
                                    mediaTypeCheckForWebImgExist = MediaType.Img;
                                }
                            }
                            break;
                        case MediaType.Video:
                            // Videos always become images in static mode, without checking for a
                            // preview file.
                            mediaTypeCheckForWebImgExist = MediaType.Img;
                            break;
                    }
                }

                switch (mediaTypeCheckForWebImgExist)
                {
                    case MediaType.Html:
                        contentItem = new VmWebContentItem(slide.KeyMessage, slide, fileSystemService, presentMode, isFixedSize);                       
                        // Looks up the first shared key message whose KeyMessageId equals the
                        // slide's SharedResource. The result is null when none matches, and no
                        // lookup happens without a list or a SharedResource value.
                        if (contentItem != null && sharedResourceKeyMsgs != null && !string.IsNullOrEmpty(slide.KeyMessage.SharedResource))
                        {
                            (contentItem as VmWebContentItem).SharedKeyMessage = sharedResourceKeyMsgs.FirstOrDefault(x => slide.KeyMessage.SharedResource.Equals(x.KeyMessageId));
                        }
                        break;
                    case MediaType.Pdf:
                        contentItem = new VmPdfJsContentItem(slide.KeyMessage, slide, fileSystemService, presentMode);
                        break;
                    case MediaType.Img:
                        contentItem = new VmImgContentItem(slide.KeyMessage, slide, fileSystemService, presentMode);
                        break;
                    case MediaType.Video:
                        contentItem = new VmVideoContentItem(slide.KeyMessage, slide, fileSystemService, presentMode);
                        break;
                    // Any other media type gets the base content item.
                    default:
                        contentItem = new VmContentItem(slide.KeyMessage, slide, fileSystemService, presentMode);
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.WriteException(ex);
            }
            return contentItem;
        }
    }
}
