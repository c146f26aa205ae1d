/*
 * Reads a field's earlier value for the record: the single parameter yields the field name, then
 * layout membership and whether a stored copy exists by id steer the shared value reader.
 */
using System;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Validation
{
	public class PriorValueFunction : FunctionBase
	{
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
		public PriorValueFunction() : base(1)
		{
			IsContextDependent = true;
		}

		public override string FunctionName
		{
			get
			{
				return "PriorValue";
			}
		}

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			if (this[0] == null)
				throw new FunctionExecption(string.Format(MISSING_PARAM, FunctionName, 1));
			string refName;
			try
			{
				// A null parameter result throws here and is rewrapped as an evaluation error.
				refName = this[0].Result(sobj, blankAsBlank).ToString();
			}
			catch (Exception e)
			{
				throw new FunctionExecption(string.Format(ERROR_EVAL, FunctionName, 1), e);
			}
			if (string.IsNullOrEmpty(refName))
				throw new FunctionExecption(string.Format(ERROR_EVAL, FunctionName, 1));
			var isOnLayout = _metadataProvider.IsFieldOnEditLayout(sobj.SObjName, sobj.object_type__v, refName);

			var originalObj = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>().GetObjectFromId(sobj.SObjName, sobj.id, [refName]);
			// A missing stored copy marks the record new, and the negated flag goes to the value
			// reader.
			var isNew = originalObj == null;

			// The last flag is set when the parent or grandparent is a TextFunction.
			var retVal = ValidationHelpers.ValidationGetValue(isOnLayout, sobj, refName, !isNew, true, false, this.Parent is TextFunction || (this.Parent?.Parent is TextFunction));
			return ProcessRetValGetBlankFieldValueIfNeeded(retVal, refName, sobj.SObjName, blankAsBlank);
		}
	}
}
