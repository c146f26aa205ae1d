/*
 * Returns the day of the month, 1 to 31, of its one DateTime parameter as a double, or null when
 * that parameter's field cannot be read.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class DayFunction : FunctionBase
    {
        public DayFunction() : base(1)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Day"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return EvaluateParams_CheckFLS_GetResult<DateTime>(sobj, blankAsBlank, x => (double)x[0].Day, true);
        }
    }   
}
