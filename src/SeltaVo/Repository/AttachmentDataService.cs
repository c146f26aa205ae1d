/*
 * Attachment data service that adds no behaviour of its own: building child objects is passed
 * straight to the base DataService.
 */
using System.Collections.Generic;
using SeltaVo.Utils;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public class AttachmentDataService : DataService
    {
        #region public method
        public override void BuildSObjectsChildren(IDictionary<string, SObject> sobjects, string key)
        {
            base.BuildSObjectsChildren(sobjects, key);
        }
        #endregion

    }
}
