using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using DXGI;
using Direct2D;
using System.Numerics;
using System.Runtime.ConstrainedExecution;
using System.Data.SqlTypes;
using Windows.Graphics.Imaging;

// -----------------------------------------------------------
// ==========================================================
// =================== DIRECT 2D INTERFACES =================
// ==========================================================
// -----------------------------------------------------------

namespace Direct2D
{
    /// <summary>
    /// Callback sink Direct2D fills when it flattens or simplifies a geometry. Direct2D calls these
    /// slots by position, so the methods must stay in this order and the GUID must match the native
    /// IID. With PreserveSig, HRESULTs come back as values instead of being raised as exceptions.
    /// </summary>
    [ComImport]
    [Guid("2cd9069e-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SimplifiedGeometrySink
    {
        // Specifies whether the figures in the geometry should be filled using the alternate fill
        // mode or the winding fill mode.
        [PreserveSig]
        GlobalStructures.HRESULT SetFillMode(
            [In] D2D1_FILL_MODE fillMode
            );

        // Specify segments
        [PreserveSig]
        GlobalStructures.HRESULT SetSegmentFlags(
            [In] D2D1_PATH_SEGMENT vertexFlags
            );

        // Starts a new figure at the specified point.
        [PreserveSig]
        GlobalStructures.HRESULT BeginFigure(
            [In] ref D2D1_POINT_2F startPoint,
            [In] D2D1_FIGURE_BEGIN figureBegin
            );

        // Adds a single line to the current figure.
        [PreserveSig]
        GlobalStructures.HRESULT AddLines(
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] D2D1_POINT_2F[] points,
            [In] UInt32 pointsCount
            );

        // Adds a single Bi-zier curve to the current figure.
        [PreserveSig]
        GlobalStructures.HRESULT AddBeziers(
            [In] D2D1_BEZIER_SEGMENT beziers,
            [In] UInt32 beziersCount
            );

        // Ends the figure.
        [PreserveSig]
        GlobalStructures.HRESULT EndFigure(
            [In] D2D1_FIGURE_END figureEnd
            );

        // Indicates that the sink is in an error state and will return failure for all method calls.
        [PreserveSig]
        GlobalStructures.HRESULT Close();
    }

    /// <summary>
    /// Interop builds this vtable only from the members declared here, in order, so the inherited
    /// resource and brush methods are restated first. Moving any of them shifts every later slot
    /// and calls the wrong native method.
    /// </summary>
    [ComImport]
    [Guid("2cd906a9-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SolidColorBrush : ID2D1Brush, ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        void GetFactory(out ID2D1Factory factory);

        /// Sets the opacity of the brush.
        /// All pixels in the brushed area are combined with the opacity before the
        /// pixel is blended onto the bitmap.
        void SetOpacity(
            [In] float opacity
            );

        /// Set the transform that applies to this brush.
        void SetTransform(
            [In] D2D1_MATRIX_3X2_F transform
            );

        /// Return the current opacity of the brush.
        [PreserveSig]
        float GetOpacity();

        /// Return the current transform of the brush.
        void GetTransform(out D2D1_MATRIX_3X2_F transform);

        /// Set the color of the brush.
        void SetColor(
            [In] D2D1_COLOR_F color
            );

        /// Returns the color of the SolidColorBrush.
        D2D1_COLOR_F GetColor();
    }
    /// <summary>
    /// Custom effect transform that produces pixels itself instead of reading an input image. Every
    /// base-interface method is restated ahead of Draw so that Draw lands in the slot after
    /// SetRenderInfo.
    /// </summary>
    [ComImport]
    [Guid("db1800dd-0c34-4cf9-be90-31cc0a5653e1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SourceTransform : ID2D1Transform, ID2D1TransformNode
    {
        /// Returns the number of transform inputs.
        [PreserveSig]
        new UInt32 GetInputCount();

        /// Returns the required input rectangles needed to produce the given output
        /// output rectangle.
        new GlobalStructures.HRESULT MapOutputRectToInputRects(
            [In] D2D1_RECT_L outputRect,
            out D2D1_RECT_L inputRects,
            [In] UInt32 inputRectsCount
        );

        /// Given the input rects, return the area that can be filled with valid data.
        new GlobalStructures.HRESULT MapInputRectsToOutputRect(
            [In] IntPtr inputRects,
            [In] IntPtr inputOpaqueSubRects,
            [In] UInt32 inputRectCount,
            out D2D1_RECT_L outputRect,
            out D2D1_RECT_L outputOpaqueSubRect
        );

        /// Given a tranformation and a rectangle in that tranformations outputspace,
        /// return the set of rectangles that influence that output rect in the space of the
        /// input.
        new GlobalStructures.HRESULT MapInvalidRect(
            [In] UInt32 inputIndex,
            [In] D2D1_RECT_L invalidInputRect,
            out D2D1_RECT_L invalidOutputRect
        );

        /// Set the rendering information class the transform can use to assist with
        /// rendering.
        new GlobalStructures.HRESULT SetRenderInfo(
            [In] ID2D1RenderInfo renderInfo
        );

        /// Draw the image source to the target.
        [PreserveSig]
        GlobalStructures.HRESULT Draw(
            [In, MarshalAs(UnmanagedType.Interface)] ID2D1Bitmap1 target,
            [In] ref D2D1_RECT_L drawRect,
            [In] D2D1_POINT_2U targetOrigin
        );
    }
    /// <summary>
    /// Holds many sprites drawn in one call. Each stride is the byte distance between consecutive
    /// elements of its array. For tightly packed D2D1_RECT_F values (four floats) that is 16, and
    /// for a 3x2 float matrix it is 24.
    /// </summary>
    [ComImport]
    [Guid("4dc583bf-3a10-438a-8722-e9765224f1f1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SpriteBatch : ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Add a sprites to a sprite batch.
        [PreserveSig]
        GlobalStructures.HRESULT AddSprites(
            [In] UInt32 spriteCount,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] D2D1_RECT_F[] destinationRectangles,
            [In, Optional, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] D2D1_RECT_U[] sourceRectangles,
            [In, Optional, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] D2D1_COLOR_F_STRUCT[] colors,
            [In, Optional, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] D2D1_MATRIX_3X2_F_STRUCT[] transforms,
            [In] uint destinationRectanglesStride,
            [In] uint sourceRectanglesStride,
            [In] uint colorsStride,
            [In] uint transformsStride
            );

        /// Modifies the data of a range of sprites.
        [PreserveSig]
        GlobalStructures.HRESULT SetSprites(
            [In] UInt32 startIndex,
            [In] UInt32 spriteCount,
            [In, Optional, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] D2D1_RECT_F[] destinationRectangles,
            [In, Optional, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] D2D1_RECT_U[] sourceRectangles,
            [In, Optional, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] D2D1_COLOR_F_STRUCT[] colors,
            [In, Optional, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] D2D1_MATRIX_3X2_F_STRUCT[] transforms,
            [In] uint destinationRectanglesStride,
            [In] uint sourceRectanglesStride,
            [In] uint colorsStride,
            [In] uint transformsStride
            );

        /// Gets the data of a range of sprites.
        [PreserveSig]
        GlobalStructures.HRESULT GetSprites(
            [In] UInt32 startIndex,
            [In] UInt32 spriteCount,
            out IntPtr destinationRectangles,
            out IntPtr sourceRectangles,
            out IntPtr colors,
            out IntPtr transforms
            );

        /// Returns the number of sprites in this sprite batch.
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 GetSpriteCount();

        /// Remove all sprites from the sprite batch.
        void Clear();
    }
    /// <summary>
    /// Base of every SVG attribute object. Element and clone results are COM references that the
    /// runtime wrapper holds until it is released.
    /// </summary>
    [ComImport]
    [Guid("c9cdb0dd-f8c9-4e70-b7c2-301c80292c5e")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SvgAttribute : ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Retrieves the svg element associated with this attribute. If this attribute has been
        /// removed, this method returns null.
        void GetElement(out ID2D1SvgElement element);

        /// Creates a clone of the current attribute.
        [PreserveSig]
        GlobalStructures.HRESULT Clone(out ID2D1SvgAttribute attribute);

    }
    /// <summary>
    /// In-memory SVG tree. Elements and attribute objects made by its Create methods belong to this
    /// document and are only meant to be attached to elements of the same document.
    /// </summary>
    [ComImport]
    [Guid("86b88e4d-afa4-4d7b-88e4-68a51c4a0aec")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SvgDocument : ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Set the width and height of the device space the generated svg fragment will
        /// be mapped to.
        [PreserveSig]
        GlobalStructures.HRESULT SetViewportSize(
            [In] D2D1_SIZE_F viewportSize
            );

        /// Gets the width and height of the device space the generated svg fragment will
        /// be mapped to.
        D2D1_SIZE_F GetViewportSize();

        /// Set root element of the document.
        [PreserveSig]
        GlobalStructures.HRESULT SetRoot(
            [In, Optional, MarshalAs(UnmanagedType.Interface)] ID2D1SvgElement root
            );

        /// Gets the root of the document. Returns null if root is not set.
        void GetRoot(out ID2D1SvgElement root);

        /// Finds the element that has the given identifier, searching from the rootElement
        /// down the tree.
        [PreserveSig]
        GlobalStructures.HRESULT FindElementById(
            [In, MarshalAs(UnmanagedType.LPWStr)] string id,
            out ID2D1SvgElement svgElement
            );

        /// Serialize the document to the given IStream.
        [PreserveSig]
        GlobalStructures.HRESULT Serialize(
            [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream outputXmlStream,
            [In, MarshalAs(UnmanagedType.Interface)] ID2D1SvgElement subtree = null
            );

        /// Deserialize a fragment of document from an input stream atach it as a subtree
        /// in the current document.
        [PreserveSig]
        GlobalStructures.HRESULT Deserialize(
            [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream inputXmlStream,
            out ID2D1SvgElement subtree
            );

        /// Creates an ID2D1SvgPaint object to represent values for the paint server properties.
        [PreserveSig]
        GlobalStructures.HRESULT CreatePaint(
            [In] D2D1_SVG_PAINT_TYPE paintType,
            [In] D2D1_COLOR_F color,
            [In, Optional, MarshalAs(UnmanagedType.LPWStr)] string id,
            out ID2D1SvgPaint paint
            );

        /// Create an ID2D1StorkeDashArray object to represent values for stroke-dasharray property.
        [PreserveSig]
        GlobalStructures.HRESULT CreateStrokeDashArray(
            [In] D2D1_SVG_LENGTH dashes,
            [In] UInt32 dashesCount,
            out ID2D1SvgStrokeDashArray strokeDashArray
            );

        /// Creates an ID2D1SvgPointCollection object to represent values for points.
        [PreserveSig]
        GlobalStructures.HRESULT CreatePointCollection(
            [In] ref D2D1_POINT_2F points,
            [In] UInt32 pointsCount,
            out ID2D1SvgPointCollection pointCollection
            );

        /// Creates an ID2D1SvgPathData object to represent values for path data.
        [PreserveSig]
        GlobalStructures.HRESULT CreatePathData(
            [In] float segmentData,
            [In] UInt32 segmentDataCount,
            [In] D2D1_SVG_PATH_COMMAND commands,
            [In] UInt32 commandsCount,
            out ID2D1SvgPathData pathData
            );
    }
    /// <summary>
    /// Node of an SVG document tree. Names and values read through the string getters follow a
    /// length-then-buffer pattern: ask for the length first, then pass a count that includes room
    /// for the terminating null.
    /// </summary>
    [ComImport]
    [Guid("ac7b67a6-183e-49c1-a823-0ebe40b0db29")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SvgElement : ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Returns the document this element is associated with.
        void GetDocument(out ID2D1SvgDocument document);

        /// Returns the name of the element.
        [PreserveSig]
        GlobalStructures.HRESULT GetTagName(
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string name,
            [In] uint nameCount);

        /// Gets the length of tag name of the element. Useful when the client side is
        /// preparing buffers.
        [PreserveSig]
        UInt32 GetTagNameLength();

        /// Returns whether this element stores a text value as its textual content.
        [PreserveSig]
        bool IsTextContent();

        /// Returns the parent of the current element.
        void GetParent(out ID2D1SvgElement parent);

        /// Returns true if the current element has at least one child element.
        [PreserveSig]
        bool HasChildren();

        /// Returns the first child of this element.
        void GetFirstChild(out ID2D1SvgElement child);

        /// Returns the last child of this element.
        void GetLastChild(out ID2D1SvgElement child);

        /// Returns the previous child of this element.
        [PreserveSig]
        GlobalStructures.HRESULT GetPreviousChild(
            [In] ID2D1SvgElement referenceChild,
            out ID2D1SvgElement previousChild);

        /// Returns the next child of this element.
        [PreserveSig]
        GlobalStructures.HRESULT GetNextChild(
            [In] ID2D1SvgElement referenceChild,
            out ID2D1SvgElement nextChild);

        /// Create a new element and insert it before the input child.
        [PreserveSig]
        GlobalStructures.HRESULT InsertChildBefore(
            [In] ID2D1SvgElement newChild,
            [In] ID2D1SvgElement referenceChild = null);

        /// Create a new element and append it as the last child of this element.
        [PreserveSig]
        GlobalStructures.HRESULT AppendChild(
            [In] ID2D1SvgElement newChild);

        /// Create a new element and replace an existing child element.
        [PreserveSig]
        GlobalStructures.HRESULT ReplaceChild(
            [In] ID2D1SvgElement newChild,
            [In] ID2D1SvgElement oldChild);

        /// Remove a child element.
        [PreserveSig]
        GlobalStructures.HRESULT RemoveChild(
            [In] ID2D1SvgElement oldChild);

        /// Create a child element with specified tag name. This interface returns failure
        /// if the input tag name is not supported.
        [PreserveSig]
        GlobalStructures.HRESULT CreateChild(
            [In, MarshalAs(UnmanagedType.LPWStr)] string tagName,
            out ID2D1SvgElement newChild);

        /// Checks is an attribute is specified.
        [PreserveSig]
        bool IsAttributeSpecified(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            out bool inherited);

        /// Returns the count of specified (including inherited) attributes.
        [PreserveSig]
        UInt32 GetSpecifiedAttributeCount();

        /// Given an index, return the name of the specified attribute.
        [PreserveSig]
        GlobalStructures.HRESULT GetSpecifiedAttributeName(
            [In] uint index,
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string name,
            [In] uint nameCount,
            out bool inherited);

        /// Given an index, return the length of the specified attribute name.
        [PreserveSig]
        GlobalStructures.HRESULT GetSpecifiedAttributeNameLength(
            [In] uint index,
            out uint nameLength,
            out bool inherited);

        /// Remove a specified attribute.
        [PreserveSig]
        GlobalStructures.HRESULT RemoveAttribute(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name);

        /// Set the svg tag's text value (aka inner text). String is specified in UTF16.
        [PreserveSig]
        GlobalStructures.HRESULT SetTextValue(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            [In] uint nameCount);

        /// Get text value of the element.
        [PreserveSig]
        GlobalStructures.HRESULT GetTextValue(
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string name,
            [In] uint nameCount);

        /// Get the text value length of the element. Useful when the client side is
        /// preparing buffers.
        [PreserveSig]
        UInt32 GetTextValueLength();

        /// The name of the attribute to be set.
        [PreserveSig]
        GlobalStructures.HRESULT SetAttributeValue(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            [In] D2D1_SVG_ATTRIBUTE_STRING_TYPE type,
            [In, MarshalAs(UnmanagedType.LPWStr)] string value);

        /// Get the attribute's value with the specified name. This method returns
        /// the value of inherited attribute if the attribute is not specified at this element.
        [PreserveSig]
        GlobalStructures.HRESULT GetAttributeValue(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            [In] D2D1_SVG_ATTRIBUTE_STRING_TYPE type,
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string value,
            [In] UInt32 valueCount);

        /// Get the length of an attribute's value string.
        [PreserveSig]
        GlobalStructures.HRESULT GetAttributeValueLength(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            [In] D2D1_SVG_ATTRIBUTE_STRING_TYPE type,
            out uint valueLength);

        /// set a POD value for a specified attribute. Input value will be copied into the element.
        [PreserveSig]
        GlobalStructures.HRESULT SetAttributeValue(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            [In] D2D1_SVG_ATTRIBUTE_POD_TYPE type,
            [In] IntPtr value,
            [In] uint valueSizeInBytes);

        /// Gets a POD value from a specified attribute.
        [PreserveSig]
        GlobalStructures.HRESULT GetAttributeValue(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            [In] D2D1_SVG_ATTRIBUTE_POD_TYPE type,
            [Out] out IntPtr value,
            [In] uint valueSizeInBytes);

        /// Set the value of a specified attribute as an SVG object.
        [PreserveSig]
        GlobalStructures.HRESULT SetAttributeValue(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            [In, MarshalAs(UnmanagedType.Interface)] ID2D1SvgAttribute value);
        /// Get the value of a specified attribute as an SVG object.
        [PreserveSig]
        GlobalStructures.HRESULT GetAttributeValue(
            [In, MarshalAs(UnmanagedType.LPWStr)] string name,
            [In] ref Guid riid,
            [Out] out IntPtr value);
    }
    /// <summary>
    /// Fill and stroke used when drawing glyphs, such as SVG-in-font glyphs. The default arguments
    /// mean one-unit-wide, undashed strokes unless the caller passes values.
    /// </summary>
    [ComImport]
    [Guid("af671749-d241-4db8-8e41-dcc2e5c1a438")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SvgGlyphStyle : ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Sets a brush to paint the glyph's fill.
        [PreserveSig]
        GlobalStructures.HRESULT SetFill(ID2D1Brush brush);

        /// Gets the brush used to paint the glyph's fill.
        void GetFill(out ID2D1Brush brush);


        /// Sets a brush and associated properties to paint the glyph's stroke.
        [PreserveSig]
        GlobalStructures.HRESULT SetStroke(
            [In, Optional, MarshalAs(UnmanagedType.Interface)] ID2D1Brush brush,
            [In] float strokeWidth = 1f,
            [In] float dashes = 0f,
            [In] uint dashesCount = 0,
            [In] float dashOffset = 1f);

        /// Returns the number of dashes in the stroke's dash pattern.
        [PreserveSig]
        uint GetStrokeDashesCount();

        /// Gets the properties of the brush used to paint the glyph's stroke.
        [PreserveSig]
        void GetStroke(
            [Out] out ID2D1Brush brush,
            [Out] out float strokeWidth,
            [Out] out float dashes,
            [Out] uint dashesCount,
            [Out] out float dashOffset);
    }

    /// <summary>
    /// Paint server value for fill or stroke. Setting a color or an id also changes the paint type,
    /// so read GetPaintType before relying on GetColor or GetId.
    /// </summary>
    [ComImport]
    [Guid("d59bab0a-68a2-455b-a5dc-9eb2854e2490")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SvgPaint : ID2D1SvgAttribute, ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Retrieves the svg element associated with this attribute. If this attribute has been
        /// removed, this method returns null.
        new void GetElement(out ID2D1SvgElement element);

        /// Creates a clone of the current attribute.
        [PreserveSig]
        new GlobalStructures.HRESULT Clone(out ID2D1SvgAttribute attribute);

        /// sets the svg attribute to default "none".
        [PreserveSig]
        GlobalStructures.HRESULT SetPaintType([In] D2D1_SVG_PAINT_TYPE paintType);

        /// Returns the paint type of this paint attribute.
        [PreserveSig]
        D2D1_SVG_PAINT_TYPE GetPaintType();

        /// Sets the color of this paint attribute. The paint type is automatically
        /// set to color whenver this method is called.
        [PreserveSig]
        GlobalStructures.HRESULT SetColor([In] D2D1_COLOR_F color);

        /// Retrieves the color of this paint attribute. The return value is undefined if the
        /// paint type of this attribtue is not COLOR.
        [PreserveSig]
        void GetColor(out D2D1_COLOR_F color);

        /// Sets the id of this paint attribute. The paint type is automatically
        /// set to color whenver this method is called.
        [PreserveSig]
        GlobalStructures.HRESULT SetId([In, MarshalAs(UnmanagedType.LPWStr)] string id);

        /// Retrieves the ID of this paint attribute. The return value is undefined if the
        /// paint type of this attribtue is not IRI.
        [PreserveSig]
        GlobalStructures.HRESULT GetId(
            [Out, MarshalAs(UnmanagedType.LPWStr)] out string id,
            uint idCount);

        /// Returns the length of the ID of this paint attribute. Useful when the client is preparing
        /// buffers for GetId.
        [PreserveSig]
        UInt32 GetIdLength();
    }

    /// <summary>
    /// Path data held as two parallel collections: float segment data and path commands. Each
    /// command uses a fixed number of floats, so the two must be edited together to keep the path
    /// valid.
    /// </summary>
    [ComImport]
    [Guid("c095e4f4-bb98-43d6-9745-4d1b84ec9888")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SvgPathData : ID2D1SvgAttribute, ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Retrieves the svg element associated with this attribute. If this attribute has been
        /// removed, this method returns null.
        new void GetElement(out ID2D1SvgElement element);

        /// Creates a clone of the current attribute.
        [PreserveSig]
        new GlobalStructures.HRESULT Clone(out ID2D1SvgAttribute attribute);

        /// Removes dataCount number of elements from the end of the original collection.
        [PreserveSig]
        GlobalStructures.HRESULT RemoveSegmentDataAtEnd(
            [In] UInt32 dataCount);

        /// Updates the specified data at the specified start index.
        [PreserveSig]
        GlobalStructures.HRESULT UpdateSegmentData(
            [In] float data,
            [In] uint dataCount,
            [In] uint startIndex = 0);

        /// Copies number of dataCount elements at the specified start index to the target data buffer.
        [PreserveSig]
        GlobalStructures.HRESULT GetSegmentData(
            [Out] out float data,
            [In] uint dataCount,
            [In] uint startIndex = 0);

        /// Gets the number of data of the path data.
        [PreserveSig]
        uint GetSegmentDataCount();

        /// Removes commandsCount number of elements from the end of the original command collection.
        [PreserveSig]
        GlobalStructures.HRESULT RemoveCommandsAtEnd(
            [In] UInt32 commandsCount);

        /// Updates the specified commands at the specified start index.
        [PreserveSig]
        GlobalStructures.HRESULT UpdateCommands(
            [In] D2D1_SVG_PATH_COMMAND commands,
            [In] uint commandsCount,
            [In] uint startIndex = 0);

        /// Copies number of commandsCount elements at the specified start index to the target data buffer.
        [PreserveSig]
        GlobalStructures.HRESULT GetCommands(
            [Out] out D2D1_SVG_PATH_COMMAND commands,
            [In] uint commandsCount,
            [In] uint startIndex = 0);

        /// Gets the number of commands of the path data.
        [PreserveSig]
        uint GetCommandsCount();

        /// Converts the path data to a path geometry
        [PreserveSig]
        GlobalStructures.HRESULT CreatePathGeometry(
            [In] D2D1_FILL_MODE fillMode,
            out ID2D1PathGeometry1 pathGeometry);
    }

    /// <summary>
    /// Point list for polyline and polygon attributes. startIndex plus pointsCount must stay within
    /// GetPointsCount for the Get and Update calls.
    /// </summary>
    [ComImport]
    [Guid("9dbe4c0d-3572-4dd9-9825-5530813bb712")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SvgPointCollection : ID2D1SvgAttribute, ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Retrieves the svg element associated with this attribute. If this attribute has been
        /// removed, this method returns null.
        new void GetElement(out ID2D1SvgElement element);

        /// Creates a clone of the current attribute.
        [PreserveSig]
        new GlobalStructures.HRESULT Clone(out ID2D1SvgAttribute attribute);

        /// Removes number of pointsCount points from the end of the point collection.
        [PreserveSig]
        GlobalStructures.HRESULT RemovePointsAtEnd(UInt32 pointsCount);

        /// Updates a range of number of pointsCount poitns to the point collection from the start index.
        [PreserveSig]
        GlobalStructures.HRESULT UpdatePoints(
            [In] ref D2D1_POINT_2F points,
            [In] uint pointsCount,
            [In] uint startIndex = 0);

        /// Gets a range of number of pointsCount points from the point collection from the start index.
        [PreserveSig]
        GlobalStructures.HRESULT GetPoints(
            [Out] out D2D1_POINT_2F points,
            [In] uint pointsCount,
            [In] uint startIndex = 0);

        /// Gets the number of points in the point collection.
        [PreserveSig]
        UInt32 GetPointsCount();
    }

    /// <summary>
    /// Dash pattern for stroke-dasharray. The float overloads and the D2D1_SVG_LENGTH overloads
    /// view the same entries, so a dash changed through one is seen through the other.
    /// </summary>
    [ComImport]
    [Guid("f1c0ca52-92a3-4f00-b4ce-f35691efd9d9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1SvgStrokeDashArray : ID2D1SvgAttribute, ID2D1Resource
    {
        /// Returns the factory that was used to create this resource.
        new void GetFactory(out ID2D1Factory factory);

        /// Retrieves the svg element associated with this attribute. If this attribute has been
        /// removed, this method returns null.
        new void GetElement(out ID2D1SvgElement element);

        /// Creates a clone of the current attribute.
        [PreserveSig]
        new GlobalStructures.HRESULT Clone(out ID2D1SvgAttribute attribute);

        /// Removes number of dashesCount elements from the end of the dash array.
        [PreserveSig]
        GlobalStructures.HRESULT RemoveDashesAtEnd(
            [In] UInt32 dashesCount);

        /// Updates a range of dashes in the dash array.
        [PreserveSig]
        GlobalStructures.HRESULT UpdateDashes(
            [In] float dashes,
            [In] uint dashesCount,
            [In] uint startIndex = 0);

        /// Updates a range of dashes in the dash array.
        [PreserveSig]
        GlobalStructures.HRESULT UpdateDashes(
            [In] D2D1_SVG_LENGTH dashes,
            [In] uint dashesCount,
            [In] uint startIndex = 0);

        /// Gets a range of dashes in the dash array.
        [PreserveSig]
        GlobalStructures.HRESULT GetDashes(
            [Out] out float dashes,
            [In] uint dashesCount,
            [In] uint startIndex = 0);
        /// Gets a range of dashes in the dash array.
        [PreserveSig]
        GlobalStructures.HRESULT GetDashes(
            [Out] out D2D1_SVG_LENGTH dashes,
            [In] uint dashesCount,
            [In] uint startIndex = 0);

        /// Gets the number of dashes in the dash array.
        [PreserveSig]
        uint GetDashesCount();
    }

    /// <summary>
    /// Receives the triangles produced when a geometry is tessellated. Direct2D calls these slots
    /// by position, so the order must match the native interface.
    /// </summary>
    [ComImport]
    [Guid("2cd906c1-12e2-11dc-9fed-001143a055f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1TessellationSink
    {
        // Adds the given filled triangles to the internal tessellation.
        [PreserveSig]
        void AddTriangles(
            [In] D2D1_TRIANGLE triangles,
            [In] uint trianglesCount
            );

        // Indicates that the sink is in an error state and will return failure for all method calls. 
        [PreserveSig]
        void Close();
    }
    /// <summary>
    /// Transform node of a custom effect that maps rectangles between its input space and output
    /// space. The base member is restated first so the slots that follow line up.
    /// </summary>
    [ComImport]
    [Guid("ef1a287d-342a-4f76-8fdb-da0d6ea9f92b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1Transform : ID2D1TransformNode
    {
        /// Returns the number of transform inputs. 
        [PreserveSig]
        new UInt32 GetInputCount();

        /// Returns the required input rectangles needed to produce the given output
        /// output rectangle.
        [PreserveSig]
        new GlobalStructures.HRESULT MapOutputRectToInputRects(
            [In] D2D1_RECT_L outputRect,
            out D2D1_RECT_L inputRects,
            [In] uint inputRectsCount
        );

        /// Given the input rects, return the area that can be filled with valid data.
        [PreserveSig]
        new GlobalStructures.HRESULT MapInputRectsToOutputRect(
            [In] IntPtr inputRects,
            [In] IntPtr inputOpaqueSubRects,
            [In] uint inputRectCount,
            out D2D1_RECT_L outputRect,
            out D2D1_RECT_L outputOpaqueSubRect
        );

        /// Given a tranformation and a rectangle in that tranformations outputspace,
        /// return the set of rectangles that influence that output rect in the space of the
        /// input.
        [PreserveSig]
        new GlobalStructures.HRESULT MapInvalidRect(
            [In] uint inputIndex,
            [In] D2D1_RECT_L invalidInputRect,
            out D2D1_RECT_L invalidOutputRect
        );
    }
    /// <summary>
    /// Lets an effect describe how its transform nodes connect during render setup. Calls that add,
    /// remove or connect nodes must be made before the graph is used to render.
    /// </summary>
    [ComImport]
    [Guid("13d29038-c3e6-4034-9081-13b53a417992")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1TransformGraph
    {
        /// <summary>
        /// Number of inputs the owning effect exposes. ConnectToEffectInput indexes must be below
        /// this value.
        /// </summary>
        [PreserveSig]
        UInt32 GetInputCount();

        /// <summary>
        /// Replaces the whole graph with one node that is wired straight to the effect inputs and
        /// output.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT SetSingleTransformNode(
            [In] ID2D1TransformNode node
        );

        /// <summary>
        /// A node must be added here before it can be connected or chosen as the output.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT AddNode(
            [In] ID2D1TransformNode node
        );

        /// <summary>
        /// Removing a node also drops the connections that reference it.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT RemoveNode(
            [In] ID2D1TransformNode node
        );

        /// <summary>
        /// The node whose result becomes the effect's output. It must already have been added to
        /// the graph.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT SetOutputNode(
            [In] ID2D1TransformNode node
        );

        /// <summary>
        /// Feeds fromNode's output into input toNodeInputIndex of toNode. Both nodes must already
        /// be in the graph.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT ConnectNode(
            [In] ID2D1TransformNode fromNode,
            [In] ID2D1TransformNode toNode,
            [In] uint toNodeInputIndex
        );

        /// <summary>
        /// Routes effect input toEffectInputIndex into input toNodeInputIndex of the node.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT ConnectToEffectInput(
            [In] uint toEffectInputIndex,
            [In] ID2D1TransformNode node,
            [In] uint toNodeInputIndex
        );

        /// <summary>
        /// Removes all nodes and connections, leaving an empty graph to rebuild.
        /// </summary>
        void Clear();

        /// <summary>
        /// Makes the effect output its input at effectInputIndex unchanged, bypassing every
        /// transform.
        /// </summary>
        GlobalStructures.HRESULT SetPassthroughGraph(
            [In] uint effectInputIndex
        );
    }
    /// <summary>
    /// Root of all transform node kinds. Its single slot must stay first, because derived
    /// interfaces restate it ahead of their own methods.
    /// </summary>
    [ComImport]
    [Guid("b2efe1e7-729f-4102-949f-505fa21bf666")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1TransformNode
    {
        /// <summary>
        /// Number of inputs this node accepts. Connection indexes must be below it.
        /// </summary>
        [PreserveSig]
        uint GetInputCount();
    }
    /// <summary>
    /// Image source drawn with a transform applied. The properties it reports are the ones fixed
    /// when it was created.
    /// </summary>
    [ComImport]
    [Guid("7f1f79e5-2796-416c-8f55-700f911445e5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1TransformedImageSource : ID2D1Image, ID2D1Resource
    {
        /// <summary>
        /// Returns the factory that was used to create this resource.
        /// </summary>
        new void GetFactory(out ID2D1Factory factory);

        /// <summary>
        /// Retrieves the image source
        /// </summary>
        void GetSource(out ID2D1ImageSource imageSource);

        /// <summary>
        /// Get the properties of the transform image source
        /// </summary>
        void GetProperties(out D2D1_TRANSFORMED_IMAGE_SOURCE_PROPERTIES properties);
    }
    /// <summary>
    /// Vertex data for a custom effect's vertex shader.
    /// </summary>
    [ComImport]
    [Guid("9b8b1336-00a5-4668-92b7-ced5d8bf9b7b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID2D1VertexBuffer
    {
        /// <summary>
        /// The pointer is only valid until Unmap. Writes must stay within bufferSize bytes, and
        /// every successful Map needs a matching Unmap before the buffer is used to draw.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Map(
            [Out] out IntPtr data,
            [In] UInt32 bufferSize
        );

        /// <summary>
        /// Ends the mapping begun by Map. The data pointer must not be used after this call.
        /// </summary>
        [PreserveSig]
        GlobalStructures.HRESULT Unmap();
    }

    /// <summary>
    /// Base of Direct3D queries, predicates and counters. The device child methods are restated
    /// first so GetDataSize keeps its native slot. GetDevice returns an add-ref'd raw pointer that
    /// the caller must release.
    /// </summary>
    [ComImport]
    [Guid("4b35d0cd-1e15-4258-9c98-1b1333f6dd3b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID3D11Asynchronous : ID3D11DeviceChild
    {
        // Return the DirectX device associated with this object.
        [PreserveSig]
        new void GetDevice(out IntPtr /* ID3D11Device** */ ppDevice);

        // Get a pointer to the data stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT GetPrivateData(
            [In] ref Guid guid,
            [In, Out] ref uint pDataSize,
            [Out] out IntPtr /* void * */ pData);

        // Set the data to be stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateData(
            [In] ref Guid guid,
            [In] uint DataSize,
            [In] IntPtr /* void * */ pData);

        // Set an add-ref'ed pointer to an interface in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateDataInterface(
            [In] ref Guid guid,
            [In] IntPtr /* ID3D11Device* */ pData);

        // Get the size of the resulting query data.
        [PreserveSig]
        uint GetDataSize();
    }

    /// <summary>
    /// Blend state object whose description cannot change after creation. The device pointer from
    /// GetDevice is add-ref'd and has to be released by the caller.
    /// </summary>
    [ComImport]
    [Guid("75b68faa-347d-4159-8f45-a0640f01cd9a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID3D11BlendState : ID3D11DeviceChild
    {
        // Return the DirectX device associated with this object.
        [PreserveSig]
        new void GetDevice(out IntPtr /* ID3D11Device** */ ppDevice);

        // Get a pointer to the data stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT GetPrivateData(
            [In] ref Guid guid,
            [In, Out] ref uint pDataSize,
            [Out] out IntPtr /* void * */ pData);

        // Set the data to be stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateData(
            [In] ref Guid guid,
            [In] uint DataSize,
            [In] IntPtr /* void * */ pData);

        // Set an add-ref'ed pointer to an interface in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateDataInterface(
            [In] ref Guid guid,
            [In] IntPtr /* ID3D11Device* */ pData);

        // Get the blend-state description.
        [PreserveSig]
        void GetDesc(out D3D11_BLEND_DESC /* D3D11_BLEND_DESC* */ pDesc);
    }

    /// <summary>
    /// Direct3D buffer resource. The device child and resource methods are restated in native order
    /// ahead of GetDesc. GetDevice hands back an add-ref'd pointer the caller must release.
    /// </summary>
    [ComImport]
    [Guid("48570b85-d1ee-4fcd-a250-eb350722b037")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID3D11Buffer : ID3D11Resource
    {
        // Return the DirectX device associated with this object.
        [PreserveSig]
        new void GetDevice(out IntPtr /* ID3D11Device**  */ ppDevice);

        // Get a pointer to the data stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT GetPrivateData(
            [In] ref Guid guid,
            [In, Out] ref uint pDataSize,
            [Out] out IntPtr /* void * */ pData);

        // Set the data to be stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateData(
            [In] ref Guid guid,
            [In] uint DataSize,
            [In] IntPtr /* void * */ pData);

        // Set an add-ref'ed pointer to an interface in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateDataInterface(
            [In] ref Guid guid,
            [In] IntPtr /* ID3D11Device* */ pData);

        // Get the type of the resource.
        [PreserveSig]
        new void GetType(out D3D11_RESOURCE_DIMENSION /* D3D11_RESOURCE_DIMENSION* */ pResourceDimension);

        // Set the eviction priority of a resource.
        [PreserveSig]
        new void SetEvictionPriority(
            [In] uint EvictionPriority);

        // Gets the eviction priority of the resource.
        [PreserveSig]
        new uint GetEvictionPriority();

        // Get the buffer description.
        [PreserveSig]
        void GetDesc(out D3D11_BUFFER_DESC /* D3D11_BUFFER_DESC* */ pDesc);
    }

    /// <summary>
    /// Instance of an HLSL class used for dynamic shader linkage. The buffer-length arguments are
    /// in and out: they pass the buffer size in and return the size needed.
    /// </summary>
    [ComImport]
    [Guid("a6cd7faa-b0b7-4a2f-9436-8662a65797cb")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID3D11ClassInstance : ID3D11DeviceChild
    {
        // Return the DirectX device associated with this object.
        [PreserveSig]
        new void GetDevice(out IntPtr /* ID3D11Device** */ ppDevice);

        // Get a pointer to the data stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT GetPrivateData(
            [In] ref Guid guid,
            [In, Out] ref uint pDataSize,
            [Out] out IntPtr /* void * */ pData);

        // Set the data to be stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateData(
            [In] ref Guid guid,
            [In] uint DataSize,
            [In] IntPtr /* void * */ pData);

        // Set an add-ref'ed pointer to an interface in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateDataInterface(
            [In] ref Guid guid,
            [In] IntPtr /* ID3D11Device* */ pData);

        // Return the class linkage object associated with the class instance.
        [PreserveSig]
        void GetClassLinkage(
            [Out] out ID3D11ClassLinkage ppLinkage);

        // Return information about other interfaces in a class instance.
        [PreserveSig]
        void GetDesc(out D3D11_CLASS_INSTANCE_DESC /* D3D11_CLASS_INSTANCE_DESC */ pDesc);

        // Get the fully decorated name of this interface instance.
        [PreserveSig]
        void GetInstanceName(
            [Out] out StringBuilder /* char* */ pInstanceName,
            [In, Out] ref uint /* SIZE_T* */ pBufferLength);

        // Get the fully decorated type name of this interface instance.
        [PreserveSig]
        void GetTypeName(
            [Out] out StringBuilder /* char* */ pTypeName,
            [In, Out] ref uint /* SIZE_T* */ pBufferLength);
    }

    /// <summary>
    /// Shares types and instances across shaders for dynamic linkage. The offsets passed to
    /// CreateClassInstance are counted in the constant buffer, vector, texture and sampler slots of
    /// the shader that uses the instance.
    /// </summary>
    [ComImport]
    [Guid("ddf57cba-9543-46e4-a12b-f207a0fe7fed")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID3D11ClassLinkage : ID3D11DeviceChild
    {
        // Return the DirectX device associated with this object.
        [PreserveSig]
        new void GetDevice(out IntPtr /* ID3D11Device** */ ppDevice);

        // Get a pointer to the data stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT GetPrivateData(
            [In] ref Guid guid,
            [In, Out] ref uint pDataSize,
            [Out] out IntPtr /* void * */ pData);

        // Set the data to be stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateData(
            [In] ref Guid guid,
            [In] uint DataSize,
            [In] IntPtr /* void * */ pData);

        // Set an add-ref'ed pointer to an interface in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateDataInterface(
            [In] ref Guid guid,
            [In] IntPtr /* ID3D11Device* */ pData);

        // Retrieves a interface by name from the shader blob.
        [PreserveSig]
        GlobalStructures.HRESULT GetClassInstance(
            [In] string pClassInstanceName,
            uint InstanceIndex,
            [Out] out ID3D11ClassInstance ppInstance);

        // Get a class instance object that supports the specified interface within
        // a shader blob.
        [PreserveSig]
        GlobalStructures.HRESULT CreateClassInstance(
            [In] string pClassTypeName,
            uint ConstantBufferOffset,
            uint ConstantVectorOffset,
            uint TextureOffset,
            uint SamplerOffset,
            [Out] out ID3D11ClassInstance ppInstance);
    }

    /// <summary>
    /// Recorded list of commands from a deferred context, replayed later on the immediate context.
    /// The device child methods come first so that GetContextFlags keeps its native slot.
    /// </summary>
    [ComImport]
    [Guid("a24bc4d1-769e-43f7-8013-98ff566c18e2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ID3D11CommandList : ID3D11DeviceChild
    {
        // Return the DirectX device associated with this object.
        [PreserveSig]
        new void GetDevice(out IntPtr /* ID3D11Device** */ ppDevice);

        // Get a pointer to the data stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT GetPrivateData(
            [In] ref Guid guid,
            [In, Out] ref uint pDataSize,
            [Out] out IntPtr /* void * */ pData);

        // Set the data to be stored in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateData(
            [In] ref Guid guid,
            [In] uint DataSize,
            [In] IntPtr /* void * */ pData);

        // Set an add-ref'ed pointer to an interface in another interface.
        [PreserveSig]
        new GlobalStructures.HRESULT SetPrivateDataInterface(
            [In] ref Guid guid,
            [In] IntPtr /* ID3D11Device* */ pData);

        // Returns TRUE if the context was created with flags that make the
        // resulting command list singlethreaded (such as 0), or returns
        // FALSE if the context was created with flags that make the resulting
        // command list free-threaded (not implemented yet).
        [PreserveSig]
        uint GetContextFlags();
    }
}
