/*
 * Reads the value of a field, named by the one parameter, from the current record. Whether the
 * field is on the edit layout for the record's object and type changes how ValidationHelpers
 * fetches it. FunctionBase turns a null value into a blank that suits the field's type. Because
 * the function is marked context dependent, HasContextDependentParam reports any expression that
 * contains it.
 */
using System;
using SeltaVo.Model;
using SeltaVo.Metadata;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.Validation
{   
    public class FieldValueFunction : FunctionBase
    {
        public FieldValueFunction() : base(1)
        {
            IsContextDependent = true;
        }

        public override string FunctionName 
        { 
            get { return "Field value"; }
        }

        public override bool CanCalculateDefaultValue
        {
            get
            {
                // A constant field name listed in ConstantsAPI.DataFeedDefaultValueFields blocks
                // calculating a default value, and any other parameter allows it.
                if (this[0] is ConstantFunction constantFunction)
                {
                    object value = constantFunction.Result(null, false);
                    if (ConstantsAPI.DataFeedDefaultValueFields.Contains<object>(value))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override object Result(SObject sobj, bool blankAsBlank = false)
        {
            (var fieldName, var missingFLSorObjects) = EvaluateRefParams<string>(sobj, blankAsBlank);
            if (missingFLSorObjects)
            {
                return null;
            }

            bool isFieldOnLayout = hc.IsFieldOnEditLayout(sobj.SObjName, sobj.object_type__v, fieldName[0]);
            // The last argument is true when this function sits directly under a TextFunction or
            // one level below one.
            var retVal = ValidationHelpers.ValidationGetValue(isFieldOnLayout, sobj, fieldName[0], false, true, false, 
                Parent is TextFunction || Parent?.Parent is TextFunction);

            return ProcessRetValGetBlankFieldValueIfNeeded(retVal, fieldName[0], sobj.SObjName, blankAsBlank);
        }

        public override string ParsedExpression()
        {
            // Prints only the field-name expression, with no "Field value(...)" wrapper around it.
            return this[0].ParsedExpression();
        }
    }
}
