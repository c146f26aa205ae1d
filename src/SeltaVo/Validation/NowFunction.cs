/*
 * Returns the current moment in UTC; it takes no parameters and ignores both the record and the
 * blank flag.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class NowFunction : FunctionBase
    {
        public NowFunction() : base(0)
        {
        }
        
        public override string FunctionName 
        { 
            get { return "Now"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return DateTime.UtcNow;
        }
    }
}
