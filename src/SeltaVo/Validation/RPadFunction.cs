
/*
 * Pads the first argument on the right to a required length by repeating a pad string, or cuts it
 * from the right when it is longer. The pad is a single space when the third argument is absent or
 * evaluates to null or empty. A null text gives null. A length that resolves to null or below 1
 * throws FunctionExecption.
 */
namespace SeltaVo.Validation
{
	public class RPadFunction : FunctionBase
	{
		public RPadFunction() : base(3, true) { }// padstring is optional, so 2 params is ok
		public override string FunctionName => "Rpad";

		public override object Result(Model.SObject sobj, bool blankAsBlank=false)
		{
            var results = EvaluateRefParams<object>(sobj, blankAsBlank);
            if (results.missingField)
            {
                return null;
            }

            string paddingString = " ";
            // this[2] tells whether a third parameter was written at all. When it was, but
            // evaluates blank, the space default is put back.
            if (this[2] != null)
            {
                paddingString = results.paramValues[2]?.ToString();
                if (string.IsNullOrEmpty(paddingString))
                {
                    paddingString = " ";
                }
            }
            if (results.paramValues[0] == null)
            {
                return null;
            }
            string originalString = results.paramValues[0].ToString();

            int? requiredLength = ValidationHelpers.GetValueFromObject<int>(results.paramValues[1], false, false);

            if (requiredLength == null || requiredLength.Value < 1)
            {
                throw new FunctionExecption($"RPAD padding length must be at least 1");
            }

            //cut down to the required length if original is longer than required length
            if (requiredLength < originalString.Length)
            {
                // Keeps the leftmost characters, so "abcdef" with length 3 gives "abc". Text
                // already exactly the required length skips the loop below and comes back
                // unchanged.
                return originalString.Substring(0, requiredLength.Value);
            }

            //otherwise, add stuff to originalString to bring it up to required length
            for (int i = 0; originalString.Length < requiredLength; ++i)
            {
                // Pad characters cycle through the pad string: "ab", length 5 and pad "xy" append
                // x, y, x to give "abxyx".
                originalString += paddingString[i % paddingString.Length];
            }

            return originalString;
        }
	}
}
