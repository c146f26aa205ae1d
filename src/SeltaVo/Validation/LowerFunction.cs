/*
 * Lower-cases its single argument with the current culture. A null argument always gives empty
 * text, whatever blankAsBlank says, and a missing referenced field gives null.
 */
using System;

namespace SeltaVo.Validation
{
	public class LowerFunction : FunctionBase
	{
		public LowerFunction() : base(1, true) { }
		public override string FunctionName => "Lower";

        public override object Result(Model.SObject sobj, bool blankAsBlank = false)
        {
            var results = EvaluateRefParams<string>(sobj, blankAsBlank);
            if (results.missingField)
            {
                return null;
            }
            if (results.paramValues[0] == null && blankAsBlank)
            {
                results.paramValues[0] = string.Empty;
            }
            return results.paramValues[0]?.ToLower() ?? string.Empty;
        }
    }
}
