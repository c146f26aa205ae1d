using System;
using System.Collections.Generic;
using SeltaVo.Localization;
using SeltaVo.Metadata;

namespace SeltaVo.ViewModel.Interfaces
{
    /// <summary>
    /// Creates and initialises the view model of a record from its object name (or view model type),
    /// id, object type and state; ViewModelBuilder holds the object-name-to-view-model map.
    /// </summary>
    public interface IViewModelBuilder : IViewModelBuilderBase
    {
        /// <summary>A view model of a type registered in the map; null for an unregistered type.</summary>
        T? CreateInstance<T>(eObjectState state, string? id = null, string? objectTypeId = null,
            Dictionary<string, object>? initParams = null) where T : VMBase;

        /// <summary>The view model of the object's mapped type (or the generic one); a record shown for
        /// viewing unless a state is given (the pages that open a record pass none).</summary>
        VMBase? CreateInstance(string? id, string objectName, string? objectTypeId = null, eObjectState state = eObjectState.VIEW,
            Dictionary<string, object>? initParams = null);

        /// <summary>Like CreateInstance, with populateViewModel run on the new view model for a bulk save.</summary>
        VMBase? CreateInstanceForBulkSave(string? id, string objectName, string? objectTypeId, eObjectState state,
            Dictionary<string, object>? initParams, Action<VMBase>? populateViewModel);

        /// <summary>The view model type for an object name; null only for an empty name.</summary>
        Type? GetViewModelType(string sobj);
    }
}
