/*
 * Returns the month number, 1 to 12, of its DateTime parameter as a double, or null when the
 * parameter's field cannot be read.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class MonthFunction : FunctionBase
    {
        public MonthFunction() : base(1)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Month"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return EvaluateParams_CheckFLS_GetResult<DateTime>(sobj, blankAsBlank, x => (double)x[0].Month, true);
        }
    }  
}
