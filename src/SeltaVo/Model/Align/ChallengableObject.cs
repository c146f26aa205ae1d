/*
 * Converts challenge data between a challengable object and flat payload fields ending in __aln,
 * and maps challenge type and status to glyphs and brushes. PopulatePayloadWithChallengeReason
 * writes the reasons out. ParseChallengeReasons reads them back but skips "other__aln", and
 * ParseChallengeNote re-adds that reason carrying the note text. As a result, a round trip yields
 * a single "other" entry. ChallengeReason is the bindable item these methods build.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.ViewModel;

namespace SeltaVo.Model.Align
{
    public class ChallengableObjectHelper
    {
        /// <summary>
        /// challenge_type__aln is always written. With no reasons, only challenged__aln=false is
        /// set, and any reason or note keys already in the payload are left as they were.
        /// </summary>
        public static void PopulatePayloadWithChallengeReason(Dictionary<string, object> payload, IChallengableObject challengeObject)
        {
            payload["challenge_type__aln"] = GetChallengeType(challengeObject.CLType);
            if (challengeObject.ChallengeReasons != null && challengeObject.ChallengeReasons.Count > 0)
            {
                payload["challenged__aln"] = true;

                // Only the first "other__aln" reason supplies the note. Its name still goes into
                // the reason list below.
                ChallengeReason challengeNote = challengeObject.ChallengeReasons.Where(c => c.Name == "other__aln").FirstOrDefault();
                if (challengeNote != null)
                {
                    payload["challenge_note__aln"] = challengeNote.OtherComments;
                }

                payload["challenge_reason__aln"] = challengeObject.ChallengeReasons.Select(x => x.Name).ToList();
            }
            else
            {
                payload["challenged__aln"] = false;
            }
        }

        public static void ParseChallengeNote(object challengeNote, List<ChallengeReason> challengeReasons)
        {
            if (challengeNote != null)
            {
                // The note becomes an "other__aln" reason with an empty label. Nothing is added
                // when the note is null.
                challengeReasons.Add(new ChallengeReason("other__aln", "", challengeNote.ToString()));
            }
        }

        public static List<ChallengeReason> ParseChallengeReasons(object challengeReasonsJson)
        {
            List<ChallengeReason> challengeReasons = new List<ChallengeReason>();

            if (challengeReasonsJson != null)
            {
                // Expects a JSON array of strings; for example, ["a__aln","other__aln"] yields one
                // reason named a__aln. JSON null yields no list and so an empty result. Text that
                // is not a string array makes DeserializeObject throw.
                List<string> reasons = JsonConvert.DeserializeObject<List<string>>(challengeReasonsJson.ToString());
                if (reasons != null)
                {
                    foreach (string name in reasons)
                    {
                        if (name != "other__aln")
                        {
                            challengeReasons.Add(new ChallengeReason(name, "", ""));
                        }
                    }
                }
            }
            return challengeReasons;
        }

        private static string GetChallengeType(ChallengeType challengeType)
        {
            switch (challengeType)
            {
                // ADD and NONE both map to request_to_remove__aln. DROP and any other value map to
                // request_to_keep__aln.
                case ChallengeType.ADD:
                case ChallengeType.NONE:
                    return "request_to_remove__aln";
                case ChallengeType.DROP:
                default:
                    return "request_to_keep__aln";
            }
        }

        public static SolidColorBrush GetChallengedForeground(ChallengeStatus challengeStatus)
        {
            switch (challengeStatus)
            {
                case ChallengeStatus.CHALLENGED: 
                    // CHALLENGED and NO_CHALLENGE read brushes from app resources, and the as cast
                    // yields null if a resource is not a SolidColorBrush. APPROVED and REJECTED
                    // get a new green or red brush on each call.
                    return Application.Current.Resources["ColorX"] as SolidColorBrush;
                case ChallengeStatus.APPROVED:
                    return new SolidColorBrush(Colors.Green);
                case ChallengeStatus.REJECTED:
                    return new SolidColorBrush(Colors.Red);
                case ChallengeStatus.NO_CHALLENGE:
                default:
                    return Application.Current.Resources["ColorE"] as SolidColorBrush;
            }
        }

        public static string GetActionGlyph(ChallengeType challengeType)
        {
            string actionGlyph = string.Empty;
            switch (challengeType)
            {
                case ChallengeType.ADD:
                    actionGlyph = "\uE109"; // Add glyph
                    break;
                case ChallengeType.DROP:
                    actionGlyph = "\uE108"; // Subtract glyph
                    break;
                // With no action type the glyph is an empty string, so nothing is drawn.
                case ChallengeType.NONE:
                default:
                    actionGlyph = "";
                    break;
            }
            return actionGlyph;
        }

        public static SolidColorBrush GetActionForeground(ChallengeType challengeType)
        {
            switch (challengeType)
            {
                case ChallengeType.ADD:
                    return new SolidColorBrush(Colors.Green);
                case ChallengeType.DROP:
                    return new SolidColorBrush(Colors.Red);
                case ChallengeType.NONE:
                default:
                    // Returns a new brush with no color set, for objects that have no add or drop
                    // action.
                    return new SolidColorBrush();
            }
        }

        public static ChallengeStatus ParseChallengeStatus(object challengeStatus)
        {
            if (challengeStatus != null)
            {
                // Matching is exact and case-sensitive. Null, or any other text, falls through to
                // NO_CHALLENGE.
                switch (challengeStatus.ToString())
                {
                    case "challenged__aln":
                        return ChallengeStatus.CHALLENGED;
                    case "approved__aln":
                        return ChallengeStatus.APPROVED;
                    case "rejected__aln":
                        return ChallengeStatus.REJECTED;
                }
            }
            return ChallengeStatus.NO_CHALLENGE;
        }
    }

    /// <summary>
    /// A selectable challenge reason. Name is the stored value, Label is the display text that
    /// ToString returns, and OtherComments holds free text. OtherComments is the only member that
    /// raises a change notification.
    /// </summary>
    public class ChallengeReason : TortenexObservableObject
    {
        private string _otherComments;
        public string Label { get; set; }
        public string Name { get; set; }

        public string OtherComments
        {
            get { return _otherComments; }
            set
            {
                SetProperty(ref _otherComments, value, "OtherComments");
            }
        }

        public ChallengeReason()
        {
        }

        public ChallengeReason(string name, string label, string otherComments)
        {
            this.Label = label;
            this.Name = name;
            // Assigns the field directly, so construction raises no OtherComments notification.
            this._otherComments = otherComments;
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
