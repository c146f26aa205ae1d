/*
 * Answers a getCurrentPosition request from JavaScript. The callback name is parsed from the
 * request text. A fresh cached location is returned straight away; otherwise location services are
 * started, the code waits for a status, requests an update and sends the coordinates as JSON.
 * Failures send an error payload whose code depends on the service status. Whenever the status is
 * enabled at the end, location services are stopped.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class MyInsightsGeoLocationJavaScriptHelpers : MyInsightsJavaScriptHelpers
    {
        #region Constructor

        private readonly IGeolocatorUtilsManager _geolocatorUtilsManager;
        private readonly IJavaScriptHelpersManager _javaScriptHelpersManager;
        private readonly bool _isValidConfig;
        /// <summary>
        /// Set only by parseRequest and kept across calls. A later request whose text does not
        /// match keeps the previous callback.
        /// </summary>
        private string _callback;

        public MyInsightsGeoLocationJavaScriptHelpers(IGeolocatorUtilsManager geolocatorUtilsManager, IJavaScriptHelpersManager javaScriptHelpersManager)
        {
            _geolocatorUtilsManager = geolocatorUtilsManager;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _isValidConfig = _geolocatorUtilsManager != null && _javaScriptHelpersManager != null;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// These flags all derive from LocationServiceStatus. "Started" means any non-empty status,
        /// whatever its value.
        /// </summary>
        private bool _isLocationServicesStarted =>
            !string.IsNullOrEmpty(_geolocatorUtilsManager?.LocationServiceStatus);

        private bool _isLocationServicesReady =>
            !string.IsNullOrEmpty(_geolocatorUtilsManager?.LocationServiceStatus)
            && "enabled__v".Equals(_geolocatorUtilsManager?.LocationServiceStatus);

        private bool _isLocationServicesDisabled =>
            !string.IsNullOrEmpty(_geolocatorUtilsManager?.LocationServiceStatus)
            && "disabled__v".Equals(_geolocatorUtilsManager?.LocationServiceStatus);

        private bool _isLocationServicesNoConnection =>
            !string.IsNullOrEmpty(_geolocatorUtilsManager?.LocationServiceStatus)
            && "no_connection__v".Equals(_geolocatorUtilsManager?.LocationServiceStatus);

        #endregion Properties

        #region Internal functions

        /// <summary>
        /// Executes getCurrentPosition JavaScript helper function.
        /// </summary>
        public async Task GetGeoLocation(string request)
        {
            try
            {
                // With an empty request, an invalid config or no parsed callback, the method
                // returns without any response because there is no callback to call.
                if (string.IsNullOrEmpty(request) || !_isValidConfig) { return; }

                parseRequest(request);

                if (string.IsNullOrEmpty(_callback)) { return; }

                // The cached path skips starting services, but the finally block still runs.
                if (!_geolocatorUtilsManager.IsCacheExpired)
                {
                    RunCallBack(_callback, buildResponse(_geolocatorUtilsManager), _javaScriptHelpersManager);
                    return;
                }
                else if (!(await startLocationServices()))
                {
                    runStartLocationServicesErrorCallback(request);
                    return;
                }
                await _geolocatorUtilsManager.GetLocationUpdate();

                // A missing latitude or longitude, or a failed read flag, is treated like a start
                // failure. An accuracy without a value makes buildResponse throw, which the catch
                // turns into the same error callback.
                if (!_geolocatorUtilsManager.IsLocationServiceRead || !_geolocatorUtilsManager.LocationServiceLongitude.HasValue || !_geolocatorUtilsManager.LocationServiceLatitude.HasValue)
                {
                    runStartLocationServicesErrorCallback(request);
                    return;
                }

                RunCallBack(_callback, buildResponse(_geolocatorUtilsManager), _javaScriptHelpersManager);
                return;

            }
            catch (Exception)
            {
                runStartLocationServicesErrorCallback(request);
                return;
            }
            finally
            {
                // Runs on every path, early returns included. Services are stopped only when the
                // status is enabled, so a disabled or no-connection status leaves them untouched.
                if (_isLocationServicesReady)
                {
                    _geolocatorUtilsManager.StopLocationServices();
                }
            }
        }

        private void parseRequest(string request)
        {
            // The greedy capture takes everything after the comma up to the last "(" on the line,
            // and only the last match is used. For example, "tortenex:getCurrentPosition(),cb("
            // gives "cb".
            Regex re = new(string.Format("tortenex\\s*:\\s*{0}\\(\\)\\s*,\\s*(.*)[(]", "getCurrentPosition"), RegexOptions.IgnoreCase);
            MatchCollection matches = re.Matches(request);
            if (matches.Count > 0 && matches[matches.Count - 1].Groups.Count == 2)
            {
                _callback = matches[matches.Count - 1].Groups[1].Value;
                _callback = !string.IsNullOrEmpty(_callback) ? _callback.Trim() : _callback;
            }
        }

        /// <summary>
        /// The error code follows the status: disabled gives GEO_LOCATION_API_ERROR, no connection
        /// gives GEO_LOCATION_API_TIMEOUT, and anything else gives INVALID_FUNCTION_CALL with the
        /// request text. Each error payload carries messageId "currentPosition".
        /// </summary>
        private void runStartLocationServicesErrorCallback(string request)
        {
            var addlPayload = new Dictionary<string, object>() { { MESSAGEID_FIELDNAME, "currentPosition" } };
            if (_isLocationServicesDisabled)
            {
                setError(JavaScriptHandlerError.GEO_LOCATION_API_ERROR, null, null, addlPayload);
            }
            else if (_isLocationServicesNoConnection)
            {
                setError(JavaScriptHandlerError.GEO_LOCATION_API_TIMEOUT, null, null, addlPayload);
            }
            else
            {
                setError(JavaScriptHandlerError.INVALID_FUNCTION_CALL, new[] { "getCurrentPosition", request }, null, addlPayload);
            }
            if (!string.IsNullOrEmpty(_callback))
            {
                runErrorCallBack(_callback, _javaScriptHelpersManager);
            }
        }

        private string buildResponse(IGeolocatorUtilsManager geolocatorUtilsManager)
        {
            var responsePayload = new Dictionary<string, object>()
            {
                { SUCCESS_FIELDNAME, true }
            };

            // The timestamp's ticks, less a fixed offset, are divided by 10,000 ticks per
            // millisecond to give whole milliseconds.
            responsePayload.Add("timestamp", Convert.ToInt64((geolocatorUtilsManager.LocationServiceTimeStamp.Value.Ticks - 621355968000000000L) / 10000d));

            Dictionary<string, object> coordinatePayload = new Dictionary<string, object>()
                {
                    { "latitude", geolocatorUtilsManager.LocationServiceLatitude.Value },
                    { "longitude", geolocatorUtilsManager.LocationServiceLongitude.Value },
                    { "accuracy", geolocatorUtilsManager.LocationServiceAccuracy.Value }
                };
            responsePayload.Add("coordinates", coordinatePayload);

            return JsonConvert.SerializeObject(responsePayload);
        }

        /// <summary>
        /// When any status already exists, nothing is started or waited for; the result is simply
        /// whether the status is enabled.
        /// </summary>
        private async Task<bool> startLocationServices()
        {
            if (!_isLocationServicesStarted)
            {
                await _geolocatorUtilsManager.StartLocationServices();

                // Until positioning service is ready max wait time should be 30 seconds.
                if (!_isLocationServicesReady)
                {
                    // At most 601 waits of 50 ms each. The loop ends at the first non-empty
                    // status, so a "disabled__v" status ends the wait early and returns false.
                    for (int i = 0; i <= 600; i++)
                    {
                        await Task.Delay(50);
                        if (!string.IsNullOrEmpty(_geolocatorUtilsManager.LocationServiceStatus) || _isLocationServicesReady) { break; }
                    }
                }
            }

            return _isLocationServicesReady;
        }
        #endregion Internal functions
    }
}
