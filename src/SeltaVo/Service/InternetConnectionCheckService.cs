/*
 * Tracks whether the internet is reachable and raises NetworkStatusChanged to report it. Start
 * checks once and subscribes to the system NetworkAvailabilityChanged event; each such event
 * rechecks and raises NetworkStatusChanged whether or not the value changed. While disconnected, a
 * DispatcherTimer started through ThreadingUtil.RunOnUILow polls every five seconds. It raises the
 * event only on a change and stops once connected. Stop unsubscribes and stops the timer.
 */
using System;
using System.Net.NetworkInformation;
using SeltaVo.Auth;
using SeltaVo.Utils;
using Microsoft.UI.Xaml;

namespace SeltaVo.Service
{
  public class InternetConnectionCheckService : IInternetConnectionCheckService
  {
    public event EventHandler<NetworkStatusChangedEventArgs> NetworkStatusChanged;
    /// <summary>
    /// Starts false, so until Start runs, IsInternetConnected reports no connection.
    /// </summary>
    private bool _isInternetConnected = false;

    private DispatcherTimer _connectionCheckTimer;
    /// <summary>
    /// Guards creating and stopping the timer. stopConnectionChecker takes it again from inside
    /// startConnectionChecker, which works because a C# lock is reentrant on the same thread.
    /// </summary>
    private readonly object _connectionCheckTimerLock = new object();
    private const int _internetCheckSeconds = 5;

    public bool IsInternetConnected
    {
      get { return _isInternetConnected; }
    }

    public void Start()
    {
      init();
    }

    public void Stop()
    {
      NetworkChange.NetworkAvailabilityChanged -= networkInformation_NetworkStatusChanged;
      stopConnectionChecker();
    }

    private void init()
    {
      updateInternetStatus();
      NetworkChange.NetworkAvailabilityChanged -= networkInformation_NetworkStatusChanged; // remove first to be sure not subscribed
      NetworkChange.NetworkAvailabilityChanged += networkInformation_NetworkStatusChanged;
    }

    private void networkInformation_NetworkStatusChanged(object sender, NetworkAvailabilityEventArgs networkAvailabilityEventArgs)
    {
      updateInternetStatus();
      NetworkStatusChanged?.Invoke(this, new NetworkStatusChangedEventArgs(_isInternetConnected));
    }


    public bool CheckInternet()
    {
      return SeltaVo.Sync.CommFunc.IsInternet();
    }

    /// <summary>
    /// The stored status is updated on the calling thread, while the timer is started or stopped
    /// inside the work posted through RunOnUILow.
    /// </summary>
    private void updateInternetStatus()
    {
      try
      {
        _isInternetConnected = CheckInternet();
        
        ThreadingUtil.RunOnUILow(() =>
        {
          if (!_isInternetConnected)
          {
            startConnectionChecker();
          }
          else
          {
            stopConnectionChecker();
          }
        });
      }
      catch(Exception ex)
      {
        Logger.WriteException(nameof(updateInternetStatus), ex);
      }
    }

    /// <summary>
    /// Stops any running timer first, so at most one timer ticks; a stopped timer is replaced, not
    /// reused.
    /// </summary>
    private void startConnectionChecker()
    {
      lock(_connectionCheckTimerLock)
      {
        stopConnectionChecker();

        _connectionCheckTimer = new DispatcherTimer();
        _connectionCheckTimer.Tick -= connectionCheckTimer_Tick;
        _connectionCheckTimer.Tick += connectionCheckTimer_Tick;
        _connectionCheckTimer.Interval = new TimeSpan(0, 0, _internetCheckSeconds);
        _connectionCheckTimer.Start();
      }
    }

    private void stopConnectionChecker()
    {
      lock (_connectionCheckTimerLock)
      {
        if (_connectionCheckTimer != null)
        {
          _connectionCheckTimer.Stop();
          _connectionCheckTimer.Tick -= connectionCheckTimer_Tick;
        }
      }
    }

    /// <summary>
    /// Unlike the network event handler, this raises NetworkStatusChanged only when the polled
    /// value differs from the stored one.
    /// </summary>
    private void connectionCheckTimer_Tick(object sender, object e)
    {
      try
      {
        ThreadingUtil.RunOnUILow(() =>
        {
          var internetStatus = CheckInternet();
          if (_isInternetConnected != internetStatus)
          {
            _isInternetConnected = internetStatus;
            NetworkStatusChanged?.Invoke(this, new NetworkStatusChangedEventArgs(_isInternetConnected));
          }

          if (_isInternetConnected)
          {
              // only stop timer if we are connected
              stopConnectionChecker();
          }
        });
      }
      catch(Exception ex)
      {
        Logger.WriteException(nameof(connectionCheckTimer_Tick), ex);
      }
    }
  }

  public class NetworkStatusChangedEventArgs : EventArgs
  {
    public bool IsInternetConnected { get; set; }

    public NetworkStatusChangedEventArgs(bool isInternetConnected)
    {
      IsInternetConnected = isInternetConnected;
    }
  }
}
