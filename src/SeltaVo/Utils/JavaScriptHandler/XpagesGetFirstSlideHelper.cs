/*
 * Looks up the first slide of each presentation id listed in the request's presentationIds and
 * sends the page one callback mapping every id to that slide's key-message details, or to null.
 * The translator decides which field names the slide details are serialized with. Any exception
 * empties the map and turns the reply into an error. After the callback is sent, success or not,
 * an automatic send of pending sync data is triggered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Newtonsoft.Json;
using SeltaVo.Service;
using SeltaVo.Repository;
using SeltaVo.Model;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Features;
using CommunityToolkit.Mvvm.Input;
using System.Text.Json;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class XpagesGetFirstSlideHelper : MyInsightsJavaScriptHelpers2
    {
        public const string GET_FIRST_SLIDE_FUNCTION_NAME = "getFirstSlideForPresentations";

        private const string COMMAND_KEY = "command";
        private const string COMMAND_ERROR_VALUE = "error";
        private const string COMMAND_SUCCESS_VALUE = "queryReturn";
        private const string PRESENTATION_IDS_KEY = "presentationIds";
        private const string DATA_JSON_KEY = "data";
        
        /// <summary>
        /// Resolved from the service locator in the constructor, so a registered
        /// ICustomPresentationService must exist before this helper is created.
        /// </summary>
        ICustomPresentationService _customPresentationService = null;
        ICcmTranslator _ccmTranslator = null;
        
        /// <summary>
        /// Lets the result map hold either response shape. The serializer writes each value by its
        /// runtime type, so the JsonProperty names of the concrete class apply.
        /// </summary>
        interface ISlideResponse
        {
            string id { get; set; }
            string ID { get; set; }
            string Name { get; set; }
            string MediaFileName { get; set; }
        }
        
        /// <summary>
        /// Field names used when the translator does not translate from SFDC. The key message id is
        /// written under both id and ID.
        /// </summary>
        private class SlideResponse: ISlideResponse
        {
            public string id { get; set; }
            public string ID { get; set; }
            [JsonProperty("name__v")]
            public string Name { get; set; }
            [JsonProperty("media_file_name__v")]
            public string MediaFileName { get; set; }
        }
        
        /// <summary>
        /// Legacy field names, chosen when the translator translates from SFDC.
        /// </summary>
        private class LegacySlideResponse: ISlideResponse
        {
            public string id { get; set; }
            public string ID { get; set; }
            [JsonProperty("Name")]
            public string Name { get; set; }
            [JsonProperty("Media_File_Name_vod__c")]
            public string MediaFileName { get; set; }
        }

        public XpagesGetFirstSlideHelper(
            Dictionary<string, object> requestPayload,
            IJavaScriptHelpersManager javaScriptHelpersManager,
            IDataService dataSrc, 
            ICcmTranslator ccmTranslator)
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _dataSrc = dataSrc;
            _ccmTranslator = ccmTranslator;
            _customPresentationService = ServiceLocator.Current.GetInstance<ICustomPresentationService>();
        }

        public override Task RunRequest()
        {
            var firstSlidesDict = new Dictionary<string, ISlideResponse>();
            bool success = false;
            try
            {
                // If presentationIds is missing or is not a JSON array, the loop is skipped, and
                // the reply is still a success with empty data.
                if(
                    getPayloadValue(PRESENTATION_IDS_KEY) is Newtonsoft.Json.Linq.JArray presentationIds
                   )
                {
                    foreach(var presentationIdJToken in presentationIds)
                    {
                        var presentationId = presentationIdJToken.ToString();
                        // Pre-set to null so every requested id appears in the reply, even when
                        // its presentation, slides or key message is missing. Repeated ids
                        // collapse into one key.
                        firstSlidesDict[presentationId] = null;
                        var presentation = _customPresentationService.GetPresentation(presentationId);
                        if(presentation != null)
                        {
                            var presentationSlides = presentation.PresentationSlides;
                            if(presentationSlides.Any())
                            {
                                // Takes the first slide in the order the presentation service
                                // returns them.
                                var slide = presentationSlides.First();
                                // The slide's key message is loaded by id. A result that is not an
                                // MKeyMessage leaves this id mapped to null.
                                var keyMessage = DataServiceUtils.GetObjectFromId("key_message__v", slide.KeyMessage.KeyMessageId) as MKeyMessage;
                                if (keyMessage != null) 
                                {
                                    if (_ccmTranslator.TranslatesFromSfdc)
                                    {
                                        firstSlidesDict[presentationId] = new LegacySlideResponse()
                                        {
                                            id = keyMessage.id,
                                            ID = keyMessage.id,
                                            Name = keyMessage.Name,
                                            MediaFileName = keyMessage?.media_file_name__v,
                                        };
                                    }
                                    else
                                    {
                                        firstSlidesDict[presentationId] = new SlideResponse()
                                        {
                                            id = keyMessage.id,
                                            ID = keyMessage.id,
                                            Name = keyMessage.Name,
                                            MediaFileName = keyMessage?.media_file_name__v,
                                        };
                                    }
                                }
                            }
                        }
                    }
                }

                success = true;
            }
            catch(Exception ex)
            {
                // Entries collected before the failure are discarded, so the page never receives a
                // partial map.
                success = false;
                firstSlidesDict = new Dictionary<string, ISlideResponse>();
                Logger.WriteException(nameof(XpagesGetFirstSlideHelper), ex);
            }
            
            // messageId is always written, even when null. command is "queryReturn" on success and
            // "error" on failure.
            Dictionary<string, object> requestObject = new Dictionary<string, object>
            {
                { "success", success },
                { DATA_JSON_KEY, firstSlidesDict },
                {"messageId", MessageId},
                {COMMAND_KEY, success ? COMMAND_SUCCESS_VALUE : COMMAND_ERROR_VALUE},
            };


            RunCallBack(JsonConvert.SerializeObject(requestObject), _javaScriptHelpersManager);
            RealTimeSyncUtils.TriggerAutoSend();
            return Task.CompletedTask;
        }

        
    }
}
