/*
 * Builds VaultDataService instances backed by a VaultDataQuery that uses the current session's
 * REST parameters and the configured API version. Each request builds a new service, so a
 * service's caches are not shared with the next one, and the data and metadata getters return
 * separate objects. The getter returns null when the security token, endpoint, base address or API
 * version is empty, or when construction throws.
 */
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Applications.Services.Api;
using MelneDor.Common.Wrappers;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services.Audit;
using System;

namespace MelneDor.Common.Applications.Services;

public class VaultDataServiceFactory : IVaultDataServiceFactory
{

    private readonly SessionContextProvider _sessionContextProvider;
    private readonly AuthSettings _authSettings;
    private readonly ILogWrapper _logUtils;

    public VaultDataServiceFactory(SessionContextProvider sessionContextProvider, AuthSettings authSettings)
    {
        _sessionContextProvider = sessionContextProvider;
        _authSettings = authSettings;
        // The logger is resolved once here and passed to every service and query built later.
        _logUtils = ServiceLocator.Current.GetInstance<ILogWrapper>();
    }

    public IVaultDataService GetVaultDataService()
    {
        return GetVaultDataServiceImpl();
    }

    private VaultDataService GetVaultDataServiceImpl()
    {
        // The null-conditional chain turns a missing auth context or REST parameters into null,
        // which the emptiness check below rejects.
        var sessionId = _sessionContextProvider?.AuthContext?.RestApiParams?.SecurityToken;
        var serverUrl = _sessionContextProvider?.AuthContext?.RestApiParams?.EndPoint;
        var baseUrl = _sessionContextProvider?.AuthContext?.RestApiParams?.BaseApiAddress;
        var apiVersion = _authSettings?.ApiVersion;

        try
        {
            if (string.IsNullOrEmpty(sessionId) ||
                string.IsNullOrEmpty(serverUrl) ||
                string.IsNullOrEmpty(baseUrl) ||
                string.IsNullOrEmpty(apiVersion))
            {
                return null;
            }

            return new VaultDataService(new VaultDataQuery(_sessionContextProvider, _authSettings, _logUtils), _logUtils);
        }
        catch (Exception ex)
        {
            _logUtils?.Error(ex);
        }

        return null;
    }

    public IVaultMetadataService GetVaultMetadataService()
    {
        return GetVaultDataServiceImpl();
    }
}
