using System;
using SeltaVo.Model;

namespace SeltaVo.Validation
{
    /// <summary>
    /// Represents the And function. Evaluates multiple parameters. If all of them return TRUE, this function will return true.
    /// </summary>
	public class AndFunction : UnBoundedFunction
	{
        /// <summary>
        /// The name of the function
        /// </summary>
		public override string FunctionName
		{
			get
			{
				return "And";
			}
        }

        /// <summary>
        /// Evaluates the parameters of the AND function to see if they all evaluate to TRUE. If any of the evaluate to FALSE, this function will return False
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>False if any of the evaluated parameters are FALSE</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			// Every parameter is evaluated, with no early exit, so missing field permissions or
			// objects in later parameters are still collected before the check below.
			bool theResult = true;
			for (int i = 0; i < ParameterCount; i++)
			{
				if(!EvaluateParamByIndex<bool>(sobj, blankAsBlank, i))
                {
					theResult = false;
                }
			}
			// Missing data in any parameter makes the result null rather than false.
			if (CheckInternalParamsForMissingFLSandObjects())
			{
				return null;
			}
			return theResult;
		}
	}

    /// <summary>
    /// Returns the first non-null/empty value
    /// </summary>
    public class BlankValueFunction : FunctionBase
    {
        public BlankValueFunction() : base(2)
        {
        }

        public override string FunctionName => "BlankValue";          

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            (var parVal , var hasMissingSData) = EvaluateRefParams<object>(sobj, blankAsBlank);
            if (hasMissingSData)
            {
                // If we have some missing sdata, don't evaluate and stop here
                return null;
            }

            bool hasValue = true;
            if (parVal[0] == null)
            {
                hasValue = false;
            }
            else
            {
                // An empty string counts as blank just like null; whitespace does not.
                if (parVal[0] is string s && string.IsNullOrEmpty(s))
                {
                    hasValue = false;
                }
            }

            if (!hasValue)
            {
                return parVal[1];
            }
            return parVal[0];
        }
    }
    /// <summary>
    /// Represents the CASE function
    /// </summary>
    public class CaseFunction : UnBoundedFunction
	{
        /// <summary>
        /// THe name of the function
        /// </summary>
		public override string FunctionName
		{
			get
			{
				return "Case";
			}
        }

        /// <summary>
        /// Executes the function and returns the result.
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>The result of the function based on the CASE logic</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			// At least the case expression and one more value are needed; with exactly two, the
			// second is returned as the else value.
			if (ParameterCount < 2)
			{
				throw new FunctionExecption($"{FunctionName} function has the wrong number of parameters. Number of parameters specified {ParameterCount}");
			}

            (var parVal, var hasMissingSData) = EvaluateRefParams<object>(sobj, blankAsBlank);
            if (hasMissingSData)
            {
                // If we have some missing sdata, don't evaluate and stop here
                return null;
            }

            object result = null;
			// Parameters after the first are pairs of match and result. An even total means the
			// last parameter is an else value returned when nothing matched. For example, CASE(x,
			// 1, "a", 2, "b", "z") checks 1 and 2 and falls back to "z".
			for (int i = 1; i < ParameterCount; i += 2)    //Start at 1 so you skip the case expression.
			{
				if (i == ParameterCount - 1)    //check if you are at the end so you can return the else expression
				{
					return parVal[i];
				}
				else
				{
					try
					{
						// A null case expression never matches, so only the else value, or null,
						// can come out.
						if (parVal[0] != null && parVal[0].Equals(parVal[i]))
						{
							result = parVal[i + 1];
							break;
						}
					}
					catch (Exception e)
					{
						// The reported position is one-based.
						throw new FunctionExecption(string.Format(ERROR_EVAL, FunctionName, i + 1), e);
					}
				}
			}
			return result;
		}
	}

    /// <summary>
    /// Represents the if function. Evaluates the first parameter and returns the second parameter if the first evaluates to TRUE. Otherwise, returns the 3rd
    /// parameter.
    /// </summary>
    public class IfFunction : FunctionBase
	{
        public IfFunction() : base(3)
        {
        }

        /// <summary>
        /// THe name of the function.
        /// </summary>
        public override string FunctionName
		{
			get
			{
				return "If";
			}
        }

        /// <summary>
        /// Executes the function and returns its result
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>Returns 2nd parameter if the evaluation of the first parameter returns TRUE. Otherwise, returns the 3rd parameter.</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			if (this[0] == null || this[1] == null || this[2] == null)
			{
				throw new FunctionExecption(string.Format("{0} function has the wrong number of parameters.", FunctionName));
			}
			// Only the chosen branch is evaluated, so missing data in the other branch does not
			// null the result.
			object val = this[0].Result(sobj, blankAsBlank);
			if(CheckFunctionsForMissingFLSandObjects(new FunctionBase[] { this[0]}))
            {
				return null;
            }
			// A condition that cannot be read as a bool counts as false.
			bool res = ValidationHelpers.GetValueFromObject<bool>(val, false).GetValueOrDefault();
			var func = res ? this[1] : this[2];
			object result = func.Result(sobj, blankAsBlank);
			if (CheckFunctionsForMissingFLSandObjects(new FunctionBase[] { func }))
			{
				return null;
			}
			return result;
		}

	}
    /// <summary>
    /// Represents the IsBlank function. 
    /// </summary>
    public class IsBlankFunction : FunctionBase
	{
        /// <summary>
        /// Creates an instance of the IsBlank function.
        /// </summary>
		public IsBlankFunction() : base(1)
		{
		}

        /// <summary>
        /// The name of the function
        /// </summary>
		public override string FunctionName
		{
			get
			{
				return "IsBlank";
			}
		}

        /// <summary>
        /// Evaluates the parameter of this function to see if is null/empty.
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>True if the parameter is null or an empty string.</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			if (this[0] == null)
			{
				throw new FunctionExecption(string.Format(MISSING_PARAM, FunctionName, 1));
			}
			object par = this[0].Result(sobj, blankAsBlank);
			if (CheckInternalParamsForMissingFLSandObjects())
			{
				return null;
			}
			if(par == null)
			{
				return true;
			}
			else if(par is string && string.IsNullOrEmpty((string)par))
			{
				return true;
			}
			return false;
		}
	}
    /// <summary>
    /// Represents the IsChanged function. Checks the parameter field against its prior value.
    /// If the value is different and is not a null value it returns TRUE. Otherwise, it returns FALSE.
    /// </summary>
	public class IsChangedFunction : FunctionBase
    {
        /// <summary>
        /// Creates an instance of the IsChanged function.
        /// </summary>
		public IsChangedFunction() : base(1)
        {
        }

        /// <summary>
        /// Name of the function
        /// </summary>
		public override string FunctionName
		{
			get
			{
				return "IsChanged";
			}
        }

        /// <summary>
        /// Executes the function and returns the result.
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>True if the field value differs from its prior value</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			// A new record is never changed, even when a field already holds a value.
			if (sobj.IsNew_vod) // If it's a new record, it can't be changed
				return false;

			FieldValueFunction field = null;
			PriorValueFunction pfunc = new PriorValueFunction();
			// The parameter must wrap a field value function directly; its field name is given to
			// a new prior value function.
			if (this[0][0] is FieldValueFunction)
			{
				field = (FieldValueFunction)this[0][0];
				pfunc[0] = field[0];
			}
			else
			{
				throw new FunctionExecption("ISCHANGED parameter is not a field");
			}
			try
			{
				var currValue = field.Result(sobj, blankAsBlank);
				var priorValue = pfunc.Result(sobj, blankAsBlank);
				if (CheckFunctionsForMissingFLSandObjects(new FunctionBase[] { field, pfunc }))
				{
					return null;
				}
				// Comparison goes through Operations.Equals rather than reference equality, so
				// equal boxed values read as unchanged.
				return !Operations.Equals(currValue, priorValue);
			}
			catch (Exception e)
			{
				throw new FunctionExecption("ISCHANGED unable to evaluate fields", e);
			}
        }
    }
    /// <summary>
    /// Represents the function IsNew. This function evaluates whether the record is brand new and 
    /// has not yet been saved to the database. When a record is of this description, this function returns 
    /// TRUE, otherwise it returns FALSE
    /// </summary>
    public class IsNewFunction : FunctionBase
    {
        /// <summary>
        /// Creates an instance of the IsNew function
        /// </summary>
		public IsNewFunction() : base(0)
        {
			IsContextDependent = true;
        }

        /// <summary>
        /// THe name of the function
        /// </summary>
		public override string FunctionName
        {
            get
            {
                return "IsNew";
            }
        }

        /// <summary>
        /// Executes the function and returns the result
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>Return TRUE is the record has not been saved to the 
        /// database yet. Otherwise, it returns FALSE, which means the record already exists in the database.</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            return sobj.IsNew_vod;
        }
    }
    /// <summary>
    /// Returns whether the object is a number.
    /// </summary>
    public class IsNumberFunction : FunctionBase
	{
		public IsNumberFunction() : base(1)
		{
		}

		public override string FunctionName
		{
			get
			{
				return "IsNumber";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
            //evaluate function in try-get way 
            //which working slower by 10% but evaluate any numbers in any combination of simple math functions (like Val(hi_ct__c) + 2)
            //this helps for transactions where fields like 'value' are used for storing numbers only in native mode. 
            try
            {
                // The result is discarded; the only question is whether conversion to double
                // throws, so any failure, including a blank field, reads as not a number.
                EvaluateParams<double>(sobj, blankAsBlank, true);
				// Missing data yields null, not true.
				if (CheckInternalParamsForMissingFLSandObjects())
				{
					return null;
				}
				return true;
            }
			catch
			{
				return false;
			}
		}
	}

    /// <summary>
    /// Represents the function Not. Evaluates the arguement to see if it is TRUE. If it is TRUE, this returns FALSE. Otherwise,
    /// this function will return TRUE
    /// </summary>
    public class NotFunction : FunctionBase
    {
        /// <summary>
        /// Creates an instance of the Not function
        /// </summary>
		public NotFunction() : base(1)
        {
        }

        /// <summary>
        /// The name of the function
        /// </summary>
        public override string FunctionName
        {
            get
            {
                return "Not";
            }
        }

        /// <summary>
        /// Execute the function and returns its restul
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>If the parameter is TRUE it returns FALSE, if the parameter is FALSE it will return TRUE.</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            object res = this[0].Result(sobj, blankAsBlank);
			if (CheckInternalParamsForMissingFLSandObjects())
			{
				return null;
			}
			return Operations.Not(res);
        }
    }

    /// <summary>
    /// Represents the OR function. Evaluates multiple parameters. If one of them returns TRUE, this function will return true.
    /// </summary>
    public class OrFunction : UnBoundedFunction
	{
        /// <summary>
        /// THe name of the function
        /// </summary>
        public override string FunctionName
		{
			get
			{
				return "Or";
			}
        }

        /// <summary>
        /// Executes the function and returns the result
        /// </summary>
        /// <param name="sobj">Object the rule is being validated against</param>
        /// <param name="blankAsBlank">Blank fields should be returned as blank/empty (usually blank strings, but no in all cases)</param>
        /// <returns>If any parameter is TRUE, it returns TRUE. 
        /// Otherwise it return FALSE (when all the parameters are FALSE)</returns>
        public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			bool theResult = false;
			for (int i = 0; i < ParameterCount; i++)
			{
                // Stops at the first true parameter; missing data found in the parameters is still
                // checked, but parameters after a true one are skipped.
                if (EvaluateParamByIndex<bool>(sobj, blankAsBlank, i))
                {
					theResult = true;
					break;
                }
			}
			if (CheckInternalParamsForMissingFLSandObjects())
			{
				return null;
			}
			return theResult;
		}
	}
}
