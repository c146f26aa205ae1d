/*
 * Keeps one shared Windows Geolocator and copies its latest position, accuracy, timestamp and
 * status into static properties that any caller can read. startLocationServices creates the
 * geolocator and subscribes to it, after which its StatusChanged and PositionChanged events keep
 * those properties current. getLocationUpdate forces a one-off read and also starts the geolocator
 * if needed. stopLocationServices unsubscribes, drops the geolocator and clears every property, so
 * a later start begins from scratch. Status is stored as a text code produced by
 * getLocationStatusString.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;

namespace SeltaVo.Utils
{
    public class GeolocatorUtils
    {
        /// <summary>
        /// Null until startLocationServices runs and again after stopLocationServices; both status
        /// checks below treat null as not running.
        /// </summary>
        private static Geolocator geolocator;
       
        /// <summary>
        /// Null until a first position arrives and after stop; written both by getLocationUpdate
        /// and by the PositionChanged handler, so whichever writes last wins.
        /// </summary>
        public static decimal? LocationServiceLongitude { get; set; } = null;
        public static decimal? LocationServiceLatitude { get; set; } = null;
        public static string LocationServiceStatus { get; set; } = null;
        public static double? LocationServiceAccuracy { get; set; } = null;
        public static DateTimeOffset? LocationServiceTimestamp { get; set; } = null;

        /// <summary>
        /// True only when the geolocator exists and reports Ready; Initializing, NoData, Disabled
        /// and every other status return false.
        /// </summary>
        public static bool IsLocationServiceRead
        {
            get
            {
                if (geolocator == null)
                {
                    return false;
                }
                else if (geolocator.LocationStatus != PositionStatus.Ready)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// A null geolocator counts as disabled, but otherwise only Disabled does: NotAvailable,
        /// NotInitialized or NoData return false here.
        /// </summary>
        public static bool IsLocationServiceDisabled
        {
            get
            {
                if (geolocator == null)
                {
                    return true;
                }
                else if (geolocator.LocationStatus == PositionStatus.Disabled)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Later calls keep the existing geolocator and its subscriptions, so handlers are never
        /// attached twice; such calls only refresh the status code.
        /// </summary>
        public static void startLocationServices()
        {
            if (geolocator == null)
            {
                geolocator = new Geolocator();
                geolocator.DesiredAccuracy = PositionAccuracy.High;
                // Geolocator measures this in meters, so PositionChanged is raised only after the
                // device moves about 50 meters.
                geolocator.MovementThreshold = 50;
                geolocator.StatusChanged += geolocator_StatusChanged;
                geolocator.PositionChanged += geolocator_PositionChanged;
            }
            LocationServiceStatus = getLocationStatusString(geolocator.LocationStatus);
        }

        public static async Task getLocationUpdate()
        {
            if (geolocator == null)
            {
                startLocationServices();
            }

            try
            {
                // Accepts a cached fix up to 5 minutes old and waits at most 5 seconds, otherwise
                // it throws into the catch blocks below.
                Geoposition geoposition = await geolocator.GetGeopositionAsync(TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(5));

                // Up to 20 waits of 250 ms, about 5 seconds in all, while status is Initializing
                // or NoData, so the status code stored below reflects a settled state; the
                // position is already in hand.
                int retryCounter = 20;
                while (retryCounter > 0 && (geolocator.LocationStatus == PositionStatus.Initializing || geolocator.LocationStatus == PositionStatus.NoData))
                {
                    retryCounter--;
                    await Task.Delay(250);
                }

                LocationServiceLongitude = (decimal)geoposition.Coordinate.Point.Position.Longitude;
                LocationServiceLatitude = (decimal)geoposition.Coordinate.Point.Position.Latitude;
                LocationServiceAccuracy = geoposition.Coordinate.Accuracy;
                LocationServiceTimestamp = geoposition.Coordinate.Timestamp;
                LocationServiceStatus = getLocationStatusString(geolocator.LocationStatus);

                geoposition = null;
            }
            catch (System.UnauthorizedAccessException)
            {
                // Every failure, whether denied access, a timeout or anything else, only refreshes
                // the status code and leaves earlier coordinates untouched.
                LocationServiceStatus = getLocationStatusString(geolocator.LocationStatus);
                return;
            }
            catch (TaskCanceledException)
            {
                LocationServiceStatus = getLocationStatusString(geolocator.LocationStatus);
                return;
            }
            catch (Exception)
            {
                LocationServiceStatus = getLocationStatusString(geolocator.LocationStatus);
                return;
            }
        }

        /// <summary>
        /// Clears all five properties even when no geolocator was running.
        /// </summary>
        public static void stopLocationServices()
        {
            if (geolocator != null)
            {
                geolocator.StatusChanged -= geolocator_StatusChanged;
                geolocator.PositionChanged -= geolocator_PositionChanged;
                geolocator = null;
            }
            LocationServiceLongitude = null;
            LocationServiceLatitude = null;
            LocationServiceStatus = null;
            LocationServiceAccuracy = null;
            LocationServiceTimestamp = null;
        }

        /// <summary>
        /// Updates coordinates only; status arrives through the separate StatusChanged handler.
        /// </summary>
        private static void geolocator_PositionChanged(Geolocator sender, PositionChangedEventArgs args)
        {
            LocationServiceLongitude = (decimal)args.Position.Coordinate.Point.Position.Longitude;
            LocationServiceLatitude = (decimal)args.Position.Coordinate.Point.Position.Latitude;
            LocationServiceAccuracy = args.Position.Coordinate.Accuracy;
            LocationServiceTimestamp = args.Position.Coordinate.Timestamp;
        }

        private static void geolocator_StatusChanged(Geolocator sender, StatusChangedEventArgs args)
        {
            LocationServiceStatus = getLocationStatusString(args.Status);
        }

        /// <summary>
        /// Disabled, NotAvailable and NotInitialized give "disabled__v", NoData gives
        /// "no_connection__v" and Ready gives "enabled__v"; Initializing or any other value falls
        /// through to an empty string.
        /// </summary>
        public static string getLocationStatusString(PositionStatus status)
        {
            string result = "";

            switch (status)
            {
                case PositionStatus.Disabled:
                case PositionStatus.NotAvailable:
                case PositionStatus.NotInitialized:
                    result = "disabled__v";
                    break;
                case PositionStatus.NoData:
                    result = "no_connection__v";
                    break;
                case PositionStatus.Ready:
                    result = "enabled__v";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Unlike getLocationStatusString, every status except NoData, including Ready,
        /// Initializing and unknown values, yields "disabled__v".
        /// </summary>
        public static string getGeolocatorExceptionErrorMsg(PositionStatus status)
        {
            string result = "";

            switch (status)
            {
                case PositionStatus.NoData:
                    result = "no_connection__v";
                    break;
                case PositionStatus.Disabled:
                case PositionStatus.NotAvailable:
                case PositionStatus.NotInitialized:
                case PositionStatus.Initializing:
                case PositionStatus.Ready:
                default:
                    result = "disabled__v";
                    break;
            }

            return result;
        }
    }
}
