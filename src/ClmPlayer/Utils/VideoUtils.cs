/*
 * Serves the embedded video viewer page and its script and style from the application's pack
 * resources, and finds the key message's video file on disk. The viewer page is adjusted on each
 * request: unless the clm_video_autoplay__v setting parses as true, the autoplay attribute is
 * removed before the page is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.Utils
{
    public class VideoUtils : IVideoUtils
    {
        private LogUtils _logger;
        public const string LOAD_VIDEO_JAVASCRIPT_FUNCTION_NAME = "loadVideo";
        public const string PAUSE_VIDEO_JAVASCRIPT_FUNCTION_NAME= "pauseVideo";
        public const string ENABLE_LOOP_JAVASCRIPT_FUNCTION_NAME = "enableLoop";

        public const string VIDEO_VIEWER_HTML_FILENAME = "VideoViewer.html";
        private const string _videoViewerAppFolderPath = "pack://application:,,,/ClmPlayer;component/VideoViewer";

        private bool isAutoPlay
        {
            get
            {
                // The setting is read on every call, so a changed settings cache takes effect on
                // the next page request; a missing or unparsable value counts as false.
                return SettingsManager.GetBooleanSetting("clm_video_autoplay__v", "tortenex_settings__v", false);
            }
        }

        private List<string> _videoViewerFilenames = new List<string>()
        {
            VIDEO_VIEWER_HTML_FILENAME,
            "Viewer.js",
            "Viewer.css"
        };
        public VideoUtils(LogUtils logger)
        {
            _logger = logger;
        }

        public bool IsVideoPlayerFile(string uri)
        {
            try
            {
                // A null uri throws inside the lambda, and that exception is caught and reported
                // as false.
                return _videoViewerFilenames.Any(x => uri.EndsWith($"VideoViewer/{x}"));
            }
            catch (Exception e)
            {
                _logger.WriteException(e);
                return false;
            }
        }

        public Stream GetVideoPlayerFileStream(string uri)
        {
            try
            {
                // First throws when no viewer name matches; the exception is logged and null is
                // returned.
                var filename = _videoViewerFilenames.First(x => uri.EndsWith($"VideoViewer/{x}"));
                return getFileStream(filename);
            }
            catch (Exception e)
            {
                _logger.WriteException(e);
                return null;
            }
        }

        private Stream getFileStream(string file)
        {
            try
            {
                if (string.IsNullOrEmpty(file))
                    return null;

                if (file.EndsWith(VIDEO_VIEWER_HTML_FILENAME) && !isAutoPlay)
                {
                    try
                    {
                        string htmlString = string.Empty;
                        using (Stream viewerStream = System.Windows.Application.GetResourceStream(new Uri($"{_videoViewerAppFolderPath}/{file}")).Stream)
                        using (StreamReader sr = new StreamReader(viewerStream))
                        {
                            htmlString = sr.ReadToEnd();
                        }
                        if (!string.IsNullOrEmpty(htmlString))
                        {
                            // Only autoplay followed by a space is removed; for example, <video
                            // autoplay controls> becomes <video controls>.
                            htmlString = htmlString.Replace("autoplay ", string.Empty);
                            var bytes = System.Text.Encoding.ASCII.GetBytes(htmlString);
                            return new MemoryStream(bytes, 0, bytes.Length);
                        }

                    }
                    catch (Exception e)
                    {
                        _logger.WriteException(e);
                        // just allow falling back to return stream for the source file
                    }
                }

                // This line is reached for the script and style files, when autoplay is on, or
                // when reading or editing the page failed; the resource stream is then returned
                // unmodified.
                return System.Windows.Application.GetResourceStream(new Uri($"{_videoViewerAppFolderPath}/{file}")).Stream;
            }
            catch (Exception e)
            {
                _logger.WriteException(e);
                return null;
            }
        }

        public string GetVideoPath(LogicalKeyMessage keyMessage)
        {
            try
            {
                if (keyMessage == null)
                    return null;

                // Candidates are tried in list order, and the first file present in the media root
                // folder wins. Null means that none exists, that the key message was null, or that
                // an error occurred.
                foreach (var videoFilename in ClmUtils.GetValidVideoFilenames(keyMessage))
                {
                    if (File.Exists(Path.Combine(ClmUtils.GetKeyMsgMediaRootFolderPath(keyMessage), videoFilename)))
                    {
                        return Path.Combine(ClmUtils.GetKeyMsgMediaRootFolderPath(keyMessage), videoFilename);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.WriteException(e);
            }
            return null;
        }
    }
}
