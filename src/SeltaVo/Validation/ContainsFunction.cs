using SeltaVo.Model;

namespace SeltaVo.Validation
{
    /// <summary>
    /// Contains Function returns true if the first text string contains the second text string.
    /// </summary>
    public class ContainsFunction : FunctionBase
    {
        /// <summary>
        /// Constructor sets it as a 2 parameter function
        /// </summary>
        public ContainsFunction() : base(2) { }

        /// <summary>
        /// FunctionName returns Contains
        /// </summary>
        public override string FunctionName
        {
            get { return "Contains"; }
        }

        /// <summary>
        /// Result method evaluates text if it contains a specifed substring.
        /// </summary>
        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            (String[] obj, bool isBlank) res = EvaluateRefParams<String>(sobj, blankAsBlank);

            // A blank reference gives null. Empty text or an empty search string gives false.
            if (res.isBlank) return null;

            if (string.IsNullOrEmpty(res.obj[0]) || String.IsNullOrEmpty(res.obj[1])) return false;

            // The match is ordinal and case-sensitive.
            return (res.obj[0].Contains(res.obj[1]));
        }
    }
}
