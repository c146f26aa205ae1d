using System;

namespace SeltaVo.Validation
{
	public class UpperFunction : FunctionBase
	{
		public UpperFunction() : base(1, true) { }
		public override string FunctionName => "Upper";

		public override object Result(Model.SObject sobj, bool blankAsBlank = false)
		{
			var results = EvaluateRefParams<string>(sobj, blankAsBlank);
			if (results.missingField)
			{
				return null;
			}
			// Only the blank-as-blank case is overwritten; a null value without it stays null.
			if (results.paramValues[0] == null && blankAsBlank)
			{ //ok to overwrite the list
				results.paramValues[0] = string.Empty;
			}
			return results.paramValues[0]?.ToUpper();
		}
	}
}
