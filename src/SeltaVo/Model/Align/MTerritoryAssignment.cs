/*
 * Wraps an account territory assignment so the UI can show and edit its challenge state. The
 * constructor reads the challenge status, reasons and note from the incoming dictionary. The
 * action type, entity name and person-account flag are read on demand from AlignedData. Setting
 * ChallengeStatus or Challenged raises change events for the dependent display properties.
 * ConstructChallengePayload, ParseIDFromErrorPayload and IsMatchingID let challenges be sent and
 * error results be matched back by account ID.
 */
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using SeltaVo.Service;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.Model.Align
{
    public class MTerritoryAssignment : AlignConnectedObject, IChallengableObject
    {
        /// <summary>
        /// Stays at no challenge when the dictionary carries no status.
        /// </summary>
        ChallengeStatus  _challengeStatus = ChallengeStatus.NO_CHALLENGE;
        List<ChallengeReason> _challengeReasons = new List<ChallengeReason>();
        string _challengeComments;
        bool _isDirty;

        public MTerritoryAssignment(Dictionary<string, object> dic) : base(dic)
        {
            InitializeProperties(dic);
        }
        /// <summary>
        /// Reasons must be parsed before the note, because the note is applied to the
        /// ChallengeReasons list. Parsing the reasons afterwards would replace that list.
        /// </summary>
        private void InitializeProperties(Dictionary<string, object> dic)
        {
            if (dic.TryGetValue("challenge_status__aln", out object challengeStatusValue))
            {
                ChallengeStatus = ChallengableObjectHelper.ParseChallengeStatus(challengeStatusValue);
            }

            // Parse Challenge Reasons and Notes
            if (dic.TryGetValue("challenge_reason__aln", out object challengeReasonValue))
            {
                ChallengeReasons = ChallengableObjectHelper.ParseChallengeReasons(challengeReasonValue);
            }
            if (dic.TryGetValue("challenge_note__aln", out object challengeNoteValue))
            {
                ChallengableObjectHelper.ParseChallengeNote(challengeNoteValue, ChallengeReasons);
            }
        }

        /// <summary>
        /// Plain storage with no change notification.
        /// </summary>
        public string ChallengeComments
        {
            get
            {
                return _challengeComments;                
            }
            set
            {
                _challengeComments = value;
            }
        }

        /// <summary>
        /// Maps AlignedData's process value by exact, case-sensitive match: "ADD" and "DROP" give
        /// their types. Any other text, empty text or a missing key gives NONE.
        /// </summary>
        public ChallengeType CLType
        {
            get
            {
                if ((AlignedData != null) && (AlignedData.ContainsKey("process")) )
                {
                    string val = AlignedData["process"].ToString();
                    if (!String.IsNullOrEmpty(val))
                    {
                        if (val == "ADD")
                        {
                            return ChallengeType.ADD;
                        }
                        else if (val == "DROP")
                        {
                            return ChallengeType.DROP;
                        }
                        else
                        {
                            return ChallengeType.NONE;
                        }
                    }
                }
                return ChallengeType.NONE;
            }
        }

        /// <summary>
        /// Null when the flag is missing or not stored as a bool, so callers can tell an unknown
        /// value from false.
        /// </summary>
        public bool? IsPersonAccount
        {
            get
            {
                if (AlignedData != null && AlignedData.ContainsKey("account__aln_is_person__aln") &&
                    AlignedData["account__aln_is_person__aln"] is bool)
                {
                    return Convert.ToBoolean(AlignedData["account__aln_is_person__aln"]);
                }
                return null;
            }
        }

        /// <summary>
        /// Replacing the list raises no change event.
        /// </summary>
        public List<ChallengeReason> ChallengeReasons
        {
            get
            {
                return _challengeReasons;
            }
            set
            {
                _challengeReasons = value;
            }
        }

        public string EntityName
        {
            get
            {
                // Empty string when AlignedData is null or has no account name.
                if(AlignedData != null && AlignedData.ContainsKey("account__aln_name__v"))
                {
                    return AlignedData["account__aln_name__v"].ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public SolidColorBrush ChallengedForeground
        {
            get
            {
                return ChallengableObjectHelper.GetChallengedForeground(this.ChallengeStatus);
            }
        }

        public string ActionGlyph
        {
            get
            {
                return ChallengableObjectHelper.GetActionGlyph(this.CLType);
            }
        }

        public SolidColorBrush ActionForeground
        { 
            get
            {
                return ChallengableObjectHelper.GetActionForeground(this.CLType);
            }
        }

        public bool Challenged
        {
            get
            {
                // Any status other than NO_CHALLENGE reads as challenged. The setter writes only
                // CHALLENGED or NO_CHALLENGE.
                return (this.ChallengeStatus == ChallengeStatus.NO_CHALLENGE) ? false : true;
            }
            set
            {
                this.ChallengeStatus = value ? ChallengeStatus.CHALLENGED : ChallengeStatus.NO_CHALLENGE;
            }
        }

        public ChallengeStatus ChallengeStatus
        {
            get
            {
                return _challengeStatus;
            }
            set
            {
                _challengeStatus = value;
                // Challenged and ChallengedForeground are derived from this status, so their
                // change events are raised here as well.
                RaisePropertyChanged("ChallengeStatus");
                RaisePropertyChanged("Challenged");
                RaisePropertyChanged("ChallengedForeground");
            }
        }

        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
                // Raised on every set, even when the value is unchanged.
                RaisePropertyChanged("IsDirty");
            }
        }

        public Dictionary<string, object> ConstructChallengePayload()
        {
            Dictionary<string, object> toRet = new Dictionary<string, object>();
            // The record id is included only when present. The account__aln_id key is required,
            // and a missing key throws KeyNotFoundException.
            if (AlignedData.ContainsKey("id"))
            {
                toRet["id"]= AlignedData["id"];
            }
            toRet["account__aln_id"] = AlignedData["account__aln_id"];
            ChallengableObjectHelper.PopulatePayloadWithChallengeReason(toRet, this);

            return toRet;
        }

        /// <summary>
        /// Error payloads are matched back by account__aln_id, the same key IsMatchingID compares,
        /// rather than by the record id.
        /// </summary>
        public static string ParseIDFromErrorPayload(Dictionary<string, object> payload )
        {
            return payload["account__aln_id"].ToString();
        }

        public bool IsMatchingID(string id)
        {
            return (AlignedData["account__aln_id"].ToString() == id) ? true : false;
        }
    }
}
