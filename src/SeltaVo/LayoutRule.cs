/*
 * Turns a layout rule description into an evaluable expression, either by wrapping a supplied
 * predicate or by parsing the rule's expression text, and records whether the rule is usable.
 * ExecuteRule then evaluates that expression against a record and applies the single true/false
 * outcome to every field, section and related list held in the public lists. The expression is
 * built only in the constructor. Evaluation failures are written to the activity log instead of
 * being thrown.
 */
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Model;
using SeltaVo.Validation;
using SeltaVo.View;
using SeltaVo.ViewModel;
using CommonServiceLocator;
using SeltaVo.Service;


namespace SeltaVo
{
	/// <summary>
	/// Represents Layout Rule that's evaluated during page load and determines field, section and related list visibility.
	/// </summary>
	public class LayoutRule
	{
		private global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutRule _describeLayoutRule;
		private global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayout _describeLayout;
		private FunctionBase _ruleExpression;
		private bool _isValid;

		/// <summary>
		/// Nothing in this class adds to these lists; ExecuteRule sets the rule flag on whatever
		/// they hold when it runs.
		/// </summary>
		public List<VMField> FieldsToHide { get; } = new List<VMField> ();
		public List<VMField> ReadOnlyFields { get; } = new List<VMField>();
		public List<VMField> RequiredFields { get; } = new List<VMField>();
		public List<TortenexSection> SectionsToHide { get; } = new List<TortenexSection>();
		public List<TortenexRelatedList> RelatedListToHide { get; } = new List<TortenexRelatedList>();

		public LayoutRule (DescribeLayoutRule decsDescribeLayoutRule, DescribeLayout describeLayout)
		{
			_describeLayoutRule = decsDescribeLayoutRule;
			_describeLayout = describeLayout;

            // The DescribeLayoutRule property reads the field assigned above, so those assignments
            // must stay before this block. A null rule description throws here and lands in the
            // bare catch, which leaves the expression null and IsValid false.
            try {
                if (DescribeLayoutRule.Predicate != null)
                {
                   _ruleExpression = new CustomFunction(DescribeLayoutRule.Predicate);
                }
                else
                {
                    _ruleExpression = ParsingEngine.ParseValidationString(_describeLayoutRule.Expression);
                }  

				// A rule counts as valid only when an expression was built and its status is
				// "active__v", and this holds on the predicate path too.
				_isValid = _ruleExpression != null && _describeLayoutRule.Status == "active__v";
			} catch (ParsingExecption parsingException) {
				CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogWrapper>()
					.WriteToActivityLog("LayoutRule", "A Layout Rule for " + _describeLayout.Name + " Page Layout could not be evaluated because the Vault CRM app does not support calculating formulas using the following function(s): " + parsingException.InvalidFunction);
			} catch {
			}
		}

		public global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutRule DescribeLayoutRule {
			get { return _describeLayoutRule; }
		}

		public global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayout DescribeLayout {
			get { return _describeLayout; }
		}

		public bool IsValid {
			get { return _isValid; }
		}

		public FunctionBase RuleExpression {
			get { return _ruleExpression; }
		}

		public void ExecuteRule (SObject sObject)
		{
			// Without an expression, the targets' flags are left untouched. A failed evaluation is
			// different: it still resets them to false below.
			if (_ruleExpression == null)
				return;
			
			bool result = false;
			try {
				_ruleExpression.ClearErrorInfo();
				object output = _ruleExpression.Result (sObject, false);

				// Any output that is not a bool, such as null or a string, counts as false.
				result = output is bool && (bool)output;

				if (result == false) {
					// log info about why the rule couldn't apply to the user 
					if (_ruleExpression.MissingFLS.Count > 0) {
						CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogWrapper>()
							.WriteToActivityLog("LayoutRule", "A Layout Rule for " + _describeLayout.Name + " Page Layout could not be evaluated due to the user missing FLS Read to the following field(s): " + string.Join(",", _ruleExpression.MissingFLS));
					}
					if (_ruleExpression.MissingObjects.Count > 0) {
						CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogWrapper>()
							.WriteToActivityLog("LayoutRule", "A Layout Rule for " + _describeLayout.Name + " Page Layout could not be evaluated because the record referenced by the following relationship(s) was not available to the app at the time of calculation:  " + string.Join(",", _ruleExpression.MissingObjects));
					}
				}
			} catch (System.Exception e) {
				CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogWrapper>()
					.WriteToActivityLog("LayoutRule", $"A Layout Rule for {_describeLayout.Name} Page Layout could not be evaluated due to an exception:{e}");
			}

			// These loops also run after an exception, so a rule that cannot be evaluated clears
			// its hide, required and read-only flags instead of keeping their earlier values.
			foreach (VMField field in FieldsToHide)
				field.IsHiddenByRule = result;

			foreach (VMField reqField in RequiredFields)
				reqField.IsRequiredByRule = result;

			foreach (VMField roField in ReadOnlyFields)
				roField.IsReadOnlyByRule = result;
			
			foreach (TortenexSection section in SectionsToHide)
				section.IsHiddenByRule = result;

			foreach (TortenexRelatedList relatedList in RelatedListToHide)
				relatedList.IsHiddenByRule = result;
		}
	}

    class CustomFunction : FunctionBase
    {
        System.Predicate<object> _predicate;
        public CustomFunction(System.Predicate<object> predicate) : base(0)
        {
            _predicate = predicate;
        }

        public override string FunctionName { get => "Predicate"; }

        /// <summary>
        /// Ignores the second argument and returns whatever the predicate gives for the record,
        /// boxed as an object.
        /// </summary>
        public override object Result(SObject sobj, bool a)
        {
            return _predicate(sobj);
        }
    }
}
