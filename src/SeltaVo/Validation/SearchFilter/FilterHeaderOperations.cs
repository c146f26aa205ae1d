/*
 * Boolean operators for filter expressions and the priority table that sets their evaluation
 * order.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Validation.SearchFilter
{
    public static class FilterHeaderOperations
    {
        /// <summary>
        /// Lower numbers run first: NOT binds before AND and OR, which share a priority and so
        /// apply left to right, making "1 OR 2 AND 3" evaluate as (1 OR 2) AND 3.
        /// </summary>
        public static readonly Dictionary<FilterHeaderOperators, int> OperatorPriority = new Dictionary<FilterHeaderOperators, int>()
        {
            {FilterHeaderOperators.NOT, 1},
            {FilterHeaderOperators.AND, 2},
            {FilterHeaderOperators.OR, 2}
        };

        /// <summary>
        /// These bounds match the smallest and largest values in the priority table.
        /// </summary>
        public const int MINOP = 1;
        public const int MAXOP = 2;

        public static bool Not(bool value1)
        {
            try
            {
                return !value1;
            }
            catch (Exception ex)
            {
                throw new FilterHearderOperatorExecption(FilterHeaderOperators.NOT);
            }
        }

        public static bool Or(bool value1, bool value2)
        {
            try
            {
                return value1 || value2;
            }
            catch (Exception ex)
            {
                throw new FilterHearderOperatorExecption(FilterHeaderOperators.OR);
            }
        }

        public static bool And(bool value1, bool value2)
        {
            try
            {
                return value1 && value2;
            }
            catch (Exception ex)
            {
                throw new FilterHearderOperatorExecption(FilterHeaderOperators.AND);
            }
        }

    }
}
