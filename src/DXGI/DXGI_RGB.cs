/*
 * Three float color channels, used here for gamma scale, offset and curve points.
 */
namespace DXGI;

public struct DXGI_RGB
{
    public float Red;

    public float Green;

    public float Blue;
}
