/*
 * Parses its single argument as a double with the invariant culture, so "1.5" is read the same in
 * every locale. A null or non-numeric argument makes double.Parse throw.
 */
using SeltaVo.Model;

namespace SeltaVo.Validation
{
	public class ValueFunction : FunctionBase
	{
		public ValueFunction() : base(1) { }
		public override string FunctionName => "Value";
		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			var results = EvaluateRefParams<string>(sobj, blankAsBlank);
			if (results.missingField)
			{
				return null;
			}
			return double.Parse(results.paramValues[0], System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
