/*
 * Alternate CDN settings: an enable flag, the CDN value, a settable CName with a validity flag,
 * building a key message URL, and filling a CDN auth request body.
 */
using MelneDor.Common.Applications.CommunicationContracts;

namespace MelneDor.Common.Applications.Utils
{
    public interface IAlternateCdnUtils
    {
        bool IsAlternateCdnEnabled { get; }

        string AlternateCDN { get; }

        bool IsValidCname { get; }

        string CName { get; set; }

        string BuildAlternateCdnKeyMsgUrl(string url);
        void BuildAlternateCdnTokenAuthReqBody(GetCDNAuthRequest request);
    }
}
