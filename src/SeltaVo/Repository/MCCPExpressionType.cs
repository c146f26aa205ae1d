/*
 * Comparison operators for expressions: equality, ordering, containment, non-containment and
 * prefix matching.
 */
namespace SeltaVo.Repository
{
    public enum MCCPExpressionType
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Contains,
        NotContain,
        StartsWith
    }

}
