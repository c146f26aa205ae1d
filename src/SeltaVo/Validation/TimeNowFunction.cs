/*
 * Returns the current local time of day as a TimeOnly, built from the ticks since midnight; unlike
 * Now, it uses local rather than UTC time.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class TimeNowFunction : FunctionBase
    {
        public TimeNowFunction() : base(0)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "TimeNow"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return new TimeOnly(DateTime.Now.TimeOfDay.Ticks);
        }
    }  
}
