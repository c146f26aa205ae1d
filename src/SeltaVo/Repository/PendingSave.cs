/*
 * Immutable value pairing an SObject record with its select fields and changed profiling
 * attributes.
 */
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Model.AccountProfiling;

namespace SeltaVo.Repository
{
    public readonly record struct PendingSave(SObject Record, ICollection<string> SelectFields, IReadOnlyCollection<MProfilingAttribute> Changed);
}
