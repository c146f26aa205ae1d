/*
 * Declares a COM interface that is matched by its GUID and derives from IUnknown, with one method
 * that takes a pointer and an element count and returns an HRESULT.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Diagnostics.CodeAnalysis;
using WinRT;
using GlobalStructures;
namespace Direct2D;
[ComImport]
[System.Runtime.InteropServices.Guid("0359dc30-95e6-4568-9055-27720d130e93")]
[System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ID2D1AnalysisTransform
{
    public HRESULT ProcessAnalysisResults(IntPtr analysisData, uint analysisDataCount);
}
