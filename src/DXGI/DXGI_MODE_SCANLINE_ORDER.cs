/*
 * Scanline ordering for a display mode: progressive, or which interlaced field comes first; zero
 * is unspecified.
 */
namespace DXGI;

public enum DXGI_MODE_SCANLINE_ORDER
{
    DXGI_MODE_SCANLINE_ORDER_UNSPECIFIED            = 0,
    DXGI_MODE_SCANLINE_ORDER_PROGRESSIVE            = 1,
    DXGI_MODE_SCANLINE_ORDER_UPPER_FIELD_FIRST      = 2,
    DXGI_MODE_SCANLINE_ORDER_LOWER_FIELD_FIRST      = 3
}
