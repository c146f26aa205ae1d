/*
 * Maps a command name from a page request to the handler class that runs it, passing along the
 * payload and whichever services that handler takes. Callers receive a
 * MyInsightsJavaScriptHelpers2 and call RunRequest on it. Matching is exact and case-sensitive on
 * cmdName; the payload's own "command" field is not consulted here. Unknown names get an
 * UnsupportedCommandJavaScriptHelper rather than null, so a null result means only that the
 * payload or command name was missing.
 */
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Repository;

namespace SeltaVo.Utils.JavaScriptHandler;

public class MyInsightsJavaScriptHelpersFactory
{
    /// <summary>
    /// dataSrc and geolocatorUtilsManager are optional. Handlers that take dataSrc receive null
    /// when it is omitted.
    /// </summary>
    public static MyInsightsJavaScriptHelpers2? GetInstance(Dictionary<string, object>? requestPayload, string? cmdName,
        IJavaScriptHelpersManager javaScriptHelpersManager, ICcmTranslator ccmTranslator, IDataService? dataSrc = null, IGeolocatorUtilsManager? geolocatorUtilsManager = null)
    {
        // An empty payload dictionary still passes this check. Only null, or a null or empty name,
        // returns null.
        if (requestPayload == null || string.IsNullOrEmpty(cmdName))
        {
            return null;
        }

        switch (cmdName)
        {
            // Both names build the same handler, and cmdName is not passed on. That handler can
            // only tell the two apart from the payload.
            case "createRecord":
            case "updateRecord":
                return new MyInsightsCreateUpdateJavaScriptHelpers(requestPayload, javaScriptHelpersManager, dataSrc, ccmTranslator);
            case "viewSection":
                return new XpagesViewSectionHelper(requestPayload, javaScriptHelpersManager, dataSrc);
            case "getFirstSlideForPresentations":
                return new XpagesGetFirstSlideHelper(requestPayload, javaScriptHelpersManager, dataSrc, ccmTranslator);
            case "getMediaImagesForSlides":
                return new XpagesGetMediaImagesForSlidesHelper(requestPayload, javaScriptHelpersManager, dataSrc);
            case "getSSOAccessToken":
                return new XpagesGetSsoAccessTokenHelper(requestPayload, javaScriptHelpersManager, dataSrc);
            case "getVaultSessionId":
                return new XpagesGetVaultSessionHelper(requestPayload, javaScriptHelpersManager, dataSrc);
            case "getTortenexLinkAccessToken":
                return new XpagesGetTortenexLinkAccessTokenHelper(requestPayload, javaScriptHelpersManager, dataSrc);
            case "getMessages":
                return new MyInsightsMessagesJsHelper(requestPayload, javaScriptHelpersManager, dataSrc);
            case "getObjectLabels":
                // These metadata and label handlers take the translator rather than a data
                // service.
                return new GetObjectLabelsJavaScriptHelper(requestPayload, javaScriptHelpersManager, ccmTranslator);
            case "getObjectMetadata":
                return new GetObjectMetadataJavaScriptHelper(requestPayload, javaScriptHelpersManager, ccmTranslator);
            case "getFieldLabel":
                return new GetFieldLabelJavaScriptHelper(requestPayload, javaScriptHelpersManager, ccmTranslator);
            case "getRecordTypeLabels":
                return new GetRecordTypeLabelsJavaScriptHelper(requestPayload, javaScriptHelpersManager, ccmTranslator);
            case "getObjectTypes":
                return new GetObjectTypesJavaScriptHelper(requestPayload, javaScriptHelpersManager, ccmTranslator);
            case "getAvailableObjects":
                return new GetAvailableObjectsJavaScriptHelper(requestPayload, javaScriptHelpersManager, ccmTranslator);
            case "getPicklistValueLabels":
                return new GetPicklistValueLabelsJavaScriptHelper(requestPayload, javaScriptHelpersManager, ccmTranslator);
            case "getAlignedTerritories":
                return new MyInsightsAlignedTerritoriesJsHelper(requestPayload, javaScriptHelpersManager, dataSrc);
            case "getCurrentPosition":
                // A new GeolocatorUtilsManager is created for this request when none is supplied.
                // Passing one in reuses the caller's instance and whatever location data it holds.
                // Either way the manager is non-null here, so the handler's config check then
                // depends only on javaScriptHelpersManager.
                return new MyInsightsGeoLocationJavaScriptHelpers2(requestPayload, geolocatorUtilsManager ?? new GeolocatorUtilsManager(), javaScriptHelpersManager);
            case "getSFDCSessionID":
                return new MyInsightsAuthenticationJavaScriptHelpers(requestPayload, javaScriptHelpersManager);
            case "request":
                return new ExternalServiceJavaScriptHelper(requestPayload, javaScriptHelpersManager);
            default:
                // Any name not listed above, including a different letter case of a listed one,
                // falls to this handler.
                return new UnsupportedCommandJavaScriptHelper(requestPayload, javaScriptHelpersManager);
        }
    }
}
