/*
 * Evaluates and prints an infix formula node whose operands are child functions held in the
 * inherited _functions list and whose operators sit in _operators. Result evaluates every child
 * against the record, gives up with null when any child reports a hidden field, and then folds
 * neighbouring operands by operator priority until one value remains. ParsedExpression runs the
 * same folding over the children's text instead of their values. Both methods fold a copy of the
 * operator list, so the stored expression stays intact and can be evaluated or printed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.Validation
{
    /// <summary>
    /// Holds an infix expression: N operands in _functions and operators in Ops. Unary operators
    /// apply to the operand at the same position; binary ones join positions j and j+1.
    /// </summary>
    public class CoreFunction : UnBoundedFunction
    {
        /// <summary>
        /// The name is empty because ParsedExpression is overridden here and never prints a
        /// function name or call parentheses for this node.
        /// </summary>
        public override string FunctionName => "";
        /// <summary>
        /// Ops returns the live list rather than a copy, so changes made through it alter what
        /// later calls to Result and ParsedExpression see.
        /// </summary>
        public List<Operators> Ops => _operators;

        public override bool CanCalculateDefaultValue
        {
            get
            {
                // All returns true on an empty sequence, so an expression with no operands reports
                // that it can calculate a default value.
                return _functions.All(function => function.CanCalculateDefaultValue);
            }
        }

        public override object Result(Model.SObject sobj, bool blankAsBlank)
        {
            // Every operand is evaluated before any operator, so no operator short-circuits;
            // hidden fields anywhere make the whole expression null.
            var results = new List<object>();
            // ParameterCount is the length of _functions; a null slot, such as one left by the
            // indexer filling a gap, throws when its Result is called.
            for (int i = 0; i < ParameterCount; i++)
            {
                // Child exceptions propagate here as they are, without the parameter-numbered
                // wrapping that FunctionBase.EvaluateParams adds.
                results.Add(this[i].Result(sobj, blankAsBlank));
            }

            // The check merges the children's hidden-field lists into this node's lists, which
            // only grow, so ClearErrorInfo must run between evaluations or an earlier hidden field
            // keeps every later result null.
            if (CheckInternalParamsForMissingFLSandObjects())
            {
                // Returning here comes before any operator runs, so operators are never applied to
                // values read from hidden fields.
                return null;
            }

            // Folding removes entries, so working on this copy keeps _operators unchanged for the
            // next call.
            var ops = new List<Operators>();
            ops.AddRange(_operators);
            if (ops.Count > 0)
            {
                // Applies priorities 1 to 9 in turn, scanning left to right each time. A priority
                // outside that range is never applied.
                for (int i = 1; i < 10; i++)
                {
                    // Each priority pass restarts at the left so that operators of that priority
                    // are applied in left-to-right order.
                    int j = 0;
                    // The count shrinks with every fold, and j is not advanced after a fold, so a
                    // chain of equal-priority operators groups leftwards: 10 - 3 - 2 becomes 7 - 2
                    // and then 5.
                    while (j < ops.Count)
                    {
                        if (Operations.OperatorPriority[ops[j]] != i)
                        {
                            j++;
                            continue;
                        }

                        var op = ops[j];
                        
                        // Unary operators replace their operand in place and do not shrink the
                        // operand list, so j stays the same for the next operator.
                        if (op == Operators.Negation)
                        {
                            results[j] = Operations.Negation(results[j]);
                            ops.RemoveAt(j);
                            continue;
                        }

                        if (op == Operators.Not)
                        {
                            results[j] = Operations.Not(results[j]);
                            ops.RemoveAt(j);
                            continue;
                        }

                        // An operator that matches none of the branches below leaves result null,
                        // and its two operands are still folded into that null.
                        object result = null;
                        // These arithmetic cases sit outside the try, so a throwing operation ends
                        // the whole evaluation.
                        if (op == Operators.Exponentiation)
                        {
                            result = Operations.Exponentiation(results[j], results[j + 1]);
                        }
                        else if (op == Operators.Multiplication)
                        {
                            result = Operations.Multiplication(results[j], results[j + 1]);
                        }
                        else if (op == Operators.Division)
                        {
                            result = Operations.Division(results[j], results[j + 1]);
                        }
                        else if (op == Operators.Remainder)
                        {
                            result = Operations.Remainder(results[j], results[j + 1]);
                        }
                        else if (op == Operators.Addition)
                        {
                            result = Operations.Addition(results[j], results[j + 1]);
                        }
                        else if (op == Operators.Subtraction)
                        {
                            result = Operations.Subtraction(results[j], results[j + 1]);
                        }
                        else if (op == Operators.Concatination)
                        {
                            result = Operations.Concatination(results[j], results[j + 1]);
                        }
                        // Comparison and logical operators that throw give null instead of failing
                        // the formula; arithmetic errors still propagate.
                        try
                        {
                            // When an arithmetic branch above has already matched, none of these
                            // comparisons match, so that result is kept.
                            if (op == Operators.Equals)
                            {
                                result = Operations.Equals(results[j], results[j + 1]);
                            }
                            else if(op == Operators.GreaterThan)
                            {
                                result = Operations.GreaterThan(results[j], results[j + 1]);
                            }
                            else if(op == Operators.LessThan)
                            {
                                result = Operations.LessThan(results[j], results[j + 1]);
                            }
                            else if (op == Operators.LessThanOrEqual)
                            {
                                result = Operations.LessThanOrEqual(results[j], results[j + 1]);
                            }
                            else if (op == Operators.GreaterThanOrEqual)
                            {
                                result = Operations.GreaterThanOrEqual(results[j], results[j + 1]);
                            }
                            else if (op == Operators.NotEqual)
                            {
                                result = Operations.NotEqual(results[j], results[j + 1]);
                            }
                            else if (op == Operators.Or)
                            {
                                result = Operations.Or(results[j], results[j + 1]);
                            }
                            else if (op == Operators.And)
                            {
                                result = Operations.And(results[j], results[j + 1]);
                            }
                        }
                        catch (Exception)
                        {
                            // The null then takes the place of both operands, so operators applied
                            // to it later receive null as an input.
                            result = null;
                        }

                        // Folds the two operands into one slot, keeping operand j lined up with
                        // operator j. For example, 2 + 3 * 4 becomes 2 + 12 and then 14.
                        ops.RemoveAt(j);
                        // A binary operator at position j needs an operand at j + 1; with too few
                        // operands this index is out of range and throws.
                        results.RemoveAt(j + 1);
                        results[j] = result;
                    }
                    
                }
            }

            // With no operators this is the single operand; an empty operand list throws here.
            return results[0];
        }

        /// <summary>
        /// Rebuilds the text in the same priority order as Result, so the grouping shown matches
        /// the grouping evaluated.
        /// </summary>
        public override string ParsedExpression()
        {
            // Each child prints itself first, and a nested CoreFunction child adds its own
            // parentheses.
            var functionResults = new List<string>();
            for (int i = 0; i < ParameterCount; i++)
            {
                functionResults.Add(this[i].ParsedExpression());
            }

            var ops = new List<Operators>();
            ops.AddRange(_operators);
            if (ops.Count > 0)
            {
                for (int i = 1; i < 10; i++)
                {
                    int j = 0;
                    while (j < ops.Count)
                    {
                        if (Operations.OperatorPriority[ops[j]] != i)
                        {
                            j++;
                            continue;
                        }
                        
                        var op = ops[j];
                        if (op == Operators.Negation)
                        {
                            // The minus is prefixed with no space, so x prints as -x.
                            functionResults[j] = "-" + functionResults[j];
                            ops.RemoveAt(j);
                            continue;
                        }

                        if (op == Operators.Not)
                        {
                            // Not is printed as a prefix exclamation mark, for example !x.
                            functionResults[j] = "!" + functionResults[j];
                            ops.RemoveAt(j);
                            continue;
                        }

                        // As in Result, an unmatched operator leaves the text null and folds its
                        // operands into that null.
                        string resultString = null;
                        if (op == Operators.Exponentiation)
                        {
                            // Exponentiation is printed without spaces, as a^b, while the other
                            // binary operators have a space on each side.
                            resultString = functionResults[j] + "^" + functionResults[j + 1];
                        }
                        else if (op == Operators.Multiplication)
                        {
                            resultString = functionResults[j] + " * " + functionResults[j + 1];
                        }
                        else if (op == Operators.Division)
                        {
                            resultString = functionResults[j] + " / " + functionResults[j + 1];
                        }
                        else if (op == Operators.Remainder)
                        {
                            resultString = functionResults[j] + " % " + functionResults[j + 1];
                        }
                        else if (op == Operators.Addition)
                        {
                            resultString = functionResults[j] + " + " + functionResults[j + 1];
                        }
                        else if (op == Operators.Subtraction)
                        {
                            resultString = functionResults[j] + " - " + functionResults[j + 1];
                        }
                        else if (op == Operators.Concatination)
                        {
                            // Concatination is printed with an ampersand between its operands.
                            resultString = functionResults[j] + " & " + functionResults[j + 1];
                        }
                        else if (op == Operators.Equals)
                        {
                            resultString = functionResults[j] + " = " + functionResults[j + 1];
                        }
                        else if (op == Operators.GreaterThan)
                        {
                            resultString = functionResults[j] + " > " + functionResults[j + 1];
                        }
                        else if (op == Operators.LessThan)
                        {
                            resultString = functionResults[j] + " < " + functionResults[j + 1];
                        }
                        else if (op == Operators.LessThanOrEqual)
                        {
                            resultString = functionResults[j] + " <= " + functionResults[j + 1];
                        }
                        else if (op == Operators.GreaterThanOrEqual)
                        {
                            resultString = functionResults[j] + " >= " + functionResults[j + 1];
                        }
                        else if (op == Operators.NotEqual)
                        {
                            resultString = functionResults[j] + " != " + functionResults[j + 1];
                        }
                        else if (op == Operators.Or)
                        {
                            // Or and And are printed as || and &&.
                            resultString = functionResults[j] + " || " + functionResults[j + 1];
                        }
                        else if (op == Operators.And)
                        {
                            resultString = functionResults[j] + " && " + functionResults[j + 1];
                        }
                        
                        ops.RemoveAt(j);
                        functionResults.RemoveAt(j + 1);
                        // The folded text gets no parentheses of its own, so 1 + 2 * 3 prints as 1
                        // + 2 * 3; only a nested CoreFunction child adds brackets.
                        functionResults[j] = resultString;
                    }

                }
            }

            // A nested expression is wrapped in parentheses so that its grouping survives inside
            // the parent's text.
            return Parent is CoreFunction ? "(" + functionResults[0] + ")" : functionResults[0];

        }

        /// <summary>
        /// With no operators both methods return the first operand as it stands, and
        /// ParsedExpression still parenthesises it when this node is nested in another
        /// CoreFunction.
        /// </summary>
        private List<Operators> _operators = new List<Operators>();

        /// <summary>
        /// UnBoundedFunction passes size 0 to FunctionBase, so the fixed parameter array is empty
        /// and every operand lives in _functions.
        /// </summary>
        public CoreFunction() : base() { }
    }
}
