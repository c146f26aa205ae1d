/*
 * A rate as Numerator over Denominator; for example, 60000/1001 gives about 59.94 Hz.
 */
namespace DXGI;

public struct DXGI_RATIONAL
{
    public uint Numerator;

    public uint Denominator;
}
