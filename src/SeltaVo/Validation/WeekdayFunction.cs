using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class WeekdayFunction : FunctionBase
    {
        public WeekdayFunction() : base(0)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Weekday"; }
        }

        // Note: this function follows the same numbering as SFDC and as such differs form the DayOfWeek enum
        // Sunday = 1, Monday = 2...Saturday = 7
        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            var res = DateTime.Now.DayOfWeek;
            return (int)res + 1;
        }
    }
}
