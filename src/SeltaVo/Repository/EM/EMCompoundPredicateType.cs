/*
 * Logical operators for combining predicates: and, or, not.
 */
namespace SeltaVo.Repository.EM
{
    public enum EMCompoundPredicateType
    {
        And,
        Or,
        Not
    }
}
