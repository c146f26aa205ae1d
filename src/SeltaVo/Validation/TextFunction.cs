/*
 * Turns its argument into display text. Null becomes empty text, dates become sortable strings,
 * record-type helpers give their Name, and anything else uses ToString.
 */
using System;

namespace SeltaVo.Validation
{
	public class TextFunction : FunctionBase
	{
		public TextFunction() : base(1) { }
		public override string FunctionName => "Text";

		public override object Result(Model.SObject sobj, bool blankAsBlank = false)
		{
			var results = EvaluateRefParams<object>(sobj, blankAsBlank);
			if (results.missingField)
			{
				return null;
			}
			if (results.paramValues[0] is null)
			{
				return string.Empty;
			}

			if (results.paramValues[0] is DateTime dt)
			{
				// A value at midnight prints as date only. Any other time uses the "u" pattern,
				// which appends Z without converting the time zone.
				return dt == dt.Date ?
					dt.ToString("yyyy-MM-dd") :
					dt.ToString("u");
			}

			if (results.paramValues[0] is RecordTypeHelper rtH)
			{
				return rtH.Name;
			}

			return results.paramValues[0].ToString();
		}
	}
}
