/*
 * Location readings are exposed as nullable properties, so callers must handle a missing value.
 * StartLocationServices and GetLocationUpdate are awaited, while StopLocationServices runs
 * synchronously.
 */
using System;
using System.Threading.Tasks;

namespace SeltaVo.Utils
{
    public interface IGeolocatorUtilsManager
    {
        bool IsLocationServiceDisabled { get; }
        bool IsLocationServiceRead { get; }
        decimal? LocationServiceLongitude { get; }
        decimal? LocationServiceLatitude { get; }
        string LocationServiceStatus { get; }

        double? LocationServiceAccuracy { get; }
        DateTimeOffset? LocationServiceTimeStamp { get; }

        bool IsCacheExpired { get; }

        Task StartLocationServices();
        Task GetLocationUpdate();
        void StopLocationServices();
    }
}
