/*
 * Trims leading and trailing white space from its single string argument. A null argument gives
 * empty text when blankAsBlank is set and null otherwise. A missing referenced field gives null.
 */
using System;

namespace SeltaVo.Validation
{
	public class TrimFunction : FunctionBase
	{
		public TrimFunction() : base(1) { }
		public override string FunctionName => "Trim";

        public override object Result(Model.SObject sobj, bool blankAsBlank = false)
        {
            var results = EvaluateRefParams<string>(sobj, blankAsBlank);
            if (results.missingField)
            {
                return null;
            }
            if (results.paramValues[0] != null)
            {
                return results.paramValues[0].Trim();
            }
            else if (blankAsBlank)
            {
                return string.Empty;
            }
            else
            {
                return null;
            }
        }

	}
}
