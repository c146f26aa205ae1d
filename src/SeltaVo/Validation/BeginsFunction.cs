/*
 * Tests whether the first text parameter starts with the second, giving null when evaluation
 * reports blank.
 */
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    public class BeginsFunction : FunctionBase
    {
        public BeginsFunction() : base(2) { }

        public override string FunctionName
        {
            get { return "Begins"; }
        }

        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            (String[] obj, bool isBlank) res = EvaluateRefParams<String>(sobj, blankAsBlank);

            if (res.isBlank) return null;

            // An empty prefix gives false here, although StartsWith("") would return true.
            if (String.IsNullOrEmpty(res.obj[0]) || String.IsNullOrEmpty(res.obj[1])) return false;

            // Comparison is case-sensitive, so "Abc" beginning with "ab" is false.
            return res.obj[0].StartsWith(res.obj[1]);
        }
    }
}
