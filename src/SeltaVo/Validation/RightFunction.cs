/*
 * Returns the last N characters of the first argument's text, where N is the second argument. A
 * null text gives null, and a null or negative count is treated as zero.
 */
using System;

namespace SeltaVo.Validation
{
    public class RightFunction : FunctionBase
    {
        public RightFunction() : base(2) { }
        public override string FunctionName => "Right";

        public override object Result(Model.SObject sobj, bool blankAsBlank = false)
        {
            var results = EvaluateRefParams<object>(sobj, blankAsBlank);
            if (results.missingField)
            {
                return null;
            }

            string originalString = results.paramValues[0]?.ToString();

            // String is already null
            if (originalString == null)
            {
                return null;
            }

            int? characterPosition = ValidationHelpers.GetValueFromObject<int>(results.paramValues[1], false, false);
            // Clamping to zero makes Substring start at the end, so "abc" with -2 gives empty
            // text.
            if (characterPosition is null || characterPosition < 0)
            {
                characterPosition = 0;
            }

            // characterPosition covers the whole text
            if (characterPosition >= originalString.Length)
            {
                return originalString;
            }

            // Example: "abcdef" with 2 starts at index 6 - 2 = 4, which gives "ef".
            return originalString.Substring(originalString.Length - characterPosition.Value);
        }
    }
}
