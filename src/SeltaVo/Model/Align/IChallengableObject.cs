using System.Collections.Generic;

namespace SeltaVo.Model.Align
{
    public enum ChallengeStatus
    {
        NO_CHALLENGE,
        CHALLENGED,
        APPROVED,
        REJECTED
    }

    public enum ChallengeType
    {
        ADD,
        DROP,
        NONE,
        // Other names read by SeltaVo (ViewModel/Align/VMTerritoryFilterPopup, VMChallengeControl). NONE is a
        // geography with no ADD/DROP process; Override goes with Add to the "remove" wording, as NONE goes
        // with ADD to request_to_remove__aln in ChallengableObject.GetChallengeType
        Add = ADD,
        Drop = DROP,
        NoChange = NONE,
        Override = NONE
    }

    public interface IChallengableObject
    {
        ChallengeType CLType { get; }
        List<ChallengeReason> ChallengeReasons { get; set; }
        bool Challenged { get; set; }
        ChallengeStatus ChallengeStatus { get; set; }
        bool IsDirty { get; set; }
        string EntityName { get; }
        Dictionary<string, object> ConstructChallengePayload();
    }
}
