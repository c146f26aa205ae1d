/*
 * Provides static, SQLite-backed access to address records through string-built SQL, with
 * EscapeSql doubling single quotes in every literal. Field-name sets come from the metadata
 * provider and the message catalog and are cached in static fields until Clear resets them.
 * Account queries and the primary-flag reset match an account's own id and, when the account
 * object has mobile_id__v, its mobile id too. License updates first build the list of license
 * fields present in metadata, then write one UPDATE matched by a network entity id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using SQLite;
using SeltaVo.Model;
using SeltaVo.Database;
using System.Reflection;
using SeltaVo.Settings;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;


namespace SeltaVo.Repository
{
    /// <summary>
    /// All database access to address object
    /// </summary>
    public class RepoAddress
    {
		/// <summary>
		/// Cache of copy-field sets keyed by country code, with null folded to the empty string.
		/// Filled lazily by GetCountryAddressFields and emptied only by Clear.
		/// </summary>
		private static IDictionary<string, ISet<string>> _countryAddressFields = new Dictionary<string, ISet<string>>();
		/// <summary>
		/// Null means not built yet; GetAddressFields builds it on first use and returns the same
		/// instance afterwards.
		/// </summary>
		private static ISet<string> addressFields = null;
		/// <summary>
		/// Seed copied into every country set. getFields only adds names, so these four are present
		/// in every set GetCountryAddressFields returns.
		/// </summary>
		private static ISet<string> defaultCopyAddrFields = new HashSet<string>() {
				"name__v",
				"street_address_2_cda__v",
				"city_cda__v",
				"postal_code_cda__v",
		};

        /// <summary>
        /// Resolved from the service locator on each access rather than stored.
        /// </summary>
        private static IMetadataProvider MetadataProvider { get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); } }
        
        /// <summary>
        /// Resets every static cache so the next calls rebuild from current metadata and catalog
        /// values. The country dictionary is emptied in place, not replaced.
        /// </summary>
        public static void Clear()
		{
			_countryAddressFields.Clear();
			UpdateLicenseFields = null;
			FLSUpdateLicenseFields = null;
			addressFields = null;
		}

		public static ISet<string> GetAddressFields()
		{
			// Callers share this cached instance, so adding to the returned set also changes what
			// later callers see.
			if(addressFields != null)
			{
				return addressFields;
			}

			var provider = MetadataProvider;
			// Only the dictionary values are used; keys are ignored.
			ISet<string> parentFields = new HashSet<string>(provider.GetCallFieldsPullinFromParentAddress().Values);
			ISet<string> shipToFields = new HashSet<string>(provider.GetCallFieldsPullinFromShipToAddress().Values);
			
			// Union of the fixed call-address fields and both pull-in mappings, with duplicates
			// collapsing into one entry.
			addressFields = new HashSet<string>();
			addressFields.UnionWith(MAddress.CallAddrFields);
			addressFields.UnionWith(parentFields);
			addressFields.UnionWith(shipToFields);
			return addressFields;
		}

		public static ISet<string> GetCountryAddressFields(string countryCode)
		{
			// Dictionary keys cannot be null, so a null code shares the cache entry of the empty
			// string.
			if (countryCode == null)
			{
				countryCode = string.Empty;
			}
			ISet<string> copyFieldsList = null;
			if (_countryAddressFields.TryGetValue(countryCode, out copyFieldsList))
			{
				return copyFieldsList;
			}
			// Copied so that adding country fields never alters defaultCopyAddrFields.
			copyFieldsList = new HashSet<string>(defaultCopyAddrFields);
			// Per-country catalog key; for example, country "US" reads
			// "ACCT_HIER_ADDR_COPY_FIELDS_[US]" from the "ADDRESS" category.
			var acctHeirCopyFieldsCountry = MessageManager.getMessageCatalog("ACCT_HIER_ADDR_COPY_FIELDS_[" + countryCode + "]", "ADDRESS");
			if (!string.IsNullOrEmpty(acctHeirCopyFieldsCountry))
			{
				getFields(acctHeirCopyFieldsCountry, ref copyFieldsList);
			}
			else
			{
				// The general list is used only when the country entry is empty; the two lists are
				// never merged.
				GetGeneralFields(ref copyFieldsList);
			}
			// Cached even when only the defaults were found, so the catalog is read at most once
			// per code until Clear.
			_countryAddressFields[countryCode] = copyFieldsList;
			return copyFieldsList;
		}

		private static void GetGeneralFields(ref ISet<string> copyFieldsList)
		{
			var acctHeirCopyFields = MessageManager.getMessageCatalog("ACCT_HIER_ADDR_COPY_FIELDS", "ADDRESS");
			if (!string.IsNullOrEmpty(acctHeirCopyFields))
			{
				getFields(acctHeirCopyFields, ref copyFieldsList);
			}
		}

		/// <summary>
		/// Parses a comma-separated field list into copyFieldsList. For "street__v, Id,,city__v"
		/// the empty item is skipped, " Id" trims to "Id" and is dropped as id, and street__v and
		/// city__v are added.
		/// </summary>
		private static void getFields(string acctHeirCopyFieldsCountry, ref ISet<string> copyFieldsList)
		{
			if (string.IsNullOrEmpty(acctHeirCopyFieldsCountry))
			{
				return;
			}
			foreach (string field in acctHeirCopyFieldsCountry.Split(','))
			{
				string fieldName = field;
				if (!string.IsNullOrEmpty(fieldName))
				{
					fieldName = fieldName.Trim();
					// The check ignores case and matches only the exact names id and name, so a
					// field such as name__v still passes.
					if (!"id".Equals(fieldName.ToLower()) && !"name".Equals(fieldName.ToLower()))
					{
						copyFieldsList.Add(fieldName);
					}
				}
			}
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a '...' SQL literal; for example,
		/// O'Brien becomes O''Brien. Convert.ToString turns a null object into an empty string.
		/// </summary>
		private static string EscapeSql(object value)
		{
			return Convert.ToString(value).Replace("'", "''");
		}

		/// <summary>
		/// retrieves a list of addresses, associated with the given account
		/// sorted by name
		/// </summary>
		/// <returns></returns>
		public static List<MAddress> GetAccountAddresses(string accountId, ISet<string> selectFields, bool excludeInactive)
        {
            global::System.Collections.Generic.List<global::SeltaVo.Model.MAddress> addrList =
                new global::System.Collections.Generic.List<global::SeltaVo.Model.MAddress>();

            // A missing account id yields an empty list, never null.
            if (string.IsNullOrEmpty(accountId))
            {
                return addrList;
            }

            // determines which fields to load
            ISet<string> fieldsToLoad = new HashSet<string>();
            // load all address fields
			if (selectFields == null || selectFields.Count == 0)
			{
				// DeclaredProperties lists only properties declared on MAddress itself, not
				// inherited ones.
				foreach (PropertyInfo p in typeof(MAddress).GetTypeInfo().DeclaredProperties)
				{
					fieldsToLoad.Add(p.Name);
				}
			}
			// use specific fields
			else
			{
				// The caller's set is used as is, not copied.
				fieldsToLoad = selectFields;
			}
			// query address based on select fields, object name, and result type
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = MAddress.objectName;
            dataService.SelectFields = fieldsToLoad;
            dataService.ResultType = typeof(MAddress);

			// compose where clause for account addresses
			string whereClause = "account__v = '" + EscapeSql(accountId) + "'";
			var provider = MetadataProvider;

			// if mobile id is enabled, it is a cloned account, the account may use both id of mobile id to its address.
			if (provider.GetObjectField("mobile_id__v", "account__v") != null)
			{
				// For an account with a mobile id, the filter is replaced so addresses stored
				// under either id match. If the account is not found or has no mobile id, the
				// plain filter is kept.
				var account = DataServiceUtils.GetObjectFromId("account__v", accountId, new List<string> { "mobile_id__v", "id" }) as MAccount;
				if (account != null && !string.IsNullOrEmpty(account.mobile_id__v))
				{
					whereClause = $"(account__v ='{EscapeSql(account.id)}' OR account__v ='{EscapeSql(account.mobile_id__v)}')";
				}
			}

			// Inactive rows are filtered out only when the caller asks and the address object has
			// inactive__v; the value is compared as the string 'false'.
			if (excludeInactive && provider.GetObjectField("inactive__v", "address__v") != null)
			{
				dataService.WhereClause = whereClause + " and inactive__v = 'false'";
			}
			else
			{
				dataService.WhereClause = whereClause;
			}

			dataService.Execute(true);
			foreach (SObject sObject in dataService.GetSObjects())
			{
				addrList.Add(sObject as MAddress);
			}

			// Results are ordered by SObject.CompareByName, not by the order the query returned
			// them.
			addrList.Sort((left, right) => SObject.CompareByName(left, right));
			return addrList;
        }


        /// <summary>
        /// get call address based on the id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static MAddress GetCallAddress(string id)
        {
            // Loads the union from GetAddressFields; the result is null when the lookup returns
            // nothing or a non-MAddress object.
            return DataServiceUtils.GetObjectFromId(MAddress.objectName, id, GetAddressFields()) as MAddress;
        }


        /// <summary>
        /// when new address with primary flag is created, all other addresses
        /// with the account needs to be updated
        /// </summary>
        /// <param name="accountId"></param>
        public static void PrimaryAddressUpdated(string accountId, string addrId)
        {
            // The pooled connection is held under its lock for the whole update.
            SQLiteConnectionWithLock dataConn = DbFunc.NewPooledConn;
            using (dataConn.Lock())
            {
                var cmd = dataConn.CreateCommand();
                try
                {
					// Clears primary_cda__v on every other address of the account, using the same
					// id or mobile-id matching as GetAccountAddresses. For example, with ids A1
					// and M1 and addrId X, rows under A1 or M1 other than X become 'false'.
					if (MetadataProvider.DoesFieldExist(MAccount.objectName, "mobile_id__v"))
                    {
						var account = DataServiceUtils.GetObjectFromId(MAccount.objectName, accountId, new List<string> { "id", "mobile_id__v"}) as MAccount;
						if (account != null && !string.IsNullOrEmpty(account.id) && !string.IsNullOrEmpty(account.mobile_id__v))
						{
							cmd.CommandText = $"Update {MAddress.objectName} set {nameof(MAddress.primary_cda__v)}='false' where (account__v='{EscapeSql(account.id)}' or account__v='{EscapeSql(account.mobile_id__v)}') and id != '{EscapeSql(addrId)}'";
						}
						else
						{
							cmd.CommandText = $"Update {MAddress.objectName} set {nameof(MAddress.primary_cda__v)}='false' where account__v='{EscapeSql(accountId)}' and id != '{EscapeSql(addrId)}'";
						}
                    }else
                    {
                        cmd.CommandText = $"Update {MAddress.objectName} set {nameof(MAddress.primary_cda__v)}='false' where account__v='{EscapeSql(accountId)}' and id != '{EscapeSql(addrId)}'";
                    }
                    // Any exception is swallowed, so the caller gets no signal that the reset
                    // failed.
                    cmd.ExecuteNonQuery();
				}
				catch (Exception)
				{
                    // do nothing
				}
			}
        }



		/// <summary>
		/// find the address that has min sfdcId
		/// </summary>
		/// <param name="addresses"></param>
		/// <returns></returns>
		public static MAddress GetFirstAddrBySFDCIdDesc(IList<MAddress> addresses)
		{
			// Null or empty input returns null.
			if (addresses == null || addresses.Count == 0)
			{
				return null;
			}

			// Linear scan: the current pick is replaced whenever SObject.CompareByIdDesc ranks the
			// candidate before it, and on ties the earlier entry is kept.
			MAddress firstAddr = addresses[0];
			for(var i = 1; i < addresses.Count; i++)
			{
				if(SObject.CompareByIdDesc(addresses[i], firstAddr) < 0)
				{
					firstAddr = addresses[i];
				}
			}

			return firstAddr;
		}

		#region Update Address License Info
		/// <summary>
		/// All FLS update license fields
		/// </summary>
		private static List<FLSAccessField> UpdateLicenseFields;
		/// <summary>
		/// Names of the license fields present in metadata, in Sequence order. Stays null until
		/// InitFLSUpdateLicenseFields finds at least one.
		/// </summary>
		private static List<string> FLSUpdateLicenseFields;

		/// <summary>
		/// Init FLS UpdateLicense Fields
		/// </summary>
		public static void InitFLSUpdateLicenseFields()
		{
			// Rebuilding is skipped only when the list is non-empty. If no field exists, every
			// call rebuilds UpdateLicenseFields and queries the provider again.
			if (FLSUpdateLicenseFields != null && FLSUpdateLicenseFields.Count > 0)
				return;

			// build all fields
			UpdateLicenseFields = new List<FLSAccessField>();
			var provider = MetadataProvider;

			// network_sample_eligibility__v
			var network_sample_eligibility__v = new FLSAccessField()
			{
				FieldName = "network_sample_eligibility__v",
				SObjectName = MAddress.objectName,
				HasFLSAccess = provider.DoesFieldExist(MAddress.objectName, "network_sample_eligibility__v"),
				Sequence = (int)EnumUpdateLicense.network_sample_eligibility__v
			};
			// Access for each field means only that the field exists on the address object in
			// metadata.
			UpdateLicenseFields.Add(network_sample_eligibility__v);

			// license_expiration_date__v
			var license_expiration_date__v = new FLSAccessField()
			{
				FieldName = "license_expiration_date__v",
				SObjectName = MAddress.objectName,
				HasFLSAccess = provider.DoesFieldExist(MAddress.objectName, "license_expiration_date__v"),
				Sequence = (int)EnumUpdateLicense.license_expiration_date__v
			};
			UpdateLicenseFields.Add(license_expiration_date__v);

			// license_status__v
			var license_status__v = new FLSAccessField()
			{
				FieldName = "license_status__v",
				SObjectName = MAddress.objectName,
				HasFLSAccess = provider.DoesFieldExist(MAddress.objectName, "license_status__v"),
				Sequence = (int)EnumUpdateLicense.license_status__v
			};
			UpdateLicenseFields.Add(license_status__v);

			// sample_status__v
			var sample_status__v = new FLSAccessField()
			{
				FieldName = "sample_status__v",
				SObjectName = MAddress.objectName,
				HasFLSAccess = provider.DoesFieldExist(MAddress.objectName, "sample_status__v"),
				Sequence = (int)EnumUpdateLicense.sample_status__v
			};
			UpdateLicenseFields.Add(sample_status__v);

			// dea_expiration_date__v
			var dea_expiration_date__v = new FLSAccessField()
			{
				FieldName = "dea_expiration_date__v",
				SObjectName = MAddress.objectName,
				HasFLSAccess = provider.DoesFieldExist(MAddress.objectName, "dea_expiration_date__v"),
				Sequence = (int)EnumUpdateLicense.dea_expiration_date__v
			};
			UpdateLicenseFields.Add(dea_expiration_date__v);

			// dea_status__v
			var dea_status__v = new FLSAccessField()
			{
				FieldName = "dea_status__v",
				SObjectName = MAddress.objectName,
				HasFLSAccess = provider.DoesFieldExist(MAddress.objectName, "dea_status__v"),
				Sequence = (int)EnumUpdateLicense.dea_status__v
			};
			UpdateLicenseFields.Add(dea_status__v);

			// dea_schedule__v
			var dea_schedule__v = new FLSAccessField()
			{
				FieldName = "dea_schedule__v",
				SObjectName = MAddress.objectName,
				HasFLSAccess = provider.DoesFieldExist(MAddress.objectName, "dea_schedule__v"),
				Sequence = (int)EnumUpdateLicense.dea_schedule__v
			};
			UpdateLicenseFields.Add(dea_schedule__v);

			// license_valid_to_sample
			var license_valid_to_sample__v = new FLSAccessField() {
				FieldName = "license_valid_to_sample__v",
				SObjectName = MAddress.objectName,
				HasFLSAccess = provider.DoesFieldExist(MAddress.objectName, "license_valid_to_sample__v"),
				Sequence = (int)EnumUpdateLicense.license_valid_to_sample__v
			};
			UpdateLicenseFields.Add(license_valid_to_sample__v);

			// Get the accessible fields
			var tmpFields = UpdateLicenseFields.Where(x => x.HasFLSAccess).OrderBy(x => x.Sequence);
			// A Where/OrderBy result is never null; Count() enumerates it to test for any
			// accessible field.
			if (tmpFields != null && tmpFields.Count() > 0)
			{
				FLSUpdateLicenseFields = new List<string>();
				foreach (var item in tmpFields)
				{
					FLSUpdateLicenseFields.Add(item.FieldName);
				}
			}
		}

		/// <summary>
		/// Update Current Address License Info
		/// </summary>
		public static void UpdateLicenseInfo(ViewModel.Call.NetworkUpdateLicenseState licenseState)
		{
			// check
			if (licenseState == null || !licenseState.IsValid || string.IsNullOrEmpty(licenseState.CurrentAddressId))
				return;

			// init FLS
			InitFLSUpdateLicenseFields();
			// Nothing is written when no license field exists in metadata.
			if (FLSUpdateLicenseFields == null || FLSUpdateLicenseFields.Count <= 0)
				return;

			// build
			StringBuilder sb = new StringBuilder();
			sb.Append("UPDATE address__v SET ");
			bool update = false;
			// DEA addresses update only DEA columns; other addresses update only license and
			// sample columns. dea_schedule__v and network_sample_eligibility__v are skipped when
			// empty, while the other columns are written even when empty and become ''.
			if (licenseState.dea_address__v)
			{
				if (FLSUpdateLicenseFields.Contains("dea_schedule__v") && !string.IsNullOrEmpty(licenseState.dea_schedule__v))
				{
					sb.Append("dea_schedule__v = '").Append(EscapeSql(licenseState.dea_schedule__v)).Append("', ");
				}

				if (FLSUpdateLicenseFields.Contains("dea_expiration_date__v"))
				{
					sb.Append("dea_expiration_date__v = '").Append(EscapeSql(licenseState.dea_expiration_date__v)).Append("', ");
				}

				if (FLSUpdateLicenseFields.Contains("dea_status__v"))
				{
					sb.Append("dea_status__v = '").Append(EscapeSql(licenseState.dea_status__v)).Append("', ");
				}

			}
			else
			{
				if (FLSUpdateLicenseFields.Contains("network_sample_eligibility__v") && !string.IsNullOrEmpty(licenseState.network_sample_eligibility__v))
				{
					sb.Append("network_sample_eligibility__v = '").Append(EscapeSql(licenseState.network_sample_eligibility__v)).Append("', ");
				}

				if (FLSUpdateLicenseFields.Contains("license_expiration_date__v"))
				{
					sb.Append("license_expiration_date__v = '").Append(EscapeSql(licenseState.license_expiration_date__v)).Append("', ");
				}

				if (FLSUpdateLicenseFields.Contains("license_status__v"))
				{
					sb.Append("license_status__v = '").Append(EscapeSql(licenseState.license_status__v)).Append("', ");
				}

				if (FLSUpdateLicenseFields.Contains("sample_status__v"))
				{
					sb.Append("sample_status__v = '").Append(EscapeSql(licenseState.sample_status__v)).Append("', ");
				}

				// license_valid_to_sample__v
				if (FLSUpdateLicenseFields.Contains("license_valid_to_sample__v"))
				{
					sb.Append("license_valid_to_sample__v = '").Append(EscapeSql(licenseState.license_valid_to_sample__v)).Append("', ");
				}
			}

			// A trailing ", " shows at least one assignment was added; it is cut before WHERE. For
			// example, "SET license_status__v = 'A', " becomes "SET license_status__v = 'A' WHERE
			// network_license_entity_id__v = 'N1'".
			if (sb.ToString().EndsWith(", "))
			{
				// Network License Id
				if (!licenseState.dea_address__v && !string.IsNullOrEmpty(licenseState.network_license_entity_id__v))
				{
					// Rows are matched by the network entity id, not by CurrentAddressId, so every
					// address sharing that id is updated. With no entity id, update stays false
					// and nothing runs.
					sb.Remove(sb.Length - 2, 2).Append(" WHERE network_license_entity_id__v = '").Append(EscapeSql(licenseState.network_license_entity_id__v)).Append("'");
					update = true;
				}
				// DEA Entity Id
				else if (licenseState.dea_address__v && !string.IsNullOrEmpty(licenseState.network_dea_entity_id__v))
				{
					sb.Remove(sb.Length - 2, 2).Append(" WHERE network_dea_entity_id__v = '").Append(EscapeSql(licenseState.network_dea_entity_id__v)).Append("'");
					update = true;
				}
			}

			if (update)
			{
				// Runs on the connection provider's connection directly, without the pooled lock
				// that PrimaryAddressUpdated takes.
				var dbConn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
				SQLiteCommand cmd = dbConn.SqliteConn.CreateCommand();
				try
				{
					cmd.CommandText = sb.ToString();
					cmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					// Failures are logged with the message only and not rethrown.
					SeltaVo.Service.Logger.Critical("Update License Error", e.Message);
				}
				finally
				{
					// The command is disposed whether the update succeeded or failed.
					cmd.Dispose();
				}
			}
		}
		#endregion
    }
}
