/*
 * COM interop declarations for the DXGI device, output, swap chain and factory interfaces, plus
 * the structs, flags and Direct3D enums they exchange with native code. Each interface is bound to
 * its native identifier by its Guid attribute and derives from IUnknown, so the runtime supplies
 * QueryInterface, AddRef and Release, and the first declared method is vtable slot 3. A typical
 * caller starts from a factory, enumerates adapters, creates a swap chain for a window or for
 * composition, then presents and resizes it. PreserveSig methods report failure as an HRESULT
 * value the caller must check, not as an exception.
 */
using System;
using System.Runtime.InteropServices;
using GlobalStructures;

// DXGI interfaces and structures (dxgi.h, dxgi1_2.h, d3dcommon.h) that WindowBase's swap chain and the adapter
// declarations of this folder use. Each interface restates its inherited members with "new" first.
namespace DXGI
{
    /// <summary>
    /// For ComImport interfaces the runtime builds the vtable only from the methods declared in
    /// that interface, so declaration order is native slot order; moving, removing or inserting a
    /// method shifts every later slot and calls the wrong native function.
    /// </summary>
    [ComImport]
    [Guid("aec22fb8-76f3-4639-9be0-28eb43a67a2e")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGIObject
    {
        [PreserveSig]
        HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        /// <summary>
        /// The returned pointer holds a reference for the interface named by riid; the caller
        /// releases it with Marshal.Release when done.
        /// </summary>
        [PreserveSig]
        HRESULT GetParent(ref Guid riid, out nint ppParent);
    }

    [ComImport]
    [Guid("3d3e0379-f9de-4d58-bb6c-18d62992f1a6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGIDeviceSubObject : IDXGIObject
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        /// <summary>
        /// Works like GetParent: riid names the wanted device interface, and the caller owns the
        /// raw pointer it returns.
        /// </summary>
        [PreserveSig]
        HRESULT GetDevice(ref Guid riid, out nint ppDevice);
    }

    [ComImport]
    [Guid("54ec77fa-1377-44e6-8c32-88fd5f44c84c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGIDevice : IDXGIObject
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        /// <summary>
        /// The adapter comes back as a runtime callable wrapper, so its lifetime follows that
        /// wrapper rather than manual release calls.
        /// </summary>
        [PreserveSig]
        HRESULT GetAdapter(out IDXGIAdapter pAdapter);
        /// <summary>
        /// Usage takes the DXGI_USAGE bits defined below as a plain uint.
        /// </summary>
        [PreserveSig]
        HRESULT CreateSurface(ref DXGI_SURFACE_DESC pDesc, uint NumSurfaces, uint Usage, nint pSharedResource, out nint ppSurface);
        /// <summary>
        /// Both arrays hold NumResources entries, and the call fills in the status array.
        /// </summary>
        [PreserveSig]
        HRESULT QueryResourceResidency([In, MarshalAs(UnmanagedType.LPArray)] nint[] ppResources, [Out, MarshalAs(UnmanagedType.LPArray)] DXGI_RESIDENCY[] pResidencyStatus, uint NumResources);
        /// <summary>
        /// Priority is relative, from -7 to 7, with 0 as the normal level.
        /// </summary>
        [PreserveSig]
        HRESULT SetGPUThreadPriority(int Priority);
        [PreserveSig]
        HRESULT GetGPUThreadPriority(out int pPriority);
    }

    [ComImport]
    [Guid("77db970f-6276-48ba-ba28-070143b4392c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGIDevice1 : IDXGIDevice
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        [PreserveSig]
        new HRESULT GetAdapter(out IDXGIAdapter pAdapter);
        [PreserveSig]
        new HRESULT CreateSurface(ref DXGI_SURFACE_DESC pDesc, uint NumSurfaces, uint Usage, nint pSharedResource, out nint ppSurface);
        [PreserveSig]
        new HRESULT QueryResourceResidency([In, MarshalAs(UnmanagedType.LPArray)] nint[] ppResources, [Out, MarshalAs(UnmanagedType.LPArray)] DXGI_RESIDENCY[] pResidencyStatus, uint NumResources);
        [PreserveSig]
        new HRESULT SetGPUThreadPriority(int Priority);
        [PreserveSig]
        new HRESULT GetGPUThreadPriority(out int pPriority);
        /// <summary>
        /// Sets how many frames may be queued before Present blocks; passing 0 restores the default
        /// of 3.
        /// </summary>
        [PreserveSig]
        HRESULT SetMaximumFrameLatency(uint MaxLatency);
        [PreserveSig]
        HRESULT GetMaximumFrameLatency(out uint pMaxLatency);
    }

    [ComImport]
    [Guid("ae02eedb-c735-4690-8d52-5a8dc20213aa")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGIOutput : IDXGIObject
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        [PreserveSig]
        HRESULT GetDesc(out DXGI_OUTPUT_DESC pDesc);
        /// <summary>
        /// Usually called twice: first with a null array to learn pNumModes, then with an array of
        /// that length to receive the modes.
        /// </summary>
        [PreserveSig]
        HRESULT GetDisplayModeList(DXGI_FORMAT EnumFormat, uint Flags, ref uint pNumModes, [Out, MarshalAs(UnmanagedType.LPArray)] DXGI_MODE_DESC[] pDesc);
        /// <summary>
        /// With pConcernedDevice zero, no device is consulted, and the format in pModeToMatch must
        /// then be set.
        /// </summary>
        [PreserveSig]
        HRESULT FindClosestMatchingMode(ref DXGI_MODE_DESC pModeToMatch, out DXGI_MODE_DESC pClosestMatch, nint pConcernedDevice);
        [PreserveSig]
        HRESULT WaitForVBlank();
        [PreserveSig]
        HRESULT TakeOwnership(nint pDevice, [MarshalAs(UnmanagedType.Bool)] bool Exclusive);
        void ReleaseOwnership();
        [PreserveSig]
        HRESULT GetGammaControlCapabilities(out DXGI_GAMMA_CONTROL_CAPABILITIES pGammaCaps);
        [PreserveSig]
        HRESULT SetGammaControl(ref DXGI_GAMMA_CONTROL pArray);
        [PreserveSig]
        HRESULT GetGammaControl(out DXGI_GAMMA_CONTROL pArray);
        [PreserveSig]
        HRESULT SetDisplaySurface(nint pScanoutSurface);
        [PreserveSig]
        HRESULT GetDisplaySurfaceData(nint pDestination);
        [PreserveSig]
        HRESULT GetFrameStatistics(out DXGI_FRAME_STATISTICS pStats);
    }

    [ComImport]
    [Guid("310d36a0-d2e7-4c0a-aa04-6a9d23b8886a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGISwapChain : IDXGIDeviceSubObject
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        [PreserveSig]
        new HRESULT GetDevice(ref Guid riid, out nint ppDevice);
        /// <summary>
        /// SyncInterval 0 presents at once, while 1 to 4 waits that many vertical blanks; Flags is
        /// a mask of DXGI_PRESENT values.
        /// </summary>
        [PreserveSig]
        HRESULT Present(uint SyncInterval, uint Flags);
        /// <summary>
        /// Buffer 0 is the back buffer that rendering targets; riid names the interface wanted for
        /// it, such as a Direct3D 11 texture.
        /// </summary>
        [PreserveSig]
        HRESULT GetBuffer(uint Buffer, ref Guid riid, out nint ppSurface);
        /// <summary>
        /// A null pTarget lets DXGI choose the output that holds most of the window.
        /// </summary>
        [PreserveSig]
        HRESULT SetFullscreenState([MarshalAs(UnmanagedType.Bool)] bool Fullscreen, IDXGIOutput pTarget);
        [PreserveSig]
        HRESULT GetFullscreenState([MarshalAs(UnmanagedType.Bool)] out bool pFullscreen, out IDXGIOutput ppTarget);
        [PreserveSig]
        HRESULT GetDesc(out DXGI_SWAP_CHAIN_DESC pDesc);
        /// <summary>
        /// A BufferCount of 0 keeps the current count, a Width and Height of 0 take the window's
        /// client size, and DXGI_FORMAT_UNKNOWN keeps the format. Every reference to the old
        /// buffers must be released before the call, or it fails.
        /// </summary>
        [PreserveSig]
        HRESULT ResizeBuffers(uint BufferCount, uint Width, uint Height, DXGI_FORMAT NewFormat, uint SwapChainFlags);
        [PreserveSig]
        HRESULT ResizeTarget(ref DXGI_MODE_DESC pNewTargetParameters);
        [PreserveSig]
        HRESULT GetContainingOutput(out IDXGIOutput ppOutput);
        [PreserveSig]
        HRESULT GetFrameStatistics(out DXGI_FRAME_STATISTICS pStats);
        /// <summary>
        /// Counts Present calls; comparing it with the PresentCount from GetFrameStatistics shows
        /// how far presentation lags.
        /// </summary>
        [PreserveSig]
        HRESULT GetLastPresentCount(out uint pLastPresentCount);
    }

    [ComImport]
    [Guid("790a45f7-0d42-4876-983a-0a55cfe6f4aa")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGISwapChain1 : IDXGISwapChain
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        [PreserveSig]
        new HRESULT GetDevice(ref Guid riid, out nint ppDevice);
        [PreserveSig]
        new HRESULT Present(uint SyncInterval, uint Flags);
        [PreserveSig]
        new HRESULT GetBuffer(uint Buffer, ref Guid riid, out nint ppSurface);
        [PreserveSig]
        new HRESULT SetFullscreenState([MarshalAs(UnmanagedType.Bool)] bool Fullscreen, IDXGIOutput pTarget);
        [PreserveSig]
        new HRESULT GetFullscreenState([MarshalAs(UnmanagedType.Bool)] out bool pFullscreen, out IDXGIOutput ppTarget);
        [PreserveSig]
        new HRESULT GetDesc(out DXGI_SWAP_CHAIN_DESC pDesc);
        [PreserveSig]
        new HRESULT ResizeBuffers(uint BufferCount, uint Width, uint Height, DXGI_FORMAT NewFormat, uint SwapChainFlags);
        [PreserveSig]
        new HRESULT ResizeTarget(ref DXGI_MODE_DESC pNewTargetParameters);
        [PreserveSig]
        new HRESULT GetContainingOutput(out IDXGIOutput ppOutput);
        [PreserveSig]
        new HRESULT GetFrameStatistics(out DXGI_FRAME_STATISTICS pStats);
        [PreserveSig]
        new HRESULT GetLastPresentCount(out uint pLastPresentCount);
        /// <summary>
        /// Fills the extended description in the DXGI_SWAP_CHAIN_DESC1 layout declared below.
        /// </summary>
        [PreserveSig]
        HRESULT GetDesc1(out DXGI_SWAP_CHAIN_DESC1 pDesc);
        [PreserveSig]
        HRESULT GetFullscreenDesc(out DXGI_SWAP_CHAIN_FULLSCREEN_DESC pDesc);
        [PreserveSig]
        HRESULT GetHwnd(out nint pHwnd);
        [PreserveSig]
        HRESULT GetCoreWindow(ref Guid refiid, out nint ppUnk);
        /// <summary>
        /// Like Present, with pPresentParameters adding dirty and scroll rectangles for the frame.
        /// </summary>
        [PreserveSig]
        HRESULT Present1(uint SyncInterval, uint PresentFlags, ref DXGI_PRESENT_PARAMETERS pPresentParameters);
        /// <summary>
        /// Declared with a bool return because the native method returns a BOOL value, not an
        /// HRESULT.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Bool)]
        bool IsTemporaryMonoSupported();
        [PreserveSig]
        HRESULT GetRestrictToOutput(out IDXGIOutput ppRestrictToOutput);
        [PreserveSig]
        HRESULT SetBackgroundColor(ref DXGI_RGBA pColor);
        [PreserveSig]
        HRESULT GetBackgroundColor(out DXGI_RGBA pColor);
        [PreserveSig]
        HRESULT SetRotation(DXGI_MODE_ROTATION Rotation);
        [PreserveSig]
        HRESULT GetRotation(out DXGI_MODE_ROTATION pRotation);
    }

    [ComImport]
    [Guid("7b7166ec-21c7-44ae-b21a-c9ae321ae369")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGIFactory : IDXGIObject
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        /// <summary>
        /// Adapter is a zero-based index; once it passes the last adapter, the call returns
        /// DXGI_ERROR_NOT_FOUND, which ends an enumeration loop.
        /// </summary>
        [PreserveSig]
        HRESULT EnumAdapters(uint Adapter, out IDXGIAdapter ppAdapter);
        /// <summary>
        /// Flags choose which window handling DXGI leaves out for the window, such as switching to
        /// fullscreen on Alt+Enter.
        /// </summary>
        [PreserveSig]
        HRESULT MakeWindowAssociation(nint WindowHandle, uint Flags);
        [PreserveSig]
        HRESULT GetWindowAssociation(out nint pWindowHandle);
        [PreserveSig]
        HRESULT CreateSwapChain(nint pDevice, ref DXGI_SWAP_CHAIN_DESC pDesc, out IDXGISwapChain ppSwapChain);
        [PreserveSig]
        HRESULT CreateSoftwareAdapter(nint Module, out IDXGIAdapter ppAdapter);
    }

    [ComImport]
    [Guid("770aae78-f26f-4dba-a829-253c83d1b387")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGIFactory1 : IDXGIFactory
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        [PreserveSig]
        new HRESULT EnumAdapters(uint Adapter, out IDXGIAdapter ppAdapter);
        [PreserveSig]
        new HRESULT MakeWindowAssociation(nint WindowHandle, uint Flags);
        [PreserveSig]
        new HRESULT GetWindowAssociation(out nint pWindowHandle);
        [PreserveSig]
        new HRESULT CreateSwapChain(nint pDevice, ref DXGI_SWAP_CHAIN_DESC pDesc, out IDXGISwapChain ppSwapChain);
        [PreserveSig]
        new HRESULT CreateSoftwareAdapter(nint Module, out IDXGIAdapter ppAdapter);
        [PreserveSig]
        HRESULT EnumAdapters1(uint Adapter, out IDXGIAdapter1 ppAdapter);
        /// <summary>
        /// Returns false once the system's adapters have changed, after which a fresh factory is
        /// needed to see the current set.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Bool)]
        bool IsCurrent();
    }

    [ComImport]
    [Guid("50c83a1c-e072-4c48-87b0-3630fa36a6d0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDXGIFactory2 : IDXGIFactory1
    {
        [PreserveSig]
        new HRESULT SetPrivateData(ref Guid Name, uint DataSize, nint pData);
        [PreserveSig]
        new HRESULT SetPrivateDataInterface(ref Guid Name, nint pUnknown);
        [PreserveSig]
        new HRESULT GetPrivateData(ref Guid Name, ref uint pDataSize, out nint pData);
        [PreserveSig]
        new HRESULT GetParent(ref Guid riid, out nint ppParent);
        [PreserveSig]
        new HRESULT EnumAdapters(uint Adapter, out IDXGIAdapter ppAdapter);
        [PreserveSig]
        new HRESULT MakeWindowAssociation(nint WindowHandle, uint Flags);
        [PreserveSig]
        new HRESULT GetWindowAssociation(out nint pWindowHandle);
        [PreserveSig]
        new HRESULT CreateSwapChain(nint pDevice, ref DXGI_SWAP_CHAIN_DESC pDesc, out IDXGISwapChain ppSwapChain);
        [PreserveSig]
        new HRESULT CreateSoftwareAdapter(nint Module, out IDXGIAdapter ppAdapter);
        [PreserveSig]
        new HRESULT EnumAdapters1(uint Adapter, out IDXGIAdapter1 ppAdapter);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Bool)]
        new bool IsCurrent();
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Bool)]
        bool IsWindowedStereoEnabled();
        /// <summary>
        /// pFullscreenDesc is a raw pointer so zero can be passed for a windowed swap chain;
        /// pRestrictToOutput may be null to allow every output.
        /// </summary>
        [PreserveSig]
        HRESULT CreateSwapChainForHwnd(nint pDevice, nint hWnd, ref DXGI_SWAP_CHAIN_DESC1 pDesc, nint pFullscreenDesc, IDXGIOutput pRestrictToOutput, out IDXGISwapChain1 ppSwapChain);
        [PreserveSig]
        HRESULT CreateSwapChainForCoreWindow(nint pDevice, nint pWindow, ref DXGI_SWAP_CHAIN_DESC1 pDesc, IDXGIOutput pRestrictToOutput, out IDXGISwapChain1 ppSwapChain);
        /// <summary>
        /// Gives the LUID of the adapter that created the shared resource, to compare with
        /// AdapterLuid in the adapter descriptions.
        /// </summary>
        [PreserveSig]
        HRESULT GetSharedResourceAdapterLuid(nint hResource, out LUID pLuid);
        /// <summary>
        /// Each register call returns a cookie, which the matching unregister method takes to stop
        /// the notification.
        /// </summary>
        [PreserveSig]
        HRESULT RegisterStereoStatusWindow(nint WindowHandle, uint wMsg, out uint pdwCookie);
        [PreserveSig]
        HRESULT RegisterStereoStatusEvent(nint hEvent, out uint pdwCookie);
        void UnregisterStereoStatus(uint dwCookie);
        [PreserveSig]
        HRESULT RegisterOcclusionStatusWindow(nint WindowHandle, uint wMsg, out uint pdwCookie);
        [PreserveSig]
        HRESULT RegisterOcclusionStatusEvent(nint hEvent, out uint pdwCookie);
        void UnregisterOcclusionStatus(uint dwCookie);
        /// <summary>
        /// A composition swap chain has no window and is shown through a visual tree; pDesc must
        /// name a flip-model swap effect.
        /// </summary>
        [PreserveSig]
        HRESULT CreateSwapChainForComposition(nint pDevice, ref DXGI_SWAP_CHAIN_DESC1 pDesc, IDXGIOutput pRestrictToOutput, out IDXGISwapChain1 ppSwapChain);
    }

    /// <summary>
    /// A 64-bit locally unique identifier split in two. As one value it is HighPart shifted left 32
    /// bits OR LowPart, so HighPart 1 and LowPart 5 give 4294967301.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DXGI_ADAPTER_DESC
    {
        /// <summary>
        /// A fixed inline buffer of 128 wide characters; with CharSet.Unicode the marshaller reads
        /// it as UTF-16 and stops at the first null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Description;
        public uint VendorId;
        public uint DeviceId;
        public uint SubSysId;
        public uint Revision;
        /// <summary>
        /// nuint matches the native SIZE_T, so these sizes take 4 bytes in a 32-bit process and 8
        /// in a 64-bit one, and the LUID after them lands at the native offset.
        /// </summary>
        public nuint DedicatedVideoMemory;
        public nuint DedicatedSystemMemory;
        public nuint SharedSystemMemory;
        public LUID AdapterLuid;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DXGI_ADAPTER_DESC1
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Description;
        public uint VendorId;
        public uint DeviceId;
        public uint SubSysId;
        public uint Revision;
        public nuint DedicatedVideoMemory;
        public nuint DedicatedSystemMemory;
        public nuint SharedSystemMemory;
        public LUID AdapterLuid;
        /// <summary>
        /// Holds DXGI_ADAPTER_FLAG bits; the software flag marks adapters that rasterize on the
        /// CPU.
        /// </summary>
        public uint Flags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DXGI_OUTPUT_DESC
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        public RECT DesktopCoordinates;
        [MarshalAs(UnmanagedType.Bool)]
        public bool AttachedToDesktop;
        public DXGI_MODE_ROTATION Rotation;
        /// <summary>
        /// The HMONITOR handle of the display, usable with the Win32 monitor functions.
        /// </summary>
        public nint Monitor;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DXGI_SWAP_CHAIN_DESC1
    {
        public uint Width;
        public uint Height;
        public DXGI_FORMAT Format;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Stereo;
        /// <summary>
        /// Flip-model swap chains need a Count of 1 and a Quality of 0 here.
        /// </summary>
        public DXGI_SAMPLE_DESC SampleDesc;
        public DXGI_USAGE BufferUsage;
        /// <summary>
        /// A flip-model swap effect needs at least two buffers here.
        /// </summary>
        public uint BufferCount;
        public DXGI_SCALING Scaling;
        public DXGI_SWAP_EFFECT SwapEffect;
        public DXGI_ALPHA_MODE AlphaMode;
        public uint Flags;
    }

    [Flags]
    public enum DXGI_USAGE : uint
    {
        /// <summary>
        /// Values start at 0x10 because the header keeps the low four bits of a DXGI_USAGE for CPU
        /// access. Flags combine by OR, so SHADER_INPUT with RENDER_TARGET_OUTPUT is 0x30.
        /// </summary>
        DXGI_USAGE_SHADER_INPUT = 0x00000010,
        DXGI_USAGE_RENDER_TARGET_OUTPUT = 0x00000020,
        DXGI_USAGE_BACK_BUFFER = 0x00000040,
        DXGI_USAGE_SHARED = 0x00000080,
        DXGI_USAGE_READ_ONLY = 0x00000100,
        DXGI_USAGE_DISCARD_ON_PRESENT = 0x00000200,
        DXGI_USAGE_UNORDERED_ACCESS = 0x00000400
    }

    /// <summary>
    /// Holds the Direct3D enums passed when creating a device; the class has no members of its own.
    /// </summary>
    public static class DXGITools
    {
        public enum D3D_FEATURE_LEVEL
        {
            /// <summary>
            /// The high nibble is the major version and the next nibble the minor, so 0xb100 is
            /// 11.1. Levels compare numerically, a higher level being a larger value.
            /// </summary>
            D3D_FEATURE_LEVEL_1_0_CORE = 0x1000,
            D3D_FEATURE_LEVEL_9_1 = 0x9100,
            D3D_FEATURE_LEVEL_9_2 = 0x9200,
            D3D_FEATURE_LEVEL_9_3 = 0x9300,
            D3D_FEATURE_LEVEL_10_0 = 0xa000,
            D3D_FEATURE_LEVEL_10_1 = 0xa100,
            D3D_FEATURE_LEVEL_11_0 = 0xb000,
            D3D_FEATURE_LEVEL_11_1 = 0xb100,
            D3D_FEATURE_LEVEL_12_0 = 0xc000,
            D3D_FEATURE_LEVEL_12_1 = 0xc100
        }

        public enum D3D_DRIVER_TYPE
        {
            /// <summary>
            /// UNKNOWN is used when a specific adapter is passed to device creation; HARDWARE uses
            /// that adapter's driver and WARP the software rasterizer.
            /// </summary>
            D3D_DRIVER_TYPE_UNKNOWN = 0,
            D3D_DRIVER_TYPE_HARDWARE = 1,
            D3D_DRIVER_TYPE_REFERENCE = 2,
            D3D_DRIVER_TYPE_NULL = 3,
            D3D_DRIVER_TYPE_SOFTWARE = 4,
            D3D_DRIVER_TYPE_WARP = 5
        }
    }
}
