/*
 * Base of the expression tree for validation formulas. Each node holds a fixed array of child
 * nodes as its parameter slots, evaluates them recursively through Result, and converts their
 * results to the types it needs. Children list the fields they cannot read in MissingFLS, and
 * parents copy these lists upward, so a node whose input lacks field access returns null instead
 * of throwing. The blankAsBlank flag passes down every Result call and decides whether an empty
 * value raises a FunctionExecption or becomes a blank default. UnBoundedFunction swaps the fixed
 * array for a list that can grow.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Validation
{
    public abstract class FunctionBase
    {
        /// <summary>
        /// Each template takes FunctionName as {0}, and where {1} is a parameter position it counts
        /// from 1.
        /// </summary>
        protected const string MISSING_PARAM = "{0} function is missing a value for parameter {1}";
        protected const string ERROR_EVAL = "{0} function error evaluating parameter {1}";
        protected const string WRONG_FORMAT = "{0} function parameter {1} can not be converted to an {2}";
        protected const string BAD_INDEX = "{0} function: index ({1}) is out of range";
        protected const string UserGlobalToken = "@User";

        public abstract string FunctionName { get; }
        public abstract object Result(SObject sobj, bool blankAsBlank = false);
        protected FunctionBase(int size) : this(size, false) { }

        /// <summary>
        /// This is resolved from the service locator when each instance is created, so the locator
        /// must be configured before any function is built.
        /// </summary>
        protected readonly IMetadataProvider hc = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Names of fields that this node or its children could not read; a list that is not empty
        /// is the signal that makes callers return null.
        /// </summary>
        public List<string> MissingFLS { get; protected set; } = new List<string>();

        public List<string> MissingObjects { get; protected set; } = new List<string>();

        /// <summary>
        /// size sets the number of parameter slots, which are filled later through the indexer;
        /// hasOptionalParams lets the last slot stay null.
        /// </summary>
        protected FunctionBase(int size, bool hasOptionalParams)
        {
            _params = new FunctionBase[size];
            _LastParamOptional = hasOptionalParams;
        }

        public virtual FunctionBase this[int index]
        {
            get { return _params[index]; }
            // Setting a slot also links the child back to this node, so value must not be null.
            set
            {
                _params[index] = value;
                value.Parent = this;
            }
        }
        
        public FunctionBase Parent { get; set; }

        /// <summary>
        /// Clears the error lists through the whole subtree and skips empty slots. Call it before
        /// evaluating a reused tree again, because CheckFunctionsForMissingFLSandObjects only ever
        /// appends.
        /// </summary>
        public void ClearErrorInfo()
        {
            MissingObjects.Clear();
            MissingFLS.Clear();
            for (int i = 0; i < ParameterCount; i++)
            {
                this[i]?.ClearErrorInfo();
            }
        }

        private FunctionBase[] _params;
        private bool _LastParamOptional;

        public virtual int ParameterCount
        {
            get { return _params.Length;  }
        }

        public bool IsContextDependent { get; protected set; } = false;

        /// <summary>
        /// Returns true if this node or any node below it depends on context, as FieldValueFunction
        /// does; an empty slot counts as false.
        /// </summary>
        public virtual bool HasContextDependentParam()
        {
            if (IsContextDependent)
            {
                return true;
            }
            for (int i = 0; i < ParameterCount; i++)
            {
                if (this[i]?.HasContextDependentParam() ?? false)
                    return true;
            }
            return false;
        }

        public virtual bool CanCalculateDefaultValue
        {
            get { return true; }
        }

        /// <summary>
        /// Evaluates only the first two slots, and a slot without field access gives default, so
        /// callers must check for missing field access afterwards.
        /// </summary>
        protected (T, U) EvaluateParams<T, U>(SObject sobj, bool blankAsBlank, bool convertRefernceObjects = false)
            where T : struct
            where U : struct
        {
            return (
                EvaluateParamByIndex<T>(sobj, blankAsBlank, 0, convertRefernceObjects),
                EvaluateParamByIndex<U>(sobj, blankAsBlank, 1, convertRefernceObjects));
        }

        /// <summary>
        /// Shared path for functions whose parameters all have one type: evaluate every slot,
        /// return null if any child lacks field access, and otherwise apply func. For example,
        /// DayFunction passes x =&gt; x[0].Day.
        /// </summary>
        protected object EvaluateParams_CheckFLS_GetResult<T>(SObject sobj, bool blankAsBlank, Func<T[], object> func, bool convertRefernceObjects = false)
            where T : struct
        {
            var vals = EvaluateParams<T>(sobj, blankAsBlank, convertRefernceObjects);
            if (CheckInternalParamsForMissingFLSandObjects())
            {
                return null;
            }
            return func(vals);
        }

        protected T[] EvaluateParams<T>(SObject sobj, bool blankAsBlank, bool convertRefernceObjects = false)
            where T : struct
        {
            var vals = new T[ParameterCount];
            for (int i = 0; i < ParameterCount; i++)
            {
                if (this[i] == null)
                {
                    // An empty optional last slot ends the loop and leaves default(T) in the
                    // array; any other empty slot is an error.
                    if (_LastParamOptional && i == ParameterCount - 1)
                    {
                        break;
                    }

                    throw new FunctionExecption(string.Format(MISSING_PARAM, FunctionName, i + 1));
                }

                object param = null;
                try
                {
                    param = this[i].Result(sobj, blankAsBlank);
                    // A child that lacks field access leaves default(T) in its slot and skips
                    // conversion, and callers detect this later through
                    // CheckInternalParamsForMissingFLSandObjects.
                    if (this[i].MissingFLS.Any())
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    // Any failure inside a child, including a nested FunctionExecption, is wrapped
                    // with this function's name and the position counted from 1.
                    throw new FunctionExecption(string.Format(ERROR_EVAL, FunctionName, i + 1), e);
                }

                // GetValueFromObject gives a nullable T, and EvaluateForBlankParam then decides
                // what a null means.
                var tParam = ValidationHelpers.GetValueFromObject<T>(param, convertRefernceObjects);
                vals[i] = EvaluateForBlankParam(tParam, i + 1, blankAsBlank);
            }

            return vals;
        }

        protected T EvaluateParamByIndex<T>(SObject sobj, bool blankAsBlank, int idx, bool convertRefernceObjects = false)
            where T : struct
        {
            // Rejects an index past the last slot; for example, idx 1 on a function with one
            // parameter reports index (2).
            if (idx > ParameterCount - 1) 
            {
                throw new FunctionExecption(string.Format(BAD_INDEX, FunctionName, idx + 1));
            }
            object param = null;
            try
            {
                param = this[idx].Result(sobj, blankAsBlank);
                if (this[idx].MissingFLS.Any())
                {
                    return default(T);
                }
            }
            catch (Exception e)
            {
                throw new FunctionExecption(string.Format(ERROR_EVAL, FunctionName, idx + 1), e);
            }
            
            var tParam = ValidationHelpers.GetValueFromObject<T>(param, convertRefernceObjects);
            return EvaluateForBlankParam(tParam, idx + 1, blankAsBlank);
        }

        /// <summary>
        /// A value passes through unchanged. A null throws WRONG_FORMAT unless blanks are allowed,
        /// and in that case default(T) is returned, such as 0, false or DateTime.MinValue.
        /// </summary>
        protected T EvaluateForBlankParam<T>(T? tParam, int idx, bool blankAsBlank)
            where T : struct
        {
            if (tParam.HasValue)
            {
                return tParam.Value;
            }
            else if (!blankAsBlank)
            {
                throw new FunctionExecption(string.Format(WRONG_FORMAT, FunctionName, idx, typeof(T).Name));
            }
            
            var t = typeof(T);
            if (t != null)
            {
                if (t == typeof(bool))
                {
                    return (T)(object)false;
                }
                if (t == typeof(string))
                {
                    return (T)(object)string.Empty;
                }
                if (t == typeof(DateTime))
                {
                    return default(T);
                }
            }
            return default(T);
        }

        /// <summary>
        /// Replaces a null field value with a blank that suits the field's type. A field the
        /// metadata provider does not know is added to MissingFLS, which makes callers return null.
        /// A known field gives null unless blankAsBlank is set.
        /// </summary>
        protected object ProcessRetValGetBlankFieldValueIfNeeded(object retVal, string fieldName, string sObjName, bool blankAsBlank)
        {
            if (retVal != null)
            {
                return retVal;
            }

            Field field = hc.GetObjectField(fieldName, sObjName, true);
            if (field == null)
            {
                MissingFLS.Add(fieldName);
                return null;
            }
            else if (!blankAsBlank)
            {
                return null;
            }

            switch (field.Type)
            {
                case FieldType.Number:
                    // This returns a boxed int, not a double.
                    return 0;
                case FieldType.LongText:
                case FieldType.Picklist:
                case FieldType.String:
                    return string.Empty;
                case FieldType.Boolean:
                    return false;
                case FieldType.Date:
                case FieldType.DateTime:
                    return new DateTime();
                case FieldType.Object:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Counterpart of EvaluateParams for reference types. Each child result is cast with as, so
        /// a value of another type becomes null instead of throwing. Every child is evaluated, and
        /// the flag reports afterwards whether any of them lacks field access.
        /// </summary>
        protected (T[] paramValues, bool missingField) EvaluateRefParams<T>(SObject sobj, bool blankAsBlank)
            where T : class
        {
            var vals = new T[ParameterCount];
            for (int i = 0; i < ParameterCount; i++)
            {
                if (this[i] == null)
                {
                    if (_LastParamOptional && i == ParameterCount - 1)
                    {
                        break;
                    }

                    throw new FunctionExecption(string.Format(MISSING_PARAM, FunctionName, i + 1));
                }

                T tParam = default(T);
                try
                {
                    tParam = this[i].Result(sobj, blankAsBlank) as T;
                }
                catch (Exception e)
                {
                    throw new FunctionExecption(string.Format(ERROR_EVAL, FunctionName, i + 1), e);
                }

                vals[i] = tParam;
            }

            return (vals, CheckInternalParamsForMissingFLSandObjects());
        }

        public virtual string ParsedExpression()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FunctionName);
            sb.Append("(");
            // Leaves out an empty optional last slot, so DateTimeValue with one argument prints
            // DateTimeValue(x) with no trailing separator.
            var escaped = ParameterCount;
            if (_LastParamOptional && escaped > 0 && this[escaped-1] == null)
            {
                escaped--;
            }
            for (int i = 0; i < escaped; i++)
            {
                sb.Append(this[i].ParsedExpression());
                if (i != escaped - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// UnBoundedFunction overrides this, because its children live in a list and not in
        /// _params.
        /// </summary>
        protected virtual bool CheckInternalParamsForMissingFLSandObjects() => CheckFunctionsForMissingFLSandObjects(_params);

        /// <summary>
        /// Appends each child's missing fields and objects to this node's lists. Only MissingFLS
        /// decides the result, so a missing object alone returns false.
        /// </summary>
        protected bool CheckFunctionsForMissingFLSandObjects(params FunctionBase[] functions)
        {
            foreach (var function in functions)
            {
                if (function != null)
                {
                    MissingFLS.AddRange(function.MissingFLS);
                    MissingObjects.AddRange(function.MissingObjects);
                }
            }
            // Removes repeats, which matter because DateValueFunction runs this check once inside
            // base.Result and again itself over the same children.
            MissingFLS = MissingFLS.Distinct().ToList();
            return MissingFLS.Any();
        }
    }

    /// <summary>
    /// A function with no fixed parameter count: children are kept in _functions and added with
    /// AddFunction or the indexer.
    /// </summary>
    public abstract class UnBoundedFunction : FunctionBase
    {
        protected List<FunctionBase> _functions = new List<FunctionBase>();

        /// <summary>
        /// base(0) leaves _params empty, and the indexer, ParameterCount and the missing-field
        /// check are overridden to use _functions instead.
        /// </summary>
        public UnBoundedFunction() : base(0) { }

        public void AddFunction(FunctionBase function)
        {
            _functions.Add(function);
            function.Parent = this;
        }

        public void AddFunctionRange(IEnumerable<FunctionBase> functions)
        {
            foreach (var function in functions)
                AddFunction(function);
        }

        public override FunctionBase this[int index]
        {
            get { return _functions[index]; }
            set 
            { 
                value.Parent = this;
                // Setting past the end pads the list with nulls so the value lands at index; for
                // example, index 3 on an empty list adds null, null, null and then value.
                if (_functions.Count < index + 1)
                {
                    for (int j = _functions.Count; j < index + 1; j++)
                    {
                        if (j == index)
                        {
                            _functions.Add(value);
                        }
                        else
                        {
                            _functions.Add(null);
                        }
                    }
                }
                else
                {
                    _functions[index] = value;
                }
            }
        }

        public override int ParameterCount
        {
            get { return _functions.Count; }
        }

        protected override bool CheckInternalParamsForMissingFLSandObjects() => CheckFunctionsForMissingFLSandObjects(_functions.ToArray());
    }
}
