/*
 * Returns the hour, 0 to 23, of its one DateTime parameter as an int, unlike Day or Month, which
 * return doubles. Returns null if field access is missing.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class HourFunction : FunctionBase
    {
        public HourFunction() : base(1)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Hour"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return EvaluateParams_CheckFLS_GetResult<DateTime>(sobj, blankAsBlank, x => x[0].Hour, true);
        }
    }
}
