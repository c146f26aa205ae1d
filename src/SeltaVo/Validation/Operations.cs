namespace SeltaVo.Validation
{
    /// <summary>
    /// Operations is the static class that handles all the operations performed when
    /// consuming the Validation Rules. The goal of this class is to mimic the operations 
    /// performed by the javascript portion of this project.
    /// </summary>
    public static class Operations
    {
        //Operator priority contains all the operators, listed by priority, from 1 to 9.
        public static readonly Dictionary<Operators, int> OperatorPriority = new() {
            { Operators.Negation, 1 },
            { Operators.Exponentiation, 2 },
            { Operators.Division, 3 },
            { Operators.Multiplication, 3 },
            { Operators.Remainder, 3 },
            { Operators.Addition, 4 },
            { Operators.Subtraction, 4 },
            { Operators.Concatination, 5 },
            { Operators.Not, 6 },
            { Operators.Equals, 7 },
            { Operators.GreaterThan, 7 },
            { Operators.LessThan, 7 },
            { Operators.LessThanOrEqual, 7 },
            { Operators.GreaterThanOrEqual, 7 },
            { Operators.NotEqual, 7 },
            { Operators.And, 8 },
            { Operators.Or, 9 } };

        //Minimum priority value
        public const int MINOP = 1;

        //Maximum priority value
        public const int MAXOP = 9;

        /// <summary>
        /// Method defining how negation (the operator: -) should be calculated
        /// </summary>
        /// <param name="value">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <returns>Returns the negative value of the double of the passed in object.</returns>
        public static double Negation(object value)
        {
            // Anything the helper cannot turn into a double comes back without a value and ends in
            // the negation exception, never in a default of zero.
            double? negate = ValidationHelpers.GetValueFromObject<double>(value);
            if (negate.HasValue)
            {
                // A numeric "-x" token reaches here after the parser has already chosen Negation
                // over Subtraction, so only the sign flips.
                return (negate.Value * -1);
            }
            
            throw new OperatorExecption(Operators.Negation);
        }

        /// <summary>
        /// Method defining how exponentiation (the operator: ^) should be calculated
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <param name="value2">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <returns>Returns one number to the power of another.</returns>
        public static double Exponentiation(object value1, object value2)
        {
            double? lValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
            double? lValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

            if (lValue1.HasValue && lValue2.HasValue)
            {
                // Math.Pow follows IEEE rules and does not throw, so 0 ^ -1 gives infinity and
                // (-8) ^ 0.5 gives NaN.
                return Math.Pow(lValue1.Value, lValue2.Value);
            }
            throw new OperatorExecption(Operators.Exponentiation);
        }

        /// <summary>
        /// Method defining how division (the operator: /) should be calculated
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <param name="value2">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <returns>Returns the division of value1 by value2.</returns>
        public static double Division(object value1, object value2)
        {
            double? lValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
            double? lValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

            // A zero divisor is turned into an operator failure here, so a formula never yields
            // infinity through this path.
            if (lValue1.HasValue && lValue2.HasValue && lValue2 != 0)
            {
                return lValue1.Value / lValue2.Value;
            }
            
            throw new OperatorExecption(Operators.Division);
        }

        /// <summary>
        /// Method defining how multiplication (the operator: *) should be calculated
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <param name="value2">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <returns>Returns the multiplication of value1 by value2.</returns>
        public static double Multiplication(object value1, object value2)
        {
            double? lValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
            double? lValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

            if (lValue1.HasValue && lValue2.HasValue)
            {
                return lValue1.Value * lValue2.Value;
            }

            throw new OperatorExecption(Operators.Multiplication);
        }

        /// <summary>
        /// Method defining how remainder (the operator: %) should be calculated
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <param name="value2">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <returns>Returns the remainder of value 1 divided by value2.</returns>
        public static double Remainder(object value1, object value2)
        {
            double? lValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
            double? lValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

            // The zero check matches Division, because without it a double % 0 would quietly give
            // NaN.
            if (lValue1.HasValue && lValue2.HasValue && lValue2 != 0)
            {
                return lValue1.Value % lValue2.Value;
            }

            throw new OperatorExecption(Operators.Remainder);
        }

        /// <summary>
        /// Method defining how addition (the operator: +) should be calculated
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <param name="value2">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <returns>Returns the sum of value1 and value2.</returns>
        public static object Addition(object value1, object value2)
        {
            // Both sides are tried as dates first, so a date on either side switches the whole
            // operation to date arithmetic.
            DateTime? lValue1 = ValidationHelpers.GetValueFromObject<DateTime>(value1);
            DateTime? lValue2 = ValidationHelpers.GetValueFromObject<DateTime>(value2);

            if (lValue1 != null || lValue2 != null)
            {
                DateTime lSum;
                double? lDaysToAdd;

                // When both sides are dates, value2 is read as a double, which normally fails, so
                // date + date ends in the exception.
                if (lValue1 != null)
                {
                    lSum = lValue1.Value;
                    // The number is whole or fractional days. For example, a date plus 1.5 moves
                    // it forward by 36 hours.
                    lDaysToAdd = ValidationHelpers.GetValueFromObject<double>(value2);
                    
                }
                else
                {
                    lSum = lValue2.Value;
                    // Addition commutes, so 3 + date gives the same result as date + 3.
                    lDaysToAdd = ValidationHelpers.GetValueFromObject<double>(value1);
                }

                if (lDaysToAdd != null)
                {
                    return lSum.AddDays(lDaysToAdd.Value);
                }
            }
            else
            {
                
                // Only reached when neither side is a date, so two numeric strings are added as
                // numbers and never joined as text.
                double? lValue1bis = ValidationHelpers.GetValueFromObject<double>(value1);
                double? lValue2Bis = ValidationHelpers.GetValueFromObject<double>(value2);

                if (lValue1bis.HasValue && lValue2Bis.HasValue)
                {
                    return lValue1bis.Value + lValue2Bis.Value;
                }
            }

            throw new OperatorExecption(Operators.Addition);
        }

        /// <summary>
        /// Method defining how subtraction (the operator: -) should be calculated
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <param name="value2">Value of some sort, expected to be a int or double, or convertable types.</param>
        /// <returns>Returns the value of value2 subtracted from value1.</returns>
        public static object Subtraction(object value1, object value2)
        {
            DateTime? lValue1 = ValidationHelpers.GetValueFromObject<DateTime>(value1);
            DateTime? lValue2 = ValidationHelpers.GetValueFromObject<DateTime>(value2);

            if (lValue1 != null || lValue2 != null)
            {
                DateTime lAccumulator = new DateTime();
                double? lDaysToAdd = null;

                if (lValue1 != null)
                {
                    if (lValue2 != null)
                    {
                        // Two dates give a whole-day difference. TimeSpan.Days truncates toward
                        // zero, so 36 hours gives 1 and -36 hours gives -1.
                        return (double)(lValue1.Value.Subtract(lValue2.Value).Days);
                    }

                    lAccumulator = lValue1.Value;
                    lDaysToAdd = ValidationHelpers.GetValueFromObject<double>(value2);

                }
                else
                {
                    lAccumulator = lValue2.Value;
                    // The date sits on the right but is still the starting point, so "5 - date"
                    // moves the date back 5 days the same as "date - 5".
                    lDaysToAdd = ValidationHelpers.GetValueFromObject<double>(value1);
                }

                if (lDaysToAdd != null)
                {
                    // Days are subtracted by adding a negated count. For example, a date minus 2
                    // gives the date two days earlier.
                    return lAccumulator.AddDays(lDaysToAdd.Value * -1);
                }
            }
            else
            {
                double? lValue1bis = ValidationHelpers.GetValueFromObject<double>(value1);
                double? lValue2Bis = ValidationHelpers.GetValueFromObject<double>(value2);

                if (lValue1bis.HasValue && lValue2Bis.HasValue)
                {
                    return lValue1bis.Value - lValue2Bis.Value;
                }
            }

            throw new OperatorExecption(Operators.Subtraction);
        }

        /// <summary>
        /// Method defining how concatination (the operator: &) should be preformed
        /// </summary>
        /// <param name="value1">Value of some sort, expected to consist of characters.</param>
        /// <param name="value2">Value of some sort, expected to consist of characters.</param>
        /// <returns>Returns the concatenation of value1 and value2.</returns>
        public static string Concatination(object value1, object value2)
        {
            try
            {
                // A null on either side is treated as empty text, so null & "a" gives "a".
                return value1?.ToString() + value2?.ToString();
            }
            catch
            {
                throw new OperatorExecption(Operators.Concatination);
            }
        }

        /// <summary>
        /// Equality with blank handling: one null side matches only an empty string, and two nulls
        /// compare as unequal.
        /// </summary>
        public static bool Equals(object value1, object value2)
        {
            if (value1 == null || value2 == null)
            {

                if (value1 != null)
                {
                    if (value1 is string)
                    {
                        if (String.IsNullOrEmpty((string)value1)) { return true; }
                    }
                    return false;
                }
                else if (value2 != null)
                {
                    if (value2 is string)
                    {
                        if (String.IsNullOrEmpty((string)value2)) { return true; }
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }

            //Both of the same type.
            if (value1.GetType() == value2.GetType())
            {
                // Values of the same runtime type use their own Equals, so two strings of the same
                // type compare case-sensitively here.
                return value1.Equals(value2);
            }
            else if (value1 is string && value2 is string)
            {
                return (string.Compare((string)value1, (string)value2, StringComparison.CurrentCultureIgnoreCase) == 0);
            }
            try
            {
                // Mixed types are compared as dates first, then as doubles, so 5 and "5" are equal
                // as numbers.
                DateTime? lValue1 = ValidationHelpers.GetValueFromObject<DateTime>(value1);
                DateTime? lValue2 = ValidationHelpers.GetValueFromObject<DateTime>(value2);

                if (lValue1.HasValue && lValue2.HasValue)
                {
                    return lValue1.Value.Equals(lValue2.Value);
                }

                double? lDoubleValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
                double? lDoubleValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

                if (lDoubleValue1.HasValue && lDoubleValue2.HasValue)
                {
                    return lDoubleValue1.Value == lDoubleValue2.Value;
                }

                // The last resort is the default Equals of value1, which for unrelated types is
                // normally false.
                return value1.Equals(value2);
            }
            catch
            {
                throw new OperatorExecption(Operators.Equals);
            }
        }

        /// <summary>
        /// Method defining how perform the greater than (the operator: >) function
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be able to cast to a int, double, or DateTime.</param>
        /// <param name="value2">Value of some sort, expected to be able to cast to a int, double, or DateTime.</param>
        /// <returns>Returns a true or false based upon the fact that value 1 is greater than value 2.</returns>
        public static bool GreaterThan(object value1, object value2)
        {
            try
            {
                double? lValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
                double? lValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

                if (lValue1.HasValue && lValue2.HasValue)
                {
                    // Numbers are compared first, so the strings "10" and "9" are ordered as 10 >
                    // 9 and not as text.
                    return ((IComparable)lValue1.Value).CompareTo(lValue2.Value) > 0;
                }

                // A null on either side never counts as greater.
                if (value1 == null || value2 == null) return false;

                // This cast throws for types that are not IComparable or that clash, and the catch
                // turns that into an operator failure.
                return ((IComparable)value1).CompareTo(value2) > 0;

            }
            catch
            {
                throw new OperatorExecption(Operators.GreaterThan);
            }
        }

        /// <summary>
        /// Method defining how to perform the less than (the operator: <) function.
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be able to cast to a int, double, or DateTime.</param>
        /// <param name="value2">Value of some sort, expected to be able to cast to a int, double, or DateTime.</param>
        /// <returns>Returns true or false if value1 is less than value2.</returns>
        public static bool LessThan(object value1, object value2)
        {
            try
            {
                double? lValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
                double? lValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

                if (lValue1.HasValue && lValue2.HasValue)
                {
                    return ((IComparable)lValue1.Value).CompareTo(lValue2.Value) < 0;
                }

                if (value2 == null || value1 == null) return false;
                    
                // The operands are swapped here, so value2 > value1 is used to mean value1 <
                // value2.
                return ((IComparable)value2).CompareTo(value1) > 0;

            }
            catch
            {
                throw new OperatorExecption(Operators.LessThan);
            }
        }
        
        /// <summary>
        /// Method defining how to perform the less than or equal (the operator: <=) function.
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be able to cast to a int, double, or DateTime.</param>
        /// <param name="value2">Value of some sort, expected to be able to cast to a int, double, or DateTime.</param>
        /// <returns>Returns true or false if value1 is less than or equal to value2.</returns>
        public static bool LessThanOrEqual(object value1, object value2)
        {
            try
            {
                double? lValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
                double? lValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

                if (lValue1.HasValue && lValue2.HasValue)
                {
                    return ((IComparable)lValue1.Value).CompareTo(lValue2.Value) <= 0;
                }

                if (value2 == null || value1 == null)
                {
                    return false;
                }

                // The operands are swapped here, so value2 >= value1 is used to mean value1 <=
                // value2.
                return ((IComparable)value2).CompareTo(value1) >= 0;
            }
            catch
            {
                throw new OperatorExecption(Operators.LessThanOrEqual);
            }
        }

        /// <summary>
        /// Method defining how to perform the greater than or equal (the operator: >=) function.
        /// </summary>
        /// <param name="value1">Value of some sort, expected to be able to cast to a int, double, or DateTime.</param>
        /// <param name="value2">Value of some sort, expected to be able to cast to a int, double, or DateTime.</param>
        /// <returns>Returns true or false if value1 is greater than or equal to value2.</returns>
        public static bool GreaterThanOrEqual(object value1, object value2)
        {

            try
            {
                double? lValue1 = ValidationHelpers.GetValueFromObject<double>(value1);
                double? lValue2 = ValidationHelpers.GetValueFromObject<double>(value2);

                //Check to see if both can be converted to doubles, since they can be treated as
                //Numberic, if they cannot be converted, use the IComparable method instead.
                if (lValue1.HasValue && lValue2.HasValue) 
                {
                    // This compares the nullable doubles through IComparable. Both have values at
                    // this point, so the result is the same as comparing the raw doubles.
                    return ((IComparable)lValue1).CompareTo(lValue2) >= 0;
                }

                if (value1 == null || value2 == null)
                {
                    return false;
                }

                return ((IComparable)value1).CompareTo(value2) >= 0;
            }
            catch
            {
                throw new OperatorExecption(Operators.GreaterThanOrEqual);
            }
        }

        /// <summary>
        /// Simple Not Equals method, lets the Equals method do the work.
        /// </summary>
        /// <param name="value1">Value of some sort to be compared against value 2. Numberic, DateTime or String.</param>
        /// <param name="value2">Value of some sort to be compared against value 1. Numberic, DateTime or String.</param>
        /// <returns></returns>
        public static bool NotEqual(object value1, object value2)
        {
            try
            {
                // Unlike Equals, a lone null against a non-empty string is reported as not equal,
                // and two nulls are reported as not unequal.
                if (value1 == null || value2 == null)
                {

                    if (value1 != null && value1 is string)
                    {
                        if (String.IsNullOrEmpty((string)value1)) { return false; }
                        return true;
                    }
                    else if (value2 != null && value2 is string)
                    {
                        if (String.IsNullOrEmpty((string)value2)) { return false; }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                // When both sides are present this is the exact negation of Equals, so its type
                // and culture rules apply.
                return !Operations.Equals(value1, value2);
            }
            catch
            {
                throw new OperatorExecption(Operators.NotEqual);
            }
        }

        /// <summary>
        /// Simple method to perform a logical NOT operation on a value.
        /// </summary>
        /// <param name="value1">A value of some type that has been precidently tested if it 
        /// is a boolean or cast to a boolean.</param>
        /// <returns>True if value1 is false, false if it is true.</returns>
        public static bool Not(object value1)
        {
            try
            {
                // A non-bool operand makes the cast throw, which is reported as a Not failure.
                // Null also throws.
                return !(bool)value1;
            }
            catch
            {
                throw new OperatorExecption(Operators.Not);
            }
        }

        /// <summary>
        /// Simple method to perform a logical OR operation on a value.
        /// </summary>
        /// <param name="value1">A value of some type that has been precidently tested if it 
        /// is a boolean or cast to a boolean.</param>
        /// <param name="value2">A value of some type that has been precidently tested if it
        /// is a boolean or cast to a boolean</param>
        /// <returns>True if vaule1 and/or value2 are true, false if they are both false.</returns>
        public static bool Or(object value1, object value2)
        {
            try
            {
                // || short-circuits, so when value1 is true, value2 is never cast and may hold a
                // non-bool.
                return (bool)value1 || (bool)value2;
            }
            catch
            {
                throw new OperatorExecption(Operators.Or);
            }
        }

        /// <summary>
        /// Simple method to perform a logical and operation on a value.
        /// </summary>
        /// <param name="value1">A value of some type that has been precidently tested if it 
        /// is a boolean or cast to a boolean.</param>
        /// <param name="value2">A value of some type that has been precidently tested if it
        /// is a boolean or cast to a boolean</param>
        /// <returns>True if vaule1 and value2 are true, false if they are not.</returns>
        public static bool And(object value1, object value2)
        {
            try
            {
                // && short-circuits, so when value1 is false, value2 is never cast.
                return (bool)value1 && (bool)value2;
            }
            catch
            {
                throw new OperatorExecption(Operators.And);
            }
        }

        /// <summary>
        /// Turns the Operator enum into a string.
        /// </summary>
        /// <param name="op">The operator.</param>
        /// <returns>Returns the string representation of the operator.</returns>
        public static string GetOperatorString(Operators op)
        {
            // These names are the text shown in OperatorExecption messages, not the formula
            // symbols.
            switch (op)
            {
                case Operators.Negation:
                    return "Negation";
                case Operators.Exponentiation:
                    return "Exponentiation";
                case Operators.Multiplication:
                    return "Multiplication";
                case Operators.Division:
                    return "Division";
                case Operators.Remainder:
                    return "Remainder";
                case Operators.Addition:
                    return "Addition";
                case Operators.Subtraction:
                    return "Subtraction";
                case Operators.Concatination:
                    return "Concatination";
                case Operators.Equals:
                    return "Equals";
                case Operators.GreaterThan:
                    return "Greater Than";
                case Operators.LessThan:
                    return "Less Than";
                case Operators.LessThanOrEqual:
                    return "Less Than Or Equal";
                case Operators.GreaterThanOrEqual:
                    return "Greater Than Or Equal";
                case Operators.NotEqual:
                    return "Not Equal";
                case Operators.Not:
                    return "Not";
                case Operators.Or:
                    return "Or";
                case Operators.And:
                    return "And";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Exception is thrown when an operation fails when attempted.
    /// </summary>
    public class OperatorExecption : Exception
    {
        /// <summary>
        /// Constructor sets the operation to the exception field.
        /// </summary>
        /// <param name="operation">The opertion that failed when attempted.</param>
        public OperatorExecption(Operators operation)
        {
            Operation = operation;
        }

        /// <summary>
        /// Property holds the type of Operation was being attempted.
        /// </summary>
        public Operators Operation { get; private set; }

        /// <summary>
        /// Overrides the method to define the exception's error message.
        /// </summary>
        public override string Message
        {
            get
            {
                // The message is built each time it is read, from the operator name.
                return string.Format("\"{0}\" operation failed", Operations.GetOperatorString(Operation));
            }
        }
    }
}
