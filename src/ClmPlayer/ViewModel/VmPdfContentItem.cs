/*
 * PDF content item built on the web content item, passing false as the base constructor's last
 * argument. InitPath takes the valid PDF file names in order and stores the full path of the first
 * one that exists under the key message's media root folder in _address. When none exists or an
 * exception occurs, _address is set to an empty string.
 */
using ClmPlayer.Metadata;
using ClmPlayer.Utils;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.ViewModel
{
    class VmPdfContentItem : VmWebContentItem
    {
        #region Constructors
        public VmPdfContentItem(LogicalKeyMessage key, LogicalPresentationSlide slide, IFileSystemService fileSystemService, ClmPresentState presentMode) : base(key, slide, fileSystemService, presentMode, false)
        {
        }

        #endregion Constructors

        #region initialization
        public override void InitPath()
        {
            string path = string.Empty;
            try
            {
                foreach (var pdfFilename in ClmUtils.GetValidPdfFilenames(KeyMessage))
                {
                    // For example, with valid names a.pdf and b.pdf where only b.pdf exists, the
                    // path becomes the media root combined with b.pdf. The loop stops at the first
                    // file it finds.
                    if (System.IO.File.Exists(System.IO.Path.Combine(ClmUtils.GetKeyMsgMediaRootFolderPath(KeyMessage), pdfFilename)))
                    {
                        path = System.IO.Path.Combine(ClmUtils.GetKeyMsgMediaRootFolderPath(KeyMessage), pdfFilename);
                        break;
                    }
                }

            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
            }

            _address = path;
        }
        #endregion  initialization

        #region public
        public override string GetMediaTypeSting()
        {
            return "PDF";
        }

        public override MEDIA_TYPE GetMediaType()
        {
            return MEDIA_TYPE.Pdf;
        }
        #endregion
    }
}
