/*
 * Returns the day of the year, 1 to 366, of its one DateTime parameter as a double, so 1 February
 * gives 32. Returns null when field access is missing.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class DayOfYearFunction : FunctionBase
    {
        public DayOfYearFunction() : base(1)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "DayOfYear"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return EvaluateParams_CheckFLS_GetResult<DateTime>(sobj, blankAsBlank, x => (double)x[0].DayOfYear, true);
        }
    }  
}
