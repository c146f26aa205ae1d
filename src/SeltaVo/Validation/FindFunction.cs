using SeltaVo.Model;

namespace SeltaVo.Validation
{
    /// <summary>
    /// Find Function searches a text string for a character string and returns the position of the first 
    /// character where the character string begins, or a default of zero.
    /// </summary>
    public class FindFunction : FunctionBase
    {
        /// <summary>
        /// Construct for the Find function, setting it to being an indefinite parameter size function
        /// </summary>
        public FindFunction() : base(3, true) { }

        /// <summary>
        /// FunctionName returns Find
        /// </summary>
        public override string FunctionName
        {
            get { return "Find"; }
        }

        /// <summary>
        /// Method that returns the position of the first chacter where a given character
        /// string begins or zero by default.
        /// </summary>
        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            (object[] obj, bool isBlank) res = EvaluateRefParams<object>(sobj, blankAsBlank);

            if (res.isBlank) return null;

            // Arguments are in the order (search text, subject). Non-strings become null and so
            // return 0.
            string toSearch = res.obj[0] as String;
            string subject = res.obj[1] as String;
            int start = 0;

            if (string.IsNullOrEmpty(toSearch) || String.IsNullOrEmpty(subject)) return 0;

            // The third argument is optional and 1-based. A start that cannot be converted is
            // ignored, and the search starts at the beginning.
            if (this[2] != null)
            {
                int? startVal = ValidationHelpers.GetValueFromObject<int>(res.obj[2]);
                if (startVal != null)
                {
                    start = startVal.Value - 1;
                }
            }

            // A start of 0, a negative start, or one past the end gives 0 instead of throwing.
            if (start < 0 || start >= subject.Length) return 0;

            // IndexOf gives -1 for a miss, so +1 turns it into the 0 "not found" value and hits
            // into 1-based positions.
            return (subject.IndexOf(toSearch, start) + 1);
        }
    }
}
