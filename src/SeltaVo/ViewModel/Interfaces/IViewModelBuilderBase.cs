using System.Collections.Generic;
using SeltaVo.Metadata;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Interfaces
{
    /// <summary>
    /// Creates the view model object for a record by id, object name and state.
    /// </summary>
    public interface IViewModelBuilderBase
    {
        /// <summary>
        /// Create the instance object
        /// </summary>
        /// <param name="id">the id of the item</param>
        /// <param name="sobject">the type of the item</param>
        /// <param name="recordTypeId">the record type id of the object - can be null</param>
        /// <param name="state">the state of the object</param>
        /// <returns>the created object</returns>
        object CreateInstanceObject(string id, string sobject, string recordTypeId, eObjectState state, 
        Dictionary<string, object> initParams = null);
    }
}
