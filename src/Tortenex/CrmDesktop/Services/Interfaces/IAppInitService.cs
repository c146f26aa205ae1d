/*
 * Contract for app startup: initialisation from parsed arguments, the main flow, media actions,
 * update restarts and opening the media library; disposable.
 */
using Tortenex.CrmDesktop.Common.CustomAppActions;
using Tortenex.CrmDesktop.Common.Models.Core;

namespace Tortenex.CrmDesktop.Services.Interfaces;

public interface IAppInitService : IDisposable
{
    Task<bool> Initialize(ParsedAppArgumentCollection? parsedAppArguments);

    Task<bool> ExecuteMainFlow(ParsedAppArgumentCollection parsedArgs);

    Task ExecuteClmMediaAction(ClmMediaCustomAppAction customAppAction);

    Task<System.Diagnostics.Process?> ScheduleUpdateRestart();

    Task ShowMediaLibrary();
}
