/*
 * Show and Hide drive the service; BusyStateChanged passes a bool to subscribers.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System;

public interface IApplicationTapHandlingService
{
    event EventHandler<bool> BusyStateChanged;

    void Show();

    void Hide();
}
