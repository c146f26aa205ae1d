/*
 * Describes vault objects, lists object names and runs a query on WM, returning a bool with rows.
 */
using Metadata.SeltaVo.Metadata.VaultObject;

namespace MelneDor.Common.Applications.Interfaces;

public interface IWMDataQuery
{
    Task<DescribeObjectResult> DescribeVObjectAsync(string VObjectName);
    Task<List<string>> GetObjectNames();
    Task<Tuple<bool, List<Dictionary<string, object>>>> RunQueryOnWM(string qry);
}
