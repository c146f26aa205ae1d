/*
 * Four record classes, each deriving from SObject, model the multichannel consent, content,
 * content asset and route objects. Each constructor stores the object's name in SObjName. Each
 * field is a private backing value behind a property whose setter compares the incoming value with
 * the stored one and calls RaisePropertyChanged with the property's own name only when they
 * differ, so assigning the same value again raises nothing. The consent class also supplies its
 * own new-record name, and the asset class adds its status field to the set of fields excluded
 * from cloning.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Model.Network;

namespace SeltaVo.Model
{
    /// <summary>
    /// Consent record. Besides its notifying fields it has two plain auto-properties that are
    /// assigned without any notification.
    /// </summary>
    public class MMultiChannelConsent : SObject
    {
        /// <summary>
        /// SObjName is set in the constructor, so the object name is in place before any property
        /// is assigned or read.
        /// </summary>
        public MMultiChannelConsent()
        {
            SObjName = "multichannel_consent__v";
        }

        /// <summary>
        /// Of the four classes here, only the consent record overrides new-name generation. The
        /// prefix and the number are passed unchanged to DatabaseNewNameHelpers.getNewName, which
        /// builds the result.
        /// </summary>
        public override string GetNewName()
        {
            return DatabaseNewNameHelpers.getNewName("newMC", 8);
        }

        /// <summary>
        /// Every backing field starts at its type's default: null for strings and nullable dates,
        /// false for bools and zero for ints.
        /// </summary>
        private string _consent_type__v;
        /// <summary>
        /// String comparison with != is ordinal and case-sensitive. Changing "Email" to "email"
        /// therefore counts as a change and raises the event, while assigning an equal string does
        /// not.
        /// </summary>
        public string consent_type__v { get { return _consent_type__v; } set { if (_consent_type__v != value) { _consent_type__v = value; RaisePropertyChanged("consent_type__v"); } } }

        private string _account__v;
        /// <summary>
        /// The literal passed to RaisePropertyChanged must match the property name exactly. A
        /// renamed property with a stale literal would notify listeners about a name nothing binds
        /// to.
        /// </summary>
        public string account__v { get { return _account__v; } set { if (_account__v != value) { _account__v = value; RaisePropertyChanged("account__v"); } } }

        private DateTime? _capture_datetime__v;
        /// <summary>
        /// Nullable DateTime uses the lifted != operator. Null to null is no change, while null to
        /// a value or a value to null is a change. Two values compare by ticks only, so the same
        /// instant with a different Kind still counts as equal and raises nothing.
        /// </summary>
        public DateTime? capture_datetime__v { get { return _capture_datetime__v; } set { if (_capture_datetime__v != value) { _capture_datetime__v = value; RaisePropertyChanged("capture_datetime__v"); } } }

        private DateTime? _opt_expiration_date__v;
        /// <summary>
        /// Uses the same nullable comparison as capture_datetime__v. Clearing the value with null
        /// raises the event only if a date was stored.
        /// </summary>
        public DateTime? opt_expiration_date__v { get { return _opt_expiration_date__v; } set { if (_opt_expiration_date__v != value) { _opt_expiration_date__v = value; RaisePropertyChanged("opt_expiration_date__v"); } } }

        private string _opt_type__v;
        /// <summary>
        /// Null and empty string are not equal under !=. Setting null over an empty string, or the
        /// reverse, is therefore a change and raises the event.
        /// </summary>
        public string opt_type__v { get { return _opt_type__v; } set { if (_opt_type__v != value) { _opt_type__v = value; RaisePropertyChanged("opt_type__v"); } } }

        private string _optout_event_type__v;
        public string optout_event_type__v { get { return _optout_event_type__v; } set { if (_optout_event_type__v != value) { _optout_event_type__v = value; RaisePropertyChanged("optout_event_type__v"); } } }

        private string _product__v;
        public string product__v { get { return _product__v; } set { if (_product__v != value) { _product__v = value; RaisePropertyChanged("product__v"); } } }

        private DateTime? _signature_datetime__v;
        /// <summary>
        /// Signature time uses the same nullable comparison, so reassigning an identical instant
        /// raises nothing.
        /// </summary>
        public DateTime? signature_datetime__v { get { return _signature_datetime__v; } set { if (_signature_datetime__v != value) { _signature_datetime__v = value; RaisePropertyChanged("signature_datetime__v"); } } }

        private string _signature_id__v;
        public string signature_id__v { get { return _signature_id__v; } set { if (_signature_id__v != value) { _signature_id__v = value; RaisePropertyChanged("signature_id__v"); } } }

        private string _signature__v;
        public string signature__v { get { return _signature__v; } set { if (_signature__v != value) { _signature__v = value; RaisePropertyChanged("signature__v"); } } }

        private string _channel_value__v;
        /// <summary>
        /// The backing value is updated before the event is raised, so a handler that reads
        /// channel_value__v during the event already sees the new value.
        /// </summary>
        public string channel_value__v { get { return _channel_value__v; } set { if (_channel_value__v != value) { _channel_value__v = value; RaisePropertyChanged("channel_value__v"); } } }

        private string _detail_group__v;
        public string detail_group__v { get { return _detail_group__v; } set { if (_detail_group__v != value) { _detail_group__v = value; RaisePropertyChanged("detail_group__v"); } } }

        private string _default_consent_text_file__v;
        /// <summary>
        /// Each setter is independent. Assigning several fields raises one event per changed field,
        /// in assignment order, with no batching.
        /// </summary>
        public string default_consent_text_file__v { get { return _default_consent_text_file__v; } set { if (_default_consent_text_file__v != value) { _default_consent_text_file__v = value; RaisePropertyChanged("default_consent_text_file__v"); } } }

        private string _disclaimer_text_file__v;
        public string disclaimer_text_file__v { get { return _disclaimer_text_file__v; } set { if (_disclaimer_text_file__v != value) { _disclaimer_text_file__v = value; RaisePropertyChanged("disclaimer_text_file__v"); } } }

        private string _consent_line__v;
        public string consent_line__v { get { return _consent_line__v; } set { if (_consent_line__v != value) { _consent_line__v = value; RaisePropertyChanged("consent_line__v"); } } }

        private string _sub_channel_key__v;
        public string sub_channel_key__v { get { return _sub_channel_key__v; } set { if (_sub_channel_key__v != value) { _sub_channel_key__v = value; RaisePropertyChanged("sub_channel_key__v"); } } }

        private string _related_transaction_id__v;
        public string related_transaction_id__v { get { return _related_transaction_id__v; } set { if (_related_transaction_id__v != value) { _related_transaction_id__v = value; RaisePropertyChanged("related_transaction_id__v"); } } }

        private string _sent_email__v;
        /// <summary>
        /// Each email field has its own backing value and event. Assigning one leaves the others
        /// and their listeners untouched.
        /// </summary>
        public string sent_email__v { get { return _sent_email__v; } set { if (_sent_email__v != value) { _sent_email__v = value; RaisePropertyChanged("sent_email__v"); } } }

        private string _receipt_email__v;
        public string receipt_email__v { get { return _receipt_email__v; } set { if (_receipt_email__v != value) { _receipt_email__v = value; RaisePropertyChanged("receipt_email__v"); } } }

        private string _receipt_sent_email__v;
        public string receipt_sent_email__v { get { return _receipt_sent_email__v; } set { if (_receipt_sent_email__v != value) { _receipt_sent_email__v = value; RaisePropertyChanged("receipt_sent_email__v"); } } }

        private string _receipt_sent_email_transaction_id__v;
        public string receipt_sent_email_transaction_id__v { get { return _receipt_sent_email_transaction_id__v; } set { if (_receipt_sent_email_transaction_id__v != value) { _receipt_sent_email_transaction_id__v = value; RaisePropertyChanged("receipt_sent_email_transaction_id__v"); } } }

        private string _content_type__v;
        public string content_type__v { get { return _content_type__v; } set { if (_content_type__v != value) { _content_type__v = value; RaisePropertyChanged("content_type__v"); } } }

        private string _activity_tracking__v;
        public string activity_tracking__v { get { return _activity_tracking__v; } set { if (_activity_tracking__v != value) { _activity_tracking__v = value; RaisePropertyChanged("activity_tracking__v"); } } }

        private string _opt_out_disclaimer_text__v;
        public string opt_out_disclaimer_text__v { get { return _opt_out_disclaimer_text__v; } set { if (_opt_out_disclaimer_text__v != value) { _opt_out_disclaimer_text__v = value; RaisePropertyChanged("opt_out_disclaimer_text__v"); } } }

        private string _last_device__v;
        public string last_device__v { get { return _last_device__v; } set { if (_last_device__v != value) { _last_device__v = value; RaisePropertyChanged("last_device__v"); } } }

        /// <summary>
        /// Plain auto-property with no comparison. Assigning it never calls RaisePropertyChanged,
        /// so listeners that depend on change events learn nothing of updates to it.
        /// </summary>
        public string channel_source__v { get; set; }

        /// <summary>
        /// Like channel_source__v, this is a plain auto-property with no change event.
        /// </summary>
        public string consent_header__v { get; set; }

        private string _consent_restricted_to__v;
        /// <summary>
        /// Uses the notifying pattern again. The two preceding auto-properties are the only
        /// exceptions in this class.
        /// </summary>
        public string consent_restricted_to__v { get { return _consent_restricted_to__v; } set { if (_consent_restricted_to__v != value) { _consent_restricted_to__v = value; RaisePropertyChanged("consent_restricted_to__v"); } } }

        private string _legacy_consent_channel__v;
        public string legacy_consent_channel__v { get { return _legacy_consent_channel__v; } set { if (_legacy_consent_channel__v != value) { _legacy_consent_channel__v = value; RaisePropertyChanged("legacy_consent_channel__v"); } } }
    }

    /// <summary>
    /// Content record. Unlike the consent class it keeps the inherited new-name behaviour, and it
    /// mixes bool, int and string fields.
    /// </summary>
    public class MMultiChannelContent : SObject
    {
        public MMultiChannelContent()
        {
            SObjName = "multichannel_content__v";
        }

        private bool _cobrowse__v;
        /// <summary>
        /// A new instance starts with false, so assigning false first raises no event. Only a move
        /// to true does.
        /// </summary>
        public bool cobrowse__v { get { return _cobrowse__v; } set { if (_cobrowse__v != value) { _cobrowse__v = value; RaisePropertyChanged("cobrowse__v"); } } }

        private string _description__v;
        /// <summary>
        /// Content and asset records both declare description, detail group, language, product and
        /// vault fields. Each class keeps its own copies, and nothing here links their values.
        /// </summary>
        public string description__v { get { return _description__v; } set { if (_description__v != value) { _description__v = value; RaisePropertyChanged("description__v"); } } }

        private string _detail_group__v;
        public string detail_group__v { get { return _detail_group__v; } set { if (_detail_group__v != value) { _detail_group__v = value; RaisePropertyChanged("detail_group__v"); } } }

        private int _display_order__v;
        /// <summary>
        /// The int default is zero, so assigning 0 to a fresh record is silent. Assigning 3 raises
        /// one event, and a second 3 raises none.
        /// </summary>
        public int display_order__v { get { return _display_order__v; } set { if (_display_order__v != value) { _display_order__v = value; RaisePropertyChanged("display_order__v"); } } }

        private bool _expired__v;
        /// <summary>
        /// Follows the same bool pattern as cobrowse__v: false at the start, with an event only on
        /// an actual flip.
        /// </summary>
        public bool expired__v { get { return _expired__v; } set { if (_expired__v != value) { _expired__v = value; RaisePropertyChanged("expired__v"); } } }

        private string _language__v;
        public string language__v { get { return _language__v; } set { if (_language__v != value) { _language__v = value; RaisePropertyChanged("language__v"); } } }

        private string _product__v;
        public string product__v { get { return _product__v; } set { if (_product__v != value) { _product__v = value; RaisePropertyChanged("product__v"); } } }

        private string _vault_dns__v;
        public string vault_dns__v { get { return _vault_dns__v; } set { if (_vault_dns__v != value) { _vault_dns__v = value; RaisePropertyChanged("vault_dns__v"); } } }

        private string _vault_doc_id__v;
        public string vault_doc_id__v { get { return _vault_doc_id__v; } set { if (_vault_doc_id__v != value) { _vault_doc_id__v = value; RaisePropertyChanged("vault_doc_id__v"); } } }

        private string _vault_external_id__v;
        public string vault_external_id__v { get { return _vault_external_id__v; } set { if (_vault_external_id__v != value) { _vault_external_id__v = value; RaisePropertyChanged("vault_external_id__v"); } } }

        private string _vault_guid__v;
        public string vault_guid__v { get { return _vault_guid__v; } set { if (_vault_guid__v != value) { _vault_guid__v = value; RaisePropertyChanged("vault_guid__v"); } } }

        private string _vexternal_id__v;
        public string vexternal_id__v { get { return _vexternal_id__v; } set { if (_vexternal_id__v != value) { _vexternal_id__v = value; RaisePropertyChanged("vexternal_id__v"); } } }
    }

    /// <summary>
    /// Asset record. Every field is held as a string, including display order and the vault
    /// last-modified field.
    /// </summary>
    public class MMultiChannelContentAsset : SObject
    {
        public MMultiChannelContentAsset()
        {
            SObjName = "multichannel_content_asset__v";
        }

        private string _description__v;
        public string description__v { get { return _description__v; } set { if (_description__v != value) { _description__v = value; RaisePropertyChanged("description__v"); } } }

        private string _detail_group__v;
        public string detail_group__v { get { return _detail_group__v; } set { if (_detail_group__v != value) { _detail_group__v = value; RaisePropertyChanged("detail_group__v"); } } }

        private string _display_order__v;
        /// <summary>
        /// Held as a string, unlike the int display_order__v on MMultiChannelContent. As a result
        /// "02" and "2" count as different values, and a change between them raises the event.
        /// </summary>
        public string display_order__v { get { return _display_order__v; } set { if (_display_order__v != value) { _display_order__v = value; RaisePropertyChanged("display_order__v"); } } }

        private string _html_file_name__v;
        public string html_file_name__v { get { return _html_file_name__v; } set { if (_html_file_name__v != value) { _html_file_name__v = value; RaisePropertyChanged("html_file_name__v"); } } }

        private string _html_height__v;
        /// <summary>
        /// Height and width are strings too, and equality is on text, so going from "100" to "100 "
        /// counts as a change.
        /// </summary>
        public string html_height__v { get { return _html_height__v; } set { if (_html_height__v != value) { _html_height__v = value; RaisePropertyChanged("html_height__v"); } } }

        private string _html_width__v;
        public string html_width__v { get { return _html_width__v; } set { if (_html_width__v != value) { _html_width__v = value; RaisePropertyChanged("html_width__v"); } } }

        private string _key_message__v;
        public string key_message__v { get { return _key_message__v; } set { if (_key_message__v != value) { _key_message__v = value; RaisePropertyChanged("key_message__v"); } } }

        private string _language__v;
        public string language__v { get { return _language__v; } set { if (_language__v != value) { _language__v = value; RaisePropertyChanged("language__v"); } } }

        private string _media_type__v;
        public string media_type__v { get { return _media_type__v; } set { if (_media_type__v != value) { _media_type__v = value; RaisePropertyChanged("media_type__v"); } } }

        private string _multichannel_content__v;
        /// <summary>
        /// Stored only as text. Nothing in this class checks it against any MMultiChannelContent
        /// instance.
        /// </summary>
        public string multichannel_content__v { get { return _multichannel_content__v; } set { if (_multichannel_content__v != value) { _multichannel_content__v = value; RaisePropertyChanged("multichannel_content__v"); } } }

        private string _product__v;
        public string product__v { get { return _product__v; } set { if (_product__v != value) { _product__v = value; RaisePropertyChanged("product__v"); } } }

        private string _multichannel_content_asset_status__v;
        public string multichannel_content_asset_status__v { get { return _multichannel_content_asset_status__v; } set { if (_multichannel_content_asset_status__v != value) { _multichannel_content_asset_status__v = value; RaisePropertyChanged("multichannel_content_asset_status__v"); } } }

        private string _vault_dns__v;
        public string vault_dns__v { get { return _vault_dns__v; } set { if (_vault_dns__v != value) { _vault_dns__v = value; RaisePropertyChanged("vault_dns__v"); } } }

        private string _vault_doc_id__v;
        public string vault_doc_id__v { get { return _vault_doc_id__v; } set { if (_vault_doc_id__v != value) { _vault_doc_id__v = value; RaisePropertyChanged("vault_doc_id__v"); } } }

        private string _vault_external_id__v;
        public string vault_external_id__v { get { return _vault_external_id__v; } set { if (_vault_external_id__v != value) { _vault_external_id__v = value; RaisePropertyChanged("vault_external_id__v"); } } }

        private string _vault_guid__v;
        public string vault_guid__v { get { return _vault_guid__v; } set { if (_vault_guid__v != value) { _vault_guid__v = value; RaisePropertyChanged("vault_guid__v"); } } }

        private string _vault_last_modified_date_time__v;
        /// <summary>
        /// Stored as text rather than as a DateTime, so changes are detected by string comparison
        /// rather than by instant.
        /// </summary>
        public string vault_last_modified_date_time__v { get { return _vault_last_modified_date_time__v; } set { if (_vault_last_modified_date_time__v != value) { _vault_last_modified_date_time__v = value; RaisePropertyChanged("vault_last_modified_date_time__v"); } } }

        private string _vexternal_id__v;
        public string vexternal_id__v { get { return _vexternal_id__v; } set { if (_vexternal_id__v != value) { _vexternal_id__v = value; RaisePropertyChanged("vexternal_id__v"); } } }

        private string _version__v;
        public string version__v { get { return _version__v; } set { if (_version__v != value) { _version__v = value; RaisePropertyChanged("version__v"); } } }

        /// <summary>
        /// Takes the set from the base class, adds multichannel_content_asset_status__v and returns
        /// that same set object. HashSet.Add ignores a name already present, so the result holds
        /// the status field once whatever the base set contains.
        /// </summary>
        public override HashSet<string> FieldsToNotClone { get { var s = base.FieldsToNotClone; s.Add("multichannel_content_asset_status__v"); return s; } }
    }

    /// <summary>
    /// Route record with one bool flag and otherwise string fields, all using the
    /// compare-then-notify setter.
    /// </summary>
    public class MMultiChannelRouting : SObject
    {
        public MMultiChannelRouting()
        {
            SObjName = "multichannel_route__v";
        }

        private string _additional_email_addresses__v;
        public string additional_email_addresses__v { get { return _additional_email_addresses__v; } set { if (_additional_email_addresses__v != value) { _additional_email_addresses__v = value; RaisePropertyChanged("additional_email_addresses__v"); } } }

        private string _approved_document__v;
        public string approved_document__v { get { return _approved_document__v; } set { if (_approved_document__v != value) { _approved_document__v = value; RaisePropertyChanged("approved_document__v"); } } }

        private bool _default__v;
        /// <summary>
        /// As with the other bools, the starting value is false, so only a real flip between false
        /// and true raises the event.
        /// </summary>
        public bool default__v { get { return _default__v; } set { if (_default__v != value) { _default__v = value; RaisePropertyChanged("default__v"); } } }

        private string _language__v;
        public string language__v { get { return _language__v; } set { if (_language__v != value) { _language__v = value; RaisePropertyChanged("language__v"); } } }

        private string _object__v;
        public string object__v { get { return _object__v; } set { if (_object__v != value) { _object__v = value; RaisePropertyChanged("object__v"); } } }

        private string _record_type_name__v;
        public string record_type_name__v { get { return _record_type_name__v; } set { if (_record_type_name__v != value) { _record_type_name__v = value; RaisePropertyChanged("record_type_name__v"); } } }

        private string _vexternal_id__v;
        /// <summary>
        /// vexternal_id__v appears on the content, asset and route records, each as an independent
        /// string with its own event.
        /// </summary>
        public string vexternal_id__v { get { return _vexternal_id__v; } set { if (_vexternal_id__v != value) { _vexternal_id__v = value; RaisePropertyChanged("vexternal_id__v"); } } }

        private string _country__v;
        public string country__v { get { return _country__v; } set { if (_country__v != value) { _country__v = value; RaisePropertyChanged("country__v"); } } }
    }
}
