/*
 * Managed mirrors of the Direct3D 11 description structs, laid out Sequential so the marshaller
 * copies each one field for field to and from native memory. A struct stays correct only while its
 * field order, field widths and nested structs match the header exactly. Reordering fields, adding
 * one, or changing a uint to an int or byte moves every later offset, and native code then reads
 * the wrong values. Nested descriptions such as the stencil operations are embedded inline, not by
 * pointer.
 */
using System.Runtime.InteropServices;

// Direct3D 11 descriptions (d3d11.h) that the ID3D11* declarations' GetDesc slots fill. Enumerated members that no
// code here reads by name are kept as their native 32-bit values; the anonymous unions of the view descriptions are
// kept as their largest member's raw words.
namespace DXGI
{
    /// <summary>
    /// Width and Height are in texels; a MipLevels of 0 asks Direct3D for the full mip chain when
    /// this struct is passed to a create call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_TEXTURE2D_DESC
    {
        public uint Width;
        public uint Height;
        public uint MipLevels;
        public uint ArraySize;
        public DXGI_FORMAT Format;
        public DXGI_SAMPLE_DESC SampleDesc;
        public D3D11_USAGE Usage;
        /// <summary>
        /// The bind, CPU access and misc flags stay plain uint masks, so any OR of the header's
        /// flag values can be stored here.
        /// </summary>
        public uint BindFlags;
        public uint CPUAccessFlags;
        public uint MiscFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_BUFFER_DESC
    {
        public uint ByteWidth;
        public D3D11_USAGE Usage;
        public uint BindFlags;
        public uint CPUAccessFlags;
        public uint MiscFlags;
        public uint StructureByteStride;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_QUERY_DESC
    {
        public uint Query;
        public uint MiscFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_SAMPLER_DESC
    {
        public uint Filter;
        public uint AddressU;
        public uint AddressV;
        public uint AddressW;
        public float MipLODBias;
        public uint MaxAnisotropy;
        public uint ComparisonFunc;
        /// <summary>
        /// ByValArray with SizeConst 4 places the RGBA border colour inline as four floats, 16
        /// bytes, rather than as a pointer to an array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] BorderColor;
        public float MinLOD;
        public float MaxLOD;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_RASTERIZER_DESC
    {
        public uint FillMode;
        public uint CullMode;
        /// <summary>
        /// A Win32 BOOL is four bytes; marking each bool this way keeps every later field at its
        /// native offset.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool FrontCounterClockwise;
        public int DepthBias;
        public float DepthBiasClamp;
        public float SlopeScaledDepthBias;
        [MarshalAs(UnmanagedType.Bool)]
        public bool DepthClipEnable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool ScissorEnable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool MultisampleEnable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool AntialiasedLineEnable;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_DEPTH_STENCILOP_DESC
    {
        public uint StencilFailOp;
        public uint StencilDepthFailOp;
        public uint StencilPassOp;
        public uint StencilFunc;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_DEPTH_STENCIL_DESC
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool DepthEnable;
        public uint DepthWriteMask;
        public uint DepthFunc;
        [MarshalAs(UnmanagedType.Bool)]
        public bool StencilEnable;
        /// <summary>
        /// The two stencil masks are single bytes in the header; the sequential layout then pads to
        /// a four-byte boundary before FrontFace.
        /// </summary>
        public byte StencilReadMask;
        public byte StencilWriteMask;
        public D3D11_DEPTH_STENCILOP_DESC FrontFace;
        public D3D11_DEPTH_STENCILOP_DESC BackFace;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_RENDER_TARGET_BLEND_DESC
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool BlendEnable;
        public uint SrcBlend;
        public uint DestBlend;
        public uint BlendOp;
        public uint SrcBlendAlpha;
        public uint DestBlendAlpha;
        public uint BlendOpAlpha;
        /// <summary>
        /// A byte mask of colour channels; BlendEnable (4 bytes) plus six uints (24) plus this byte
        /// makes 29, padded to 32 bytes per render target entry.
        /// </summary>
        public byte RenderTargetWriteMask;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_BLEND_DESC
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool AlphaToCoverageEnable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IndependentBlendEnable;
        /// <summary>
        /// Eight entries marshalled inline, one per render target slot; when IndependentBlendEnable
        /// is false, Direct3D uses only the first.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public D3D11_RENDER_TARGET_BLEND_DESC[] RenderTarget;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_CLASS_INSTANCE_DESC
    {
        public uint InstanceId;
        public uint InstanceIndex;
        public uint TypeId;
        public uint ConstantBuffer;
        public uint BaseConstantBufferOffset;
        public uint BaseTexture;
        public uint BaseSampler;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Created;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_SHADER_RESOURCE_VIEW_DESC
    {
        public DXGI_FORMAT Format;
        public uint ViewDimension;
        /// <summary>
        /// These words are read according to ViewDimension: for a Texture2D view the first is
        /// MostDetailedMip and the second MipLevels, and the rest are unused.
        /// </summary>
        public uint Union0;
        public uint Union1;
        public uint Union2;
        public uint Union3;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_RENDER_TARGET_VIEW_DESC
    {
        public DXGI_FORMAT Format;
        public uint ViewDimension;
        public uint Union0;
        public uint Union1;
        public uint Union2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_DEPTH_STENCIL_VIEW_DESC
    {
        public DXGI_FORMAT Format;
        public uint ViewDimension;
        /// <summary>
        /// Flags comes before the union here, matching the header order for depth stencil views.
        /// </summary>
        public uint Flags;
        public uint Union0;
        public uint Union1;
        public uint Union2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct D3D11_UNORDERED_ACCESS_VIEW_DESC
    {
        public DXGI_FORMAT Format;
        public uint ViewDimension;
        public uint Union0;
        public uint Union1;
        public uint Union2;
    }
}
