/*
 * Builds a date from three integer parameters, read as year, month and day, or returns null when a
 * parameter's field cannot be read.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class DateFunction : FunctionBase
    {
        public DateFunction() : base(3)
        {
        }
        public override string FunctionName 
        { 
            get { return "Date"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            // A combination that is not a real date, such as 2023, 2, 29, makes the DateTime
            // constructor throw.
            return EvaluateParams_CheckFLS_GetResult<int>(sobj, blankAsBlank, x => new DateTime(x[0], x[1], x[2]), false);
        }
    }
}
