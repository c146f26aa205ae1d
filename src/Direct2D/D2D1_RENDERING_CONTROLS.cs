namespace Direct2D;

/// <summary>Allows changing the fine-grain rendering controls for the render target.</summary>
public struct D2D1_RENDERING_CONTROLS
{
    /// <summary>The precision of the compositing surface or surface described by the render target.</summary>
    public D2D1_BUFFER_PRECISION bufferPrecision;

    /// <summary>Tile size hint dimensions of the render target.</summary>
    public D2D1_SIZE_U tileSize;
}
