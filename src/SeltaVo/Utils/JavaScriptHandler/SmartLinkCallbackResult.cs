/*
 * Holds the JSON result reported for a smart link callback: success, message and code are
 * serialized, and the cancellation flag is not.
 */
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using MelneDor.Common.Applications.Interfaces;
using Newtonsoft.Json.Linq;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.SynoTor;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class SmartLinkCallbackResult
    {
        private bool _isCancelled = false;

        [JsonProperty("success")]
        public bool IsSuccess { get; set; }

        [JsonProperty("message")]
        public string ErrorMessage { get; set; }

        [JsonProperty("code")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Only setting true has an effect: it marks the result cancelled, forces IsSuccess false
        /// and clears ErrorCode but keeps ErrorMessage. Setting false is ignored, so cancellation
        /// cannot be undone.
        /// </summary>
        [JsonIgnore]
        public bool IsCancelled
        {
            get
            {
                return _isCancelled;
            }

            set
            {
                if (value)
                {
                    _isCancelled = value;
                    IsSuccess = false;
                    ErrorCode = null;
                }
            }
        }
    }
}
