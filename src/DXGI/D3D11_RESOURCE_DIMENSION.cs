/*
 * Codes that ID3D11Resource.GetType reports for a resource's kind; the numbers must match the
 * native Direct3D 11 enum.
 */
namespace DXGI;

public enum D3D11_RESOURCE_DIMENSION
{
    D3D11_RESOURCE_DIMENSION_UNKNOWN    = 0,
    D3D11_RESOURCE_DIMENSION_BUFFER     = 1,
    D3D11_RESOURCE_DIMENSION_TEXTURE1D  = 2,
    D3D11_RESOURCE_DIMENSION_TEXTURE2D  = 3,
    D3D11_RESOURCE_DIMENSION_TEXTURE3D  = 4
}
