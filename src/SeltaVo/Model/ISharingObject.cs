/*
 * Contract for objects that expose one read-only flag, CalcEditable.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Extensions;

namespace SeltaVo.Model
{
    public interface ISharingObject
    {
        bool CalcEditable { get; }
    }
}
