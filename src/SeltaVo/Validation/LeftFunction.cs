using SeltaVo.Model;

namespace SeltaVo.Validation
{
    /// <summary>
    /// Left Function returns a specified number of characters from the left side of a text string.
    /// </summary>
    public class LeftFunction : FunctionBase
    {
        /// <summary>
        /// Constructor sets Left Function as a 2 parameter function.
        /// </summary>
        public LeftFunction() : base(2) { }

        /// <summary>
        /// FunctionName returns Left
        /// </summary>
        public override string FunctionName
        {
            get { return "Left"; }
        }

        /// <summary>
        /// Result method returns a specified number of characters from the left side of a text string.
        /// </summary>
        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            (Object[] obj, bool isBlank) res = EvaluateRefParams<Object>(sobj, blankAsBlank);
            if (res.isBlank) return null;

            // Non-strings are matched by their ToString text, so a number such as 12.5 becomes
            // "12.5".
            var lSubject = res.obj[0] == null ? null : res.obj[0].ToString();
            if (lSubject == null) return null;

            int? lCharsToGet = ValidationHelpers.GetValueFromObject<int>(res.obj[1]);
            // A count that is missing, unconvertible or negative is treated as 0 and gives an
            // empty string.
            if (lCharsToGet == null || lCharsToGet.Value < 0) lCharsToGet = 0;

            // A count larger than the text returns the whole text instead of throwing.
            if (lCharsToGet >= lSubject.Length) return lSubject;

            return lSubject.Substring(0, lCharsToGet.Value);
        }
    }
}
