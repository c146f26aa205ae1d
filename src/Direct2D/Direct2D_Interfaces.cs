#pragma warning disable
using System.Runtime.InteropServices;

namespace Direct2D
{

    /// <summary>
    /// Each member's position, not its name, picks the native slot it calls. Moving, inserting or
    /// dropping a line shifts every later slot, so calls would land on different native methods.
    /// Every member here carries new, so this declaration adds no slot beyond those it repeats.
    /// </summary>
    [ComImport]
    [Guid("18079135-4cf3-4868-bc8e-06067e6d242d")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1CommandSink3 : ID2D1CommandSink2
    {
        /// <summary>
        /// BeginDraw heads the repeated list. The lines from here through DrawSpriteBatch must keep
        /// the base order exactly.
        /// </summary>
        new GlobalStructures.HRESULT BeginDraw();
        new GlobalStructures.HRESULT EndDraw();
        new GlobalStructures.HRESULT SetAntialiasMode(D2D1_ANTIALIAS_MODE antialiasMode);
        new GlobalStructures.HRESULT SetTags(ulong tag1, ulong tag2);
        new GlobalStructures.HRESULT SetTextAntialiasMode(D2D1_TEXT_ANTIALIAS_MODE textAntialiasMode);
        new GlobalStructures.HRESULT SetTextRenderingParams(IDWriteRenderingParams textRenderingParams);
        new GlobalStructures.HRESULT SetTransform(D2D1_MATRIX_3X2_F transform);
        new GlobalStructures.HRESULT SetPrimitiveBlend(D2D1_PRIMITIVE_BLEND primitiveBlend);
        new GlobalStructures.HRESULT SetUnitMode(D2D1_UNIT_MODE unitMode);
        new GlobalStructures.HRESULT Clear(D2D1_COLOR_F color);
        /// <summary>
        /// baselineOrigin is passed by ref, so the callee gets the address of the caller's
        /// variable. glyphRun and glyphRunDescription are passed by value as declared.
        /// </summary>
        new GlobalStructures.HRESULT DrawGlyphRun(ref D2D1_POINT_2F baselineOrigin, DWRITE_GLYPH_RUN glyphRun, DWRITE_GLYPH_RUN_DESCRIPTION glyphRunDescription, ID2D1Brush foregroundBrush, DWRITE_MEASURING_MODE measuringMode);
        new GlobalStructures.HRESULT DrawLine(ref D2D1_POINT_2F point0, D2D1_POINT_2F point1, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawGeometry(ID2D1Geometry geometry, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawRectangle(D2D1_RECT_F rect, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawBitmap(ID2D1Bitmap bitmap, D2D1_RECT_F destinationRectangle, float opacity, D2D1_INTERPOLATION_MODE interpolationMode, D2D1_RECT_F sourceRectangle, D2D1_MATRIX_4X4_F perspectiveTransform);
        /// <summary>
        /// targetOffset goes by reference, while imageRectangle is passed by value.
        /// </summary>
        new GlobalStructures.HRESULT DrawImage(ID2D1Image image, ref D2D1_POINT_2F targetOffset, D2D1_RECT_F imageRectangle, D2D1_INTERPOLATION_MODE interpolationMode, D2D1_COMPOSITE_MODE compositeMode);
        new GlobalStructures.HRESULT DrawGdiMetafile(ID2D1GdiMetafile gdiMetafile, ref D2D1_POINT_2F targetOffset);
        new GlobalStructures.HRESULT FillMesh(ID2D1Mesh mesh, ID2D1Brush brush);
        new GlobalStructures.HRESULT FillOpacityMask(ID2D1Bitmap opacityMask, ID2D1Brush brush, D2D1_RECT_F destinationRectangle, D2D1_RECT_F sourceRectangle);
        new GlobalStructures.HRESULT FillGeometry(ID2D1Geometry geometry, ID2D1Brush brush, ID2D1Brush opacityBrush);
        new GlobalStructures.HRESULT FillRectangle(D2D1_RECT_F rect, ID2D1Brush brush);
        new GlobalStructures.HRESULT PushAxisAlignedClip(D2D1_RECT_F clipRect, D2D1_ANTIALIAS_MODE antialiasMode);
        new GlobalStructures.HRESULT PushLayer(D2D1_LAYER_PARAMETERS1 layerParameters1, ID2D1Layer layer);
        new GlobalStructures.HRESULT PopAxisAlignedClip();
        new GlobalStructures.HRESULT PopLayer();
        /// <summary>
        /// It takes the same parameter as SetPrimitiveBlend but holds its own slot. The numeric
        /// suffix is required because C# cannot overload two methods with identical parameter
        /// lists.
        /// </summary>
        new GlobalStructures.HRESULT SetPrimitiveBlend1(D2D1_PRIMITIVE_BLEND primitiveBlend);
        new GlobalStructures.HRESULT DrawInk(ID2D1Ink ink, ID2D1Brush brush, ID2D1InkStyle inkStyle);
        new GlobalStructures.HRESULT DrawGradientMesh(ID2D1GradientMesh gradientMesh);
        /// <summary>
        /// This second DrawGdiMetafile has its own slot, separate from the one above. C# picks
        /// between the two by argument list: a point selects the earlier one, and two rectangles by
        /// ref select this one.
        /// </summary>
        new GlobalStructures.HRESULT DrawGdiMetafile(ID2D1GdiMetafile gdiMetafile, ref D2D1_RECT_F destinationRectangle, ref D2D1_RECT_F sourceRectangle);
        /// <summary>
        /// startIndex and spriteCount choose a run of sprites from the batch. For example,
        /// startIndex 2 with spriteCount 3 covers sprites 2, 3 and 4.
        /// </summary>
        new GlobalStructures.HRESULT DrawSpriteBatch(ID2D1SpriteBatch spriteBatch, uint startIndex, uint spriteCount, ID2D1Bitmap bitmap, D2D1_BITMAP_INTERPOLATION_MODE interpolationMode, D2D1_SPRITE_OPTIONS spriteOptions);
    }
    /// <summary>
    /// Repeats ID2D1CommandSink3's list in the same order and then appends one slot at the end.
    /// </summary>
    [ComImport]
    [Guid("c78a6519-40d6-4218-b2de-beeeb744bb3e")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1CommandSink4 : ID2D1CommandSink3
    {
        new GlobalStructures.HRESULT BeginDraw();
        new GlobalStructures.HRESULT EndDraw();
        new GlobalStructures.HRESULT SetAntialiasMode(D2D1_ANTIALIAS_MODE antialiasMode);
        new GlobalStructures.HRESULT SetTags(ulong tag1, ulong tag2);
        new GlobalStructures.HRESULT SetTextAntialiasMode(D2D1_TEXT_ANTIALIAS_MODE textAntialiasMode);
        new GlobalStructures.HRESULT SetTextRenderingParams(IDWriteRenderingParams textRenderingParams);
        new GlobalStructures.HRESULT SetTransform(D2D1_MATRIX_3X2_F transform);
        new GlobalStructures.HRESULT SetPrimitiveBlend(D2D1_PRIMITIVE_BLEND primitiveBlend);
        new GlobalStructures.HRESULT SetUnitMode(D2D1_UNIT_MODE unitMode);
        new GlobalStructures.HRESULT Clear(D2D1_COLOR_F color);
        new GlobalStructures.HRESULT DrawGlyphRun(ref D2D1_POINT_2F baselineOrigin, DWRITE_GLYPH_RUN glyphRun, DWRITE_GLYPH_RUN_DESCRIPTION glyphRunDescription, ID2D1Brush foregroundBrush, DWRITE_MEASURING_MODE measuringMode);
        new GlobalStructures.HRESULT DrawLine(ref D2D1_POINT_2F point0, D2D1_POINT_2F point1, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawGeometry(ID2D1Geometry geometry, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawRectangle(D2D1_RECT_F rect, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawBitmap(ID2D1Bitmap bitmap, D2D1_RECT_F destinationRectangle, float opacity, D2D1_INTERPOLATION_MODE interpolationMode, D2D1_RECT_F sourceRectangle, D2D1_MATRIX_4X4_F perspectiveTransform);
        new GlobalStructures.HRESULT DrawImage(ID2D1Image image, ref D2D1_POINT_2F targetOffset, D2D1_RECT_F imageRectangle, D2D1_INTERPOLATION_MODE interpolationMode, D2D1_COMPOSITE_MODE compositeMode);
        new GlobalStructures.HRESULT DrawGdiMetafile(ID2D1GdiMetafile gdiMetafile, ref D2D1_POINT_2F targetOffset);
        new GlobalStructures.HRESULT FillMesh(ID2D1Mesh mesh, ID2D1Brush brush);
        new GlobalStructures.HRESULT FillOpacityMask(ID2D1Bitmap opacityMask, ID2D1Brush brush, D2D1_RECT_F destinationRectangle, D2D1_RECT_F sourceRectangle);
        new GlobalStructures.HRESULT FillGeometry(ID2D1Geometry geometry, ID2D1Brush brush, ID2D1Brush opacityBrush);
        new GlobalStructures.HRESULT FillRectangle(D2D1_RECT_F rect, ID2D1Brush brush);
        new GlobalStructures.HRESULT PushAxisAlignedClip(D2D1_RECT_F clipRect, D2D1_ANTIALIAS_MODE antialiasMode);
        new GlobalStructures.HRESULT PushLayer(D2D1_LAYER_PARAMETERS1 layerParameters1, ID2D1Layer layer);
        new GlobalStructures.HRESULT PopAxisAlignedClip();
        new GlobalStructures.HRESULT PopLayer();
        new GlobalStructures.HRESULT SetPrimitiveBlend1(D2D1_PRIMITIVE_BLEND primitiveBlend);
        new GlobalStructures.HRESULT DrawInk(ID2D1Ink ink, ID2D1Brush brush, ID2D1InkStyle inkStyle);
        new GlobalStructures.HRESULT DrawGradientMesh(ID2D1GradientMesh gradientMesh);
        new GlobalStructures.HRESULT DrawGdiMetafile(ID2D1GdiMetafile gdiMetafile, ref D2D1_RECT_F destinationRectangle, ref D2D1_RECT_F sourceRectangle);
        new GlobalStructures.HRESULT DrawSpriteBatch(ID2D1SpriteBatch spriteBatch, uint startIndex, uint spriteCount, ID2D1Bitmap bitmap, D2D1_BITMAP_INTERPOLATION_MODE interpolationMode, D2D1_SPRITE_OPTIONS spriteOptions);
        /// <summary>
        /// This is the only member not in the ID2D1CommandSink3 list. Its slot follows
        /// DrawSpriteBatch, so further members belong after it, never above it.
        /// </summary>
        new GlobalStructures.HRESULT SetPrimitiveBlend2(D2D1_PRIMITIVE_BLEND primitiveBlend);
    }

    /// <summary>
    /// Repeats ID2D1CommandSink4's list, including SetPrimitiveBlend2, and appends BlendImage as
    /// its last slot.
    /// </summary>
    [ComImport]
    [Guid("7047dd26-b1e7-44a7-959a-8349e2144fa8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1CommandSink5 : ID2D1CommandSink4
    {
        /// <summary>
        /// As in the other sinks, the order from here to SetPrimitiveBlend2 must match
        /// ID2D1CommandSink4 line for line.
        /// </summary>
        new GlobalStructures.HRESULT BeginDraw();
        new GlobalStructures.HRESULT EndDraw();
        new GlobalStructures.HRESULT SetAntialiasMode(D2D1_ANTIALIAS_MODE antialiasMode);
        new GlobalStructures.HRESULT SetTags(ulong tag1, ulong tag2);
        new GlobalStructures.HRESULT SetTextAntialiasMode(D2D1_TEXT_ANTIALIAS_MODE textAntialiasMode);
        new GlobalStructures.HRESULT SetTextRenderingParams(IDWriteRenderingParams textRenderingParams);
        new GlobalStructures.HRESULT SetTransform(D2D1_MATRIX_3X2_F transform);
        new GlobalStructures.HRESULT SetPrimitiveBlend(D2D1_PRIMITIVE_BLEND primitiveBlend);
        new GlobalStructures.HRESULT SetUnitMode(D2D1_UNIT_MODE unitMode);
        new GlobalStructures.HRESULT Clear(D2D1_COLOR_F color);
        new GlobalStructures.HRESULT DrawGlyphRun(ref D2D1_POINT_2F baselineOrigin, DWRITE_GLYPH_RUN glyphRun, DWRITE_GLYPH_RUN_DESCRIPTION glyphRunDescription, ID2D1Brush foregroundBrush, DWRITE_MEASURING_MODE measuringMode);
        new GlobalStructures.HRESULT DrawLine(ref D2D1_POINT_2F point0, D2D1_POINT_2F point1, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawGeometry(ID2D1Geometry geometry, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawRectangle(D2D1_RECT_F rect, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle strokeStyle);
        new GlobalStructures.HRESULT DrawBitmap(ID2D1Bitmap bitmap, D2D1_RECT_F destinationRectangle, float opacity, D2D1_INTERPOLATION_MODE interpolationMode, D2D1_RECT_F sourceRectangle, D2D1_MATRIX_4X4_F perspectiveTransform);
        new GlobalStructures.HRESULT DrawImage(ID2D1Image image, ref D2D1_POINT_2F targetOffset, D2D1_RECT_F imageRectangle, D2D1_INTERPOLATION_MODE interpolationMode, D2D1_COMPOSITE_MODE compositeMode);
        new GlobalStructures.HRESULT DrawGdiMetafile(ID2D1GdiMetafile gdiMetafile, ref D2D1_POINT_2F targetOffset);
        new GlobalStructures.HRESULT FillMesh(ID2D1Mesh mesh, ID2D1Brush brush);
        new GlobalStructures.HRESULT FillOpacityMask(ID2D1Bitmap opacityMask, ID2D1Brush brush, D2D1_RECT_F destinationRectangle, D2D1_RECT_F sourceRectangle);
        new GlobalStructures.HRESULT FillGeometry(ID2D1Geometry geometry, ID2D1Brush brush, ID2D1Brush opacityBrush);
        new GlobalStructures.HRESULT FillRectangle(D2D1_RECT_F rect, ID2D1Brush brush);
        new GlobalStructures.HRESULT PushAxisAlignedClip(D2D1_RECT_F clipRect, D2D1_ANTIALIAS_MODE antialiasMode);
        new GlobalStructures.HRESULT PushLayer(D2D1_LAYER_PARAMETERS1 layerParameters1, ID2D1Layer layer);
        new GlobalStructures.HRESULT PopAxisAlignedClip();
        new GlobalStructures.HRESULT PopLayer();
        new GlobalStructures.HRESULT SetPrimitiveBlend1(D2D1_PRIMITIVE_BLEND primitiveBlend);
        new GlobalStructures.HRESULT DrawInk(ID2D1Ink ink, ID2D1Brush brush, ID2D1InkStyle inkStyle);
        new GlobalStructures.HRESULT DrawGradientMesh(ID2D1GradientMesh gradientMesh);
        new GlobalStructures.HRESULT DrawGdiMetafile(ID2D1GdiMetafile gdiMetafile, ref D2D1_RECT_F destinationRectangle, ref D2D1_RECT_F sourceRectangle);
        new GlobalStructures.HRESULT DrawSpriteBatch(ID2D1SpriteBatch spriteBatch, uint startIndex, uint spriteCount, ID2D1Bitmap bitmap, D2D1_BITMAP_INTERPOLATION_MODE interpolationMode, D2D1_SPRITE_OPTIONS spriteOptions);
        new GlobalStructures.HRESULT SetPrimitiveBlend2(D2D1_PRIMITIVE_BLEND primitiveBlend);
        /// <summary>
        /// It has no new modifier, since the repeated ID2D1CommandSink4 list has no BlendImage.
        /// targetOffset and imageRectangle are both ref, so callers must pass variables rather than
        /// expressions.
        /// </summary>
        GlobalStructures.HRESULT BlendImage(ID2D1Image image, D2D1_BLEND_MODE blendMode, ref D2D1_POINT_2F targetOffset, ref D2D1_RECT_F imageRectangle, D2D1_INTERPOLATION_MODE interpolationMode);
    }

    /// <summary>
    /// Gathers the settings for a compute-shader step: input descriptions, output buffer format,
    /// caching, an instruction count hint, constant buffer, shader id and resource textures.
    /// </summary>
    [ComImport()]
    [Guid("5598b14b-9fd7-48b7-9bdb-8f0964eb38bc")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1ComputeInfo : ID2D1RenderInfo
    {
        /// <summary>
        /// inputIndex selects which input the description applies to.
        /// </summary>
        GlobalStructures.HRESULT SetInputDescription(uint inputIndex, D2D1_INPUT_DESCRIPTION inputDescription);
        /// <summary>
        /// Precision and channel depth together set the format of the buffer this step writes.
        /// </summary>
        GlobalStructures.HRESULT SetOutputBuffer(D2D1_BUFFER_PRECISION bufferPrecision, D2D1_CHANNEL_DEPTH channelDepth);
        void SetCached(bool isCached);
        void SetInstructionCountHint(uint instructionCount);
        /// <summary>
        /// buffer crosses as a bare address with no marshaling. The memory it points to must stay
        /// valid and unmoved for the call, and bufferCount gives its size.
        /// </summary>
        GlobalStructures.HRESULT SetComputeShaderConstantBuffer(nint buffer, uint bufferCount);
        /// <summary>
        /// The Guid is passed by reference, so the native side reads the caller's value in place
        /// rather than a copy.
        /// </summary>
        GlobalStructures.HRESULT SetComputeShader(ref System.Guid shaderId);
        /// <summary>
        /// textureIndex picks the slot that the resource texture is bound to.
        /// </summary>
        GlobalStructures.HRESULT SetResourceTexture(uint textureIndex, ID2D1ResourceTexture resourceTexture);
    }

    /// <summary>
    /// Lists the calls it makes on a transform node: reading its input count, choosing its output
    /// buffer format and turning caching on or off.
    /// </summary>
    [ComImport()]
    [Guid("1a799d8a-69f7-4e4c-9fed-437ccc6684cc")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1ConcreteTransform : ID2D1TransformNode
    {
        /// <summary>
        /// PreserveSig makes the runtime hand back the native uint as it is. Without it, the return
        /// value would be read as an HRESULT and the count lost.
        /// </summary>
        [PreserveSig]
        uint GetInputCount();
        /// <summary>
        /// Same parameter pair as ID2D1ComputeInfo.SetOutputBuffer: precision and channel depth of
        /// the output.
        /// </summary>
        GlobalStructures.HRESULT SetOutputBuffer(D2D1_BUFFER_PRECISION bufferPrecision, D2D1_CHANNEL_DEPTH channelDepth);
        void SetCached(bool isCached);
    }

    /// <summary>
    /// The device that creates device contexts and print controls and manages its own texture
    /// memory budget.
    /// </summary>
    [ComImport()]
    [Guid("47dd575d-ac05-4cdd-8049-9b02cd16f44c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Device : ID2D1Resource
    {
        /// <summary>
        /// It carries new because ID2D1Resource also declares GetFactory. The out parameter
        /// receives a wrapper around the native factory.
        /// </summary>
        new void GetFactory([Out()] out ID2D1Factory factory);
        /// <summary>
        /// options is passed by value, and the new context comes back through the out parameter as
        /// a wrapper.
        /// </summary>
        GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext deviceContext);
        /// <summary>
        /// documentTarget crosses as a raw pointer with no wrapper, so the caller must keep that
        /// object alive for the call.
        /// </summary>
        GlobalStructures.HRESULT CreatePrintControl(WIC.IWICImagingFactory wicFactory, nint documentTarget, D2D1_PRINT_CONTROL_PROPERTIES printControlProperties, [Out()] out ID2D1PrintControl printControl);
        /// <summary>
        /// The limit is given in bytes, as a 64-bit count, so values above 4 GB fit.
        /// </summary>
        void SetMaximumTextureMemory(ulong maximumInBytes);
        ulong GetMaximumTextureMemory();
        /// <summary>
        /// The default of 0 is filled in by the C# compiler at each call site. It is not part of
        /// the native signature, and callers from other languages must pass it themselves.
        /// </summary>
        void ClearResources(uint millisecondsSinceUse = 0);
    }

    /// <summary>
    /// Repeats ID2D1Device's members in order, then appends rendering priority access and a
    /// CreateDeviceContext that returns ID2D1DeviceContext1.
    /// </summary>
    [ComImport()]
    [Guid("d21768e1-23a4-4823-a14b-7c3eba85d658")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Device1 : ID2D1Device
    {
        new void GetFactory([Out()] out ID2D1Factory factory);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext deviceContext);
        new GlobalStructures.HRESULT CreatePrintControl(WIC.IWICImagingFactory wicFactory, nint documentTarget, D2D1_PRINT_CONTROL_PROPERTIES printControlProperties, [Out()] out ID2D1PrintControl printControl);
        new void SetMaximumTextureMemory(ulong maximumInBytes);
        new ulong GetMaximumTextureMemory();
        new void ClearResources(uint millisecondsSinceUse = 0);
        D2D1_RENDERING_PRIORITY GetRenderingPriority();
        void SetRenderingPriority(D2D1_RENDERING_PRIORITY renderingPriority);
        /// <summary>
        /// This overload differs from the earlier one only in its out type. C# selects it when the
        /// out variable is declared as ID2D1DeviceContext1, and each overload keeps its own slot.
        /// </summary>
        GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext1 deviceContext1);
    }

    /// <summary>
    /// Repeats ID2D1Device1's list in order, then adds a context factory for ID2D1DeviceContext2,
    /// FlushDeviceContexts and GetDxgiDevice.
    /// </summary>
    [ComImport()]
    [Guid("a44472e1-8dfb-4e60-8492-6e2861c9ca8b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Device2 : ID2D1Device1
    {
        new void GetFactory([Out()] out ID2D1Factory factory);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext deviceContext);
        new GlobalStructures.HRESULT CreatePrintControl(WIC.IWICImagingFactory wicFactory, nint documentTarget, D2D1_PRINT_CONTROL_PROPERTIES printControlProperties, [Out()] out ID2D1PrintControl printControl);
        new void SetMaximumTextureMemory(ulong maximumInBytes);
        new ulong GetMaximumTextureMemory();
        new void ClearResources(uint millisecondsSinceUse = 0);
        new D2D1_RENDERING_PRIORITY GetRenderingPriority();
        new void SetRenderingPriority(D2D1_RENDERING_PRIORITY renderingPriority);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext1 deviceContext1);
        /// <summary>
        /// Chosen by an out variable of type ID2D1DeviceContext2. The two CreateDeviceContext
        /// overloads above stay in their own earlier slots.
        /// </summary>
        GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext2 deviceContext2);
        /// <summary>
        /// The bitmap is passed as a wrapped interface; the call takes no other arguments and
        /// returns nothing to check.
        /// </summary>
        void FlushDeviceContexts(ID2D1Bitmap bitmap);
        /// <summary>
        /// It returns the DXGI device that this Direct2D device was built on, through the out
        /// parameter.
        /// </summary>
        GlobalStructures.HRESULT GetDxgiDevice([Out()] out DXGI.IDXGIDevice dxgiDevice);
    }

    /// <summary>
    /// Repeats ID2D1Device2's list in order and appends one more CreateDeviceContext overload.
    /// </summary>
    [ComImport()]
    [Guid("852f2087-802c-4037-ab60-ff2e7ee6fc01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Device3 : ID2D1Device2
    {
        new void GetFactory([Out()] out ID2D1Factory factory);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext deviceContext);
        new GlobalStructures.HRESULT CreatePrintControl(WIC.IWICImagingFactory wicFactory, nint documentTarget, D2D1_PRINT_CONTROL_PROPERTIES printControlProperties, [Out()] out ID2D1PrintControl printControl);
        new void SetMaximumTextureMemory(ulong maximumInBytes);
        new ulong GetMaximumTextureMemory();
        new void ClearResources(uint millisecondsSinceUse = 0);
        new D2D1_RENDERING_PRIORITY GetRenderingPriority();
        new void SetRenderingPriority(D2D1_RENDERING_PRIORITY renderingPriority);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext1 deviceContext1);
        new GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext2 deviceContext2);
        new void FlushDeviceContexts(ID2D1Bitmap bitmap);
        new GlobalStructures.HRESULT GetDxgiDevice([Out()] out DXGI.IDXGIDevice dxgiDevice);
        /// <summary>
        /// Selected by an out variable of type ID2D1DeviceContext3. Being last, it takes the slot
        /// after GetDxgiDevice.
        /// </summary>
        GlobalStructures.HRESULT CreateDeviceContext(D2D1_DEVICE_CONTEXT_OPTIONS options, [Out()] out ID2D1DeviceContext3 deviceContext3);
    }
}
