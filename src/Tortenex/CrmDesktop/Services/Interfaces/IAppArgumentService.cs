using Tortenex.CrmDesktop.Common.CustomAppActions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Core;

namespace Tortenex.CrmDesktop.Services.Interfaces;

/// <summary>
/// Turns command line arguments into parsed values and typed launch requests.
/// </summary>
public interface IAppArgumentService : IService
{
    /// <summary>
    /// parses the application command line strings and returns them as key value pairs. 
    /// </summary>
    ParsedAppArgumentCollection ProcessArguments(string[] args);
    /// <summary>
    /// parses the application command line strings and returns them as key value pairs. 
    /// </summary>
    ParsedAppArgumentCollection ProcessArguments(IEnumerable<string> args);

    /// <summary>
    /// Takes a <see cref="AppArgumentConstants.SessionContext"/> parsed app argument  and returns an <see cref="ISessionContext"/> valid instance
    /// </summary>
    /// <returns>true if the argument was successfully parsed to  <see cref="ISessionContext"/> and false otherwise.</returns>
    bool TryParseSessionContext(ParsedAppArgument parsedAppArgument, out ISessionContext? sessionContext);

    /// <summary>
    /// Takes a <see cref="AppArgumentConstants.CustomAppAction"/> parsed app argument  and returns an <see cref="CustomAppAction"/> valid instance
    /// </summary>
    /// <returns>true if the argument was successfully parsed to  <see cref="CustomAppAction"/> and false otherwise.</returns>
    bool TryParseCustomAppAction(ParsedAppArgument parsedAppArgument, out CustomAppAction? customAppAction);

    /// <summary>
    /// Takes a activation command line argument and returns a valid <see cref="AppActivationTarget"/>
    /// </summary>
    /// <returns>true if the argument was successfully parsed to a valid <see cref="AppActivationTarget"/> and false otherwise.</returns>
    bool TryParseActivationAction(ParsedAppArgument parsedAppArgument, out AppActivationTarget dialogTarget);
}
