/*
 * Redirects requests for any of the key message's valid video file names to the video file that
 * VideoUtils.GetVideoPath finds, then lets the base class claim it as a local resource.
 * CheckMediaResourceUri must run before the base call so that the rewritten URI is the one
 * checked.
 */
using System;
using System.Linq;
using Microsoft.Web.WebView2.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Result;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.Utils
{
    public class VideoResourceHelper : ResourceHelper
    {
        IVideoUtils _videoUtils;

        public VideoResourceHelper(LogicalKeyMessage keyMessage,
                                   LogUtils logger,
                                   IFileSystemService fileHelper) : base(keyMessage, logger, fileHelper)
        {
            _videoUtils = new VideoUtils(_logger);
        }

        public override string GetMediaResourcePath()
        {
            try
            {
                return _videoUtils.GetVideoPath(_keyMessage);
            }
            catch (Exception e)
            {
                _logger.WriteException(e);
            }
            return "";
        }

        protected override bool IsMediaFile(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return false;

            var localPath = UriToLocalPath(uri);
            // Matching uses the decoded local path, so a non-file URI gives an empty path and
            // matches no non-empty name.
            return ClmUtils.GetValidVideoFilenames(_keyMessage).Any(x => localPath.EndsWith(x));
        }

        public override bool ProcessWebResourceRequest(CoreWebView2WebResourceRequestedEventArgs e, 
                                                       CoreWebView2Environment coreWebView2Environment)
        {
            CheckMediaResourceUri(e);
            return base.ProcessWebResourceRequest(e, coreWebView2Environment);
        }
    }
}
