/*
 * Models a speaker qualification with start and end dates, rate, speaker and contract states, all
 * notifying through SetProperty. IsValidForEventStartTime treats a missing start or end date as
 * open-ended. HasActivatedContracts checks both contract states against the activated__v enum
 * names. String fields start empty rather than null, and ToString and the debugger display both
 * show the qualification name.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model.EM
{
    [DebuggerDisplay("{qualification_name__v}")]
    public class MEMSpeakerQualification : MEMObject
    {
        public enum ObjectType
        {
            speaker_service__v,
            speaker_training__v
        }

        /// <summary>
        /// These member names are compared as strings via ToString, so renaming a member changes
        /// the value that gets matched.
        /// </summary>
        public enum ContractStatus
        {
            draft__v,
            in_approval_process__v,
            activated__v
        }

        public enum ContractPartnerStatus
        {
            saved__v,
            activated__v
        }

        public MEMSpeakerQualification()
        {
            SObjName = "em_speaker_qualification__v";
        }

        /// <summary>
        /// Returns the qualification name, which is an empty string until it is set.
        /// </summary>
        public override string ToString()
        {
            return qualification_name__v;
        }

        private DateTime? _start_date__v;
        public DateTime? start_date__v
        {
            get { return _start_date__v; }
            set
            {
                SetProperty(ref _start_date__v, value, "start_date__v");
            }
        }
        private DateTime? _end_date__v;
        public DateTime? end_date__v
        {
            get { return _end_date__v; }
            set
            {
                SetProperty(ref _end_date__v, value, "end_date__v");
            }
        }
        private String _qualification__v = String.Empty;
        public String qualification__v
        {
            get { return _qualification__v; }
            set
            {
                SetProperty(ref _qualification__v, value, "qualification__v");
            }
        }
        private String _qualification_name__v = String.Empty;
        public String qualification_name__v
        {
            get { return _qualification_name__v; }
            set
            {
                SetProperty(ref _qualification_name__v, value, "qualification_name__v");
            }
        }
        private decimal? _rate__v;
        public decimal? rate__v
        {
            get { return _rate__v; }
            set
            {
                SetProperty(ref _rate__v, value, "rate__v");
            }
        }
        private String _rate_type__v = String.Empty;
        public String rate_type__v
        {
            get { return _rate_type__v; }
            set
            {
                SetProperty(ref _rate_type__v, value, "rate_type__v");
            }
        }
        private String _speaker__v = String.Empty;
        public String speaker__v
        {
            get { return _speaker__v; }
            set
            {
                SetProperty(ref _speaker__v, value, "speaker__v");
            }
        }
        private DateTime EffectiveStartDate
        {
            get
            {
                // A missing start date means no lower bound, since MinValue excludes no date.
                if (start_date__v == null)
                {
                    return DateTime.MinValue;
                }

                return start_date__v ?? DateTime.MinValue;
            }
        }
        private DateTime EffectiveEndDate
        {
            get
            {
                // A missing end date means no upper bound, via MaxValue.
                if (end_date__v == null)
                {
                    return DateTime.MaxValue;
                }

                return end_date__v ?? DateTime.MaxValue;
            }
        }

        public bool IsValidForEventStartTime(DateTime date)
        {
            // Both bounds are inclusive and include their time parts. With a start set and no end,
            // any date on or after the start is valid; with neither set, every date is valid.
            return EffectiveStartDate <= date && date <= EffectiveEndDate;
        }

        private String _contract_status__v = String.Empty;
        public String contract_status__v
        {
            get { return _contract_status__v; }
            set
            {
                SetProperty(ref _contract_status__v, value, "contract_status__v");
            }
        }
        private String _contract_partner_status__v = String.Empty;
        public String contract_partner_status__v
        {
            get { return _contract_partner_status__v; }
            set
            {
                SetProperty(ref _contract_partner_status__v, value, "contract_partner_status__v");
            }
        }

        public bool HasActivatedContracts
        {
            get
            {
                // Each status passes when IsNothing accepts it or it equals "activated__v", and
                // both must pass. A contract status of "draft__v" makes the result false whatever
                // the partner status is.
                return (StringExtensions.IsNothing(contract_status__v, true) || contract_status__v == MEMSpeakerQualification.ContractStatus.activated__v.ToString()) &&
                       (StringExtensions.IsNothing(contract_partner_status__v, true) || contract_partner_status__v == MEMSpeakerQualification.ContractPartnerStatus.activated__v.ToString());
            }
        }
    }
}
