/*
 * Holds a fixed value as a zero-parameter function whose Result ignores the record, and renders it
 * back as expression text.
 */
using SeltaVo.Model;

namespace SeltaVo.Validation;

public class ConstantFunction(object constant) : FunctionBase(0)
{
	public override string FunctionName => $"Constant value";

	private object _constant = constant;
		
	public override object Result(SObject sobj, bool blankAsBlank = false)
	{
		return _constant;
	}

	public override string ParsedExpression()
	{
		if (_constant is string)
		{
			// Strings print bare with no parent or under field-value and reference functions;
			// elsewhere they print quoted.
			if (Parent == null || Parent is FieldValueFunction || Parent is ReferenceFunction)
			{
				return _constant.ToString();
			}
			else
			{
				return $"\"{_constant.ToString()}\"";
			}
		}
		else if (_constant == null)
		{
			return "null";
		}
		else
		{
			return _constant.ToString();
		}
	}
}
