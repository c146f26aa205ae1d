/*
 * Plain record of the network field mapping object, pairing crm_field_api_name__v with
 * network_field_api_name__v and adding mapping references, validation status and
 * max_field_group_values__v. Its auto-properties raise no change notifications.
 */
using Metadata;
using Newtonsoft.Json;

namespace SeltaVo.Model.Network
{
	public class MNetworkFieldMapping : SObject
	{
		public MNetworkFieldMapping()
		{
			this.SObjName = NETWORK_FIELD_MAPPING.OBJECT_NAME.NAME;
		}

		public string crm_field_api_name__v { get; set; }

		public string external_id__v { get; set; }

		public string lookup_id_api_name__v { get; set; }

		public string network_field_api_name__v { get; set; }

		public string network_object_mapping__v { get; set; }

		public string object_mapping_reference__v { get; set; }

		public string validation_status__v { get; set; }

		public int max_field_group_values__v { get; set; }
	}
}
