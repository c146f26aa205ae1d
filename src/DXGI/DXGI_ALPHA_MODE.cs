namespace DXGI;

/// <summary>
/// The uint base lets FORCE_DWORD hold 0xFFFFFFFF, which keeps the enum four bytes wide like its
/// native counterpart.
/// </summary>
public enum DXGI_ALPHA_MODE : uint
{
    DXGI_ALPHA_MODE_UNSPECIFIED     = 0,
    DXGI_ALPHA_MODE_PREMULTIPLIED   = 1,
    DXGI_ALPHA_MODE_STRAIGHT        = 2,
    DXGI_ALPHA_MODE_IGNORE          = 3,
    DXGI_ALPHA_MODE_FORCE_DWORD     = 0xFFFFFFFF
}
