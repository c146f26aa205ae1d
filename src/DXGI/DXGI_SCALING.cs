/*
 * How a swap chain's back buffer is fit to its target; zero, the default, means stretch.
 */
namespace DXGI;

public enum DXGI_SCALING
{
    DXGI_SCALING_STRETCH                = 0,
    DXGI_SCALING_NONE                   = 1,
    DXGI_SCALING_ASPECT_RATIO_STRETCH    = 2
}
