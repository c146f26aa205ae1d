using System.Collections.Generic;
using Newtonsoft.Json;

using SeltaVo.Service;
using static SeltaVo.Utils.JavaScriptHandler.PdfWebViewerJavaScriptHelpers;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Helper class for parsing and processing JavaScript requests from the PdfWebViewer.html file.
    /// </summary>
    public class PdfWebViewerJavaScriptHelpers
    {
        // Command names
        private const string Command_param_name = "command";

        /// <summary>
        /// The data value is itself parsed again as JSON by getData, so the page may send it either
        /// as a nested object or as a JSON string.
        /// </summary>
        private const string DATA_PARAM_NAME = "data";

        private const string INIT_COMMAND_NAME = "init";
        private const string CLICK_COMMAND_NAME = "click";
        private const string UPDATE_COMMAND_NAME = "update";

        // Update types (update names)
        private const string SCROLL_UPDATE_PARAM_NAME = "scrollUpdate";
        private const string ZOOM_SCALE_UPDATE_PARAM_NAME = "zoomScaleUpdate";
        private const string PAGECOUNT_PARAM_NAME = "pageCount";
        private const string PAGE_INDEX_PARAM_NAME = "pageIndex";

        private const string TARGET_HREF = "targetHref";

        /// <summary>
        /// Command Types the PdfWebviewer sends to native
        /// </summary>
        public enum PdfViewerCommandType
        {
            Init,
            Click,
            Update,
            Invalid
        }

        /// <summary>
        /// Update Types the PdfViewer sends to native
        /// </summary>
        public enum PdfViewerUpdateCommandType
        {
            Scroll,
            PageNumber,
            ZoomScale,
            Invalid
        }

        /// <summary>
        /// Parsed once in the constructor; null when the request was empty or not valid JSON, and
        /// every reader must treat that as Invalid or "not found".
        /// </summary>
        private Dictionary<string, object> _requestDict;
        /// <summary>
        /// Cache of the parsed "data" object, filled on the first successful getData call and
        /// reused after that.
        /// </summary>
        private Dictionary<string, object> _dataDict;

        /// <summary>
        /// Gets the command type of the request.
        /// </summary>
        public PdfViewerCommandType CommandType => getCommandType();

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfWebViewerJavaScriptHelpers"/> class.
        /// Parses the JSON request string into a dictionary.
        /// </summary>
        /// <param name="request">The JSON request string.</param>
        public PdfWebViewerJavaScriptHelpers(string request)
        {
            _requestDict = parseRequest(request);
        }

        /// <summary>
        /// Gets the total page count from the request.
        /// </summary>
        /// <returns>The total number of pages, or 0 if not found.</returns>
        public int GetTotalPageCount()
        {
            object pageCountObj = GetDataValue(PAGECOUNT_PARAM_NAME);
            int pageCount = 0;
            if (pageCountObj != null)
            {
                // TryParse leaves pageCount at 0 when the value is not an integer, e.g. "12.5" or
                // "abc", so 0 means both "missing" and "unparsable".
                int.TryParse(pageCountObj.ToString(), out pageCount);
            }
            return pageCount;
        }

        /// <summary>
        /// Gets the current page number from the request.
        /// </summary>
        /// <returns>The current page number, or 0 if not found.</returns>
        public int GetPageNumber()
        {
            object pageNumber = GetDataValue(PAGE_INDEX_PARAM_NAME);
            int page = 0;
            if (pageNumber != null)
            {
                // A non-integer index gives 0, which cannot be told apart from a real first page
                // at index 0.
                int.TryParse(pageNumber.ToString(), out page);
            }
            return page;
        }
        
        /// <summary>
        /// Gets the zoom scale from the request.
        /// </summary>
        /// <returns>The zoom scale as a string, or null if not found.</returns>
        public string GetZoomScale()
        {
            object zoomScale = GetDataValue(ZOOM_SCALE_UPDATE_PARAM_NAME);
            return zoomScale?.ToString();
        }

        /// <summary>
        /// Gets a specific value from the data payload of the request.
        /// </summary>
        /// <param name="key">The key of the value to retrieve from the data payload.</param>
        /// <returns>The value associated with the key, or null if not found.</returns>
        public object GetDataValue(string key)
        {
            Dictionary<string, object> data = getData();
            if (data == null)
                return null;

            if (data.ContainsKey(key))
            {
                return data[key];
            }
            return null;
        }

        /// <summary>
        /// Determines the type of update command from the request.
        /// </summary>
        /// <returns>The <see cref="PdfViewerUpdateCommandType"/> of the update, or <see cref="PdfViewerUpdateCommandType.Invalid"/> if not recognized.</returns>
        public PdfViewerUpdateCommandType GetUpdateType()
        {
            Dictionary<string, object> data = getData();
            if (data == null)
                return PdfViewerUpdateCommandType.Invalid;

            // The order of these checks decides the result when several keys are present: a
            // payload with both scrollUpdate and pageIndex counts as Scroll.
            if (data.ContainsKey(SCROLL_UPDATE_PARAM_NAME))
            {
                return PdfViewerUpdateCommandType.Scroll;
            }

            if (data.ContainsKey(PAGE_INDEX_PARAM_NAME))
            {
                return PdfViewerUpdateCommandType.PageNumber;
            }

            if (data.ContainsKey(ZOOM_SCALE_UPDATE_PARAM_NAME))
            {
                return PdfViewerUpdateCommandType.ZoomScale;
            }

            return PdfViewerUpdateCommandType.Invalid;
        }

        /// <summary>
        /// Gets the target HREF from the request, if present.
        /// </summary>
        /// <returns>The target HREF as a string, or null if not found.</returns>
        public string GetTargetHref()
        {
            object targetHref = GetDataValue(TARGET_HREF);
            return targetHref?.ToString();
        }

        /// <summary>
        /// Parses the JSON request into a dictionary.
        /// </summary>
        /// <param name="request">The JSON request string.</param>
        /// <returns>A dictionary representation of the request.</returns>
        private Dictionary<string, object> parseRequest(string request)
        {
            try
            {
                if (string.IsNullOrEmpty(request))
                    return null;

                return JsonConvert.DeserializeObject<Dictionary<string, object>>(request);
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(nameof(parseRequest), ex);
                return null;
            }
        }

        /// <summary>
        /// Determines the command type from the request payload.
        /// </summary>
        /// <returns>The <see cref="PdfViewerCommandType"/> of the command.</returns>
        private PdfViewerCommandType getCommandType()
        {
            try
            {
                if (_requestDict == null)
                    return PdfViewerCommandType.Invalid;

                // The indexer throws KeyNotFoundException when "command" is absent; the catch
                // below turns that into Invalid.
                var data = _requestDict[Command_param_name];
                if (data == null)
                    return PdfViewerCommandType.Invalid;

                // A non-string command value gives null here and falls to default, so it counts as
                // Invalid.
                switch (data as string)
                {
                    case INIT_COMMAND_NAME:
                        return PdfViewerCommandType.Init;

                    case UPDATE_COMMAND_NAME:
                        return PdfViewerCommandType.Update;

                    case CLICK_COMMAND_NAME:
                        return PdfViewerCommandType.Click;

                    default:
                        return PdfViewerCommandType.Invalid;
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(nameof(getCommandType), ex);
            }
            return PdfViewerCommandType.Invalid;
        }

        /// <summary>
        /// Extracts and parses the data payload from the request dictionary.
        /// </summary>
        /// <returns>A dictionary of the data payload, or null if not found or invalid.</returns>
        private Dictionary<string, object> getData()
        {
            if (_dataDict != null)
                return _dataDict;

            try
            {
                // Throws NullReferenceException when the request failed to parse; the catch logs
                // it and returns null.
                if(_requestDict.ContainsKey(DATA_PARAM_NAME))
                {
                    var data = _requestDict[DATA_PARAM_NAME];
                    // A null data value deserializes an empty string, which yields null, so
                    // _dataDict stays unset and the next call tries again.
                    _dataDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(data?.ToString() ?? string.Empty);
                    return _dataDict;
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(nameof(getData), ex);
            }
            return null;
        }
    }
}
