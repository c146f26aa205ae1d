/*
 * Exposes GeolocatorUtils through IGeolocatorUtilsManager and adds a snapshot of the values read
 * by GetLocationUpdate. The coordinate getters return the live values and fall back to the
 * snapshot when a live value is null, for example after StopLocationServices clears them.
 * IsCacheExpired lets callers decide when to call GetLocationUpdate again. The snapshot fields are
 * static, so every instance shares them.
 */
using Windows.ApplicationModel.Core;
using Windows.Devices.Geolocation;

using System;
using System.Threading.Tasks;

namespace SeltaVo.Utils
{
    public class GeolocatorUtilsManager : IGeolocatorUtilsManager
    {
        public bool IsLocationServiceDisabled => GeolocatorUtils.IsLocationServiceDisabled;

        public bool IsLocationServiceRead => GeolocatorUtils.IsLocationServiceRead;

        public string LocationServiceStatus => GeolocatorUtils.LocationServiceStatus;

        /// <summary>
        /// Each of these four getters prefers the live value and otherwise returns the copy from
        /// the last GetLocationUpdate.
        /// </summary>
        public decimal? LocationServiceLongitude
        {
            get
            {
                return GeolocatorUtils.LocationServiceLongitude ?? _longitudeCached;
            }
        }

        public decimal? LocationServiceLatitude
        {
            get
            {
                return GeolocatorUtils.LocationServiceLatitude ?? _latitudeCached;
            }
        }

        public double? LocationServiceAccuracy
        {
            get
            {
                return GeolocatorUtils.LocationServiceAccuracy ?? _accuracyCached;
            }
        }

        public DateTimeOffset? LocationServiceTimeStamp
        {
            get
            {
                return GeolocatorUtils.LocationServiceTimestamp ?? _timestampCached;
            }
        }

        public bool IsCacheExpired => getIsCacheExpired();

        public async Task GetLocationUpdate()
        {

            await GeolocatorUtils.getLocationUpdate();
            // Runs even when the update failed, so the snapshot copies whatever live values
            // remain, nulls included, and restarts the two-minute clock.
            updateCache();
        }


        public async Task StartLocationServices()
        {
            // Access is requested before the geolocator is created.
            await Geolocator.RequestAccessAsync();
            GeolocatorUtils.startLocationServices();
        }

        public void StopLocationServices()
        {
            GeolocatorUtils.stopLocationServices();
        }

        private void updateCache()
        {
            _longitudeCached = GeolocatorUtils.LocationServiceLongitude;
            _latitudeCached = GeolocatorUtils.LocationServiceLatitude;
            _accuracyCached = GeolocatorUtils.LocationServiceAccuracy;
            _timestampCached = GeolocatorUtils.LocationServiceTimestamp;
            _lastReadTime = DateTime.Now;
        }

        /// <summary>
        /// Expired when nothing was ever read, when the snapshot lacks longitude or latitude, or
        /// after more than two minutes: read 90 seconds ago with both coordinates gives false, 130
        /// seconds gives true.
        /// </summary>
        private bool getIsCacheExpired()
        {
            if (_lastReadTime == null)
            {
                return true; //cache hasn't been read
            }
            else if (_longitudeCached != null && _latitudeCached != null)
            {
                if ((DateTime.Now - _lastReadTime) > _cacheExpirationTime)
                {
                    return true; // cache has expired
                }
                else
                {
                    return false; // cache is good still (exists and hasn't expired)
                }
            }
            return true;
        }

        /// <summary>
        /// Instance field, whereas the values it governs are static and shared.
        /// </summary>
        private readonly TimeSpan _cacheExpirationTime = new TimeSpan(0, 2, 0); //2 minutes after last geolocator update, start up again

        private static DateTime? _lastReadTime = null;
        private static decimal? _longitudeCached = null;
        private static decimal? _latitudeCached = null;
        private static double? _accuracyCached = null;
        private static DateTimeOffset? _timestampCached = null;

        /// <summary>
        /// Clears only the snapshot; live values and the geolocator remain until
        /// StopLocationServices.
        /// </summary>
        public static void CleanUp()
        {
            _lastReadTime = null;
            _longitudeCached = null;
            _latitudeCached = null;
            _accuracyCached = null;
            _timestampCached = null;
        }
    }
}
