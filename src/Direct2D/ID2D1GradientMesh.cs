/*
 * Reads back a gradient mesh: GetPatchCount gives the number of patches, and GetPatches copies
 * patchesCount of them, starting at startIndex.
 */
using System.Runtime.InteropServices;
using GlobalStructures;

namespace Direct2D;

[ComImport]
[Guid("f292e401-c050-4cde-83d7-04962d3b23c2")]
[InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1GradientMesh :
    ID2D1Resource
{
    new void GetFactory(out ID2D1Factory factory);
    uint GetPatchCount();
    HRESULT GetPatches(uint startIndex, out D2D1_GRADIENT_MESH_PATCH patches, uint patchesCount);
}
