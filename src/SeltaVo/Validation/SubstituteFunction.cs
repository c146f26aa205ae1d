/*
 * Evaluates the three arguments as strings and replaces every occurrence of the second within the
 * first with the third, as String.Replace does.
 */
using System;


namespace SeltaVo.Validation
{
	public class SubstituteFunction : FunctionBase
	{
		public SubstituteFunction() : base(3) {}
		public override string FunctionName => "Substitute";

        public override object Result(Model.SObject sobj, bool blankAsBlank = false)
        {
            var results = EvaluateRefParams<string>(sobj, blankAsBlank);
            // A missing referenced field makes the whole call give null instead of a replacement.
            if (results.missingField)
            {
                return null;
            }

            // A null source returns null; an empty search text makes String.Replace throw.
            return results.paramValues[0]?.Replace(results.paramValues[1], results.paramValues[2]);
        }
	}
}
