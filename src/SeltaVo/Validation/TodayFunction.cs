/*
 * Returns today's local date at midnight, while Now returns UTC time; it takes no parameters and
 * ignores the record.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class TodayFunction : FunctionBase
    {
        public TodayFunction() : base(0)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Today"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return DateTime.Now.Date;
        }
    }
}
