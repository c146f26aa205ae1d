/*
 * Exposes Microsoft sign-in and sync state. IsMSAuthenticated, IsNotNow and IsSyncCompleted are
 * read-only here and change only through SetMSAuthResult, SetNotNow and SetIsSyncCompleted.
 * IsTokenInvalid is read-only with no setter, and the initial sign-in failure is only observable.
 */
using System;
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace Tortenex.CrmDesktop.Common.Interfaces.Auth
{
    public interface IMSAuthProvider : IProvider
    {
        IObservable<bool> IsMSAuthenticatedObservable { get; }
        IObservable<bool> NotNowObservable { get; }
        IObservable<bool> IsTokenInvalidObservable { get; }
        IObservable<bool> IsInitialSignInFailedObservable { get; }

        IObservable<bool> IsSyncCompletedObservable { get; }

        bool IsMSAuthenticated { get; }
        void SetMSAuthResult(MSAuthResult authResult);

        void SetNotNow(bool theVal);
        void SetIsSyncCompleted(bool theVal);
        bool IsNotNow { get; }
        bool IsTokenInvalid { get; }
        /// <summary>
        /// Unlike IsSyncCompleted, these two flags can be set directly and have no observable.
        /// </summary>
        bool IsSyncReady { get; set; }
        bool IsSyncCompleted { get; }

        bool HasUserGoneThroughInitialMS365SignIn { get; set; }
    }
}
