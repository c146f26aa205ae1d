/*
 * Answers a page request for the thumbnails of a list of slide (key message) ids. RunRequest reads
 * the "slideIds" array from the payload and looks up each id as a key_message__v record. For each
 * record it builds an id/thumb/preview entry from the record's media thumbnail path. Ids with no
 * record get a null entry. The whole map is serialized with a success flag, messageId and command,
 * and passed to RunCallBack. Any exception discards the partial map and reports the error command
 * with empty data.
 */
using System.Collections.Generic;
using System;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Model;
using Newtonsoft.Json.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common;
using Newtonsoft.Json.Serialization;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /*
    Implements ‘getMediaImagesForSlides’ JavaScript function.
    The function is used to get the thumbnail path for the media
    associated with each Key Message.
    */
    public class XpagesGetMediaImagesForSlidesHelper : MyInsightsJavaScriptHelpers2
    {

        public const string GET_IMAGES_FOR_SLIDES_NAME = "getMediaImagesForSlides";

        const string COMMAND_KEY = "command";
        const string COMMAND_ERROR_VALUE = "error";
        const string COMMAND_SUCCESS_VALUE = "queryReturn";
        const string HTML_LOCAL_IMG_PREFIX = "file://";
        const string KEY_MESSAGE_IDS_KEY = "slideIds";
        const string DATA_JSON_KEY = "data";

        MelneDor.Common.Applications.Services.ICustomPresentationService _customPresentationService;

        /// <summary>
        /// Stores the payload, helpers manager and data service in the inherited fields; the
        /// manager is the one later handed to RunCallBack. The custom presentation service is
        /// resolved from the service locator at construction time.
        /// </summary>
        public XpagesGetMediaImagesForSlidesHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, IDataService dataSrc)
        {
            this._requestPayload = requestPayload;
            this._javaScriptHelpersManager = javaScriptHelpersManager;
            this._dataSrc = dataSrc;
            _customPresentationService = ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Services.ICustomPresentationService>();
        }
        public override Task RunRequest()
        {
            Dictionary<string, MediaResponse> response = new Dictionary<string, MediaResponse>();
            bool success = false;
            try
            {
                // If "slideIds" is missing or is not a JSON array, the loop is skipped and the
                // request still succeeds, with an empty data object.
                if (getPayloadValue(KEY_MESSAGE_IDS_KEY) is JArray keyMessageIds)
                {
                    foreach (var keyMessageIdToken in keyMessageIds)
                    {
                        string keyMessageId = keyMessageIdToken.ToString();
                        // Seeding with null keeps every requested id in the output even when no
                        // record is found. A repeated id reuses the same key. Example: ["a","b"]
                        // where only "a" exists gives {"a":{...},"b":null}.
                        response[keyMessageId] = null;
                        var keyMessage = DataServiceUtils.GetObjectFromId("key_message__v", keyMessageId) as MKeyMessage;
                        if (keyMessage != null)
                        {
                            // Runs before MediaThumbFilePath is read below, so the path used is
                            // the one this call leaves on the record.
                            keyMessage.SetMediaThumbFilePath();
                            string thumbPath = StringExtensions.IsSomething(keyMessage.MediaThumbFilePath)
                                ? HTML_LOCAL_IMG_PREFIX + keyMessage.MediaThumbFilePath
                                : null;
                            response[keyMessageId] = new MediaResponse
                            {
                                Id = keyMessage.id,
                                Thumb = thumbPath,
                                Preview = thumbPath
                            };
                        }
                    }
                }

                success = true;
            }
            catch (Exception e)
            {
                success = false;
                // Replaces any entries already built, so an error reply never carries a partial
                // list of slides.
                response = new Dictionary<string, MediaResponse>();
                Logger.WriteException("XpagesGetFirstSlideHelper", e);
            }

            // The command is "queryReturn" on success and "error" otherwise. The data map is
            // serialized as a JSON object keyed by slide id.
            var success_response = new Dictionary<string, object>
            {
                {"success", success},
                {DATA_JSON_KEY, response},
                {"messageId", MessageId},
                {COMMAND_KEY, success ? COMMAND_SUCCESS_VALUE : COMMAND_ERROR_VALUE}
            };

            RunCallBack(JsonConvert.SerializeObject(success_response), _javaScriptHelpersManager);
            RealTimeSyncUtils.TriggerAutoSend();
            // All work is synchronous, so the method hands back an already completed task after
            // the callback and auto-send trigger.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Serialized with the lower-case JSON names id, thumb and preview.
        /// </summary>
        private class MediaResponse
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("thumb")]
            public string Thumb { get; set; }

            [JsonProperty("preview")]
            public string Preview { get; set; }
        }
    }
}
