/*
 * Both getters resolve LocalSfdcDataService from the service locator, so one registered type
 * serves as both the data and the metadata service.
 */
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;

namespace MelneDor.Common.Applications.Services;

public class LocalDataServiceFactory : IVaultDataServiceFactory
{
    public IVaultDataService GetVaultDataService()
    {
        return ServiceLocator.Current.GetInstance<LocalSfdcDataService>();
    }
    public IVaultMetadataService GetVaultMetadataService()
    {
        return ServiceLocator.Current.GetInstance<LocalSfdcDataService>();
    }
}
