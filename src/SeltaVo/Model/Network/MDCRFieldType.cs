/*
 * Maps one field of one object, per record type, country and profile, to a field type and exposes
 * that type as a DCRFieldType enum value. The constructor only sets SObjName, and no property here
 * raises a change notification.
 */
using Metadata;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Common;
using SeltaVo.Database;

namespace SeltaVo.Model.Network
{
	[DebuggerDisplay("MDCRFieldType: {field_type__v}, Field: {field_api_name__v}, Obj: {object_api_name__v}, Record Type: {record_type__v}, Country: {country__v}")]
	public class MDCRFieldType : SObject
	{
		public const string STATUS__V_Active = "active__v";

		public MDCRFieldType()
		{
			this.SObjName = DCR_FIELD_TYPE.OBJECT_NAME.NAME;
		}
		
		public string country__v { get; set; }

		public string field_api_name__v { get; set; }

		public string field_type__v { get; set; }

		public string object_api_name__v { get; set; }

		public string profile_id__v { get; set; }

		public string profile_name__v { get; set; }

		public string record_type__v { get; set; }

		public bool NotCreateDCRLine { get; set; }

		/// <summary>
		/// Parsed again on every read with case-sensitive Enum.TryParse. Null, empty or unknown
		/// text gives DCRFieldType.None rather than an exception.
		/// </summary>
		public DCRFieldType DCRFieldType 
		{ 
			get
			{
				DCRFieldType result;
				if (Enum.TryParse(field_type__v, out result) == false)
					return DCRFieldType.None;
				return result;
			}
		}


		public MNetworkFieldMapping NetworkFieldMapping { get; set; }
	}
}
