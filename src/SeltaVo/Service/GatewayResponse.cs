/*
 * Success flag and error message shared by every gateway result.
 */
namespace SeltaVo.Service;

public class GatewayResponse
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
}
