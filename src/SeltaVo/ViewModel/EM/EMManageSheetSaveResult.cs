using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>Outcome of a management sheet save: the saved Model and the Errors produced.
    /// Succeeded is just Errors.Count == 0, surfaced for readability at call sites.</summary>
    public record EMManageSheetSaveResult(SObject Model, IReadOnlyList<string> Errors)
    {
        /// <summary>
        /// Errors must never be null, since reading Count would throw; an empty list means success
        /// regardless of Model.
        /// </summary>
        public bool Succeeded => Errors.Count == 0;
    }
}
