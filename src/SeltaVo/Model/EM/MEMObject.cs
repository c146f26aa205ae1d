/*
 * Base for the event models: every instance reports itself deleteable, exposes ownerid__v as
 * OwnerId, and supports cloning for bulk saves and copying saved keys back.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model.EM;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.Model.EM
{
    public class MEMObject : SObject
    {
        public override bool IsDeleteable() => true;

        public string OwnerId => ownerid__v;

        public MEMObject CloneForBulkSave()
        {
            // Shallow copy. References, the Children lists and CustomFields get new containers
            // holding the same instances, so adding or removing entries on the clone leaves the
            // original's collections alone, while edits to a shared child object show in both.
            var clone = (MEMObject)this.MemberwiseClone();
            clone.References = new Dictionary<string, SObject>(this.References);
            clone.Children = Children
                .ToDictionary(
                    item => item.Key,
                    item => new List<SObject>(item.Value)
                );
            clone.CustomFields = new ObservableDictionary<string, object>();
            foreach (var (key, value) in CustomFields)
            {
                clone.CustomFields[key] = value;
            }
            return clone;
        }

        /// <summary>
        /// Copies only the id, mobile_id__v, owner and state flags from savedCopy; all other field
        /// values on this object are kept.
        /// </summary>
        public void ApplySaveFrom(MEMObject savedCopy)
        {
            this.id = savedCopy.id;
            this.mobile_id__v = savedCopy.mobile_id__v;
            this.ownerid__v = savedCopy.ownerid__v;
            this.IsNew_vod = savedCopy.IsNew_vod;
            this.IsShadowNew_vod = savedCopy.IsShadowNew_vod;
            this.IsChanged_vod = savedCopy.IsChanged_vod;
        }
    }
}
