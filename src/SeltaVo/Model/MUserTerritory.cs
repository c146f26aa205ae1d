/*
 * Models a user_territory__v record whose properties get change notification from the Reactive
 * attribute woven by ReactiveUI.Fody. It implements ITerritoryObject by treating territory__v as
 * the parent id. It implements IComparable by ordering on name__v, so territories sort by name
 * with unnamed ones last.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using ReactiveUI.Fody.Helpers;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
    public class MUserTerritory : SObject, ITerritoryObject, IComparable
    {
        [Reactive] public string user__v { get; set; }   // pre-add attribute which serves as user_territory identifier, plus other uses.  Will stay the same even when local id_ changes after save
        [Reactive] public string external_id__v { get; set; }
        [Reactive] public string global_id__sys { get; set; }
        [Reactive] public string link__sys { get; set; }
        [Reactive] public string territory__v { get; set; }
        [Reactive] public string status__v { get; set; }

        /// <summary>
        /// Computed on each read from the current status__v through the IsSameAs extension against
        /// 'active__v'.
        /// </summary>
        public bool IsActive => status__v.IsSameAs("active__v");
        public Dictionary<string, string> Groups { get; } = new Dictionary<string, string>();
        
        public MUserTerritory()
        {
            SObjName = "user_territory__v";
        }

        #region IComparable Members

        // used for ordering territories
        public int CompareTo(object other)
        {
            // Ordinal comparison, so 'B' sorts before 'a'. A named territory precedes an unnamed
            // one, two unnamed ones compare equal, and an unnamed one against a null other returns
            // 1.
            if (name__v != null)
            {
                var otherName = ((MUserTerritory)other).name__v;
                return otherName == null ? -1 : StringComparer.Ordinal.Compare(name__v, otherName);
            }
            else
                return other != null && ((MUserTerritory)other).name__v == null ? 0 : 1;

        }

        public void SetParentId(string parentId)
        {
            // territory__v doubles as the parent id, so setting a parent overwrites that field
            // directly.
            territory__v = parentId;
        }

        public string GetParentId()
        {
            return territory__v;
        }

        public override string ToString()
        {
            return name__v;
        }

        public string ApiName => name__v;

        #endregion
    }
}
