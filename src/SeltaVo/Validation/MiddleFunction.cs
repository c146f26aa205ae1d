/*
 * Returns part of the first argument's text, from a one-based start position for a given length.
 * The result is clamped to the text, and a null first argument counts as empty text.
 */
namespace SeltaVo.Validation
{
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

            string fullString = results.paramValues[0]?.ToString() ?? string.Empty;

            int? startPos = ValidationHelpers.GetValueFromObject<int>(results.paramValues[1], false, false);

            int? length = ValidationHelpers.GetValueFromObject<int>(results.paramValues[2], false, false);

            // Start and length are kept within the text, but a null position throws
            // here.
            int start = System.Math.Max(startPos.Value - 1, 0);
            // Positions of 1 or less all start at the first character. A start past the end gives
            // empty text, for example start 7 on "abcdef".
            if (start >= fullString.Length)
            {
                return string.Empty;
            }
            // Example: "abcdef" with start 3 and length 10 gives index 2 and length min(10, 4) =
            // 4, which is "cdef".
            return fullString.Substring(start, System.Math.Min(length.Value, fullString.Length - start));
        }
	}
}
