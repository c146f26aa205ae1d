/*
 * Like FilterExpressionType, but spelled NotContain and with Excludes and Includes added.
 */
namespace SeltaVo.ViewModel;

public enum MyAccountsExpressionType
{
    Equal,
    NotEqual,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    Contains,
    NotContain,
    StartsWith,
    Excludes,
    Includes
}
