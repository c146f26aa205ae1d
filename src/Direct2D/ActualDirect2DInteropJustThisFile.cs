/*
 * Declares COM interop views of three successive Direct2D device interfaces, each extending the
 * one before it, so managed code can call a native device object through whichever version it
 * obtains. Each interface is IUnknown-based, and the runtime builds its call table only from the
 * members listed in that interface. So every one repeats all inherited members in native slot
 * order with new, then appends its own. A call reaches the native method by position: declaration
 * order, not the names, decides which function runs.
 */
using System.Runtime.InteropServices;

namespace Direct2D
{
    /// <summary>
    /// The GUID is the interface identifier used when the runtime asks the native object for this
    /// version; casting to this interface fails if the object does not report support for that
    /// identifier.
    /// </summary>
    [Guid("d7bdb159-5683-4a46-bc9c-72dc720b858b")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Device4 : ID2D1Device3
    {
        /// <summary>
        /// Slots count from here, after the three IUnknown methods the runtime supplies itself.
        /// Moving, adding or removing any line shifts every later call onto a different native
        /// function.
        /// </summary>
        void GetFactory([MarshalAs(UnmanagedType.Interface)] out ID2D1Factory factory);
        /// <summary>
        /// The CreateDeviceContext overloads differ only in their out type, and each occupies its
        /// own slot. The overload picked at the call site therefore decides which native entry runs
        /// and which interface the result is marshaled as.
        /// </summary>
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out global::Direct2D.ID2D1DeviceContext deviceContext);
        new GlobalStructures.HRESULT CreatePrintControl([In] global::WIC.IWICImagingFactory wicFactory, [In] nint documentTarget, [In][MarshalAs(UnmanagedType.LPStruct)] D2D1_PRINT_CONTROL_PROPERTIES printControlProperties, [MarshalAs(UnmanagedType.Interface)] out global::Direct2D.ID2D1PrintControl printControl);
        new void SetMaximumTextureMemory(ulong maximumInBytes);
        new ulong GetMaximumTextureMemory();
        /// <summary>
        /// The optional default of 0 lets callers omit the age threshold entirely.
        /// </summary>
        new void ClearResources(uint millisecondsSinceUse = 0);
        new D2D1_RENDERING_PRIORITY GetRenderingPriority();
        new void SetRenderingPriority(D2D1_RENDERING_PRIORITY renderingPriority);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext1 deviceContext1);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext2 deviceContext2);
        new void FlushDeviceContexts(ID2D1Bitmap bitmap);
        new GlobalStructures.HRESULT GetDxgiDevice(out global::DXGI.IDXGIDevice dxgiDevice);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext3 deviceContext3);
        /// <summary>
        /// First member this version adds; everything above mirrors inherited slots one for one.
        /// </summary>
        GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext4 deviceContext4);
        /// <summary>
        /// The glyph-cache pair closes this table, so any derived interface must restate both
        /// before declaring its own members.
        /// </summary>
        void SetMaximumColorGlyphCacheMemory(ulong maximumInBytes);
        ulong GetMaximumColorGlyphCacheMemory();
    }

    #region ID2D1Device5
    /// <summary>
    /// Same pattern for the next version: its own GUID, derived from the interface above, again
    /// restating every earlier member ahead of its addition.
    /// </summary>
    [Guid("d55ba0a4-6405-4694-aef5-08ee1a4358b4")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Device5 : Direct2D.ID2D1Device4
    {
        #region ID2D1Device
        /// <summary>
        /// The region markers only group the restated members; what matters is that their combined
        /// order matches the interface above exactly.
        /// </summary>
        new void GetFactory([MarshalAs(UnmanagedType.Interface)] out ID2D1Factory factory);
        #endregion


        #region ID2D1Device1
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out global::Direct2D.ID2D1DeviceContext deviceContext);
        new GlobalStructures.HRESULT CreatePrintControl([In] global::WIC.IWICImagingFactory wicFactory, [In] nint documentTarget, [In][MarshalAs(UnmanagedType.LPStruct)] Direct2D.D2D1_PRINT_CONTROL_PROPERTIES printControlProperties, [MarshalAs(UnmanagedType.Interface)] out global::Direct2D.ID2D1PrintControl printControl);
        new void SetMaximumTextureMemory(ulong maximumInBytes);
        new ulong GetMaximumTextureMemory();
        #endregion


        #region ID2D1Device2
        /// <summary>
        /// Carries the same optional default as the earlier declaration, so calls through either
        /// interface may omit the argument.
        /// </summary>
        new void ClearResources(uint millisecondsSinceUse = 0);
        #endregion


        #region ID2D1Device3
        new D2D1_RENDERING_PRIORITY GetRenderingPriority();
        new void SetRenderingPriority(D2D1_RENDERING_PRIORITY renderingPriority);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext1 deviceContext1);
        #endregion


        #region ID2D1Device4
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext2 deviceContext2);
        /// <summary>
        /// FlushDeviceContexts and GetDxgiDevice sit between two CreateDeviceContext overloads,
        /// exactly as above. Keeping that interleaving keeps the later overloads on their slots.
        /// </summary>
        new void FlushDeviceContexts(ID2D1Bitmap bitmap);
        new GlobalStructures.HRESULT GetDxgiDevice(out global::DXGI.IDXGIDevice dxgiDevice);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext3 deviceContext3);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext4 deviceContext4);
        new void SetMaximumColorGlyphCacheMemory(ulong maximumInBytes);
        new ulong GetMaximumColorGlyphCacheMemory();
        #endregion


        #region ID2D1Device5
        /// <summary>
        /// Only addition of this version: a creation overload returning the fifth device-context
        /// interface, appended after all inherited slots.
        /// </summary>
        GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext5 deviceContext5);
        #endregion
    }
    #endregion ID2D1Device5
     
    /// <summary>
    /// Next version, adding one slot; its restated block must match the interface above member for
    /// member, including the overload just added there.
    /// </summary>
    [Guid("7bfef914-2d75-4bad-be87-e18ddb077b6d")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Device6 : ID2D1Device5
    {
        #region ID2D1Device
        /// <summary>
        /// Restated again because each interface must list its full inherited table; inheritance
        /// alone does not carry these slots over.
        /// </summary>
        new void GetFactory([MarshalAs(UnmanagedType.Interface)] out ID2D1Factory factory);
        #endregion


        #region ID2D1Device1
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out global::Direct2D.ID2D1DeviceContext deviceContext);
        new GlobalStructures.HRESULT CreatePrintControl([In] global::WIC.IWICImagingFactory wicFactory, [In] nint documentTarget, [In][MarshalAs(UnmanagedType.LPStruct)] Direct2D.D2D1_PRINT_CONTROL_PROPERTIES printControlProperties, [MarshalAs(UnmanagedType.Interface)] out global::Direct2D.ID2D1PrintControl printControl);
        new void SetMaximumTextureMemory(ulong maximumInBytes);
        new ulong GetMaximumTextureMemory();
        #endregion


        #region ID2D1Device2
        new void ClearResources(uint millisecondsSinceUse = 0);
        #endregion


        #region ID2D1Device3
        new D2D1_RENDERING_PRIORITY GetRenderingPriority();
        new void SetRenderingPriority(D2D1_RENDERING_PRIORITY renderingPriority);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext1 deviceContext1);
        #endregion


        #region ID2D1Device4
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext2 deviceContext2);
        new void FlushDeviceContexts(ID2D1Bitmap bitmap);
        new GlobalStructures.HRESULT GetDxgiDevice(out global::DXGI.IDXGIDevice dxgiDevice);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext3 deviceContext3);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext4 deviceContext4);
        new void SetMaximumColorGlyphCacheMemory(ulong maximumInBytes);
        new ulong GetMaximumColorGlyphCacheMemory();
        #endregion


        #region ID2D1Device5
        /// <summary>
        /// The previous version's own addition now becomes an inherited slot and must precede the
        /// new one.
        /// </summary>
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext5 deviceContext5);
        #endregion

        #region ID2D1Device6
        /// <summary>
        /// The sole new slot, returning the sixth device-context interface; a further version would
        /// restate everything above before adding its own.
        /// </summary>
        GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [MarshalAs(UnmanagedType.Interface)] out ID2D1DeviceContext6 deviceContext6);
        #endregion
    }
}
