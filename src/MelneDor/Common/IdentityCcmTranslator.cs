using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;

// This is a stub class that simply returns the name it is given

/// <summary>
/// Dummy implementation of CCM translation that returns the names it is passed.
/// </summary>
public class IdentityCcmTranslator : ICcmTranslator
{
    public Task EnsureInitialized()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The object name is ignored; the field name comes back unchanged, null included.
    /// </summary>
    public string FieldToSalesforce(string vaultObjectName, string vaultFieldName, out IList<string> fieldAliases)
    {
        // Aliases is always a fresh empty list, never null, so callers can enumerate it without a
        // check.
        fieldAliases = new List<string>();
        return vaultFieldName;
    }

    public string FieldToVault(string sfObjectName, string sfFieldName)
    {
        return sfFieldName;
    }

    public string ObjectToSalesforce(string vaultObjectName)
    {
        return vaultObjectName;
    }

    public string ObjectToVault(string sfObjectName)
    {
        return sfObjectName;
    }

    public string ObjectTypeToSalesforce(string vaultObjectName, string vaultObjectTypeName)
    {
        return vaultObjectTypeName;
    }

    public string ObjectTypeToVault(string sfObjectName, string sfObjectType)
    {
        return sfObjectType;
    }

    public string PicklistValueToSalesforce(string vaultObjectName, string vaultFieldName, string vaultPicklistValueName)
    {
        return vaultPicklistValueName;
    }

    public string PicklistValueToVault(string sfObjectName, string sfFieldName, string sfPicklistValue)
    {
        return sfPicklistValue;
    }

    // Does this CCM translator care to make calls to translate from SFDC
    public bool TranslatesFromSfdc
    {
        // Always false: every ToVault method here returns its input, so translating from SFDC
        // names changes nothing.
        get { return false; }
    }
}
