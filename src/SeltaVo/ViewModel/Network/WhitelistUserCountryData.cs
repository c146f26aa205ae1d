/*
 * Holds a response that reports whether it succeeded and which configured countries it returned.
 */
namespace SeltaVo.ViewModel.Network
{
    public class WhitelistUserCountryData
    {
        public string responseStatus { get; set; }

        public string configurationValue { get; set; }

        public bool Success => responseStatus == "SUCCESS";

        /// <summary>
        /// Splits on commas and drops empty entries, so "a,,b" gives ["a","b"]; a null or empty
        /// value gives null.
        /// </summary>
        public string[] Countries => !string.IsNullOrEmpty(configurationValue) ? configurationValue.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries) : default;
        
        /// <summary>
        /// The empty status makes Success false, and the empty value makes Countries null.
        /// </summary>
        public static WhitelistUserCountryData CreateErrorState() => new WhitelistUserCountryData() { responseStatus = string.Empty, configurationValue = string.Empty };
    }
}
