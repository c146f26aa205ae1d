/*
 * Returns the seconds part, 0 to 59, of its DateTime parameter as an int, or null when that
 * parameter's field access is missing.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class SecondFunction : FunctionBase
    {
        public SecondFunction() : base(1)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Second"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return EvaluateParams_CheckFLS_GetResult<DateTime>(sobj, blankAsBlank, x => x[0].Second, true);
        }
    }
}
