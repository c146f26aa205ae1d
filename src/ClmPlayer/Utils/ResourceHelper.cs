/*
 * Base handler for a key message's WebView2 resource requests. A request whose URI is a file URI
 * for an existing local file is claimed, and when its path is too long the request is redirected
 * to the 8.3 short-name form of the same file. Subclasses override IsMediaFile and
 * GetMediaResourcePath so that CheckMediaResourceUri can first point a media request at the real
 * file. ProcessWebResourceRequest then performs the local check on the rewritten URI.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.Utils
{
    public class ResourceHelper : IResourceHelper
    {
        protected LogUtils _logger;
        protected IFileSystemService _fileHelper;

        protected LogicalKeyMessage _keyMessage;

        protected readonly int _maxSize4Streaming = 1048576;

        public ResourceHelper(LogicalKeyMessage keyMessage,
                              LogUtils logger, 
                              IFileSystemService fileHelper) 
        { 
            _keyMessage = keyMessage;
            _logger = logger; 
            _fileHelper = fileHelper; 
        }

        public virtual string GetMediaResourcePath()
        {
            return "";
        }

        public void CleanUp()
        {
            
        }

        public virtual bool ProcessWebResourceRequest(CoreWebView2WebResourceRequestedEventArgs e,
                                                      CoreWebView2Environment coreWebView2Environment)
        {
            // Returns true for any existing local file, long or not; only long paths have the
            // request URI changed.
            if (IsLocalResource(e?.Request?.Uri, out string path))
            {
                ProcessLocalResponse(path, e, coreWebView2Environment);
                return true;
            }

            return false;
        }

        protected void ProcessLocalResponse(string localPath,
                                            CoreWebView2WebResourceRequestedEventArgs e,
                                            CoreWebView2Environment coreWebView2Environment)
        {
            // The rewrite is triggered when either the decoded path or the original URI text is
            // long.
            if (IsLongPath(localPath, e.Request.Uri))
            {
                ResolveLongPath(localPath, e, coreWebView2Environment);
            }
        }

        protected bool IsLongPath(string localPath, string originalUri)
        {
            return _fileHelper.IsLongPath(localPath) || _fileHelper.IsLongPath(originalUri);
        }

        void ResolveLongPath(string localPath, CoreWebView2WebResourceRequestedEventArgs e, CoreWebView2Environment coreWebView2Environment)
        {
            // CreateWebResourceResponse does not support long path so instead
            // we can change the Requested URI to its 8.3 equivalent to avoid issues
            e.Request.Uri = Return8dot3Uri(localPath, e.Request.Uri);
        }

        string Return8dot3Uri(string path, string Uri)
        {
            // Get 8.3 equivalent path to uri
            var fileLocation8dot3 = _fileHelper.ToShortPath_8point3_Name(path);

            string queryString = "";
            // Uri.Query keeps its leading '?', so a file URI ending in index.html?slide=2 becomes
            // the short-path file URI followed by ?slide=2.
            Uri origUriObj = new Uri(Uri);

            // Preserve the query string
            if (origUriObj.IsAbsoluteUri && !string.IsNullOrWhiteSpace(origUriObj.Query))
            {
                queryString = origUriObj.Query;
            }

            return _fileHelper.UriFromPath(fileLocation8dot3).AbsoluteUri + queryString;
        }

        Stream GetResourceStream(string path)
        {
            path = _fileHelper.BuildPath(path);
            // The whole file is copied into memory, so the file handle is closed before the stream
            // is returned.
            using (var stream = File.Open(path, FileMode.Open))
            {
                var ms = new MemoryStream();
                stream.CopyTo(ms);
                return ms;
            }
        }

        protected virtual string GetMimeContentType(string uri)
        {
            if (String.IsNullOrEmpty(uri))
                return null;

            // Looks up the type by file extension; for example, slide.css gives text/css, and an
            // unknown extension falls through to application/octet-stream.
            Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider fileExtProvider = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider();

            // Returns false if mime not found
            fileExtProvider.TryGetContentType(uri, out string mimeType);

            // Setting this to a default "application/octet-stream" will get browsers to prompt the user with download
            return mimeType ?? "application/octet-stream";
        }

        protected virtual bool IsMediaFile(string uri)
        {
            return false;
        }

        CoreWebView2WebResourceResponse createWebResourceResponse(Windows.Storage.Streams.IRandomAccessStream content,
                                                                  string requestUri,
                                                                  CoreWebView2Environment coreWebView2Environment)
        {
            // Status is always 200, with charset UTF-8 appended to whatever MIME type was found.
            return coreWebView2Environment.CreateWebResourceResponse(content, 200, "OK", "Content-Type: " + GetMimeContentType(requestUri) + "; charset=UTF-8");
        }

        protected bool IsLocalResource(string uriString, out string path)
        {
            var localPath = UriToLocalPath(uriString);
            if (!string.IsNullOrWhiteSpace(localPath) && _fileHelper.FileExists(localPath))
            {
                path = localPath;
                return true;
            }

            path = "";
            return false;
        }

        protected string UriToLocalPath(string uriString)
        {
            // A null or relative string makes the Uri constructor throw, and that exception is not
            // caught here. Non-file URIs such as https ones give an empty string, which
            // IsLocalResource treats as not local.
            Uri uri = new Uri(uriString);

            if (uri.IsFile)
            {
                return System.Web.HttpUtility.UrlDecode(uri.LocalPath);
            }

            return string.Empty;
        }
        
        protected void CheckMediaResourceUri(CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (IsMediaFile(e?.Request?.Uri))
            {
                var mediaPath = GetMediaResourcePath();
                // A null path, as GetVideoPath gives when no video file exists, leaves the request
                // untouched; otherwise the URI is replaced by the file URI of that path.
                if (mediaPath != null)
                {
                    e.Request.Uri = _fileHelper.UriFromPath(mediaPath).ToString();
                }
            }
        }              
    }
}
