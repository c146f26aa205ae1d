using SeltaVo.Model;

namespace SeltaVo.Validation
{
    /// <summary>
    /// Includes Function determines whether a particular option is selected in a multi-select picklist.
    /// </summary>
    public class IncludesFunction : FunctionBase
    {
        /// <summary>
        /// Constructor sets the function to 2 parameter function.
        /// </summary>
        public IncludesFunction() : base(2) { }

        /// <summary>
        /// FunctionNames returns Includes
        /// </summary>
        public override string FunctionName
        {
            get { return "Includes"; }
        }

        /// <summary>
        /// Result method takes an multi-select picklist and checks to see if it includes a given
        /// option string.
        /// </summary>
        /// <param name="sobj">An instance of SObject providing the context.</param>
        /// <param name="blankAsBlank">True if the value to be treated is blank</param>
        /// <returns></returns>
        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            (String[] obj, bool isBlank) res = EvaluateRefParams<String>(sobj, blankAsBlank);

            if (res.isBlank) return null;

            // An empty selection includes nothing.
            if (res.obj[0] == null)
            {
                return false;
            }

            // Multi-select values are separated by ";". The match is exact and case-sensitive,
            // with no trimming, so "A; B" does not include "B".
            var lFunctionList = res.obj[0].Split(';');
            return lFunctionList.Contains(res.obj[1]);
        }
    }
}
