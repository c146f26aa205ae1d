/*
 * Returns the minute, 0 to 59, of its DateTime parameter as an int, or null when that parameter
 * lacks field access.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class MinuteFunction : FunctionBase
    {
        public MinuteFunction() : base(1)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Minute"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return EvaluateParams_CheckFLS_GetResult<DateTime>(sobj, blankAsBlank, x => x[0].Minute, true);
        }
    }  
}
