/*
 * Six floats in declaration order, forming a 3-by-2 matrix.
 */
namespace Direct2D;
public struct DXGI_MATRIX_3X2_F
{
    public float _11;
    public float _12;
    public float _21;
    public float _22;
    public float _31;
    public float _32;
}
