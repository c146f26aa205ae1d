/*
 * Sends short-URL requests: one overload for presentation requests and one for link requests, each
 * returning its own result type asynchronously.
 */
using System.Threading.Tasks;

namespace MelneDor.Common.Applications.Services
{
    public interface IHttpClientWrapper
    {
        Task<PresentationShortUrlResult> SendShortUrlsRequest(PresentationShortUrlRequest requestBody);

        Task<LinkShortUrlResult> SendShortUrlsRequest(LinkShortUrlRequest requestBody);
    }
}
