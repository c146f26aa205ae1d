/*
 * Provider exposing a log-out command that may be null, so callers check it before executing.
 */
using System.Reactive;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Providers
{
    public interface ILogOutProvider : IProvider
    {
        ReactiveCommand<Unit, bool>? LogOut { get; }
    }
}
