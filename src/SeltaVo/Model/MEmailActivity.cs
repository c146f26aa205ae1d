/*
 * Holds one email activity record, stored under the object name email_activity__v set in the
 * constructor: when the activity happened, its event type, the sent email it belongs to and a
 * document name. Each setter stores the value and raises a change notification named after the
 * property, but only when the new value differs, so assigning an equal value again is silent. The
 * debugger display shows event type, id and Name together.
 */
using System;
using System.Diagnostics;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model
{
    [DebuggerDisplay("MEmailActivity: {event_type__v} - {id} - {Name}")]
    public class MEmailActivity : SObject
    {
        public MEmailActivity() : base()
        {
            this.SObjName = "email_activity__v" ;
        }

        private DateTime? _activity_datetime__v;
        public DateTime? activity_datetime__v
        {
            get { return _activity_datetime__v; }
            set
            {
                // DateTime? comparison is lifted: null against null counts as equal and raises
                // nothing, while null against a date counts as a change and notifies.
                if (_activity_datetime__v != value)
                {
                    _activity_datetime__v = value;
                    RaisePropertyChanged("activity_datetime__v");
                }
            }
        }

        private string _event_type__v;
        public string event_type__v
        {
            get { return _event_type__v; }
            set
            {
                if (_event_type__v != value)
                {
                    _event_type__v = value;
                    RaisePropertyChanged("event_type__v");
                }
            }
        }

        private string _sent_email__v;
        public string sent_email__v
        {
            get { return _sent_email__v; }
            set
            {
                if (_sent_email__v != value)
                {
                    _sent_email__v = value;
                    RaisePropertyChanged("sent_email__v");
                }
            }
        }

        private string _vault_doc_name__v;
        public string vault_doc_name__v
        {
            get { return _vault_doc_name__v; }
            set
            {
                if (_vault_doc_name__v != value)
                {
                    _vault_doc_name__v = value;
                    RaisePropertyChanged("vault_doc_name__v");
                }
            }
        }
    }
}
