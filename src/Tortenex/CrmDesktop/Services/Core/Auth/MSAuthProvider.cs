/*
 * Holds sign-in state as a set of BehaviorSubjects, each exposed as an observable and most also as
 * a current value. SetMSAuthResult folds one authentication result into the token-invalid,
 * authenticated and initial-sign-in-failed flags. SetNotNow sets a snooze flag that a timer clears
 * at the next 3am. Dispose releases the timer and all subjects.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace Tortenex.CrmDesktop.Services.Core.Auth;
public sealed class MSAuthProvider : IMSAuthProvider
{
    // Private Fields
    private readonly BehaviorSubject<bool> _isMSAuthenticatedSubject = new(false);
    private readonly BehaviorSubject<bool> _isNotNowSubject = new(false);
    private readonly BehaviorSubject<bool> _isTokenInvalidSubject = new(false);
    private readonly BehaviorSubject<bool> _isInitialSignInFailedSubject = new(false);
    private readonly BehaviorSubject<bool> _isSyncCompletedSubject = new(false);
    /// <summary>
    /// One-shot timer that resets the not-now flag; it is replaced each time SetNotNow runs.
    /// </summary>
    private Timer? _notNowTimer;
    /// <summary>
    /// BehaviorSubjects replay their latest value, so a new subscriber immediately gets the current
    /// state.
    /// </summary>
    public IObservable<bool> IsMSAuthenticatedObservable => _isMSAuthenticatedSubject.AsObservable();
    public IObservable<bool> NotNowObservable => _isNotNowSubject.AsObservable();
    public IObservable<bool> IsTokenInvalidObservable => _isTokenInvalidSubject.AsObservable();
    public IObservable<bool> IsInitialSignInFailedObservable => _isInitialSignInFailedSubject.AsObservable();
    public IObservable<bool> IsSyncCompletedObservable => _isSyncCompletedSubject.AsObservable();
    public bool IsMSAuthenticated => _isMSAuthenticatedSubject.Value;
    public bool IsNotNow => _isNotNowSubject.Value;
    public bool IsTokenInvalid => _isTokenInvalidSubject.Value;

    public bool IsSyncReady { get; set; }
    public bool IsSyncCompleted { get; } = false;
    public bool HasUserGoneThroughInitialMS365SignIn { get; set; } = false;

    public void SetMSAuthResult(MSAuthResult authResult)
    {
        // Each subject is pushed only when its value changes, so subscribers see no repeated
        // values.
        if (IsTokenInvalid != authResult.IsTokenExpired)
        {
            _isTokenInvalidSubject.OnNext(authResult.IsTokenExpired);
        }

        if (authResult.IsAuthenticated != IsMSAuthenticated)
        {
            _isMSAuthenticatedSubject.OnNext(authResult.IsAuthenticated);
        }

        // The failed flag is set once for an unauthenticated initial request and cleared by any
        // later authenticated result; other unauthenticated results leave it as it is.
        if (authResult is not null && !authResult.IsAuthenticated && authResult.IsInitialSignInRequest)
        {
            if (!_isInitialSignInFailedSubject.Value)
            {
                // Signaling that initial sign in failed.
                // Required to let app start main flow and not wait for the initial sign in popup forever.
                _isInitialSignInFailedSubject.OnNext(true);
            }
        }
        else if (authResult.IsAuthenticated && _isInitialSignInFailedSubject.Value)
        {
            _isInitialSignInFailedSubject.OnNext(false);
        }
    }

    public void SetNotNow(bool theVal)
    {
        _isNotNowSubject.OnNext(theVal);
        // The old timer is disposed on every call, so setting false also cancels a pending reset.
        _notNowTimer?.Dispose();

        if (theVal)
        {
            DateTime aTime = DateTime.Now;
            DateTime fTime = DateTime.Today.AddHours(3); // 3am

            // Targets the next 3am local time: at 22:00 the reset fires in 5 hours, at 02:00 in 1
            // hour, and at exactly 03:00 it moves to the next day.
            if (aTime >= fTime)
            {
                fTime = fTime.AddDays(1);
            }

            TimeSpan relTime = fTime - aTime;

            _notNowTimer = new Timer(_ =>
            {
                _isNotNowSubject.OnNext(false);
            }, null, relTime, Timeout.InfiniteTimeSpan);
        }
    }

    public void SetIsSyncCompleted(bool isCompleted)
    {
        _isSyncCompletedSubject.OnNext(isCompleted);
    }

    public void Dispose()
    {
        _notNowTimer?.Dispose();
        _isMSAuthenticatedSubject.Dispose();
        _isNotNowSubject.Dispose();
        _isTokenInvalidSubject.Dispose();
        _isInitialSignInFailedSubject.Dispose();
        _isSyncCompletedSubject.Dispose();
    }
}
