/*
 * Connectivity monitoring: start and stop it, read the current state, check on demand, and receive
 * change events.
 */
using System;

namespace SeltaVo.Service
{
    public interface IInternetConnectionCheckService
    {
        event EventHandler<NetworkStatusChangedEventArgs> NetworkStatusChanged;
        bool IsInternetConnected { get; }
        void Start();
        void Stop();
        bool CheckInternet();
    }
}
