/*
 * Models a content acknowledgement record: its account, shipping and receipt details, status and
 * an optional signature. Status, delivery, receipt flags and signature fields notify through
 * RaisePropertyChanged. The shipping address, recipient name parts, aoc_due_date__v and
 * disclaimer__v are plain auto properties that raise nothing. IsSigned and ClearSignature treat
 * the signature fields as a unit, FieldsToNotClone adds the status to the base exclusion set, and
 * SortByAOCDueDate is a comparison for ordering a list by due date.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model.AOC
{
    public class MContentAcknowledgement : SObject
    {
        private string _account;
        private string _callReference;
        private int? _alertDuration;
        private bool _requestReceipt;
        private DateTime? _deliveryDate;
        private bool _notReceived;
        private string _status;
        private DateTime? _signatureDate;
        private string _signature;
        private string _signaturePageImage;

        /// <summary>
        /// Assigns the record's object API name when the instance is created.
        /// </summary>
        public MContentAcknowledgement()
        {
            SObjName = "content_acknowledgement__v";
        }
        public String account__v
        {
            get { return _account; }
            set
            {
                if (_account != value)
                {
                    _account = value;
                    RaisePropertyChanged("account__v");
                }
            }
        }
        public String call_reference__v
        {
            get { return _callReference; }
            set
            {
                if (_callReference != value)
                {
                    _callReference = value;
                    RaisePropertyChanged("call_reference__v");
                }
            }
        }
        public int? alert_duration__v
        {
            get { return _alertDuration; }
            set
            {
                if (_alertDuration != value)
                {
                    _alertDuration = value;
                    RaisePropertyChanged("alert_duration__v");
                }
            }
        }
        public bool request_receipt__v
        {
            get { return _requestReceipt; }
            set
            {
                if (_requestReceipt != value)
                {
                    _requestReceipt = value;
                    RaisePropertyChanged("request_receipt__v");
                }
            }
        }
        public DateTime? delivery_date__v
        {
            get { return _deliveryDate; }
            set
            {
                if (_deliveryDate != value)
                {
                    _deliveryDate = value;
                    RaisePropertyChanged("delivery_date__v");
                }
            }
        }
        public bool not_received__v
        {
            get { return _notReceived; }
            set
            {
                if (_notReceived != value)
                {
                    _notReceived = value;
                    RaisePropertyChanged("not_received__v");
                }
            }
        }
        public String content_acknowledgement_status__v
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("content_acknowledgement_status__v");
                }
            }
        }
        public DateTime? aoc_due_date__v { get; set; }
        public string received_by__v { get; set; }
        public String received_by_firstname__v { get; set; }
        public String received_by_middle__v { get; set; }
        public String received_by_lastname__v { get; set; }
        public String received_title__v { get; set; }
        public bool alert_created__v { get; set; }
        public String ship_address__v { get; set; }
        public string ship_address_line_1__v { get; set; }
        public string ship_address_line_2__v { get; set; }
        public String ship_city__v { get; set; }
        public String ship_country__v { get; set; }
        public String ship_zip__v { get; set; }
        public String ship_location__v { get; set; }
        public String ship_assmca__v { get; set; }
        public String ship_cds__v { get; set; }
        public String ship_dea__v { get; set; }
        public String ship_license__v { get; set; }
        public DateTime? ship_date__v { get; set; }
        public string order_id__v { get; set; }
        public string ship_state__v { get; set; }
        public string disclaimer__v { get; set; }
        public string ship_state_distributor__v { get; set; }

        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                // Adds the status to whatever set the base returns. HashSet.Add ignores a name
                // already present, so reading this property more than once still leaves a single
                // entry for the status.
                var fieldsToNotClone = base.FieldsToNotClone;
                fieldsToNotClone.Add("content_acknowledgement_status__v");
                return fieldsToNotClone;
            }
        }

        public DateTime? signature_date__v
        {
            get { return _signatureDate; }
            set
            {
                if (_signatureDate != value)
                {
                    _signatureDate = value;
                    RaisePropertyChanged("signature_date__v");
                }
            }
        }
        public String signature__v
        {
            get { return _signature; }
            set
            {
                if (_signature != value)
                {
                    _signature = value;
                    RaisePropertyChanged("signature__v");
                }
            }
        }
        public String signature_page_image__v
        {
            get { return _signaturePageImage; }
            set
            {
                if (_signaturePageImage != value)
                {
                    _signaturePageImage = value;
                    RaisePropertyChanged("signature_page_image__v");
                }
            }
        }

        /// <summary>
        /// Signed means only that a signature date is present. A signature string or page image
        /// without a date still counts as unsigned.
        /// </summary>
        public bool IsSigned()
        {
            return signature_date__v.HasValue;
        }

        /// <summary>
        /// After this runs, IsSigned returns false. The date and signature become null, while the
        /// page image and disclaimer become empty strings. disclaimer__v is an auto property, so
        /// its reset raises no notification.
        /// </summary>
        public void ClearSignature()
        {
            signature_date__v = null;
            signature__v = null;
            signature_page_image__v = string.Empty;
            disclaimer__v = string.Empty;
        }

        /// <summary>
        /// Sorts newest due date first, with missing dates last. If neither item has a due date, it
        /// returns 0, so the pair counts as equal.
        /// </summary>
        public static int SortByAOCDueDate(MContentAcknowledgement x, MContentAcknowledgement y)
        {
            // Here x has no date: it sorts after a dated y by returning 1, or ties with an undated
            // y by returning 0.
            if (!x.aoc_due_date__v.HasValue)
            {
                return y.aoc_due_date__v.HasValue ? 1 : 0;
            }

            // Only y lacks a date at this point, so x comes first.
            if (!y.aoc_due_date__v.HasValue)
            {
                return -1;
            }

            // Negating CompareTo reverses the order: if x is later than y, CompareTo gives 1 and
            // the result is -1, which places x first. The signature fits
            // Comparison<MContentAcknowledgement>, so the method can be passed straight to
            // List.Sort.
            return (x.aoc_due_date__v.Value.CompareTo(y.aoc_due_date__v.Value)) * -1;
        }
    }
}
