/*
 * Sends a gateway request with cancellation; the response type must be a GatewayResponse with a
 * parameterless constructor.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SeltaVo.Service
{
    public interface IGatewayRequestExecutor
    {
        Task<T> SendAsync<T>(GatewayRequest request, CancellationToken cancellationToken)
                where T : GatewayResponse, new();
    }
}
