/*
 * Result of mapping a surface: the row stride in bytes and a pointer to the first pixel.
 */
namespace DXGI;

public struct DXGI_MAPPED_RECT
{
    public int Pitch;

    public nint pBits;
}
