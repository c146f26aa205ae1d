/*
 * Builds a time of day from three integer parameters, read as hour, minute and second, or returns
 * null when field access is missing.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class TimeFunction : FunctionBase
    {   
        public TimeFunction() : base(3)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Time"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            // TimeOnly throws for a value out of range, such as hour 24.
            return EvaluateParams_CheckFLS_GetResult<int>(sobj, blankAsBlank, x => new TimeOnly(x[0], x[1], x[2]), false);
        }
    }   
}
