
namespace SeltaVo.Validation
{
	public class LPadFunction : FunctionBase
	{
		/// <summary>
		/// The base takes three parameters with the third optional, so a call with two arguments is
		/// accepted.
		/// </summary>
		public LPadFunction() : base(3, true) { }// padstring is optional, so 2 params is ok
		public override string FunctionName => "Lpad";

		public override object Result(Model.SObject sobj, bool blankAsBlank=false)
		{
            var results = EvaluateRefParams<object>(sobj, blankAsBlank);
            if (results.missingField)
            {
                return null;
            }

            string paddingString = " ";
            // Without a third argument, or with a blank one, the pad is a single space.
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

            // Zero, negative or unparseable lengths are rejected rather than returning an empty
            // string.
            if (requiredLength == null || requiredLength.Value < 1)
            {
                throw new FunctionExecption($"LPAD padding length must be at least 1");
            }

            //cut down to the required length if original is longer than required length
            if (requiredLength < originalString.Length)
            {
                return originalString.Substring(0, requiredLength.Value);
            }

            //otherwise, add stuff to originalString to bring it up to required length
            for (int i = 0; originalString.Length < requiredLength; ++i)
            {
                originalString = originalString.Insert(i, paddingString[i % paddingString.Length].ToString());
            }

            return originalString;
        }
	}
}
