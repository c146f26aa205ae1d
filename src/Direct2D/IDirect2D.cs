/*
 * Declares managed views of Direct2D COM interfaces so that .NET code can call native
 * drawing-state, effect and effect-context objects through runtime-callable wrappers. Each
 * interface is marked ComImport with a fixed IID and an IUnknown-based layout, so the runtime
 * dispatches each call by vtable slot in declaration order rather than by name. ID2D1EffectContext
 * loads shaders and creates transforms, textures, vertex buffers and color contexts keyed by Guid.
 * ID2D1DrawInfo then refers to those shaders by the same Guid through SetPixelShader and
 * SetVertexProcessing.
 */
using System;
using System.Runtime.InteropServices;

namespace Direct2D
{
	/// <summary>
	/// The vtable of a COM-imported interface holds only the members it declares itself, so the
	/// inherited resource and state-block methods are repeated first. Moving, adding or removing
	/// any line here would shift every later call onto the wrong native slot.
	/// </summary>
	[ComImport, Guid("689f1f85-c72e-4e33-8f19-85754efd5ace"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ID2D1DrawingStateBlock1 : ID2D1DrawingStateBlock, ID2D1Resource
	{
		void GetFactory([Out] out ID2D1Factory factory);
		void GetDescription([Out] out D2D1_DRAWING_STATE_DESCRIPTION stateDescription);
		void SetDescription([In] D2D1_DRAWING_STATE_DESCRIPTION stateDescription);
		void SetTextRenderingParams([In] IDWriteRenderingParams textRenderingParams = null);
		void GetTextRenderingParams([Out] out IDWriteRenderingParams textRenderingParams);
		/// <summary>
		/// These overloads come after the inherited ones, so they bind to the later slots. C# picks
		/// between the two GetDescription and the two SetDescription methods by the struct type of
		/// the argument.
		/// </summary>
		void GetDescription([Out] out D2D1_DRAWING_STATE_DESCRIPTION1 stateDescription);
		void SetDescription([In] D2D1_DRAWING_STATE_DESCRIPTION1 stateDescription);
	}

	[ComImport, Guid("693ce632-7f2f-45de-93fe-18d88b37aa21"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ID2D1DrawInfo : ID2D1RenderInfo
	{
		GlobalStructures.HRESULT SetInputDescription([In] uint inputIndex, [In] D2D1_INPUT_DESCRIPTION inputDescription);
		GlobalStructures.HRESULT SetOutputBuffer([In] D2D1_BUFFER_PRECISION bufferPrecision, [In] D2D1_CHANNEL_DEPTH channelDepth);
		/// <summary>
		/// These methods return void, so under the default signature translation a failing HRESULT
		/// from native code surfaces as an exception rather than a returned value.
		/// </summary>
		void SetCached([In] bool isCached);
		void SetInstructionCountHint([In] uint instructionCount);
		GlobalStructures.HRESULT SetPixelShaderantBuffer([In] IntPtr buffer, [In] uint bufferCount);
		GlobalStructures.HRESULT SetResourceTexture([In] uint textureIndex, [In] ID2D1ResourceTexture resourceTexture);
		GlobalStructures.HRESULT SetVertexShaderantBuffer([In] IntPtr buffer, [In] uint bufferCount);
		/// <summary>
		/// The Guid is passed by reference, so native code receives a pointer to it. It names a
		/// shader previously loaded through LoadPixelShader with the same Guid.
		/// </summary>
		GlobalStructures.HRESULT SetPixelShader([In] ref Guid shaderId, D2D1_PIXEL_OPTIONS pixelOptions = D2D1_PIXEL_OPTIONS.D2D1_PIXEL_OPTIONS_NONE);
		GlobalStructures.HRESULT SetVertexProcessing([In] ID2D1VertexBuffer vertexBuffer, [In] D2D1_VERTEX_OPTIONS vertexOptions, [In] D2D1_BLEND_DESCRIPTION blendDescription, [In] D2D1_VERTEX_RANGE vertexRange, [In] ref    Guid vertexShader);
	}

	/// <summary>
	/// The members marked new hide same-named members of the inherited interface. Declaring them
	/// again here keeps the property methods in the slot order this interface expects, ahead of the
	/// input and output methods.
	/// </summary>
	[ComImport, Guid("28211a43-7d89-476f-8181-2d6159b220ad"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ID2D1Effect : ID2D1Properties
	{
		uint GetPropertyCount();

		GlobalStructures.HRESULT GetPropertyName([In] uint index, [Out] out string name, [In] uint nameCount);

		uint GetPropertyNameLength([In] uint index);

		new D2D1_PROPERTY_TYPE GetType([In] uint index);

		new uint GetPropertyIndex([In] string name);

		/// <summary>
		/// The data parameter points to a caller-owned buffer, and dataSize gives its length in
		/// bytes. That length must match the declared property type; for example, a single float
		/// value uses a four-byte buffer with dataSize 4.
		/// </summary>
		GlobalStructures.HRESULT SetValueByName([In] string name, [In] D2D1_PROPERTY_TYPE type, [In] nint data, [In] uint dataSize);

		GlobalStructures.HRESULT SetValue([In] uint index, [In] D2D1_PROPERTY_TYPE type, [In] nint data, [In] uint dataSize);

		GlobalStructures.HRESULT GetValueByName([In] string name, [In] D2D1_PROPERTY_TYPE type, [Out] out nint data, [In] uint dataSize);

		GlobalStructures.HRESULT GetValue([In] uint index, [In] D2D1_PROPERTY_TYPE type, [Out] out nint data, [In] uint dataSize);

		new uint GetValueSize([In] uint index);

		GlobalStructures.HRESULT GetSubProperties([In] uint index, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1Properties subProperties);

		/// <summary>
		/// When invalidate is left at its default of true, the call is made with invalidation
		/// requested for the newly set input.
		/// </summary>
		void SetInput([In] uint index, [In] [MarshalAs(UnmanagedType.Interface)] ID2D1Image input, [In] bool invalidate = true);

		GlobalStructures.HRESULT SetInputCount([In] uint inputCount);

		void GetInput([In] uint index, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1Image input);

		/// <summary>
		/// PreserveSig makes the runtime return the native return value unchanged, with no HRESULT
		/// check and no exception.
		/// </summary>
		[PreserveSig]
		uint GetInputCount();

		void GetOutput([Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1Image outputImage);
	}

	[ComImport, Guid("3d9f916b-27dc-4ad7-b4f1-64945340f563"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ID2D1EffectContext
	{
		void GetDpi([Out] out float dpiX, [Out] out float dpiY);

		GlobalStructures.HRESULT CreateEffect([In] ref    Guid effectId, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1Effect effect);

		/// <summary>
		/// The array is marshaled as a pointer to its first element, so featureLevelsCount has to
		/// equal its length. For example, passing two levels requires a count of 2.
		/// </summary>
		GlobalStructures.HRESULT GetMaximumSupportedFeatureLevel([MarshalAs(UnmanagedType.LPArray)] int[] featureLevels, uint featureLevelsCount, [Out] out DXGI.DXGITools.D3D_FEATURE_LEVEL maximumSupportedFeatureLevel);

		GlobalStructures.HRESULT CreateTransformNodeFromEffect([In] [MarshalAs(UnmanagedType.Interface)] ID2D1Effect effect, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1TransformNode transformNode);

		GlobalStructures.HRESULT CreateBlendTransform([In] uint numInputs, [In] D2D1_BLEND_DESCRIPTION blendDescription, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1BlendTransform transform);

		GlobalStructures.HRESULT CreateBorderTransform([In] D2D1_EXTEND_MODE extendModeX, [In] D2D1_EXTEND_MODE extendModeY, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1BorderTransform transform);

		GlobalStructures.HRESULT CreateOffsetTransform([In] D2D1_POINT_2L offset, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1OffsetTransform transform);

		GlobalStructures.HRESULT CreateBoundsAdjustmentTransform([In] ref    D2D1_RECT_L outputRectangle, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1BoundsAdjustmentTransform transform);

		/// <summary>
		/// The shader bytecode at shaderBuffer is shaderBufferCount bytes long. The Guid becomes
		/// the key that IsShaderLoaded and ID2D1DrawInfo.SetPixelShader use later.
		/// </summary>
		GlobalStructures.HRESULT LoadPixelShader([In] ref    Guid shaderId, [In] IntPtr shaderBuffer, [In] uint shaderBufferCount);

		GlobalStructures.HRESULT LoadVertexShader([In] ref    Guid resourceId, [In] IntPtr shaderBuffer, [In] uint shaderBufferCount);

		GlobalStructures.HRESULT LoadComputeShader([In] ref    Guid resourceId, [In] IntPtr shaderBuffer, [In] uint shaderBufferCount);

		bool IsShaderLoaded([In] ref Guid shaderId);

		/// <summary>
		/// Textures created here are keyed by resourceId, and FindResourceTexture looks them up by
		/// that same Guid.
		/// </summary>
		GlobalStructures.HRESULT CreateResourceTexture([In] ref    Guid resourceId, [In] ref    D2D1_RESOURCE_TEXTURE_PROPERTIES resourceTextureProperties, [In] IntPtr data, [In] uint strides, [In] uint dataSize, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1ResourceTexture resourceTexture);

		GlobalStructures.HRESULT FindResourceTexture([In] ref    Guid resourceId, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1ResourceTexture resourceTexture);

		/// <summary>
		/// A vertex buffer created with a resourceId can later be retrieved through
		/// FindVertexBuffer using that Guid.
		/// </summary>
		GlobalStructures.HRESULT CreateVertexBuffer([In] ref    D2D1_VERTEX_BUFFER_PROPERTIES vertexBufferProperties, [In] ref    Guid resourceId, [In] ref    D2D1_CUSTOM_VERTEX_BUFFER_PROPERTIES customVertexBufferProperties, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1VertexBuffer buffer);

		GlobalStructures.HRESULT FindVertexBuffer([In] ref    Guid resourceId, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1VertexBuffer buffer);

		/// <summary>
		/// The profile pointer and profileSize together describe a byte buffer holding the color
		/// profile for the requested color space.
		/// </summary>
		GlobalStructures.HRESULT CreateColorContext([In] D2D1_COLOR_SPACE space, [In] IntPtr profile, [In] uint profileSize, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1ColorContext colorContext);

		GlobalStructures.HRESULT CreateColorContextFromFilename([In] string filename, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1ColorContext colorContext);

		GlobalStructures.HRESULT CreateColorContextFromWicColorContext([In] [MarshalAs(UnmanagedType.Interface)] WIC.IWICColorContext wicColorContext, [Out] [MarshalAs(UnmanagedType.Interface)] out ID2D1ColorContext colorContext);

		GlobalStructures.HRESULT CheckFeatureSupport([In] D2D1_FEATURE feature, [Out] out nint featureSupportData, [In] uint featureSupportDataSize);

		bool IsBufferPrecisionSupported([In] D2D1_BUFFER_PRECISION bufferPrecision);
	}
}
