/*
 * A group node that evaluates its child nodes, then folds their results with its operators in
 * priority order: NOT first, then AND and OR left to right.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SeltaVo.Validation.SearchFilter
{
    public class CoreFilterFunction : BaseFilterFunction
    {
        private List<FilterHeaderOperators> _operators = new List<FilterHeaderOperators>();
        private List<BaseFilterFunction> _functions = new List<BaseFilterFunction>();

        public CoreFilterFunction() : base()
        {
        }

        public List<FilterHeaderOperators> Ops
        {
            get { return _operators; }
        }

        public void AddFunction(BaseFilterFunction function)
        {
            _functions.Add(function);
            function.Parent = this;
        }

        /// <summary>
        /// The operator at position k applies to result k, and to k+1 when binary; each step
        /// removes the used operator and operand so later ones shift into place. Example: "1 AND
        /// NOT 2 OR 3" gives results [r1, r2, r3] and ops [AND, NOT, OR]; priority 1 negates r2,
        /// then priority 2 gives r1 &amp;&amp; !r2, and that OR r3. What remains at index 0 is the
        /// answer, so a group needs at least one child.
        /// </summary>
        public override bool Result(List<bool> FunctionItems)
        {
            List<bool> itemResults = new List<bool>();

            //- First collect the results of the underlying functions
            for (int i = 0; i < _functions.Count; i++)
            {
                itemResults.Add(_functions[i].Result(FunctionItems));
            }

            // Do the Operations
            List<FilterHeaderOperators> ops = new List<FilterHeaderOperators>();
            ops.AddRange(_operators);
            
            //- Do operators in order of priority             
            if (ops.Count > 0)
            {                                
                for (int prority = 1; prority < 10; prority++)
                {
                    int opIndex = 0;
                    while (opIndex < ops.Count)
                    {
                        // After an operator is applied and removed, opIndex stays put because the
                        // next operator has moved into that slot.
                        if (FilterHeaderOperations.OperatorPriority[ops[opIndex]] == prority)
                        {                            
                            switch (ops[opIndex])
                            {
                                case FilterHeaderOperators.NOT:
                                    itemResults[opIndex] = FilterHeaderOperations.Not(itemResults[opIndex]);
                                    ops.RemoveAt(opIndex);
                                    break;
                                case FilterHeaderOperators.OR:
                                    itemResults[opIndex] = FilterHeaderOperations.Or(itemResults[opIndex], itemResults[opIndex + 1]);
                                    ops.RemoveAt(opIndex);
                                    itemResults.RemoveAt(opIndex + 1);
                                    break;
                                case FilterHeaderOperators.AND:
                                    itemResults[opIndex] = FilterHeaderOperations.And(itemResults[opIndex], itemResults[opIndex + 1]);
                                    ops.RemoveAt(opIndex);
                                    itemResults.RemoveAt(opIndex + 1);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            opIndex++;
                        }
                    }
                }
            }

            return itemResults[0];
        }
    }
}
