/*
 * Declares a Direct2D image resource whose only member, GetFactory, is repeated from ID2D1Resource
 * to keep its vtable slot.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("65019f75-8da2-497c-b32c-dfa34e48ede6")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1Image :
    ID2D1Resource
{
    new void GetFactory(out ID2D1Factory factory);
}
