/*
 * Gamma limits reported for an output; NumGammaControlPoints tells how many of the 1025 inline
 * positions apply.
 */
using GlobalStructures;
using System.Runtime.InteropServices;

namespace DXGI;

public struct DXGI_GAMMA_CONTROL_CAPABILITIES
{
    /// <summary>
    /// Default bool marshaling is a four-byte BOOL, matching the native field.
    /// </summary>
    public bool ScaleAndOffsetSupported;

    public float MaxConvertedValue;

    public float MinConvertedValue;

    public uint NumGammaControlPoints;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1025)]
    private float[] ControlPointPositions;
}
