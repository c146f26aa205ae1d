/*
 * Keeps the signed-in user's name, id, tokens, session id and open vault, and publishes two
 * reactive flags: one for a user session and one for an open vault. Login results come in through
 * SetAuthResult and vault results through SetVaultAuthResult. The offline variants call these
 * setters with setEvenUponError true, so fields are taken even from a failed result. Both setters
 * write the shared session id and user name, so a vault result can overwrite values set by a
 * login.
 */
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace Tortenex.CrmDesktop.Services.Core.Auth;

public sealed class AuthProvider(): IAuthProvider
{
    /// <summary>
    /// A BehaviorSubject starts at false and replays its latest value, so a late subscriber sees
    /// the current state at once.
    /// </summary>
    private readonly BehaviorSubject<bool> _isVaultAuthenticatedSubject = new(false);
    private readonly BehaviorSubject<bool> _isAuthenticatedSubject = new(false);
        
    private string _userName;
    private string _userId;
    private string _accessToken;
    private string _refreshToken;
    private string _sessionId;
    private IUserInfoProvider _userInfoProvider;

    public IObservable<bool> IsVaultAuthenticatedObservable => _isVaultAuthenticatedSubject.AsObservable();
    public IObservable<bool> IsAuthenticatedObservable => _isAuthenticatedSubject.AsObservable();
    public bool IsAuthenticated => _isAuthenticatedSubject.Value;
    public bool IsVaultAuthenticated => _isVaultAuthenticatedSubject.Value;
    public bool IsManuallyLoggedOut { get; set; }
    public string UserName => _userName;
    public string UserId => _userId;
    public string AccessToken => _accessToken;
    public string RefreshToken => _refreshToken;
    public Vault Vault { get; private set; }
    public string SessionId => _sessionId;
    /// <summary>
    /// For user "user1" with vault id 7 this gives "user1_7", and with no vault it gives "user1_".
    /// </summary>
    public string SubFolder => UserName + "_" + Vault?.Id;
    
    public AuthProfile AuthProfile { get; private set; }

    public void SetAuthResult(AuthResult authResult, bool setEvenUponError = false)
    {
        // A null result without setEvenUponError falls to the else branch and clears the login
        // fields.
        if ((authResult?.ErrorCode == AuthErrorCode.NoError) || setEvenUponError)
        {
            // Name, id and session id keep their earlier values when the result's value fails
            // IsSomething, while the tokens below are always replaced, even with null.
            if (authResult.UserName?.IsSomething() == true)
            {
                _userName = authResult.UserName;
                UserNameForRefresh = authResult.UserName;
            }
            if (authResult.UserId.IsSomething())
            {
                _userId = authResult.UserId;
            }
            if (authResult.SessionId.IsSomething())
            {
                _sessionId = authResult.SessionId;
            }
            _accessToken = authResult.AccessToken;
            _refreshToken = authResult.RefreshToken;
            // Authenticated means a session id is present, not that the error code was NoError, so
            // a session id kept from earlier still counts.
            _isAuthenticatedSubject.OnNext(!string.IsNullOrEmpty(SessionId));
            // With setEvenUponError no session id is needed, only an open vault.
            _isVaultAuthenticatedSubject.OnNext((setEvenUponError || !string.IsNullOrEmpty(SessionId)) && Vault != null);
        }
        else
        {
            // Vault, AuthProfile and UserNameForRefresh are left as they were.
            _userName = null;
            _userId = null;
            _sessionId = null;
            _accessToken = null;
            _refreshToken = null;
            _isAuthenticatedSubject.OnNext(false);
            _isVaultAuthenticatedSubject.OnNext(false);
        }
    }

    public void SetVaultAuthResult(VaultAuthResult vaultAuthResult, bool setEvenUponError = false)
    {
        if ((vaultAuthResult?.ErrorCode == VaultAuthErrorCode.NoError) || setEvenUponError)
        {
            Vault = vaultAuthResult.Vault;
            _userInfoProvider = vaultAuthResult.UserInfoProvider;
            // A vault result without a session id keeps the one from the login.
            if (!string.IsNullOrEmpty(vaultAuthResult.SessionId))
            {
                _sessionId = vaultAuthResult.SessionId;
            }
            if (vaultAuthResult?.UserInfoProvider?.Settings?.UserName?.IsSomething() == true)
            {
                _userName = vaultAuthResult.UserInfoProvider.Settings.UserName;
                UserNameForRefresh = vaultAuthResult.UserInfoProvider.Settings.UserName;
            }
            _isVaultAuthenticatedSubject.OnNext((setEvenUponError || !string.IsNullOrEmpty(SessionId)) && Vault != null);
        }
        else
        {
            // A failed vault result only lowers the vault flag, and Vault and the login fields
            // stay set.
            _isVaultAuthenticatedSubject.OnNext(false);
        }
    }

    public void SetOfflineAuthResult(AuthResult result)
    {
        SetAuthResult(result, true);
    }

    public void SetOfflineVaultAuthResult(VaultAuthResult result)
    {
        SetVaultAuthResult(result, true);
    }
    
    public void SetAuthProfile(AuthProfile authProfile)
    {
        AuthProfile = authProfile;
    }
    
    public void ClearVaultInfo()
    {
        // No new flag value is published here, so IsVaultAuthenticated keeps its last value until
        // the next setter call.
        Vault = null;
    }

    /// <summary>
    /// After this, reading IsAuthenticated or calling a setter throws ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        _isVaultAuthenticatedSubject.Dispose();
        _isAuthenticatedSubject.Dispose();
    }
    
    /// <summary>
    /// Unlike UserName, this value survives a failed login.
    /// </summary>
    public string UserNameForRefresh { get; private set; } = string.Empty;
}
