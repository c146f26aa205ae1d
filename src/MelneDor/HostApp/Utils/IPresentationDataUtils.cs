/*
 * Presentation data rows keyed by both a presentation id and a mobile presentation id: clear all,
 * get as nullable, upsert, and check existence.
 */
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Utils
{
    public interface IPresentationDataUtils
    {
        void ClearPresData();
        PresentationData? GetPresData(string presId, string mobilePresId);
        bool UpsertPresData(PresentationData presentationData);
        bool IsPresDataRowExists(string presId, string mobilePresId);
    }
}
