/*
 * Takes disposables, such as Rx subscriptions, for the implementer to hold and dispose.
 */
using System;

namespace Tortenex.CrmDesktop.Common.Interfaces
{
    public interface IRxDisposer
    {
        void AddRxDisposable(IDisposable disposable);
    }
}
