namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Each enum here starts with its neutral state so the zero value is the default.
/// </summary>
public enum ClmBorderStyles
{
    None,
    Static,
    Resizing,
}

public enum ClmSlideViewMode
{
    Normal,
    SlideSorter,
}

public enum ClmPresentState
{
    Normal,
    Present,
    Static
}

public enum ClmContentSource
{
    Legacy,
    Document,
    // Where the CLM content is read from, as the sign-in (VMPageLogin: binary files, with or without the CLM document
    // model), the media library (database, with or without models only) and the container (IocProvider: the sources
    // with the CLM document model select the document-backed presentation service) set and read it.
    BinaryFile,
    BinaryFileAndClmDocument,
    Database,
    DatabaseWithModelsOnly,
    ClmDocLib,
}

/// <summary>
/// Default leaves the choice to other settings, unlike an explicit Open or DoNotOpen.
/// </summary>
public enum ClmInitialPresenterViewState
{
    Default,
    Open,
    DoNotOpen
}

public enum ClmInitialWindowedState
{
    Default,
    Windowed,
    Fullscreen
}
