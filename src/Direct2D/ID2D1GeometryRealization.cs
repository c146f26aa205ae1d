/*
 * Declares a Direct2D geometry realization resource whose only member, GetFactory, is repeated
 * from ID2D1Resource to hold its vtable slot.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("a16907d7-bc02-4801-99e8-8cf7f485f774")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1GeometryRealization :
    ID2D1Resource
{
    new void GetFactory(out ID2D1Factory factory);
}
