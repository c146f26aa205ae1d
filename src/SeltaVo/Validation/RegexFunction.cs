using System;
using System.Linq;
using System.Text.RegularExpressions;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Validation
{
	/// <summary>
	/// Perform a C# style regex expression
	/// </summary>
	/// <param name="1">Object value to validate</param>
	/// <param name="2">The regex string</param>
	/// <returns></returns>
	public class RegexFunction : FunctionBase
	{
        /// <summary>
        /// Creates an instance of the Regex function.
        /// </summary>
		public RegexFunction() : base(2)
		{
		}

        /// <summary>
        /// Name of the function
        /// </summary>
		public override string FunctionName
		{
			get
			{
				return "Regex";
			}
        }

        /// <summary>
        /// Execuutes the function and returns the result
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>Result of the evaluated regex. True if its matched, false otherwise.</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            (var refVal, var hasMissingSData) = EvaluateRefParams<string>(sobj, blankAsBlank);
            if (hasMissingSData)
            {
                // If we have some missing sdata, don't evaluate and stop here
                return null;
            }
            // The pattern is anchored at both ends, so it must match the whole value. Doubled
            // backslashes are collapsed first, so "\\\\d+" becomes the pattern ^\d+$.
            var reg = new Regex("^" + refVal[1].ToString().Replace("\\\\", "\\") + "$");
			// An empty or null value never matches, even for a pattern that accepts empty text.
			return !string.IsNullOrEmpty(refVal[0]) && reg.IsMatch(refVal[0]);
		}
	}

    /// <summary>
    /// Returns the absolute value of a given number in the 1 parameter.
    /// </summary>
    public class AbsFunction : FunctionBase
	{
		public AbsFunction() : base(1)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "Abs";
			}
		}
        
         /// <summary>
        /// Execuutes the function and returns the result
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>The absolute value of the parameter.</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => Math.Abs(x[0]));
		}

	}

    /// <summary>
    /// Returns the smallest integer that's larger than the given number
    /// </summary>
    public class CeilingFunction : FunctionBase
	{
        public CeilingFunction() : base(1)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "Ceiling";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => Math.Ceiling(x[0]));
		}

	}

    /// <summary>
    /// For the given number a, returns e raised to the ath power (e^a).
    /// The math value of 'e' for the given number of 2.718281828459045.
    /// </summary>
    public class ExpFunction : FunctionBase
	{
        public ExpFunction() : base(1)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "EXP";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => Math.Exp(x[0]));
		}
	}

    /// <summary>
    /// Returns the floor value of the given number.
    /// </summary>
    public class FloorFunction : FunctionBase
	{
        public FloorFunction() : base(1)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "Floor";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => Math.Floor(x[0]));
		}
	}

    /// <summary>
    /// Returns the natural log of the given number
    /// </summary>
    public class LnFunction : FunctionBase
	{
        public LnFunction() : base(1)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "Ln";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false) 
		{
            // Zero gives negative infinity and negative input gives NaN, following Math.Log.
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => Math.Log(x[0]));
		}
	}

    /// <summary>
    /// Returns the base 10 log of the given number
    /// </summary>
    public class LogFunction : FunctionBase
	{

        public LogFunction() : base(1)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "Log";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => Math.Log10(x[0]));
		}
    }

    /// <summary>
    /// Gets the maximum number between the provided ones
    /// </summary>
    public class MaxFunction : UnBoundedFunction
	{
		public override string FunctionName
		{
			get
			{
				return "Max";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            // With no parameters, Max throws from Enumerable.Max on an empty sequence.
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => x.Max());
		}
	}

    /// <summary>
    /// Gets the minimum number between the provided ones
    /// </summary>
    public class MinFunction : UnBoundedFunction
	{
        public override string FunctionName
		{
			get
			{
				return "Min";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            // With no parameters, Min throws from Enumerable.Min on an empty sequence.
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => x.Min());
		}
	}
    /// <summary>
    /// Treats the two provided parameters as numbers and returns the value of the 1st modded by the 2nd
    /// </summary>
    public class ModFunction : FunctionBase
	{
		public ModFunction() : base(2)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "Mod";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            // Double remainder keeps the sign of the dividend, so -7 mod 3 is -1, and a zero
            // divisor gives NaN instead of throwing.
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => (x[0] % x[1]));
		}
	}

    /// <summary>
    /// Rounds the given number
    /// </summary>
    public class RoundFunction : FunctionBase
    {
        public RoundFunction() : base(2)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "Round";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            // The digit count is truncated toward zero, so 2.9 means 2. Math.Round uses banker's
            // rounding, so 2.5 at 0 digits gives 2. Digits outside 0 to 15 throw.
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => Math.Round(x[0], (int)x[1]));
		}
	}

    /// <summary>
    /// Returns the square root of the given number
    /// </summary>
    public class SqrtFunction : FunctionBase
    {
        public SqrtFunction() : base(1)
		{
        }

        public override string FunctionName
        {
            get
            {
                return "Sqrt";
            }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            // Negative input gives NaN.
            return EvaluateParams_CheckFLS_GetResult<double>(sobj, blankAsBlank, (x) => Math.Sqrt(x[0]));
        }
    }
}
