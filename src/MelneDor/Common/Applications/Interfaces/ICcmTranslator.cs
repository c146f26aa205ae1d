/*
 * Contract for mapping object, field, picklist-value and object-type names between Salesforce and
 * Vault naming in both directions, with an asynchronous EnsureInitialized step.
 */
namespace MelneDor.Common.Applications.Interfaces
{
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public interface ICcmTranslator
	{
		Task EnsureInitialized();
		string ObjectToSalesforce(string vaultObjectName);
		string ObjectToVault(string sfObjectName);
		/// <summary>
		/// Only the field mapping toward Salesforce also returns alternative field names, through
		/// fieldAliases.
		/// </summary>
		string FieldToSalesforce(string vaultObjectName, string vaultFieldName, out IList<string> fieldAliases);
		string FieldToVault(string sfObjectName, string sfFieldName);
		string PicklistValueToSalesforce(string vaultObjectName, string vaultFieldName, string vaultPicklistValueName);
		string PicklistValueToVault(string sfObjectName, string sfFieldName, string sfPicklistValue);
		string ObjectTypeToSalesforce(string vaultObjectName, string vaultObjectTypeName);
		string ObjectTypeToVault(string sfObjectName, string sfObjectType);
		bool TranslatesFromSfdc { get; }
	}
}
