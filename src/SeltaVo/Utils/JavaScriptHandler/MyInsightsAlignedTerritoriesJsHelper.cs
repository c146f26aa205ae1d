/*
 * Answers the page's getAlignedTerritories request with the current user's territories. RunRequest
 * reads an optional includeChildren flag from the request payload and loads the territories from
 * RepoTerritory. It copies each one into a TerritoryResponseData and serializes a reply with a
 * success flag, status text, record count, the list and the request's message id. The reply goes
 * back through the base RunCallBack with the injected manager, and then an automatic send is
 * triggered. Failures are logged and still answered, with an empty list and a FAILURE status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Model;
using SeltaVo.Sync;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class MyInsightsAlignedTerritoriesJsHelper : MyInsightsJavaScriptHelpers2
    {
        public const string GET_ALIGNED_TERRITORIES_FUNCTION_NAME = "getAlignedTerritories";

        private const string INCLUDE_CHILDREN_KEY = "includeChildren";
        private const string SUCCESS_JSON_KEY = "success";
        private const string RESPONSE_STATUS_KEY = "responseStatus";
        private const string MESSAGE_ID_JSON_KEY = "messageId";
        private const string RECORD_COUNT_JSON_KEY = "record_count";
        private const string DATA_JSON_KEY = "data";

        private const string RESPONSE_STATUS_SUCCESS = "SUCCESS";
        private const string RESPONSE_STATUS_FAILURE = "FAILURE";

        private Tortenex.CrmDesktop.Common.Interfaces.Services.IMessageService _messageService;

        public MyInsightsAlignedTerritoriesJsHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, IDataService dataSrc)
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _dataSrc = dataSrc;

            // Resolved once at construction from the global service locator, not passed in like
            // the other dependencies.
            _messageService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.IMessageService>();
        }

        public override Task RunRequest()
        {
            List<TerritoryResponseData> responseDataList = new List<TerritoryResponseData>();
            bool success = false;

            try
            {

                // The as-cast gives null for anything that is not a boxed boolean, such as null or
                // the string "true", and null is then treated as false.
                bool? includeChildren = getPayloadValue(INCLUDE_CHILDREN_KEY) as bool?;

                IEnumerable<ITerritoryObject> territories = RepoTerritory.GetUserTerritories(includeChildren ?? false);

                foreach (ITerritoryObject territory in territories)
                {
                    responseDataList.Add(new TerritoryResponseData()
                    {
                        Id = territory.id,
                        Name = territory.Name,
                        Description = territory.description__v,
                        ParentTerritoryId = territory.GetParentId(),
                        DeveloperName = territory.ApiName
                    });
                }

                success = true;
            }
            catch (Exception e)
            {
                success = false;
                // The list is replaced so that entries added before the exception are never sent;
                // the reply then reports record_count 0.
                responseDataList = new List<TerritoryResponseData>();
                Logger.WriteException("MyInsightsMessagesJsHelper", e);
            }

            // With two territories found, this serializes success true, responseStatus "SUCCESS",
            // record_count 2 and a data array of two items.
            Dictionary<string, object> responsePayload = new Dictionary<string, object>()
            {
                { SUCCESS_JSON_KEY, success },
                { RESPONSE_STATUS_KEY, success ? RESPONSE_STATUS_SUCCESS : RESPONSE_STATUS_FAILURE },
                { RECORD_COUNT_JSON_KEY, responseDataList.Count },
                { DATA_JSON_KEY, responseDataList },
                { MESSAGE_ID_JSON_KEY, MessageId }
            };

            RunCallBack(JsonConvert.SerializeObject(responsePayload), _javaScriptHelpersManager);

            // This runs after the callback, so the page gets its reply before the auto-send is
            // triggered.
            RealTimeSyncUtils.TriggerAutoSend();

            return null;
        }

        /// <summary>
        /// The JsonProperty attributes set the camel-case keys the page receives, whatever the C#
        /// property names are.
        /// </summary>
        public class TerritoryResponseData
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }

            [JsonProperty("developerName")]
            public string DeveloperName { get; set; }

            [JsonProperty("parentTerritoryId")]
            public string ParentTerritoryId { get; set; }
        }
    }
}
