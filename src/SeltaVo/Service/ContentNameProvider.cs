/*
 * Turns MIME types into file extensions and builds content file names from them. GetContentName
 * prefixes the id with content_, while GetImageContentName starts from the given name. Both take
 * the extension from GetContentExtension and append it only when the name does not already end
 * with it, compared case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MimeTypes = Tortenex.CRMDesktop.MimeTypes;

namespace SeltaVo.Service
{
    public class ContentNameProvider : IContentNameProvider
    {
        public static readonly List<string> TORTENEX_IMAGES = new List<string>() { "vmobile-image-home", "vmobile-image-medical", "content_branding", "signature-call-ack", "order_logo" };
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private HashSet<string> _validContentDocumentFileTypes;

        public ContentNameProvider(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        /// <summary>
        /// Build Content Name with mime type extension
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="mimeType">mime type</param>
        /// <returns>Content Name with extension</returns>
        public String GetContentName(string id, String mimeType)
        {
            // Example: id 42 with image/png gives content_42.png. For an unknown type the
            // extension is empty, and because every string ends with the empty string, nothing is
            // appended and the name stays content_42.
            string contentName = "content_" + id;
            string extension = GetContentExtension(mimeType);

            if (!contentName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                contentName += extension;
            }

            return contentName;
        }

        /// <summary>
        /// Build image content name with mime type extension
        /// </summary>
        /// <param name="imageName">image name to set</param>
        /// <param name="mimeType">mime type</param>
        /// <returns>Content Name with extension</returns>
        public String GetImageContentName(string imageName, String mimeType)
        {
            string contentName = imageName;
            string extension = GetContentExtension(mimeType);

            // Example: logo with image/jpeg gives logo.jpg, while logo.JPG is left as it is.
            if (extension.IsSomething() && !contentName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                contentName += extension;
            }

            return contentName;
        }

        /// <summary>
        /// Evaluates the file type mime type.
        /// Returns an empty string when no valid extension is found for the mime type.
        /// </summary>
        /// <param name="mimeType">Mime type to evaluate.</param>
        /// <returns>The extension starting with a dot, or an empty string.</returns>
        public string GetContentExtension(string mimeType)
        {
            try
            {
                if (mimeType.IsNothing())
                {
                    Logger.Warn("getContentExtension", "Blank Content Type");
                    return string.Empty;
                }

                string extension;

                // The listed types map to fixed extensions; for example, image/jpeg gives .jpg and
                // image/x-png gives .png. Any other type takes the first extension that
                // MimeTypes.GetMimeTypeExtensions returns, or null when there is none.
                switch (mimeType)
                {
                    case "application/x-shockwave-flash":
                        extension = ".swf";
                        break;
                    case "image/jpeg":
                        extension = ".jpg";
                        break;
                    case "image/gif":
                        extension = ".gif";
                        break;
                    case "image/png":
                    case "image/x-png":
                        extension = ".png";
                        break;
                    case "application/rtf":
                    case "text/rtf":
                        extension = ".rtf";
                        break;
                    case "text/plain":
                        extension = ".txt";
                        break;
                    default:
                        extension = MimeTypes.GetMimeTypeExtensions(mimeType).FirstOrDefault();
                        break;
                }

                if (extension.IsNothing())
                {
                    return string.Empty;
                }

                // A bare result such as png gets a leading dot, so callers always receive either
                // an empty string or an extension starting with a dot.
                if (extension.StartsWith("."))
                {
                    return extension;
                }

                return "." + extension;
            }
            catch (Exception x)
            {
                // Any failure during the lookup is logged as a warning and treated as no
                // extension, so no exception reaches the caller.
                Logger.Warn("getContentExtension", $"GetContentExtension Invalid Mime Type: {x.ToString()}");
                return string.Empty;
            }
        }
    }
}
