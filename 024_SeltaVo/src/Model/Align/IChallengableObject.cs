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
        NONE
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
