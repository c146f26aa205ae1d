/*
 * Adds the second parameter's whole number of days to the first parameter's date, and a negative
 * count moves the date backwards.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class DaysFunction : FunctionBase
    {
        public DaysFunction() : base(2)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Days"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false) 
        {
            (var date, var days) = EvaluateParams<DateTime, int>(sobj, blankAsBlank);
            // This check runs after both evaluations, because a parameter without field access
            // evaluates to its default instead of throwing.
            if (CheckInternalParamsForMissingFLSandObjects())
            {
                return null;
            }

            return date.AddDays(days);
        }
    }
}
