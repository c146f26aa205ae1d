/*
 * Returns the year of its one DateTime parameter as a double, for example 2024.0, or null when
 * that parameter's field cannot be read.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class YearFunction : FunctionBase
    {
        public YearFunction() : base(1)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Year"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return EvaluateParams_CheckFLS_GetResult<DateTime>(sobj, blankAsBlank, x => (double)x[0].Year, true);
        }
    }
}
