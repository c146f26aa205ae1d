/*
 * Parameters carry a parsing status and can take another instance's values through Overlay, which
 * is shallow unless deepOverlay is passed.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

using Tortenex.CrmDesktop.Common.Features;

public interface IParameters
{
    HostAppExecutionParamsParsingStatus ParsingStatus { get; }

    void Overlay(IParameters newParams, bool deepOverlay = false);
}
