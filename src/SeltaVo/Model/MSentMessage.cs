/*
 * Represents one sent_message__v record as a plain data holder: the constructor tags the instance
 * with its object name, and every field is an auto-property, so unlike the notifying models,
 * setting a value here calls nothing.
 */
using System;
using SeltaVo.Database;
namespace SeltaVo.Model
{
	public class MSentMessage : SObject
	{
		public MSentMessage()
		{
			this.SObjName = "sent_message__v";
		}
		public string account__v { get; set; }
		public string engage_link__v { get; set; }
		public string shortened_engage_link__v { get; set; }
		public string user__v { get; set; }
		public string clm_presentation__v { get; set; }
		public string sent_from_platform__v { get; set; }
		public string call__v { get; set; }
		/// <summary>
		/// Nullable, so a record without a capture time stays null rather than holding
		/// DateTime.MinValue.
		/// </summary>
		public DateTime? capture_datetime__v { get; set; }
		public string transaction_type__v { get; set; }
		public string sent_via__v { get; set; }
		public string vexternal_id__v { get; set; }
		public string product__v { get; set; }
		public string detail_group__v { get; set; }
		public string clm_presentation_name__v { get; set; }
		public string message_content__v { get; set; }
		public string message_template__v { get; set; }
		public string message_config_values__v { get; set; }
		public string ownerid__v { get; set; }
		public string multichannel_activity__v { get; set; }
	}
}
