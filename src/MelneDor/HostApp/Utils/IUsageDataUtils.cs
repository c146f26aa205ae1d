/*
 * Reads and writes a presentation's last-opened time, keyed by presentation id and mobile
 * presentation id, with the time nullable in both directions.
 */
using System;

namespace MelneDor.HostApp.Utils
{
    public interface IUsageDataUtils
    {
        DateTime? GetPresLastOpenedDateTime(string presId, string mobilePresId);
        bool UpdatePresLastOpenedDateTime(string presId, string mobilePresId, DateTime? dateTime);
    }
}
