/*
 * Resolves a dotted property path against a row type with reflection and reads its value from row
 * objects. A three-part path starting with product_metrics__v is kept as raw parts and looked up
 * later in the row's product-metrics dictionary. Any other path is walked segment by segment with
 * GetRuntimeProperty, storing one PropertyReflection per segment. GetPropertyValue follows
 * whichever form was built, and GetReferenceValue reads the related record for a relationship
 * field and returns its label or name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SeltaVo.Model;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyAccounts;
using MField = Metadata.SeltaVo.Metadata.VaultObject.Field;
using SeltaVo.View.Converter;

namespace SeltaVo.ViewModel
	{
	public class HeaderPropertyReflection
		{
		/// <summary>
		/// Holds one entry per resolved segment, in path order. An unresolved final segment may be
		/// stored by name only.
		/// </summary>
		private List<PropertyReflection> listHeaderColumnProperty = new List<PropertyReflection>();
		/// <summary>
		/// Set only for product-metrics paths. The constructor then returns early, so the list
		/// stays empty.
		/// </summary>
		private string[] propertyParts;

		public bool IsValid
		{
			get { return listHeaderColumnProperty.Count > 0 || (propertyParts != null && propertyParts.Length > 0);  }
		}

		public HeaderPropertyReflection(Type baseType, string propertyName)
			{
			// For example, "product_metrics__v.<key>.<property>" is kept as three parts. A path
			// that only contains the marker, or has a different number of parts, falls through to
			// the reflection walk.
			if (propertyName.Contains("product_metrics__v"))
				{
				var tmp = propertyName.Split('.');
				if (tmp.Length == 3 && tmp[0] == "product_metrics__v")
					{
					this.propertyParts = tmp;
					return;
					}
				}

			// This local shadows the field, so for reflection paths the propertyParts field stays
			// null and GetPropertyValue takes the list branch.
			string[] propertyParts = propertyName.Split('.');
			foreach (string prop in propertyParts)
				{
				// Empty segments produced by doubled or trailing dots are skipped.
				if (!string.IsNullOrEmpty(prop))
					{
					PropertyInfo prpInfo = baseType.GetRuntimeProperty(prop);
					if (prpInfo == null)
						{
						//if at least one PropertyReflection item got in the list,
						//then the last property in the list was not found, but properties
						//above it were.  Add the PropertyReflection with the prpInfo = null
						//so we can then call GetValue to get at least the value on the lower level properties
						if (listHeaderColumnProperty.Count > 0)
							{
							listHeaderColumnProperty.Add(new PropertyReflection(baseType, prop));

							}
						// The walk stops at the first unresolved segment. If that is the first
						// segment, the list stays empty and IsValid is false.
						break;
						}
					listHeaderColumnProperty.Add(new PropertyReflection(baseType, prpInfo));
					// The next segment is looked up on this property's declared type. For "A.B", B
					// is searched on the type of property A.
					baseType = prpInfo.PropertyType;
					}
				}
			}

		public Object GetPropertyValue(Object data)
			{
			// Returns null only when neither a reflection path nor product-metrics parts exist.
			if (listHeaderColumnProperty.Count == 0)
				{
				if(propertyParts == null || propertyParts.Length == 0)
					return null;
				}

			if (propertyParts != null)
				{
				// The second part is the dictionary key. The third part is tried first as a
				// property of the metrics object, then as a CustomFields key, and any miss returns
				// null.
				if (propertyParts.Length == 3 && data is AccountDetail)
					{
					var accountProductMetrics = (data as AccountDetail).product_metrics__v;

					if (accountProductMetrics != null && accountProductMetrics.ContainsKey(propertyParts[1]))
						{
						var pm = accountProductMetrics[propertyParts[1]];

						if (pm != null)
							{
							var prpInfo = pm.GetType().GetRuntimeProperty(propertyParts[2]);
							if (prpInfo != null)
							{
								var propertyInfo = new PropertyReflection(pm.GetType(), prpInfo);
								data = propertyInfo.GetPropertyValue(pm);
							}
							else if (pm.CustomFields != null && pm.CustomFields.ContainsKey(propertyParts[2]))
							{
								data = pm.CustomFields[propertyParts[2]];
							}
							else
							{
								return null;
							}
						}
						else
							{
								return null;
							}
						}
					else
						{
						return null;
						}

					}
				else if (propertyParts.Length == 3 && data is ChildAccountDetail)
					{
					var accountProductMetrics = (data as ChildAccountDetail).product_metrics__v;

					if (accountProductMetrics != null && accountProductMetrics.ContainsKey(propertyParts[1]))
						{
						var pm = accountProductMetrics[propertyParts[1]];

						if (pm != null)
							{
							var prpInfo = pm.GetType().GetRuntimeProperty(propertyParts[2]);
							if (prpInfo != null)
							{
								var propertyInfo = new PropertyReflection(pm.GetType(), prpInfo);
								data = propertyInfo.GetPropertyValue(pm);
							}
							else if (pm.CustomFields != null && pm.CustomFields.ContainsKey(propertyParts[2]))
							{
								data = pm.CustomFields[propertyParts[2]];
							}
							else
							{
								return null;
							}
						}
						else
							{
								return null;
							}
						}
					else
						{
						return null;
						}
					}
				}
			else
				{
				// Each step receives the previous step's result, so the value of the last segment
				// is returned.
				foreach (PropertyReflection prop in listHeaderColumnProperty)
					{
					data=prop.GetPropertyValue(data);
					}
				}
			return data;
			}


		/// <summary>
		/// Returns an empty string whenever the path did not resolve. On success, the related
		/// record's display text is returned.
		/// </summary>
		public string GetReferenceValue(Object data, MField fieldInfo)
			{
			if (listHeaderColumnProperty.Count == 0)
				return "";

			SObject propObj;
			// For a child-account row with a three-segment path, the first segment gives the
			// parent detail and the second gives an account record. That account's parent is then
			// read through the relationship name.
			if (data is ChildAccountDetail && listHeaderColumnProperty.Count == 3)
				{
				    var parentDetail = listHeaderColumnProperty[0].GetPropertyValue(data);
				    if (parentDetail == null)
				    {
					    return string.Empty;
				    }
				    var accountObj = listHeaderColumnProperty[1].GetPropertyValue(parentDetail) as SObject;
				    if (accountObj == null)
				    {
					    return string.Empty;
				    }
				    propObj = accountObj.GetParent(fieldInfo.RelationshipOutboundName);
				    if (propObj == null)
				    {
					    return string.Empty;
				    }
                }
			else
			    {
                var tmp = listHeaderColumnProperty[0].GetPropertyValue(data);
                // The pattern also matches null, so a missing related record yields an empty
                // string.
                if (tmp is not SObject)
                    {
                    return string.Empty;
                    }
                propObj = tmp as SObject;
                var conv = new TortenexLinkLabelConverter();
                var parm = new TortenexLinkLabelConverterParameter() { Model = propObj, Field = fieldInfo };
                // The related record's field value is formatted by the link-label converter, and a
                // null result becomes an empty string.
                return (conv.Convert(propObj.GetValue(fieldInfo.Name), typeof(string), parm, string.Empty) as string) ?? string.Empty;
                }
			// Reached only from the child-account branch. The parent record's name__v is used, or
			// an empty string if it is blank.
			return !string.IsNullOrEmpty(propObj.name__v) ? propObj.name__v : string.Empty;
			}
		}
	}
