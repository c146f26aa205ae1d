/*
 * Turns the id held by a reference field into display text for a XAML binding.
 * TortenexLinkLabelConverter resolves the field's ReferenceTo object through the metadata provider
 * and queries the record by id. It caches the found record, or null, in the model's References
 * dictionary under the field's relationship outbound name. It then shows the case number, the
 * formatted account name or the display name. EventChildAccountLinkLabelConverter always queries
 * child_account__v and falls back from the parent-child name to the child name to name__v. Both
 * read the same parameter type, and their ConvertBack returns null, so both work one way only.
 */
using Metadata.SeltaVo.Metadata.VaultObject;

using Microsoft.UI.Xaml.Data;

using System;
using System.Collections.Generic;
using System.Linq;

using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Converter
{
	/// <summary>
	/// Converts the id of a referenced record to the label of that record
	/// </summary>
	public class TortenexLinkLabelConverter : IValueConverter
	{
		#region IValueConverter Members
		/// <summary>
		/// Resolved once per converter instance from the service locator; it turns the field's
		/// ReferenceTo object name into the describe result used to query the record.
		/// </summary>
		private readonly IMetadataProvider _metadataProvider =
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

		public object Convert(object value, Type targetType, object parameter, string language)
		{
			// Both the model, whose References cache is written, and the field, which names the
			// target object and cache key, are needed for any lookup.
			if (parameter is not TortenexLinkLabelConverterParameter param || param.Model == null || param.Field == null)
			{
				return null;
			}

			string strValue = value as string;
			string relOutboundName = param.Field.RelationshipOutboundName;

			// An empty id also clears the cached reference so an old record cannot be reused
			// later; a required reference field then shows the not-available text instead of a
			// blank.
			if (string.IsNullOrEmpty(strValue))
			{
				param.Model.References[relOutboundName] = null;
				if (param.Model.RequiredReferenceFields.Contains(param.Field.Name))
				{
					return MessageManager.getMessageCatalogWithDefault(
						MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE,
						MessageCatalogConstants.MSG_CAT_TABLET,
						"Not Available"
					);
				}
				return string.Empty;
			}

			// Build list of describe objects to query (prioritize reference_to__v)
			var describeObjectsToQuery = new List<DescribeObjectResult>();

			// PRIORITY 1: Add the object specified in reference_to__v (the correct retasked object)
			var referenceToObject = param.Field.ReferenceTo == null ? null : _metadataProvider.GetDescribeObjectResult(param.Field.ReferenceTo);
			if (referenceToObject != null)
			{
				describeObjectsToQuery.Add(referenceToObject);
			}

			// PRIORITY 2: Cache verification - check if reference points to different ID
			SObject cached = param.Model.References.ContainsKey(relOutboundName) ? param.Model.References[relOutboundName] : null;
			// The cached record is reused only when its id equals the bound id; for example,
			// cached id "A1" with bound value "B2" forces a fresh query.
			if (cached != null && cached.id != strValue)
			{
				cached = null;  // Invalidate
			}

			SObject referencedObject = cached;

			// The list holds at most the ReferenceTo describe, so when ReferenceTo is null or
			// unresolved no query runs and the not-available text is returned.
			if (referencedObject == null)
			{
				foreach (DescribeObjectResult obj in describeObjectsToQuery)
				{
					// Add formatted_name__v for account__v retasked to formatted_name__v__v
					if (obj.Name == "account__v")
					{
						// Account lookups also fetch the formatted and first and last name fields,
						// so the formatted name is usually present without the second query below.
						referencedObject = DataServiceUtils.GetObjectFromId(obj.Name, strValue, new HashSet<string> { "id", "name__v", "CaseNumber", "formatted_name__v", "first_name__v", "last_name__v" });
					}
					else
					{
						var selectFields = new HashSet<string> { "id", "name__v", "CaseNumber" };
						// Other objects query id, name__v and CaseNumber plus any extra fields
						// registered for that object name.
						if (ConstantsAPI.AdditionalSelectFieldsByObjectName.ContainsKey(obj.Name))
						{
							selectFields.UnionWith(ConstantsAPI.AdditionalSelectFieldsByObjectName[obj.Name]);
						}
						referencedObject = DataServiceUtils.GetObjectFromId(obj.Name, strValue, selectFields);
					}

					if (referencedObject != null)
					{
						break;
					}
				}

				// IMPORTANT: Always cache the result to avoid repeated DB lookups (even if null)
				param.Model.References[relOutboundName] = referencedObject;
			}

			if (referencedObject != null)
			{
				// Records that are not accounts show CaseNumber when the queried object is the
				// case object and DisplayName otherwise.
				var account = referencedObject as MAccount;
				if (account == null)
				{
					// Check if this is a case object to use CaseNumber, otherwise use DisplayName
					if (describeObjectsToQuery.Count > 0 && describeObjectsToQuery[0].Name == ConstantsAPI.OBJ_CASE)
					{
						return referencedObject.CaseNumber;
					}
					return referencedObject.DisplayName;
				}
				else
				{
					// When the stored formatted name is empty, a second query fetches only
					// formatted_name__v and writes it into the cached account, so later
					// conversions of the same id skip this query.
					if (string.IsNullOrEmpty(account.formatted_name__v))
					{
						var accountFormattedName = DataServiceUtils.GetObjectFromId("account__v", referencedObject.id, ["formatted_name__v"]) as MAccount;
						if (accountFormattedName != null)
						{
							account.SetForrmatedNameSilent(accountFormattedName.formatted_name__v);
						}
					}
					return account.formatted_name__v;
				}
			}

			// Reached when no record was found for the id, including a cached null from an earlier
			// lookup.
			return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");
		}

		/// <summary>
		/// Labels cannot be turned back into ids; the binding is one way.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			return null;
		}

		#endregion IValueConverter Members
	}

	/// <summary>
	/// Binding parameter shared by both converters: Model owns the References cache that is read
	/// and written, and Field supplies ReferenceTo, Name and RelationshipOutboundName.
	/// </summary>
	public class TortenexLinkLabelConverterParameter
	{
		public SObject Model { get; set; }

		public Field Field { get; set; }

	}

	/// <summary>
	///  Converter: Converts a child account id to its parent/child display name
	/// </summary>
	public class EventChildAccountLinkLabelConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, string language)
		{
			// Unlike the label converter, an incomplete parameter yields an empty string rather
			// than null.
			if (parameter is not TortenexLinkLabelConverterParameter param || param.Model == null || param.Field == null)
			{
				return string.Empty;
			}

			string strValue = value as string;
			string relOutboundName = param.Field.RelationshipOutboundName;

			if (string.IsNullOrEmpty(relOutboundName))
			{
				//Target service metadata returns invalid referential integrity property, set default here
				relOutboundName = "child_account__vr";
			}

			if (string.IsNullOrEmpty(strValue))
			{
				param.Model.References[relOutboundName] = null;
				return string.Empty;
			}

			HashSet<String> selectedFields = new HashSet<string>() { "id", "name__v", "parent_child_name__v", "child_name__v", "parent_name__v" };
			// This lookup is not served from the cache; every conversion queries, and the result,
			// possibly null, replaces the cached reference.
			MChildAccount account = DataServiceUtils.GetObjectFromId("child_account__v", strValue, selectedFields) as MChildAccount;
			param.Model.References[relOutboundName] = account;

			// Fallback order, for example: empty parent_child_name__v with child_name__v "North"
			// shows "North"; if both are empty, name__v is shown, or null when no record was
			// found.
			if (!string.IsNullOrEmpty(account?.parent_child_name__v))
			{
				return account.parent_child_name__v;
			}

			if (!string.IsNullOrEmpty(account?.child_name__v))
			{
				return account.child_name__v;
			}

			return account?.name__v;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			return null;
		}

		#endregion IValueConverter Members
	}


}
