/*
 * Holds one accounts-list filter condition: field, comparison operator, comparison value and a
 * hidden-criteria-column flag.
 */
using SeltaVo.Util;

namespace SeltaVo.ViewModel
{
    public class MyAccountsFilterItem
    { 
        public string FieldName { get; set; }
        public MyAccountsExpressionType ComparisonOperator { get; set; }
        public string ComparisonValue { get; set; }
        public bool IsHiddenCriteriaColumn { get; set; }
    }
}
