/*
 * Holds one territory geography with its raw challenge fields and keeps typed challenge state in
 * step with them. Setting challenge_status__aln, challenge_reason__aln or challenge_note__aln
 * raises that field's change event and reparses it into ChallengeStatus or ChallengeReasons. The
 * display properties and payload methods follow the same pattern as the territory assignment model
 * but key everything on the geography's id field.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Model.Align;

namespace SeltaVo.Model.Align
{
    public class MTerritoryGeography : ViewModel.TortenexObservableObject, IChallengableObject
    {
        string _id;
        string _challenge_status__aln;
        object _challenge_reason__aln;
        object _challenge_note__aln;
        string _geography__aln;
        string _geography_type__aln;
        string _process;
        /// <summary>
        /// Not initialized here, so it starts at the enum's default value until a status is set.
        /// </summary>
        ChallengeStatus _challengeStatus;
        /// <summary>
        /// Starts empty, so the note setter and payload building have a list even when no reasons
        /// arrive.
        /// </summary>
        List<ChallengeReason> _challengeReasons = new List<ChallengeReason>();
        bool _isDirty;

        public string id { get => _id;
            set {
                if (_id != value) {
                    _id = value;
                    RaisePropertyChanged(nameof(id));
                }
            }
        }

        public string challenge_status__aln
        {
            get =>_challenge_status__aln;
            set
            {
                if (_challenge_status__aln != value)
                {
                    _challenge_status__aln = value;
                    RaisePropertyChanged(nameof(challenge_status__aln));
                    // Keeps the typed status in step with the string. Through the ChallengeStatus
                    // setter, this also raises the Challenged and ChallengedForeground events.
                    // Setting ChallengeStatus directly does not update this string.
                    ChallengeStatus = ChallengableObjectHelper.ParseChallengeStatus(_challenge_status__aln);
                }
            }
        }

        public object challenge_reason__aln
        {
            get => _challenge_reason__aln;
            set
            {
                // Operands typed as object compare by reference, so assigning a new but equal
                // value still counts as a change and is reparsed.
                if(_challenge_reason__aln != value)
                {
                    _challenge_reason__aln = value;
                    RaisePropertyChanged(nameof(challenge_reason__aln));
                    // Replaces the reasons list and discards any note text applied to the old one,
                    // so reasons should be set before notes.
                    ChallengeReasons = ChallengableObjectHelper.ParseChallengeReasons(_challenge_reason__aln);
                }
            }
        }

        public object challenge_note__aln { 
            get => _challenge_note__aln;
            set { 
                if(_challenge_note__aln != value)
                {
                    _challenge_note__aln = value;
                    RaisePropertyChanged(nameof(challenge_note__aln));
                    // Works on the current ChallengeReasons list, so the reasons need to be in
                    // place first.
                    ChallengableObjectHelper.ParseChallengeNote(_challenge_note__aln, ChallengeReasons);
                }
            }
        }

        public string geography__aln { get => _geography__aln;
            set {
                if (_geography__aln != value) {
                    _geography__aln = value;
                    RaisePropertyChanged(nameof(geography__aln));
                }
            }
        }

        public string geography_type__aln { get => _geography_type__aln;
            set {
                if (_geography_type__aln != value) {
                    _geography_type__aln = value;
                    RaisePropertyChanged(nameof(geography_type__aln));
                }
            }
        }

        

        public string process
        {
            get => _process;
            set
            {
                if (_process != value)
                {
                    _process = value;
                    RaisePropertyChanged("process");
                }
            }
        }

        public ChallengeType CLType
        {
            get
            {
                // Exact, case-sensitive match: "ADD" or "DROP" gives its type. Any other text,
                // empty text or null gives NONE.
                if (!string.IsNullOrEmpty(process))
                {
                    if (process == "ADD")
                    {
                        return ChallengeType.ADD;
                    }
                    else if (process == "DROP")
                    {
                        return ChallengeType.DROP;
                    }
                    else
                    {
                        return ChallengeType.NONE;
                    }
                }
                return ChallengeType.NONE;
            }
        }

        public bool Challenged
        {
            get
            {
                // Any status other than NO_CHALLENGE reads as challenged. Writing maps only to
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
                // The geography value itself is the name shown for this entry.
                return geography__aln;
            }
        }

        public Dictionary<string, object> ConstructChallengePayload()
        {
            // Both id and geography__aln are always written, even when null.
            Dictionary<string, object> toRet = new Dictionary<string, object>
            {
                { "id", id },
                { "geography__aln", geography__aln }
            };
            ChallengableObjectHelper.PopulatePayloadWithChallengeReason(toRet, this);

            return toRet;
        }

        /// <summary>
        /// The error payload's id is the geography id that IsMatchingID compares. A missing key
        /// throws KeyNotFoundException.
        /// </summary>
        public static string ParseIDFromErrorPayload(Dictionary<string, object> payload)
        {
            return payload["id"].ToString();
        }

        public bool IsMatchingID(string geographyID)
        {
            return (id == geographyID) ? true : false;
        }
    }
}
