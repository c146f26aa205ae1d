/*
 * Plain data holders for territory filter choices: an operator entry whose ToString returns its
 * display text so a picker can show it directly, and a filter entry pairing a label, an ID and an
 * action flag with the field, operator, value and value type it compares.
 */
using System;

namespace SeltaVo.ViewModel.Align
{
    public class OperatorPickListItem
    {
        public string OperatorDisplay { get; set; }
        public FilterExpressionType OperatorType { get; set; }

        public override string ToString()
        {
            return OperatorDisplay;
        }
    }

    public class TerritoryFilterItem
    {
        public string FilterLabel { get; set; }
        public string FilterID { get; set; }
        public bool IsActionItem { get; set; } 

        public string FieldName { get; set; }
        public FilterExpressionType ComparisonOperator { get; set; }
        public object ComparisonValue { get; set; }
        public Type ComparisonValueType { get; set; }
    }
}
