/*
 * Gives cached vault metadata, object names and an object's description, with ClearCache for the
 * cache.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace MelneDor.Common.Applications.Interfaces;

public interface IVaultMetadataService
{
    Task<List<string>> GetObjectNamesAsyncCached();
    Task<global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult> DescribeAsyncCached(string objectName);
    void ClearCache();
}
