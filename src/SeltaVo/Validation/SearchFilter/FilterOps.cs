
/*
 * Both enums count from zero, so default(FilterOperators) is equals and
 * default(FilterHeaderOperators) is NOT, not AND.
 */
namespace SeltaVo.Validation.SearchFilter
{
    public enum FilterOperators
    {
        equals,
        notEqual,
        lessThan,
        greaterThan,
        lessOrEqual,
        greaterOrEqual,
        contains,
        notContain,
        startsWith
    }

    public enum FilterHeaderOperators
    {
        NOT,
        AND,
        OR
    }
}
