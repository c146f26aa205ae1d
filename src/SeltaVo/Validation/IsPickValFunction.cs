using SeltaVo.Model;

namespace SeltaVo.Validation
{

    /// <summary>
    /// IsPickVal Function evaluates whether a text value is the same as the selected value of a picklist
    /// </summary>
    public class IsPickValFunction : FunctionBase
    {
        /// <summary>
        /// Constructor sets the function as a 2 parameter function.
        /// </summary>
        public IsPickValFunction() : base(2) { }

        /// <summary>
        /// FunctionName returns IsPickVal
        /// </summary>
        public override string FunctionName
        {
            get { return "IsPickVal"; }
        }

        /// <summary>
        /// Result method evalutes a text value if the same as the selected value of a picklist
        /// </summary>
        /// <param name="sobj">An instance of SObject providing the context.</param>
        /// <param name="blankAsBlank">True if the value to be treated is blank</param>
        /// <returns>True if the text value equals the selected picklist value.</returns>
        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            (String[] obj, bool isBlank) res = EvaluateRefParams<String>(sobj, blankAsBlank);
            if (res.isBlank) return null;

            // Both sides are upper-cased so the match ignores case.
            var first = res.obj[0] == null ? null : res.obj[0].ToUpper();
            var second = res.obj[1] == null ? null : res.obj[1].ToUpper();
            // Through Equals, a null value against an empty string counts as a match, while null
            // against null does not.
            return Operations.Equals(first, second);
        }
    }
}
