/*
 * Four float color channels: red, green, blue and alpha, in that order.
 */
namespace DXGI;

public struct DXGI_RGBA
{
    public float r;

    public float g;

    public float b;

    public float a;
}
