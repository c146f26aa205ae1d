/*
 * Represents an order campaign record as an SObject with typed fields, sorts through an inherited
 * comparison, and offers one shared placeholder meaning no campaign.
 */
using Newtonsoft.Json;
using System;

namespace SeltaVo.Model.OrderManagement
{
    public class MOrderCampaign : SObject, IComparable<MOrderCampaign>
    {
        public MOrderCampaign()
        {
            // Sets the object type name that the SObject base holds for this record kind.
            SObjName = "order_campaign__v";
        }

        public bool order_campaign_bound__v { get; set; }
        public string order_record_type__v { get; set; }
        public string account_type__v { get; set; }
        public string account_group__v { get; set; }
        public bool default__v { get; set; }
        public DateTime? start_date__v { get; set; }
        public DateTime? end_date__v { get; set; }

        public int CompareTo(MOrderCampaign other)
        {
            // Ordering is handed to CompareByName from the SObject hierarchy.
            return CompareByName(this, other);
        }

        public override string ToString()
        {
            return name__v;
        }

        /// <summary>
        /// Placeholder with an empty id, shown through ToString as MessageManager.StringNone.
        /// </summary>
        public static MOrderCampaign CampaignNone = new MOrderCampaign
        {
            id = string.Empty,
            name__v = SeltaVo.Settings.MessageManager.StringNone
        };
    }
}
