/*
 * Present options: dirty-rectangle count, rectangle data, scroll rectangle and scroll offset.
 */
using GlobalStructures;

namespace DXGI;

public struct DXGI_PRESENT_PARAMETERS
{
    public uint DirtyRectsCount;

    public RECT pDirtyRects;

    public RECT pScrollRect;

    public POINT pScrollOffset;
}
