using SeltaVo.Model;

namespace SeltaVo.Validation
{
    /// <summary>
    /// Length returns the number of characters in a text string, including leading or trailing blank spaces.
    /// </summary>
    public class LengthFunction : FunctionBase
    {
        /// <summary>
        /// Constructor sets the function to accept one paramter.
        /// </summary>
        public LengthFunction() : base(1) { }

        /// <summary>
        /// FunctionName returns Length
        /// </summary>
        public override string FunctionName
        {
            get { return "Length"; }
        }

        /// <summary>
        /// Method that returns the number of characters in a text string (including leading or trailing blank spaces).
        /// </summary>
        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            (String[] obj, bool isBlank) res = EvaluateRefParams<String>(sobj, blankAsBlank);
            if (res.isBlank) return null;

            // The result is a double, the engine's numeric type, and empty or null text gives 0.
            if (String.IsNullOrEmpty(res.obj[0])) return 0d;

            return (double)res.obj[0].Length;
        }
    }
}
