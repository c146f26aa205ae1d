/*
 * Converts its first parameter into a UTC DateTime. That parameter may be a DateTime or date-time
 * text. DateValueFunction builds on this result and drops the time part. If any parameter lacks
 * field access, the result is null. A null value gives null, or the default DateTime when blanks
 * count as blanks.
 */
using SeltaVo.Model;
using System;

namespace SeltaVo.Validation
{
    public class DateTimeValueFunction : FunctionBase
    {
        /// <summary>
        /// There are two parameter slots and the second is optional, so EvaluateRefParams accepts
        /// it being left null.
        /// </summary>
        public DateTimeValueFunction() : base(2, true)
        {
        }
        
        public override string FunctionName{
            get{ return "DateTimeValue"; }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false) 
        {
            (var vals, var missingFLSorObjects) = EvaluateRefParams<object>(sobj, blankAsBlank);
            // A child without field access makes the whole result null rather than an error.
            if (missingFLSorObjects)
            {
                return null;
            }

            DateTime? date = GetUniversalDateTime(vals[0]);

            if (date.HasValue)
            {
                return date;
            }
            else if (!blankAsBlank)
            {
                return null;
            }
            else
            {
                // new DateTime() equals DateTime.MinValue, which is the blank date that
                // TimeValueFunction also tests for.
                return new DateTime();
            }
        }

        /// <summary>
        /// Returns the value in UTC. Text without a trailing Z gets one appended, so
        /// "2024-03-01T10:00" is parsed as UTC rather than local time. A null input returns null;
        /// any other input throws.
        /// </summary>
        private DateTime? GetUniversalDateTime(object input)
        {
            if (input == null)
            {
                return null;
            }

            if (input is DateTime)
            {
                var dateInput = (DateTime)input;
                // ToUniversalTime treats a DateTime of unspecified kind as local time and shifts
                // it by the local offset.
                return dateInput.ToUniversalTime();
            }

            string dateTimeString = input as string;
            if (dateTimeString != null)
            {
                if (!dateTimeString.EndsWith("Z"))
                {
                    dateTimeString += "Z";
                }

                if (DateTime.TryParse(dateTimeString, out DateTime dateTime))
                {
                    return dateTime.ToUniversalTime();
                }
            }

            // Values of any other type and text that cannot be parsed both end here.
            throw new FunctionExecption(string.Format(WRONG_FORMAT, FunctionName, input, "DateTime"));
        }
    }  
}
