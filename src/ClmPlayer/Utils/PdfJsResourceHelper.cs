/*
 * Redirects a WebView2 request for any of the key message's valid PDF file names to the PDF
 * actually present in its media root folder, then lets the base class treat the rewritten URI as a
 * local file. ProcessWebResourceRequest calls CheckMediaResourceUri first, and that call uses
 * IsMediaFile and GetMediaResourcePath below, so the base check sees the new URI.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Result;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.Utils
{
    public class PdfJsResourceHelper : ResourceHelper
    {
        public PdfJsResourceHelper(LogicalKeyMessage keyMessage, LogUtils logger, IFileSystemService fileHelper) : base(keyMessage, logger, fileHelper)
        {
        }

        protected override bool IsMediaFile(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return false;

            // Compares against the raw URI text, so a query string or fragment after the file name
            // stops a match.
            return ClmUtils.GetValidPdfFilenames(_keyMessage).Any(x => uri.EndsWith(x));
        }

        public override bool ProcessWebResourceRequest(CoreWebView2WebResourceRequestedEventArgs e, CoreWebView2Environment coreWebView2Environment)
        {
            CheckMediaResourceUri(e);

            return base.ProcessWebResourceRequest(e, coreWebView2Environment);
        }

        public override string GetMediaResourcePath()
        {
            string filePath = string.Empty;

            try
            {
                // The first name in the list that exists on disk wins; if none exists, an empty
                // string is returned.
                foreach (var pdfFilename in ClmUtils.GetValidPdfFilenames(_keyMessage))
                {
                    if (File.Exists(Path.Combine(ClmUtils.GetKeyMsgMediaRootFolderPath(_keyMessage), pdfFilename)))
                    {
                        filePath = Path.Combine(ClmUtils.GetKeyMsgMediaRootFolderPath(_keyMessage), pdfFilename);
                        var fileHelper = CommonServiceLocator.ServiceLocator.Current.GetInstance<IFileSystemService>();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.WriteException(e);
            }

            return filePath;
        }
    }
}
