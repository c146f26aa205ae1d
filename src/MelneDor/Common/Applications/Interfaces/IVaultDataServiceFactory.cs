/*
 * Hands out the vault data service and the vault metadata service.
 */
using Tortenex.CrmDesktop.Common.Interfaces;

namespace MelneDor.Common.Applications.Interfaces;

public interface IVaultDataServiceFactory
{
    IVaultDataService GetVaultDataService();
    IVaultMetadataService GetVaultMetadataService();
}
