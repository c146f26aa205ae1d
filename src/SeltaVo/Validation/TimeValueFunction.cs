/*
 * Takes the time of day from its one DateTime parameter as a TimeOnly, or returns null when the
 * parameter's field cannot be read.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class TimeValueFunction : FunctionBase
    {
        public TimeValueFunction() : base(1)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "TimeValue"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            var datetime = EvaluateParams<DateTime>(sobj, blankAsBlank, true);
            if (CheckInternalParamsForMissingFLSandObjects())
            {
                return null;
            }

            // The default DateTime, which a blank input becomes, gives a zero TimeOnly when blanks
            // count as blanks and null otherwise.
            if (datetime[0] == new DateTime())
            {
                return blankAsBlank ? new TimeOnly() : null;
            }

            return new TimeOnly(datetime[0].TimeOfDay.Ticks);
        }
    }
}
