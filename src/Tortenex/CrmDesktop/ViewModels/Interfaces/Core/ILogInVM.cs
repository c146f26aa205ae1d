/*
 * Declares the login view model's contract: ReactiveUI commands for log-out, quit, window moves
 * and turning a ParsedAppArgument into an IAuthContext. It also exposes the token service and
 * calls to re-authenticate or to restart with a new argument collection.
 */
using System.Reactive;
using System.Threading.Tasks;
using Prism.Ioc;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Core
{
    public interface ILogInVM
    {
        ReactiveCommand<Unit, bool> LogOut { get; }

        ReactiveCommand<Unit, bool> Quit { get; }

        ReactiveCommand<Unit, Unit> WindowMoved { get; }

        ReactiveCommand<ParsedAppArgument, IAuthContext> GetUserAndVSessionData { get; }

        ITokenService TokenService { get; }


        Task<bool> AttemptReauthenticate();
        void RestartWithParams(ParsedAppArgumentCollection parsedAppArgs);
    }
}
