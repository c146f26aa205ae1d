/*
 * Wraps a native handle for sharing a resource, pointer-sized so it fits either process bitness.
 */
namespace DXGI;

public struct DXGI_SHARED_RESOURCE
{
    public nint Handle;
}
