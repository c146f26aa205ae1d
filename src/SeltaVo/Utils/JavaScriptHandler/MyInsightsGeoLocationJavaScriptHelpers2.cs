/*
 * Answers a page's getCurrentPosition request and posts the result to the page's "postMessage"
 * callback. It first checks the payload and its dependencies. If cached location data has not
 * expired, it replies from that cache. Otherwise it starts location services, asks for one update,
 * and replies with a position JSON or an error chosen from the service status. The common helper
 * reads and starts the geolocator, and builds the response and the status-based error. This class
 * supplies the payload, the message id and its own error state.
 */
using SeltaVo.Repository;
using SeltaVo.Service;

namespace SeltaVo.Utils.JavaScriptHandler;

public class MyInsightsGeoLocationJavaScriptHelpers2 : MyInsightsJavaScriptHelpers2
{
    private readonly MyInsightsGeoLocationJavaScriptHelpersCommon _myInsightsGeoLocationJavaScriptHelpersCommon;
    /// <summary>
    /// True only when both injected managers are non-null. validateRequest checks it, so a missing
    /// dependency fails the request with an error instead of throwing later.
    /// </summary>
    private readonly bool _isValidConfig;

    public MyInsightsGeoLocationJavaScriptHelpers2(Dictionary<string, object> requestPayload, IGeolocatorUtilsManager geolocatorUtilsManager, IJavaScriptHelpersManager javaScriptHelpersManager)
    {
        _myInsightsGeoLocationJavaScriptHelpersCommon = new MyInsightsGeoLocationJavaScriptHelpersCommon(geolocatorUtilsManager);
        this._requestPayload = requestPayload;
        this._javaScriptHelpersManager = javaScriptHelpersManager;
        this._isValidConfig = _javaScriptHelpersManager != null && geolocatorUtilsManager != null;
    }

    public async Task GetCurrentPosition()
    {
        try
        {
            // On failure, validateRequest has already called setError, so isError is true and the
            // error JSON goes to "postMessage". The isError guard only skips posting when no
            // message was stored.
            if (!validateRequest())
            {
                if (isError())
                {
                    runErrorCallBack(_javaScriptHelpersManager);
                }

                return;
            }

            // A cache that has not expired is answered without starting location services.
            // BuildResponse reads the stored timestamp, latitude, longitude and accuracy with
            // `.Value`, so it relies on the cache holding all four.
            if (!_myInsightsGeoLocationJavaScriptHelpersCommon.GeolocatorUtilsManager.IsCacheExpired)
            {
                RunCallBack(_myInsightsGeoLocationJavaScriptHelpersCommon.BuildResponse(MessageId), _javaScriptHelpersManager);
                return;
            }

            // Returns false when the status is not "enabled__v" after the start and its wait. The
            // error callback then picks disabled, no-connection or invalid-call from that status.
            if (!await _myInsightsGeoLocationJavaScriptHelpersCommon.StartLocationServices())
            {
                _myInsightsGeoLocationJavaScriptHelpersCommon.RunStartLocationServicesErrorCallback(getRequestPayloadString(), null, MessageId, _javaScriptHelpersManager);
                return;
            }

            await _myInsightsGeoLocationJavaScriptHelpersCommon.GetLocationUpdate();
            // A false IsLocationServiceRead after the update is reported through the same
            // status-based error path as a failed start.
            if (!_myInsightsGeoLocationJavaScriptHelpersCommon.GeolocatorUtilsManager.IsLocationServiceRead)
            {
                _myInsightsGeoLocationJavaScriptHelpersCommon.RunStartLocationServicesErrorCallback(getRequestPayloadString(), null, MessageId, _javaScriptHelpersManager);
                return;
            }

            // Only latitude and longitude are checked here. BuildResponse also reads timestamp and
            // accuracy, and any exception it throws lands in the catch below.
            if (_myInsightsGeoLocationJavaScriptHelpersCommon.GeolocatorUtilsManager.LocationServiceLongitude.HasValue && _myInsightsGeoLocationJavaScriptHelpersCommon.GeolocatorUtilsManager.LocationServiceLatitude.HasValue)
            {
                RunCallBack(_myInsightsGeoLocationJavaScriptHelpersCommon.BuildResponse(MessageId), _javaScriptHelpersManager);
            }
            else
            {
                _myInsightsGeoLocationJavaScriptHelpersCommon.RunStartLocationServicesErrorCallback(getRequestPayloadString(), null, MessageId, _javaScriptHelpersManager);
            }
        }
        catch (Exception e)
        {
            // Any exception in the steps above is logged, then reported as error code 0 with the
            // command name and the serialized payload.
            Logger.WriteException("GetCurrentPosition", e);
            setError(0, ["getCurrentPosition", getRequestPayloadString()]);
            runErrorCallBack(_javaScriptHelpersManager);
        }
        finally
        {
            // Runs on every exit, including cache hits and errors. It stops services whenever the
            // status reads "enabled__v", even if this call did not start them.
            if (_myInsightsGeoLocationJavaScriptHelpersCommon.IsLocationServicesReady)
            {
                _myInsightsGeoLocationJavaScriptHelpersCommon.GeolocatorUtilsManager.StopLocationServices();
            }
        }
    }

    public override async Task RunRequest()
    {
        await GetCurrentPosition();
    }

    /// <summary>
    /// Rejects a null or empty payload, or missing managers, with error code 0. For example, an
    /// empty dictionary gives Keys.Count 0 and sets the error with args "getCurrentPosition" and
    /// "{}".
    /// </summary>
    private bool validateRequest()
    {
        if (this._requestPayload == null || this._requestPayload.Keys.Count == 0 || !_isValidConfig)
        {
            setError(0, ["getCurrentPosition", getRequestPayloadString()]);
            return false;
        }

        return true;
    }
}
