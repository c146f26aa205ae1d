/*
 * A 3x2 affine transform in row-major fields, with _31 and _32 carrying the translation.
 */
namespace DXGI;

public struct DXGI_MATRIX_3X2_F
{
    public float _11;

    public float _12;

    public float _21;

    public float _22;

    public float _31;

    public float _32;
}
