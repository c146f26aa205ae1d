/*
 * Keeps authentication tokens for one user in an in-memory cache, which the token properties read,
 * backed by Windows Credential Manager entries. Stored secrets are DPAPI-encrypted with
 * current-user scope and then Base64-encoded. Initialize must run first with a domain that parses
 * as a URI; until then retrieval returns null, nothing is written to the store, and per-user
 * deletion returns false. Retrieval and storage fill the cache, and deletion empties it. Every
 * Credential Manager call runs on a pool thread under one shared lock, and the access token is
 * never written to the store.
 */
using Meziantou.Framework.Win32;
using CredentialType = MelneDor.Common.Applications.CredentialType;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Core;

public class AuthTokenService : IAuthTokenService, IService
{
    /// <summary>
    /// Only IsInitialized reads this value. The names actually stored are built separately by
    /// BuildCredentialName, which adds a prefix and a type segment.
    /// </summary>
    private string CredentialName { get; set; }
    private ILogWrapper Logger { get; }

    /// <summary>
    /// Serializes every read, write, enumerate and delete against Credential Manager across all
    /// methods of this instance.
    /// </summary>
    private readonly object _credentialManagerLock = new();
    
    private byte[] _salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    /// <summary>
    /// Only these three types are ever persisted, and both delete methods iterate these keys or
    /// values. Any type passed to BuildCredentialName must be a key here, or the indexer throws.
    /// </summary>
    private readonly IReadOnlyDictionary<CredentialType, string> _credentialPathSegments = new Dictionary<CredentialType, string>()
    {
        { CredentialType.RefreshToken, "refresh-token" },
        { CredentialType.SessionRenewalToken, "session-renewal-token" },
        { CredentialType.DeviceId, "device-id" }
    };
    /// <summary>
    /// Filled by successful retrieves and non-blank stores, and emptied by deletes. The properties
    /// below read only this cache and never touch the store.
    /// </summary>
    private ConcurrentDictionary<CredentialType, string> _tokens = new ConcurrentDictionary<CredentialType, string>();
    
    public string AuthorizationDomain { get; private set; }
    public string Username { get; private set; }
    /// <summary>
    /// Returns an empty string until the type has been stored or retrieved in this session.
    /// </summary>
    public string AccessToken => GetTokenOrEmptyString(CredentialType.AccessToken);
    public string RefreshToken => GetTokenOrEmptyString(CredentialType.RefreshToken);
    public string DeviceId => GetTokenOrEmptyString(CredentialType.DeviceId);
    public string SessionRenewalToken => GetTokenOrEmptyString(CredentialType.SessionRenewalToken);
    public bool IsInitialized => !string.IsNullOrEmpty(CredentialName);
    
    public AuthTokenService(ILogWrapper logger)
    {
        Logger = logger.ThrowIfNull();
    }

    /// <summary>
    /// If the domain is not an absolute URI, the Uri constructor throws and CredentialName becomes
    /// null. IsInitialized then stays false, so every store-backed call turns into a no-op.
    /// </summary>
    public void Initialize(string authDomain, string username)
    {
        AuthorizationDomain = authDomain;
        Username = username;

        try
        {
            CredentialName = new Uri(AuthorizationDomain).Host + "/" + Username;
        }
        catch
        {
            CredentialName = null;
        }
    }

    /// <summary>
    /// Reads the store, not the cache, so it reflects what persists across sessions. A successful
    /// read also caches the token.
    /// </summary>
    public async Task<bool> CheckRefreshTokenAsync() => !string.IsNullOrEmpty(await RetrieveCredentialAsync(CredentialType.RefreshToken));

    /// <summary>
    /// Returns null when not initialized, when no entry exists, or when any step fails; failures
    /// are logged. The chain is: read the secret under the lock, Base64-decode it, DPAPI-unprotect
    /// it, UTF-16-decode it, then cache it. Decoding happens outside the lock, so only the store
    /// access is serialized.
    /// </summary>
    public async Task<string> RetrieveCredentialAsync(CredentialType credentialType)
    {
        if (!IsInitialized)
        {
            return null;
        }
        
        return await Task.Run(() =>
        {
            string retVal = null;
            
            try
            {
                string base64EncodedCredential = null;
                
                lock (_credentialManagerLock)
                {
                    string credentialName = BuildCredentialName(credentialType);
                
                    if (!string.IsNullOrEmpty(credentialName))
                    {
                        var credential = CredentialManager.ReadCredential(credentialName);
                        base64EncodedCredential = credential?.Password;
                    }
                }
    
                if (!string.IsNullOrWhiteSpace(base64EncodedCredential))
                {
                    var encodedCredentialBytes = Convert.FromBase64String(base64EncodedCredential);
                    // With CurrentUser scope, only the same Windows account can unprotect data
                    // that was protected by StoreCredentialAsync, and Protect and Unprotect must
                    // receive the same entropy array.
                    var decodedCredentialBytes = ProtectedData.Unprotect(encodedCredentialBytes, _salt, DataProtectionScope.CurrentUser);
                    
                    if (decodedCredentialBytes is { Length: > 0 })
                    {
                        retVal = Encoding.Unicode.GetString(decodedCredentialBytes);
                        _tokens[credentialType] = retVal;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            
            return retVal;
        });
    }

    /// <summary>
    /// Returns false only if an exception is thrown. A blank token leaves the cache unchanged,
    /// writes nothing and returns true. An access token is cached and the method returns before any
    /// persistence.
    /// </summary>
    public async Task<bool> StoreCredentialAsync(CredentialType credentialType, string tokenToStore)
    {
        bool retVal = true;
        
        try
        {
            if (!string.IsNullOrWhiteSpace(tokenToStore))
            {
                _tokens[credentialType] = tokenToStore;
                if (credentialType == CredentialType.AccessToken)
                {
                    return true;
                }
            }
            
            await Task.Run(() =>
            {
                if (!string.IsNullOrWhiteSpace(tokenToStore))
                {
                    // Mirrors RetrieveCredentialAsync in reverse (UTF-16 bytes, then DPAPI
                    // Protect, then Base64), so a round trip returns the original string.
                    var decodedCredentialBytes = Encoding.Unicode.GetBytes(tokenToStore);
                    var encodedCredential = ProtectedData.Protect(decodedCredentialBytes, _salt, DataProtectionScope.CurrentUser);
                    var base64EncodedCredential = Convert.ToBase64String(encodedCredential);
                    
                    lock (_credentialManagerLock)
                    {
                        string credentialName = BuildCredentialName(credentialType);
                    
                        if (!string.IsNullOrEmpty(credentialName))
                        {
                            // Writes over any existing entry with the same name, storing Username
                            // as the entry's user name. LocalMachine persistence keeps the entry
                            // across logon sessions on this machine.
                            CredentialManager.WriteCredential(
                                applicationName: credentialName,
                                userName: Username,
                                secret: base64EncodedCredential,
                                comment: "Allows authentication for the Vault CRM Desktop app",
                                CredentialPersistence.LocalMachine);
                        }
                    }
                }
            });
        }
        catch (Exception ex)
        {
            retVal = false;
            Logger.Error(ex);
        }
        
        return retVal;
    }

    /// <summary>
    /// Touches only local cache and store entries; no server call is made here. Example: passing
    /// [RefreshToken] removes the session-renewal-token and device-id entries and keeps the refresh
    /// token. Errors inside the worker are logged while the result stays true.
    /// </summary>
    public async Task<bool> DeleteAndRevokeForCurrentUser(IEnumerable<CredentialType> credentialsToSkipDelete = null)
    {
        if (credentialsToSkipDelete == null)
        {
            credentialsToSkipDelete = new List<CredentialType>();
        }
        
        bool retVal = true;

        if (!IsInitialized)
        {
            return false;
        }

        try
        {
            await Task.Run(() =>
            {
                try
                {
                    lock(_credentialManagerLock)
                    {
                        // Where is lazy, so the skip list is evaluated inside the lock while the
                        // loop enumerates.
                        var keysToRemove = _credentialPathSegments.Keys
                            .Where(k => !credentialsToSkipDelete.Contains(k));

                        foreach (var credentialType in keysToRemove)
                        {
                            _tokens.Remove(credentialType, out _);
                            
                            string credentialName = BuildCredentialName(credentialType);
                            
                            if (string.IsNullOrEmpty(credentialName))
                            {
                                continue;
                            }

                            try
                            {
                                // The entry is read first so that only entries with a non-empty
                                // secret are deleted. A failure on one entry is swallowed, and the
                                // loop goes on to the next type.
                                var credential = CredentialManager.ReadCredential(credentialName);
                                if (!string.IsNullOrEmpty(credential?.Password))
                                {
                                    // Credential found, delete it
                                    CredentialManager.DeleteCredential(credentialName);
                                }
                            }
                            catch (Exception)
                            {
                                // throw away the exception for refresh token since this has added meaningless logging
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
        }
        catch (Exception e)
        {
            Logger.Error(e);
            retVal = false;
        }
        return retVal;
    }
    
    /// <summary>
    /// Does not require Initialize. It matches every stored entry whose name starts with the app
    /// prefix and ends with a known segment, so entries for every host and user are removed. For
    /// example, "&lt;prefix&gt; host/user2/device-id" matches.
    /// </summary>
    public async Task<bool> DeleteAndRevokeForAllUsers()
    {
        bool retVal = true;
        string credentialPrefix = Tortenex.CrmDesktop.Common.Features.Universal.ImmutableAppTitle;  

        try
        {
            await Task.Run(() =>
            {
                try
                {
                    lock (_credentialManagerLock)
                    {
                        foreach (var credentialType in _credentialPathSegments.Keys)
                        {
                            _tokens.Remove(credentialType, out _);
                        }

                        var credentialList = CredentialManager.EnumerateCredentials().Where(cred => cred.ApplicationName.StartsWith(credentialPrefix) && _credentialPathSegments.Values.Any(seg => cred.ApplicationName.EndsWith(seg)));
                        
                        foreach (var credential in credentialList)
                        {
                            if (string.IsNullOrEmpty(credential.ApplicationName))
                            {
                                continue;
                            }

                            try
                            {
                                var existingCred = CredentialManager.ReadCredential(credential.ApplicationName);
                                if (!string.IsNullOrEmpty(existingCred?.Password))
                                {
                                    // Credential found, delete it
                                    CredentialManager.DeleteCredential(credential.ApplicationName);
                                }
                            }
                            catch (Exception)
                            {
                                // throw away exception for handling refresh token due to unnecessary logs caused by rethrowing exception.
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
        }
        catch (Exception e)
        {
            Logger.Error(e);
            retVal = false;
        }
        return retVal;
    }

    private string BuildCredentialName(CredentialType credentialType)
    {
        if (!IsInitialized)
        {
            return string.Empty;
        }

        var credentialPrefix = Tortenex.CrmDesktop.Common.Features.Universal.ImmutableAppTitle;
        var host = new Uri(AuthorizationDomain).Host;

        string credentialName =
                $"{credentialPrefix}" +
                $" {host}/{Username}/{_credentialPathSegments[credentialType]}";
        
        return credentialName;
    }

    private string GetTokenOrEmptyString(CredentialType credentialType)
    {
        return _tokens.TryGetValue(credentialType, out var value) ? value : string.Empty;
    }
}
