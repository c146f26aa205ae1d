/*
 * Shared constants for content files: the extension lists used to sort files into HTML, picture,
 * PDF, video and PowerPoint kinds, plus fixed names for the media folder, each kind of media file
 * and the thumbnail.
 */
using System.Collections.Generic;

namespace MelneDor.Common.Applications.Metadata
{
	public static class ConstantsClm
    {
        /// <summary>
        /// Extensions are stored in lower case with no leading dot, so a value such as ".HTML"
        /// matches none of these lists unless the caller strips the dot and lowers the case first.
        /// </summary>
        public static List<string> SupportedHTMLFileExtensions = new List<string> { "html", "htm" };
        public static List<string> SupportedPictureFileExtensions = new List<string> { "jpg", "jpeg", "png"};
        public static List<string> SupportedPDFFileExtensions = new List<string> { "pdf" };
        public static List<string> SupportedVideoFileExtensions = new List<string> { "mp4", "m4v", "mov", "avi", "wmv" };
        public static List<string> SupportedPowerPointFileExtensions = new List<string> { "ppt", "pptx" };

        public const string MEDIA_FOLDER_NAME = "Media";
        public const string ImageMediaFile = "image.png";
        public const string HtmlMediaFile = "index.html";
        public const string PdfMediaFile = "pdf.pdf";
        public const string VideoMediaFile = "video.mp4";
        public const string STANDARD_THUMB_FILENAME = "thumb.png";
	}
}
