using SeltaVo.Model;
using SeltaVo.Repository;
using System;
using System.Collections.Generic;
                                
namespace SeltaVo.Utils
{
    /// <summary>
    /// This class allows a caller to provide parameters to customize the behavior of an approved email
    /// </summary>
    public class ApprovedEmailEntryModule
    {
        /// <summary>
        /// This action allows the creation of extra records that should get saved with the approved email
        /// </summary>
        public Action<IEnumerable<SObject>, IDataService, Object> SpecificPreSaveAction;
        /// <summary>
        /// This action processes any records after the approved email is saved.
        /// </summary>
        public Action<IEnumerable<SObject>, IDataService, Object> SpecificPostSaveAction;
        /// <summary>
        /// A place for the caller to store data for use in the pre or post save action
        /// </summary>
        public Object Param1;
        /// <summary>
        /// A place for the caller to store data for use in the pre or post save action
        /// </summary>
        public Object Param2;
        /// <summary>
        /// Indentifies the entry point (the source of the approved email call)
        /// </summary>
        public ApprovedEmailEntryPoint EntryPoint { get; private set; }
        /// <summary>
        /// The record id that is the source of the approved email
        /// </summary>
        public string SObjId { get; private set; }
        /// <summary>
        /// Determines if the email can be queued and sent if Send while on wifi is not set (manual sends only)
        /// </summary>
        public bool SafeToQueueAndSend { get; private set; }

        /// <summary>
        /// Only the entry point is required; by default there are no actions, no source id, and
        /// queueing is allowed.
        /// </summary>
        public ApprovedEmailEntryModule(ApprovedEmailEntryPoint entryPoint, Action<IEnumerable<SObject>, IDataService, Object> preSaveAction = null, string SourceId = null, bool safeToQueueAndSend = true, Action<IEnumerable<SObject>, IDataService, Object> postSaveAction = null)
        {
            this.EntryPoint = entryPoint;
            this.SpecificPreSaveAction = preSaveAction;
            this.SpecificPostSaveAction = postSaveAction;
            // The source id can be null when the email does not come from a particular record.
            this.SObjId = SourceId;
            this.SafeToQueueAndSend = safeToQueueAndSend;
        }
    }
}
