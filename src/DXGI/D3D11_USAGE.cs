/*
 * Direct3D 11 resource usage codes; the numbers must match the native enum.
 */
namespace DXGI;

public enum D3D11_USAGE
{
    D3D11_USAGE_DEFAULT     = 0,
    D3D11_USAGE_IMMUTABLE   = 1,
    D3D11_USAGE_DYNAMIC     = 2,
    D3D11_USAGE_STAGING     = 3
}
