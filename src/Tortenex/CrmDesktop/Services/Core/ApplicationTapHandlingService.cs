/*
 * Raises BusyStateChanged with true on Show and false on Hide; it keeps no state, so every call
 * raises the event again.
 */
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace Tortenex.CrmDesktop.Services.Core;

public class ApplicationTapHandlingService : IApplicationTapHandlingService
{
    public event EventHandler<bool> BusyStateChanged;

    public void Show()
    {
        BusyStateChanged?.Invoke(this, true);
    }

    public void Hide()
    {
        BusyStateChanged?.Invoke(this, false);
    }
}
