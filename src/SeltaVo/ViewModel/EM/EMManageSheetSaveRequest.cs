using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>Input to a management sheet save: the SObject to commit plus the set of field names
    /// identified as read-only, which the save should skip.</summary>
    public record EMManageSheetSaveRequest(SObject Model, IReadOnlySet<string> ReadOnlyFieldNames);
}
