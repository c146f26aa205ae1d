using System;
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using Field = Metadata.SeltaVo.Metadata.VaultObject.Field;
using SeltaVo.Validation.SearchFilter;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Validation
{
	/// <summary>
	/// Resolves a dotted path such as "account__v.name__v" from the record being validated, one
	/// relationship hop at a time, and returns the value of the last segment as a field.
	/// </summary>
	public class ReferenceFunction : FunctionBase
	{
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

		public ReferenceFunction() : base(1)
		{
			IsContextDependent = true;
		}

		public override string FunctionName => "Reference field value";

		public override object Result(SObject sobj, bool blankAsBlank = false)
		{
			// Evaluate parameter
			(var refVal, var hasMissingSData) = EvaluateRefParams<string>(sobj, blankAsBlank);
			if (hasMissingSData)
			{
				// If we have some missing sdata, don't evaluate and stop here
				return null;
			}
			// Split references
			string[] refs = refVal[0].Split(['.'], StringSplitOptions.RemoveEmptyEntries);
			SObject current = sobj;

			for (int i = 0; i < refs.Length; i++)
			{
				// Only the first segment may name a global such as the login user; a global token
				// later in the path is treated as an ordinary field or relationship.
				if (i == 0 && TryResolveGlobal(refs[i], out var global))
				{
					current = global;
					continue;
				}

				if (i == refs.Length - 1)
				{
					// This is a field (last part)
					if (current == null)
					{
						// A null record before the field segment ends the loop and the method
						// returns null.
						break;
					}
					var isOnLayout = false;
					if (current.IsOnLayout)
					{
						// Only records marked as on a layout look up the edit layout; others read
						// the value as off-layout.
						isOnLayout = _metadataProvider.IsFieldOnEditLayout(current.SObjName, current.object_type__v, refs[i]);
						// Mandatory fields of the object count as on the layout even when the edit
						// layout does not list them.
						if (!isOnLayout && MTransaction.MandatoryFields.ContainsKey(current.SObjName) && MTransaction.MandatoryFields[current.SObjName].Contains(refs[i]))
						{
							//headers are on global layout always 
							isOnLayout = true;
						}
					}
					// The record type comes back as an ID plus label, so rules can compare against
					// either one through RecordTypeHelper.Equals.
					if (refs[i] == "object_type__v")
					{
						//handle recordtypeid
						//get record type
						var value = ServiceLocator.Current.GetInstance<ISearchFilterHelpers>().GetObjectValue(isOnLayout, current, refs[i], false, true, false) as string;
						var recType = value == null ? null : _metadataProvider.GetObjectTypeById(value, current.SObjName)?.Label;

						return new RecordTypeHelper() { ID = value, Name = recType ?? string.Empty };
					}

					// Text-formatting parents ask the value lookup for a text form, whether they
					// sit one or two levels above this function.
					var resValue = ValidationHelpers.ValidationGetValue(isOnLayout, current, refs[i], false, true, false, this.Parent is TextFunction || (this.Parent?.Parent is TextFunction));
					return ProcessRetValGetBlankFieldValueIfNeeded(resValue, refs[i], current.SObjName, blankAsBlank);
				}
				else
				{
					// This is a reference relationship, so we need to get the value of the reference field.
					// We could eventually improve the performance by storing the reference field in the SObject
					// so we don't need to go to the DB anymore
					if (current == null)
					{
						break;
					}

					if (current.References.ContainsKey(refs[i]))
					{
						// A reference already loaded on the record is followed without a database
						// lookup, unless the stored id is blank.
						if (!string.IsNullOrEmpty(current.References[refs[i]]?.id))
						{
							var refId = current.References[refs[i]]?.id;
							var refObject = current.References[refs[i]];
							//check for native reporting relationship
							Field refField = ValidationHelpers.FindReferenceField(current.SObjName, refs[i]);
							if (refField != null)
							{
								var referenceToSystemName = refField.Name;
								// On a layout record the live reference field can differ from the
								// cached reference; the record is then reloaded by the live id,
								// and the cached one is kept if that lookup finds nothing.
								if (refField.Type == FieldType.Object && refField.ReferenceTo.IsSomething() && current.IsOnLayout)
								{
									var system_field_value = ServiceLocator.Current.GetInstance<ISearchFilterHelpers>().GetObjectValue(true, current, referenceToSystemName, false, false, true)?.ToString();
									if (system_field_value.IsSomething() && refId != system_field_value)
									{
										var ref_o = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>().GetObjectFromId(refField.ReferenceTo, system_field_value, ["id"]);
										if (ref_o != null)
										{
											refObject = ref_o;
										}
									}
								}
							}
							current = refObject;
							continue;
						}
					}
					
					Field referenceField = ValidationHelpers.FindReferenceField(current.SObjName, refs[i]);
					if (referenceField == null)
					{
						// A relationship with no matching reference field is recorded as a missing
						// field permission, and evaluation yields null.
						MissingFLS.Add(refs[i]);
						return null;
					}

					var refName = referenceField.Name;
					if (referenceField.Type != FieldType.Object || string.IsNullOrEmpty(referenceField.ReferenceTo))
					{
						return null;
					}
					bool isOnLayoutRef = false;
					if (current.IsOnLayout)
					{
						isOnLayoutRef = _metadataProvider.IsFieldOnEditLayout(current.SObjName, current.object_type__v, refName);
					}
					var refValue = ServiceLocator.Current.GetInstance<ISearchFilterHelpers>().GetObjectValue(isOnLayoutRef, current, refName, false, false, true);
					// When the layout value is null, the stored system value is tried before
					// giving up.
					if (refValue == null)
					{
						refValue = ValidationHelpers.GetSystemValue(current, refName, false);
						if (refValue == null)
						{
							//if the reference value is null stop processing. the reference does not exist to an object
							return null;
						}
					}
					var refValSring = refValue.ToString();
					if (string.IsNullOrEmpty(refValSring))
					{
						return null;
					}
					if (!string.IsNullOrEmpty(referenceField.ReferenceTo))
					{
						// This is cheating!!! We, by pass the object loader (where all reference column are mixed with master detail relationsip and references)
						current = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>().GetObjectFromId(referenceField.ReferenceTo, refValSring, ["id"]);
					}

					if (current == null)
					{
						// A referenced id that no longer resolves to a record is recorded as a
						// missing object.
						MissingObjects.Add(referenceField.ReferenceTo);
						return null;
					}
				}
			}
			// Reached when the path is empty or a null record stopped the walk.
			return null;
		}

		public override string ParsedExpression()
		{
			return this[0].ParsedExpression();
		}
		/// <summary>
		/// Returns true only when the token matches the user global and a login user is set.
		/// </summary>
		private bool TryResolveGlobal(string globalToken, out SObject globalResult)
		{
			globalResult = null;
			if (UserGlobalToken == globalToken)
			{
				globalResult = MUser.LoginUser;
			}
			return globalResult is not null;
		}
	}
}
