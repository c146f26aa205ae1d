/*
 * Models a signature_request__v record: every property setter goes through the inherited
 * SetProperty, passing the backing field by reference and the property's name, and the class
 * narrows what a clone copies. Status, request timestamps and references to call, account and
 * owner are kept here. Several date-like values, such as engage_last_modified_datetime__v and
 * call_date__v, are held as strings rather than DateTime.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Database;
namespace SeltaVo.Model
{
	public class MSignatureRequest : SObject
	{
		public MSignatureRequest()
		{
			this.SObjName = "signature_request__v";
		}
		public string signature_request_uuid__v { get { return this._signature_request_uuid__v; } set { this.SetProperty(ref this._signature_request_uuid__v, value, "signature_request_uuid__v"); } } private string _signature_request_uuid__v;
		public string signature_request_status__v { get { return this._signature_request_status__v; } set { this.SetProperty(ref this._signature_request_status__v, value, "signature_request_status__v"); } } private string _signature_request_status__v;
		/// <summary>
		/// The timestamps are nullable, so each one can stay null when no time was recorded for
		/// that step.
		/// </summary>
		public DateTime? signature_declined_datetime__v { get { return this._signature_declined_datetime__v; } set { this.SetProperty(ref this._signature_declined_datetime__v, value, "signature_declined_datetime__v"); } } private DateTime? _signature_declined_datetime__v;
		public DateTime? signature_captured_datetime__v { get { return this._signature_captured_datetime__v; } set { this.SetProperty(ref this._signature_captured_datetime__v, value, "signature_captured_datetime__v"); } } private DateTime? _signature_captured_datetime__v;
		public DateTime? signature_accepted_datetime__v { get { return this._signature_accepted_datetime__v; } set { this.SetProperty(ref this._signature_accepted_datetime__v, value, "signature_accepted_datetime__v"); } } private DateTime? _signature_accepted_datetime__v;
		public DateTime? requested_datetime__v { get { return this._requested_datetime__v; } set { this.SetProperty(ref this._requested_datetime__v, value, "requested_datetime__v"); } } private DateTime? _requested_datetime__v;
		public DateTime? request_expired_date__v { get { return this._request_expired_date__v; } set { this.SetProperty(ref this._request_expired_date__v, value, "request_expired_date__v"); } } private DateTime? _request_expired_date__v;
		/// <summary>
		/// The string passed to SetProperty is the property's own name in its exact mixed case, and
		/// it must be changed along with the property if the property is renamed.
		/// </summary>
		public DateTime? Request_Canceled_Date_vod__c { get { return this._request_Canceled_Date_vod__c; } set { this.SetProperty(ref this._request_Canceled_Date_vod__c, value, "Request_Canceled_Date_vod__c"); } } private DateTime? _request_Canceled_Date_vod__c;
		public string Owner__c { get { return this._owner__c; } set { this.SetProperty(ref this._owner__c, value, "Owner__c"); } } private string _owner__c;
		public string engage_last_modified_datetime__v { get { return this._engage_last_modified_datetime__v; } set { this.SetProperty(ref this._engage_last_modified_datetime__v, value, "engage_last_modified_datetime__v"); } } private string _engage_last_modified_datetime__v;
		public string call_date__v { get { return this._call_date__v; } set { this.SetProperty(ref this._call_date__v, value, "call_date__v"); } } private string _call_date__v;
		public string call2__v { get { return this._call2__v; } set { this.SetProperty(ref this._call2__v, value, "call2__v"); } } private string _call2__v;
		public string call2_mobile_id__v { get { return this._call2_mobile_id__v; } set { this.SetProperty(ref this._call2_mobile_id__v, value, "call2_mobile_id__v"); } } private string _call2_mobile_id__v;
		public string account__v { get { return this._account__v; } set { this.SetProperty(ref this._account__v, value, "account__v"); } } private string _account__v;
		/// <summary>
		/// IsLocked and MayEdit are strings, not bools, so callers must compare their text rather
		/// than test them directly.
		/// </summary>
		public string IsLocked { get { return this._isLocked; } set { this.SetProperty(ref this._isLocked, value, "IsLocked"); } } private string _isLocked;
		public string MayEdit { get { return this._mayEdit; } set { this.SetProperty(ref this._mayEdit, value, "MayEdit"); } } private string _mayEdit;
		/// <summary>
		/// Takes the set from the base class and adds the status field, so the returned set holds
		/// every base exclusion plus signature_request_status__v. Each get runs Add again, which
		/// has no effect once the name is already present.
		/// </summary>
		public override HashSet<string> FieldsToNotClone { get { var fieldsToNotClone = base.FieldsToNotClone; fieldsToNotClone.Add("signature_request_status__v"); return fieldsToNotClone; }}
	}
}
