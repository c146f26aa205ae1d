/*
 * Builds filter conditions for local object queries and renders them as where-clause text. An
 * EMPredicate holds a key, a comparator and a value. EMNilPredicate renders an IS NULL test, and
 * EMCompoundPredicate joins or negates other predicates by calling ToWhereClause on each child in
 * turn. A null clause means the predicate adds no condition, and compound predicates drop such
 * children.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Utilities;
using System.Linq;

namespace SeltaVo.Repository.EM
{
    public static class PredCompExtensions
    {
        /// <summary>
        /// Maps a comparator to its operator text; a comparator with no case here yields an empty
        /// string.
        /// </summary>
        public static string RawValue(this PredComp comp)
        {
            switch (comp)
            {
                case PredComp.Equals:
                    return "=";
                case PredComp.NotEquals:
                    return "!=";
                case PredComp.In:
                    return "IN";
                default:
                    return "";
            }
        }
    }

    public class EMPredicate
    {
        public PredComp Comparator { get; }
        public string Key { get; }
        public Object Value { get; }

        public EMPredicate(string key, PredComp comparator, object value)
        {
            Comparator = comparator;
            Key = key;
            Value = value;
        }

        public static EMPredicate NilPredicate(string fieldName)
        {
            return new EMNilPredicate(fieldName);
        }

        /// <summary>
        /// In needs a string[] value, and any other value type renders null; duplicates are dropped
        /// through a HashSet before the list is formatted. Equals and NotEquals convert the value
        /// to a string, escape it and wrap it in single quotes, so a null value becomes an empty
        /// string before escaping.
        /// </summary>
        public virtual string ToWhereClause()
        {
            switch (Comparator)
            {
                case PredComp.In:
                    if (Value is string[] inArr)
                    {
                        // Falls back to empty parentheses when the helper returns null.
                        string comma = StringUtils.ToCommaSeperated(new HashSet<String>(inArr)) ?? "()";
                        return $"{Key} IN {comma}";
                    }

                    return null;
                case PredComp.Equals:
                    return $"{Key} = '{StringUtils.Escape(Convert.ToString(Value))}'";
                case PredComp.NotEquals:
                    return $"{Key} != '{StringUtils.Escape(Convert.ToString(Value))}'";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A null or empty value returns only the nil-or-empty test. For field city__v and value
        /// Paris, the result renders as ((city__v IS NULL OR city__v = '') OR city__v = 'Paris'),
        /// with each value passed through StringUtils.Escape.
        /// </summary>
        public static EMPredicate EqualNilOrEmpty(string fieldName, string value)
        {
            EMPredicate nilPred = NilOrEmpty(fieldName);
            if (value == null || value.Length == 0) return nilPred;
            EMPredicate eqPred = new EMPredicate(fieldName, PredComp.Equals, value);
            return new EMCompoundPredicate(EMCompoundPredicateType.Or, new[] {nilPred, eqPred});
        }

        public static EMPredicate NilOrEmpty(string fieldName)
        {
            return new EMCompoundPredicate(EMCompoundPredicateType.Or,
                new[]
                {
                    NilPredicate(fieldName),
                    new EMPredicate(fieldName, PredComp.Equals, "")
                });
        }
    }

    public class EMNilPredicate : EMPredicate
    {
        public EMNilPredicate(string key) : base(key, PredComp.Equals, null)
        {
        }

        public override string ToWhereClause()
        {
            return $"{Key} IS NULL";
        }
    }

    public class EMCompoundPredicate : EMPredicate
    {
        public EMCompoundPredicateType Type { get; }
        public EMPredicate[] Subpredicates { get; }

        /// <summary>
        /// The base key, comparator and value are placeholders; only Type and Subpredicates affect
        /// the rendered clause.
        /// </summary>
        public EMCompoundPredicate(EMCompoundPredicateType type, params EMPredicate[] subpredicates) :
            base("", PredComp.Equals, null)
        {
            Type = type;
            Subpredicates = subpredicates;
        }

        public override string ToWhereClause()
        {
            // Not negates only the first subpredicate and ignores the rest; First throws on an
            // empty array.
            if (Type == EMCompoundPredicateType.Not)
            {
                string clause = Subpredicates.First().ToWhereClause();
                if (clause == null) return null;
                return $"NOT ({clause})";
            }
            else
            {
                List<string> subpredClauses = Subpredicates.Select((sp) => sp.ToWhereClause()).Where((clause) => !string.IsNullOrWhiteSpace(clause)).ToList();
                if (subpredClauses.Count == 0) return null;
                // The enum name, upper-cased, is the joiner, so Or with child clauses a and b
                // renders (a OR b).
                return "(" + string.Join($" {Type.ToString().ToUpper()} ", subpredClauses) + ")";
            }
        }
    }
}
