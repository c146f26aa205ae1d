using System.Text;
using System.Text.RegularExpressions;

namespace SeltaVo.Validation
{
    /// <summary>
    /// This class take a string and a object type to generate validation style function
    /// from the validation string, working similar to the javascript subsystems. 
    /// 
    /// Generic form of the algorithm for parsing the Validation Expression:
    /// 
    /// Read the input stream, process and assign it into an object tree
    ///   Until done:
    ///      If character is an open parenthesis - create a new node
    /// 
    ///      If character is a numeric digit - append the digit to the node's name
    /// 
    ///      If character is an operator - create a new node of the operator
    ///         
    ///         Set the new node to the parent of your current node
    ///         
    ///         Set 'current node' to the new op node
    ///      
    ///      If character is a close paren - set the current node to its parent
    /// 
    /// Calculate the output stream, going deepest first:
    /// 
    /// function CalcNode(N) is
    /// 
    ///    If N is a leaf, return N
    /// 
    ///    Set A = children of N
    ///   
    ///    Loop until A is empty
    ///      Pop a non-leaf entry off A, set V = CalcNode(token)
    ///      Pop the next entry off A, set U = new node containing V
    ///      Set A = append(N, U)
    ///            
    ///    set N = A
    ///    
    ///    return N
    /// </summary>
    public class ParsingEngine
    {
        //Defines Strings holding all the operators, for the purposes of detecting and checking.
        private static string[] OPERATORS = new string[] { "-", "^", "*", "/", "%", "+", "&", "=", "<", ">", "<=", ">=", "<>", "==", "!=", "!", "&&", "||"};

        //Regexp helper object to filter comments out of the string passed.
        private static Regex _commentFilter = new Regex("(\"[^\"]*\")|('[^']*')|(/\\*.*?\\*/)|(//[^\\n]*)", RegexOptions.Singleline);

        /// <summary>
        /// Takes a string and returns a function calculated from the passed in string.
        /// </summary>
        /// <param name="ValidationString">String readily formatted conform to the predefined spec, using the functions
        /// and operators pre-defined in other code.</param>
        /// <returns>A system of function, so a top level core function, which can be used to
        /// recursively calculate and arrive at a result.</returns>
        public static FunctionBase ParseValidationString(string ValidationString)
        {
            CoreFunction lCoreLevelFunction = new CoreFunction();
            CoreFunction lCurrentFunction = lCoreLevelFunction;

            StringBuilder sb = new StringBuilder();
            // Comments are removed before scanning. A "//" comment is removed up to a newline or
            // the end of the text. Quoted string constants are kept as they are.
            char[] lValidationChars = _commentFilter.Replace(ValidationString,
                m => (m.Value.StartsWith("\"") || m.Value.StartsWith("'")) ? m.Value : string.Empty).ToCharArray();

            bool lInStringConstant = false; //Are we in a string?
            string lQuoteType = null;

            // This flag is set right after an operator, so a "-" that follows another operator
            // becomes Negation. For example, "3*-2" is read as 3 * (-2).
            bool lClearNegationFlag = false;
            bool lInPriorValue = false;
            // This flag is set only by a function with no parameters, so the ")" after it does not
            // move up a level.
            bool lSkipImblicitCore = false; //Assume implicitly closed core function both can't happen.

            for (int lCharIndex = 0; lCharIndex < lValidationChars.Length; lCharIndex++)
            {
                string lChar = lValidationChars[lCharIndex].ToString();

                //Deal with string values first:
                if (lInStringConstant)
                {
                    // A string ends only at the same kind of quote that opened it, so 'it"s' stays
                    // one constant. There is no escape character.
                    if (lChar == lQuoteType)
                    {
                        lCurrentFunction.AddFunction(new ConstantFunction(sb.ToString()));
                        sb.Clear();
                        lInStringConstant = false;
                        // Whitespace is kept inside quotes, because this branch runs before the
                        // whitespace filter below.
                        lQuoteType = String.Empty;
                    }
                    else
                    {
                        lClearNegationFlag = false;
                        sb.Append(lChar);
                    }
                }
                else if (!String.IsNullOrWhiteSpace(lChar))
                {
                    //Everything else, the weird stuff comes first.
                    if (lChar == "," && lCurrentFunction.Parent != null)
                    {
                        //A comma with no "containing" function?
                        if (lCurrentFunction.Parent is CoreFunction)
                        {
                            // Commas only separate function arguments. A comma directly inside a
                            // plain parenthesis group is rejected.
                            throw new ParsingExecption("A comma was found without appropriate scope");
                        }

                        lClearNegationFlag = false;

                        if (sb.Length > 0)
                        {
                            FunctionBase lParsedFunction = parseCommandText(sb);
                            lCurrentFunction.AddFunction(lParsedFunction);
                        }

                        //Reallocate memory for the containing function, supporting new parameters..
                        var container = new CoreFunction();

                        // Each argument gets its own CoreFunction. Variadic functions just add
                        // another one.
                        if (lCurrentFunction.Parent is UnBoundedFunction)
                        {
                            //The function handles a variable number of parameters. Add the CoreFunction
                            //to this function instead of defining a parameter.
                            ((UnBoundedFunction)lCurrentFunction.Parent).AddFunction(container);
                            lCurrentFunction = container;
                        }
                        else
                        {
                            //Iterate through the parameters by index, changing the None-type to a 
                            //CoreFunction that will hold delimited values for the given function
                            //parameter.
                            for (int reassignment = 0;
                                 reassignment < lCurrentFunction.Parent?.ParameterCount;
                                 reassignment++)
                            {
                                // Argument slots fill from left to right, taking the first empty
                                // one. A comma after all slots are full causes the error below.
                                if (lCurrentFunction.Parent[reassignment] == null)
                                {
                                    lCurrentFunction.Parent[reassignment] = container;
                                    lCurrentFunction = container;
                                    break;
                                }
                            }

                            if (lCurrentFunction != container)
                            {
                                throw new ParsingExecption(string.Format("Unexpected comma found in {0}",
                                                                 lCurrentFunction.Parent?.FunctionName));
                            }
                        }
                    }
                    else if (lChar == "(")
                    {
                        lClearNegationFlag = false;
                        // An empty buffer means a grouping parenthesis, not a function call.
                        if (sb.Length == 0)
                        {
                            CoreFunction lNewCore = new CoreFunction();
                            lCurrentFunction.AddFunction(lNewCore);
                            lCurrentFunction = lNewCore;
                        }
                        else
                        {
                            String lFunctionName = sb.ToString();
                            
                            //New Function
                            sb.Clear();
                            // The buffered word is the function name, and an unknown name fails
                            // the parse here.
                            FunctionBase parsedFunction = GetFunctionFromString(lFunctionName);
                            lCurrentFunction.AddFunction(parsedFunction);
                            
                            //Determine if this formula is a prior value to an inline word.
                            lInPriorValue = parsedFunction is PriorValueFunction;

                            //Start setting the function parameter
                            CoreFunction lFunctionParamNode = new CoreFunction();

                            if (parsedFunction is UnBoundedFunction)
                            {
                                ((UnBoundedFunction)parsedFunction).AddFunction(lFunctionParamNode);
                                lCurrentFunction = lFunctionParamNode;
                            }
                            else if (parsedFunction.ParameterCount > 0)
                            {
                                parsedFunction[0] = lFunctionParamNode;
                                lCurrentFunction = lFunctionParamNode;
                            }
                            else
                            {
                                //A function with no parameters needs to be closed. Expected
                                //closing from the parser ')'
                                lSkipImblicitCore = true;
                            }
                        }
                    }
                    else if (lChar == ")")
                    {
                        lClearNegationFlag = false;

                        //End Current Function
                        if (sb.Length > 0)
                        {
                            // Text inside PriorValue(...) is kept as a raw constant and is not
                            // read as a number or field.
                            FunctionBase lParsedFunction = parseCommandText(sb, lInPriorValue);
                            lCurrentFunction.AddFunction(lParsedFunction);
                        }

                        lInPriorValue = false;


                        if (!lSkipImblicitCore)
                        {
                            // Grouping parentheses go up one level. Function arguments go up two
                            // levels, past the function node to the CoreFunction that contains it.
                            if (lCurrentFunction.Parent is CoreFunction)
                                lCurrentFunction = (CoreFunction)lCurrentFunction.Parent;
                            else
                                lCurrentFunction = (CoreFunction)lCurrentFunction.Parent.Parent;
                        }

                        // The flag applies to only one ")", so it is reset whether or not it was
                        // used.
                        lSkipImblicitCore = false;
                    }
                    else if (lChar == "\"" || lChar == "'")
                    {
                        lClearNegationFlag = false;

                        //Begin New String
                        lInStringConstant = true;
                        lQuoteType = lChar;
                    }
                    else
                    {
                        //Assuming it is an operator at this point.
                        if (hasOperator(lChar) || ((lCharIndex + 2) < lValidationChars.Length && hasOperator(lChar + lValidationChars[lCharIndex + 1])))
                        {

                            if (sb.Length > 0)
                            {
                                FunctionBase lParsedFunction = parseCommandText(sb);
                                lCurrentFunction.AddFunction(lParsedFunction);
                            }

                            int lLookAhead = lCharIndex + 1;
                            string lOp = lChar;

                            // A two-character operator is preferred. For example, "<=" becomes
                            // LessThanOrEqual and not "<" followed by "=".
                            if (lLookAhead + 1 < lValidationChars.Length && hasOperator((lChar + lValidationChars[lLookAhead])))
                            {
                                //Operator is greater than a single character
                                lOp = (lChar + lValidationChars[lLookAhead]);
                                lCharIndex++;
                            }

                            // "-" is Negation when nothing has been added yet in this scope or it
                            // follows another operator. Otherwise it is Subtraction.
                            Operators lFunctionOperator = getOperator(lOp, (lCurrentFunction.ParameterCount == 0 | lClearNegationFlag));
                            lCurrentFunction.Ops.Add(lFunctionOperator);

                            lClearNegationFlag = true;
                        }
                        else
                        {
                            //Assuming a normal character to be appended to a command string
                            lClearNegationFlag = false;
                            sb.Append(lChar);
                        }
                    }
                }
            }

            // Any trailing token without a closing delimiter is added to whatever scope is still
            // open.
            if (sb.Length > 0)
            {
                FunctionBase lParsedFunction = parseCommandText(sb);
                lCurrentFunction.AddFunction(lParsedFunction);
            }

            return lCoreLevelFunction;
        }

        /// <summary>
        /// This method parses and handles commands that are ouside of a delimiter section.
        /// </summary>
        /// <param name="sb">String contining the formula text to parse and return an associated function.</param>
        /// <param name="isPriorValue">States that it should parse even if the system doesn't explicitly define it a pv.</param>
        /// <returns>A function parsed from the passed in formula text.</returns>
        private static FunctionBase parseCommandText(StringBuilder sb, bool isPriorValue = false)
        {
            string lValue = sb.ToString();
            string lTrimmedValue = lValue.Trim();
            sb.Clear();

            if (isPriorValue)
            {
                // Prior-value text is returned without trimming, so surrounding spaces would be
                // kept.
                return new ConstantFunction(lValue);
            }

            double lDouble;
            bool lBool;
            DateTime lDateTime;
            System.Globalization.CultureInfo lCultureInfo = System.Globalization.CultureInfo.InvariantCulture;

            //Our parsing engine doesn't know the value type that is returned (string, double, regular expression, time stamp, etc.)
            //until it reaches the engine to retrieve it. So here we parse the sb and try to figure that out. 
            if (Double.TryParse(lValue, System.Globalization.NumberStyles.Any, lCultureInfo, out lDouble))
            {
                return new ConstantFunction(lDouble);
            }
            else if (Boolean.TryParse(lValue.ToLower(), out lBool))
            {
                return new ConstantFunction(lBool);
            }
            else if (DateTime.TryParse(lValue, lCultureInfo, System.Globalization.DateTimeStyles.None, out lDateTime))
            {
                return new ConstantFunction(lDateTime);
            }
            else if (lValue.ToUpper() == "NULL")
            {
                return new ConstantFunction(null);
            }
            else if (lTrimmedValue.StartsWith('{') && lTrimmedValue.Contains('}') && !lTrimmedValue.Contains("("))
            {
                //Treating it as a list
                List<string> lList = new();
                foreach (string item in lTrimmedValue.Split(','))
                {
                    lList.Add(item.Replace("{", "").Replace("}", ""));
                }

                return new ConstantFunction(lList);
            }
            else if (lTrimmedValue.StartsWith("Picklist."))
            {
                string[] ratherSplitWords = lTrimmedValue.Split('.');
                // "Picklist.X.Y" keeps only the last segment, Y, as a list with one item.
                return new ConstantFunction(new List<string>(){ratherSplitWords[(ratherSplitWords.Length - 1)]});
            }
            else
            {
                return getFieldValueType(lValue);
            }
        }

        /// <summary>
        /// This method determines what type of name (for instance, field name, ref, or non-function) the function is.
        /// </summary>
        /// <param name="functionName">Name of the function to parse.</param>
        /// <returns>What type of referenced field we have.</returns>
        private static FunctionBase getFieldValueType(string functionName)
        {
            // A dot or a leading "@" marks a reference to another record. Any other bare word is a
            // field of the current record.
            if (functionName.Contains(".") || functionName.StartsWith("@"))
                return new ReferenceFunction() { [0] = new ConstantFunction(functionName) };
            else
                return new FieldValueFunction() { [0] = new ConstantFunction(functionName) };
        }

        /// <summary>
        /// This method returns the functions associated with a given name, such
        /// as "If" returns the associated If Function. 
        /// </summary>
        /// <param name="functionName">Name of the function to fetch.</param>
        /// <returns>Function associated with the function name.</returns>
        private static FunctionBase GetFunctionFromString(string functionName)
        {
            // Names are matched without regard to case. NULLVALUE and ISNULL are aliases for
            // BLANKVALUE and ISBLANK.
            switch (functionName.ToUpper())
            {
                case "DATE":
                    return new DateFunction();
                case "DATETIMEVALUE":
                    return new DateTimeValueFunction();
                case "DATEVALUE":
                    return new DateValueFunction();
                case "DAY":
                    return new DayFunction();
                case "DAYOFYEAR":
                    return new DayOfYearFunction();
                case "DAYS":
                    return new DaysFunction();
                case "HOUR":
                    return new HourFunction();
                case "MINUTE":
                    return new MinuteFunction();
                case "MONTH":
                    return new MonthFunction();
                case "MONTHS":
                    return new MonthsFunction();
                case "NOW":
                    return new NowFunction();
                case "SECOND":
                    return new SecondFunction();
                case "TIME":
                    return new TimeFunction();
                case "TIMEVALUE":
                    return new TimeValueFunction();
                case "TIMENOW":
                    return new TimeNowFunction();
                case "TODAY":
                    return new TodayFunction();
                case "WEEKDAY":
                    return new WeekdayFunction();
                case "YEAR":
                    return new YearFunction();

                //Math Functions
                case "ABS":
                    return new AbsFunction();
                case "CEILING":
                    return new CeilingFunction();
                case "EXP":
                    return new ExpFunction();
                case "FLOOR":
                    return new FloorFunction();
                case "LN":
                    return new LnFunction();
                case "LOG":
                    return new LogFunction();
                case "MAX":
                    return new MaxFunction();
                case "MIN":
                    return new MinFunction();
                case "MOD":
                    return new ModFunction();
                case "ROUND":
                    return new RoundFunction();
                case "SQRT":
                    return new SqrtFunction();

                //Logical Functions
                case "AND":
                    return new AndFunction();
                case "BLANKVALUE":
                    return new BlankValueFunction();
                case "CASE":
                    return new CaseFunction();
                case "IF":
                    return new IfFunction();
                case "ISBLANK":
                    return new IsBlankFunction();
                case "ISCHANGED":
                    return new IsChangedFunction();
                case "ISNEW":
                    return new IsNewFunction();
                case "ISNUMBER":
                    return new IsNumberFunction();
                case "NOT":
                    return new NotFunction();
                case "OR":
                    return new OrFunction();
                case "PRIORVALUE":
                    return new PriorValueFunction();
                case "REGEX":
                    return new RegexFunction();

                //Text Functions
                case "BEGINS":
                    return new BeginsFunction();
                case "BR":
                    return new BrFunction();
                case "CASESAFEID":
                    return new CaseSafeIdFunction();
                case "CONTAINS":
                    return new ContainsFunction();
                case "FIND":
                    return new FindFunction();
                case "INCLUDES":
                    return new IncludesFunction();
                case "ISPICKVAL":
                    return new IsPickValFunction();
                case "LEFT":
                    return new LeftFunction();
                case "LENGTH":
                    return new LengthFunction();
                case "LOWER":
                    return new LowerFunction();
                case "LPAD":
                    return new LPadFunction();
                case "MIDDLE":
                    return new MiddleFunction();
                case "RIGHT":
                    return new RightFunction();
                case "RPAD":
                    return new RPadFunction();
                case "SUBSTITUTE":
                    return new SubstituteFunction();
                case "TEXT":
                    return new TextFunction();
                case "TRIM":
                    return new TrimFunction();
                case "UPPER":
                    return new UpperFunction();
                case "VALUE":
                    return new ValueFunction();
                case "NULLVALUE":
                    return new BlankValueFunction();
                case "ISNULL":
                    return new IsBlankFunction();
                default:
                    throw new ParsingExecption("Unknown function " + functionName);
            }
        }

        /// <summary>
        /// Method is a switch to the operator strings, to the operations
        /// function and to ising the operator enm
        /// </summary>
        /// <param name="operatorString">String containing the operator.</param>
        /// <param name="allowNegation">Should we allow the negation?</param>
        /// <returns>Returns the described operator enum based upon the string passed in.</returns>
        private static Operators getOperator(string operatorString, bool allowNegation)
        {
            // Only the first two characters count, and the caller never passes more than two.
            if (operatorString.Length > 1)
            {
                //Scanning for a operator that requires two characters for usage.
                string op = operatorString.Substring(0, 2);
                switch (op)
                {
                    case "!=":
                    case "<>":
                        return Operators.NotEqual;
                    case "==":
                        return Operators.Equals;
                    case "<=":
                        return Operators.LessThanOrEqual;
                    case ">=":
                        return Operators.GreaterThanOrEqual;
                    case "&&":
                        return Operators.And;
                    case "||":
                        return Operators.Or;

                    default:
                        throw new ParsingExecption("Unrecognized 2ch operator: '" + op + "'");
                }
            }
            else
            {
                //We are checking for a command that among the client and the server
                //are capible of parsing, since the charcater conains a single character operator.
                string op = operatorString.Substring(0, 1);

                switch (op)
                {
                    case "-":
                        // For example, "-5" at the start of a scope gives Negation, while "4-5"
                        // gives Subtraction.
                        if (allowNegation)
                        {
                            return Operators.Negation;
                        }
                        else
                        {
                            return Operators.Subtraction;
                        }
                    case "^": return Operators.Exponentiation;
                    case "*": return Operators.Multiplication;
                    case "/": return Operators.Division;
                    case "%": return Operators.Remainder;
                    case "+": return Operators.Addition;
                    case "&": return Operators.Concatination;
                    case "=": return Operators.Equals;
                    case "<": return Operators.LessThan;
                    case ">": return Operators.GreaterThan;
                    case "!": return Operators.Not;

                    default:
                        throw new ParsingExecption("Unrecognized 1ch operator: '" + op + "'");
                }
            }
        }

        /// <summary>
        /// Test to see if the operator is contained by the array of known operators.
        /// </summary>
        /// <param name="operatorString">String to test if it indeed is an operator.</param>
        /// <returns>Returns a bool depending upon if the string passed in defines a known operator.</returns>
        private static bool hasOperator(string operatorString)
        {
            // This matches the parser's use, where only one or two characters are ever tested.
            if (operatorString.Length > 1)
            {
                //Scanning for a operator that requires two characters for usage.
                string op = operatorString.Substring(0, 2);
                return OPERATORS.Contains(op);
            }
            else
            {
                //We are checking for a command that among the client and the server
                //are capible of parsing, since the charcater conains a single character operator.
                string op = operatorString.Substring(0, 1);
                if (OPERATORS.Contains(op)) { return true; }
            }

            return false;
        }
    }

    /// <summary>
    /// ParsingExecption is an exception that is thrown when we fail to parse an actual function
    /// from a function string.
    /// </summary>
    public class ParsingExecption : Exception
    {
        //Holds the function that failed to parse, and was not known to the system.
        private string _invalidFunction;

        /// <summary>
        /// Constructor takes an error message about the exception.
        /// </summary>
        /// <param name="message">Error message describing the nature of the exception.</param>
        public ParsingExecption(string message) : base(message) { }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public ParsingExecption(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructor takes a error message describing the nature of the exception, as well
        /// as the function string the system fails to recognize.
        /// </summary>
        /// <param name="message">Error message describing the nature of the exception.</param>
        /// <param name="invalidFunction">String containing the name of the functions.</param>
        public ParsingExecption(string message, string invalidFunction) : base(message)
        {
            _invalidFunction = invalidFunction;
        }

        /// <summary>
        /// Property containing the known unknown function that is causing the error.
        /// </summary>
        public string InvalidFunction
        {
            get
            {
                return _invalidFunction;
            }
        }
    }
}
