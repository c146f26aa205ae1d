/*
 * Reuses DateTimeValueFunction's UTC conversion and keeps only the date part, so 2024-03-01T23:30Z
 * gives 2024-03-01 at midnight. Results that are not dates fall back to null or the blank default
 * date.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class DateValueFunction : DateTimeValueFunction
    {
        public override string FunctionName 
        {
            get { return "DateValue"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            var utcDateTimeResult = base.Result(sobj, blankAsBlank);

            if (utcDateTimeResult is DateTime)
            {
                var utcDateTime = (DateTime)utcDateTimeResult;
                // Date keeps the kind but sets the time of day to zero.
                return utcDateTime.Date;
            }

            else if (CheckInternalParamsForMissingFLSandObjects())
            {
                return null;
            }

            else if (!blankAsBlank)
            {
                return null;
            }

            else
            {
                return new DateTime();
            }
        }
    }
}
