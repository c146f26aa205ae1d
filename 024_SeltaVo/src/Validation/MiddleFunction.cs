namespace SeltaVo.Validation
{
	/// <summary>
	/// Start position is 1-based, as in the formula language; Middle("abcdef", 2, 3) gives "bcd".
	/// </summary>
	public class MiddleFunction : FunctionBase
	{
		public MiddleFunction() : base(3) { }
		public override string FunctionName => "Middle";

        public override object Result(Model.SObject sobj, bool blankAsBlank = false)
        {
            var results = EvaluateRefParams<object>(sobj, blankAsBlank);
            if (results.missingField)
            {
                return null;
            }

            string fullString = results.paramValues[0].ToString();

            int? startPos = ValidationHelpers.GetValueFromObject<int>(results.paramValues[1], false, false);

            int? length = ValidationHelpers.GetValueFromObject<int>(results.paramValues[2], false, false);

            // Substring throws when start or length runs past the text, and a null position throws
            // here too.
            return fullString.Substring(startPos.Value - 1, length.Value);
        }
	}
}
