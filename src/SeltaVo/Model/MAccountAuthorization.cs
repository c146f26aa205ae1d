/*
 * Models an account authorization record stored as "account_authorization__v", holding the
 * authorized account, the supervising account and the collaborative relationship fields. The two
 * account id setters raise change notifications only when the value changes under ordinal
 * comparison. DisplayName formats a label from an attached supervising-account parent record when
 * one exists, and otherwise falls back to the stored supervising account name.
 * GetAccountAuthorizationById runs a query that attaches that parent, so the record it returns can
 * build its label from the account's name parts.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Settings;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
	public class MAccountAuthorization : SObject
	{
		private String _account__v;
		private String _supervising_account__v;

		public MAccountAuthorization()
		{
			// Set the name of the persistent S Object
			base.SObjName = "account_authorization__v";
		}

		/// <summary>
		/// Shared placeholder whose empty id makes DisplayName return the "none" string. It is a
		/// single static instance, so any change to it is seen by every caller.
		/// </summary>
		public static MAccountAuthorization AccountAuthNone = new MAccountAuthorization() { id = string.Empty };

		public String account__v
		{
			get { return _account__v; }
			set
			{
				if (!string.Equals(_account__v, value, StringComparison.Ordinal))
				{
					_account__v = value;
					RaisePropertyChanged("account__v");
				}
			}
		}

		public String supervising_account__v
		{
			get { return _supervising_account__v; }
			set
			{
				if (!string.Equals(_supervising_account__v, value, StringComparison.Ordinal))
				{
					_supervising_account__v = value;
					RaisePropertyChanged("supervising_account__v");
				}
			}
		}

		public String supervising_account_name__v { get; set; }

		public String collaborative_relationship_state__v { get; set; }

		public DateTime? collaborative_relation_start_date__v { get; set; }

		public DateTime? collaborative_relation_end_date__v { get; set; }

		public bool collaborative_relationship_inactive__v { get; set; }

		public string DisplayName
		{
			get
			{
				// Only an exact empty id takes this branch; a null id goes on to the parent
				// lookup.
				if (this.id == string.Empty)
				{
					return MessageManager.StringNone;
				}
				SObject parent = GetParent("supervising_account__vr");
				if (parent != null)
				{
					MAccount acct = parent as MAccount;
					// Builds "Last,First Suffix": last "Doe", first "Ann" and suffix "MD" give
					// "Doe,Ann MD". With no last name the comma is skipped, giving "Ann MD". The
					// space before the suffix is always added, so an empty suffix leaves a
					// trailing space.
					System.Text.StringBuilder displayName = new System.Text.StringBuilder(acct.last_name_cda__v);
					if (displayName.Length > 0)
					{
						displayName.Append(",");
					}
					displayName.Append(acct.first_name_cda__v);
					displayName.Append(" ").Append(acct.suffix_cda__v);
					return displayName.ToString();
				}
				else
				{
					return supervising_account_name__v;
				}
			}
		}

		public static MAccountAuthorization GetAccountAuthorizationById(string Id)
		{
			IDataService ss = DataServiceFactory.GetInstance();

			ss.ObjectName = "account_authorization__v";
			ss.SelectFields = new HashSet<string>() { "id", "supervising_account_name__v", "supervising_account__v" };
			// Doubles single quotes so the id can sit inside the quoted literals of the where
			// clause built below.
			string safeId = Id?.Replace("'", "''");
			// extended account id: compare with both SF Id and mobile_id__v
			if (!string.IsNullOrEmpty(Id) && Id.Length > 20 && SObject.GetMetadataProvider().DoesFieldExist(ss.ObjectName, "mobile_id__v"))
			{ ss.WhereClause = $"id = '{safeId}' or mobile_id__v = '{safeId}'"; }
			else
			{ ss.WhereClause = "id = '" + safeId + "'"; }

			// Describes the supervising account parent, including the name parts that DisplayName
			// reads, so those fields arrive with the authorization.
			IDataService ssAccount = DataServiceFactory.GetInstance();
			ssAccount.ObjectName = "account__v";
			ssAccount.SelectFields = new HashSet<string>() { "first_name_cda__v", "last_name_cda__v", "suffix_cda__v", "specialty_1__v" };
			ss.AddParent("supervising_account__vr", ssAccount);

			ss.Execute(true);
			// Returns the first record only; extra matches are ignored, and null is returned when
			// nothing matches.
			foreach (SObject so in ss.GetSObjects())
			{
				return so as MAccountAuthorization;
			}

			return null;
		}

		public override string ToString()
		{
			return this.DisplayName;
		}
	}
}
