/*
 * How a mode is fit to the display; zero leaves it unspecified.
 */
namespace DXGI;

public enum DXGI_MODE_SCALING
{
    DXGI_MODE_SCALING_UNSPECIFIED   = 0,
    DXGI_MODE_SCALING_CENTERED      = 1,
    DXGI_MODE_SCALING_STRETCHED     = 2
}
