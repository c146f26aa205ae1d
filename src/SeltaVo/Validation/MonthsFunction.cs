/*
 * Shifts the date in the first parameter by the number of months in the second, or returns null
 * when field access is missing.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class MonthsFunction : FunctionBase
    {
        public MonthsFunction() : base(2)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Months"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false) 
        {
            (var date, var months) = EvaluateParams<DateTime, int>(sobj, blankAsBlank);
            if (CheckInternalParamsForMissingFLSandObjects())
            {
                return null;
            }

            // AddMonths moves to the month's last day when needed, so 31 January plus 1 gives 28
            // or 29 February.
            return date.AddMonths(months);
        }
    }
}
