/*
 * Supports session-id requests from a page. RunRequest does no work here. StampHTMLReportIdAndName
 * sets the report id and name held by the base class. BuildSuccessResponseForSessionId serializes
 * a success reply with the session id, instance URL and sandbox flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SeltaVo.Sync;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class MyInsightsAuthenticationJavaScriptHelpers : MyInsightsJavaScriptHelpers2
    {
        public const string GETSFDCSESSIONID = "getSFDCSessionID";

        private const string RESPONSE_DATA_SESSIONID = "sessionId";
        private const string RESPONSE_DATA_INSTANCEURL = "instanceUrl";
        private const string RESPONSE_DATA_ISSANDBOX = "isSandbox";

        public MyInsightsAuthenticationJavaScriptHelpers(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager)
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
        }

        public override Task RunRequest() { return null; }

        public void StampHTMLReportIdAndName(string htmlReportId, string htmlReportName)
        {
            // A null or empty argument leaves the current value in place, so one call can update
            // just one of the two.
            if(!string.IsNullOrEmpty(htmlReportId))
                ReportId = htmlReportId;

            if (!string.IsNullOrEmpty(htmlReportName))
                ReportName = htmlReportName;
        }

        private string BuildSuccessResponseForSessionId(string sessionId)
        {
            var responseMap = new Dictionary<string, object>
            {
                { "success", true },
            };

            if (MessageId != null)
            {
                // The message id is added only when present, and the cast writes it as a 64-bit
                // integer.
                responseMap.Add("messageId", (Int64)MessageId);
            }

            // A null session id or URL becomes an empty string. isSandbox is true only on an
            // exact, case-sensitive match, so an OrgType of "sandbox" gives false.
            var responseData = new Dictionary<string, object>
            {
                { RESPONSE_DATA_SESSIONID, sessionId ?? string.Empty },
                { RESPONSE_DATA_INSTANCEURL, CommFunc.SfdcUrl ?? string.Empty },
                { RESPONSE_DATA_ISSANDBOX , "Sandbox" == CommFunc.OrgType },
            };

            responseMap.Add(RESPONSE_DATA_HEADER_ARG_NAME, responseData);
            var resultString = JsonConvert.SerializeObject(responseMap);

            return resultString;
        }
    }
}
