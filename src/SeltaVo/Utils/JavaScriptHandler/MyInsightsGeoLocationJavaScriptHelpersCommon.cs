/*
 * Wraps an IGeolocatorUtilsManager for geolocation requests. It reads the manager's status string
 * to report started, ready, disabled or no connection. It starts services and polls until a status
 * appears or about 30 seconds pass. It builds the success JSON from the manager's latest reading,
 * and turns the status into an error callback. It keeps no location data of its own: every value
 * is read from the manager when needed, so BuildResponse reflects whatever the last start, update
 * or cache left there. Error state lives in the inherited base fields, so the error callback posts
 * this object's own message.
 */
using Newtonsoft.Json;

namespace SeltaVo.Utils.JavaScriptHandler;

public class MyInsightsGeoLocationJavaScriptHelpersCommon : MyInsightsJavaScriptHelpers
{
    public const string LATITUDE_FIELDNAME = "latitude";
    public const string LONGITUDE_FIELDNAME = "longitude";
    public const string ACCURACY_FIELDNAME = "accuracy";
    public const string TIMESTAMP_FIELDNAME = "timestamp";
    public const string COORDINATES_FIELDNAME = "coordinates";
    public const string MESSAGEID_CURRENTPOSITION = "currentPosition";

    private readonly IGeolocatorUtilsManager _geolocatorUtilsManager;

    public IGeolocatorUtilsManager GeolocatorUtilsManager
    {
        get { return _geolocatorUtilsManager; }
    }

    public MyInsightsGeoLocationJavaScriptHelpersCommon(IGeolocatorUtilsManager geolocatorUtilsManager)
    {
       _geolocatorUtilsManager = geolocatorUtilsManager;
    }

    /// <summary>
    /// "Started" means any non-empty status, whatever its value, so "disabled__v" also counts as
    /// started.
    /// </summary>
    public bool IsLocationServicesStarted
    {
        get { return !string.IsNullOrEmpty(_geolocatorUtilsManager?.LocationServiceStatus); }
    }

    public bool IsLocationServicesReady
    {
        get { return !string.IsNullOrEmpty(_geolocatorUtilsManager?.LocationServiceStatus) && _geolocatorUtilsManager.LocationServiceStatus.Equals("enabled__v"); }
    }

    public bool IsLocationServicesDisabled
    {
        get
        {
            return !string.IsNullOrEmpty(_geolocatorUtilsManager?.LocationServiceStatus) && _geolocatorUtilsManager.LocationServiceStatus.Equals("disabled__v");
        }
    }

    public bool IsLocationServicesNoConnection
    {
        get
        {
            return !string.IsNullOrEmpty(_geolocatorUtilsManager?.LocationServiceStatus) && _geolocatorUtilsManager.LocationServiceStatus.Equals("no_connection__v");
        }
    }

    /// <summary>
    /// When a status is already present, nothing is started and the current ready state is returned
    /// at once.
    /// </summary>
    public async Task<bool> StartLocationServices()
    {
        if (!IsLocationServicesStarted)
        {
            await _geolocatorUtilsManager.StartLocationServices();
            const int checkIntervalMs = 50;
            const int timeoutMs = 30000;
            if (!IsLocationServicesReady)
            {
                var totalWaitedMs = 0;
                do
                {
                    await Task.Delay(checkIntervalMs);
                    // The loop stops as soon as any status appears, including "disabled__v" or
                    // "no_connection__v". Those return false without waiting for the timeout.
                    if (!string.IsNullOrEmpty(_geolocatorUtilsManager.LocationServiceStatus) || IsLocationServicesReady)
                    {
                        break;
                    }

                    // Only the delays are counted, not the time spent in the status checks. The
                    // loop continues while the total is at most 30000, so it runs up to 601 delays
                    // of 50 ms: the 600th leaves 30000 and continues, the 601st leaves 30050 and
                    // exits.
                    totalWaitedMs += checkIntervalMs;
                }
                while (totalWaitedMs <= timeoutMs);
            }
        }

        // True only for "enabled__v". A timeout with no status, or any other status, gives false.
        return IsLocationServicesReady;
    }

    public async Task GetLocationUpdate()
    {
        await _geolocatorUtilsManager.GetLocationUpdate();
    }

    /// <summary>
    /// Produces
    /// {"success":true,"messageId":n,"data":{"timestamp":ms,"coordinates":{"latitude":..,"longitude":..,"accuracy":..}}}.
    /// messageId is omitted when null.
    /// </summary>
    public string BuildResponse(int? messageId)
    {
        // Create the root data object
        var data = new Dictionary<string, object>
        {
            { SUCCESS_FIELDNAME, true }
        };

        if (messageId.HasValue)
        {
            data.Add(MESSAGEID_FIELDNAME, messageId.Value);
        }

        // The Ticks difference divided by 10000 gives milliseconds since the Unix epoch. For
        // example, 1970-01-01 00:00:01 is 10,000,000 ticks after the epoch, which gives 1000.
        // Ticks are subtracted directly, so the stored time's Kind is not taken into account.
        var timeStamp = Convert.ToInt64((_geolocatorUtilsManager.LocationServiceTimeStamp!.Value.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000.0);
        var coordinates = new Dictionary<string, object>
        {
            { LATITUDE_FIELDNAME, _geolocatorUtilsManager.LocationServiceLatitude!.Value },
            { LONGITUDE_FIELDNAME, _geolocatorUtilsManager.LocationServiceLongitude!.Value },
            { ACCURACY_FIELDNAME, _geolocatorUtilsManager.LocationServiceAccuracy!.Value }
        };
        var the_device_data = new Dictionary<string, object>
        {
            { TIMESTAMP_FIELDNAME, timeStamp },
            { COORDINATES_FIELDNAME, coordinates }
        };
        data.Add(RESPONSE_DATA_HEADER_ARG_NAME, the_device_data);
        return JsonConvert.SerializeObject(data);
    }

    /// <summary>
    /// This object derives from the base helper, whose GetFailJsonResponse does not add a
    /// messageId. For that reason the id is passed in explicitly through additionalValues.
    /// </summary>
    public void RunStartLocationServicesErrorCallback(string request, string? callback, int? messageId, IJavaScriptHelpersManager javaScriptHelpersManager)
    {
        Dictionary<string, object>? additionalValues = null;
        if (messageId.HasValue)
        {
            additionalValues = new Dictionary<string, object> {{ MESSAGEID_FIELDNAME, messageId.Value }};
        }

        // Disabled maps to GEO_LOCATION_API_ERROR and no connection to GEO_LOCATION_API_TIMEOUT.
        // Any other status, or none, is reported as INVALID_FUNCTION_CALL with the command name
        // and the request text.
        if (IsLocationServicesDisabled)
        {
            setError(JavaScriptHandlerError.GEO_LOCATION_API_ERROR, null, null, additionalValues);
        }
        else if (IsLocationServicesNoConnection)
        {
            setError(JavaScriptHandlerError.GEO_LOCATION_API_TIMEOUT, null, null, additionalValues);
        }
        else
        {
            setError(JavaScriptHandlerError.INVALID_FUNCTION_CALL, ["getCurrentPosition", request], null, additionalValues);
        }

        // A non-empty callback name is called directly. Otherwise the error goes to "postMessage".
        if (!string.IsNullOrEmpty(callback))
        {
            runErrorCallBack(callback, javaScriptHelpersManager);
        }
        else
        {
            runErrorCallBack(javaScriptHelpersManager);
        }
    }
}
