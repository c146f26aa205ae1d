/*
 * Answers the "loadAccountRelatedObjectFields" request with values of related-object fields for
 * one account. The constructor reads "accountId" and a "relatedObjectFields" JSON object of object
 * name to field-name array into MessageParameters, and resolves the metadata provider through the
 * service locator. ExecuteCommand loads the account, skips objects outside the supported set (only
 * address__v), and reads each requested field from the account's default address as a raw and
 * display value pair.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Model;
using SeltaVo.ViewModel.StakeholderNavigator;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

public class SNLoadAccountRelatedObjectFieldsCommand : ISNCommand
{
    private readonly IMetadataProvider _metadataProvider;

    public string CommandName => "loadAccountRelatedObjectFields";
    public Dictionary<string, object> Message { get; }

    private MessageParameters Params { get; }
    private readonly HashSet<string> _supportedObjects = new() { "address__v" };

    public SNLoadAccountRelatedObjectFieldsCommand(Dictionary<string, object> message)
    {
        // A missing accountId becomes an empty string and is not rejected here.
        Message = message ?? throw new ArgumentNullException(nameof(message));

        var accountId = message.GetValueOrDefault("accountId")?.ToString() ?? string.Empty;

        var relatedObjectFieldsDict = new Dictionary<string, List<string>>();
        if (message.TryGetValue("relatedObjectFields", out var val) && val is JObject jObj)
        {
            var deserialized = jObj.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>();
            foreach (var kvp in deserialized)
            {
                // Only array values are kept; a string value is not an IEnumerable<object>, so
                // such entries and other scalars are dropped, and null array elements are removed.
                if (kvp.Value is IEnumerable<object> enumerable)
                {
                    relatedObjectFieldsDict[kvp.Key] = enumerable
                        .Where(x => x != null)
                        .Select(x => x.ToString()!)
                        .ToList();
                }
            }
        }

        Params = new MessageParameters
        {
            AccountId = accountId,
            RelatedObjectFields = relatedObjectFieldsDict
        };

        _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    }

    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        // An unknown id leaves currentAccount null; supported objects then still appear in the
        // reply, but with empty field maps.
        var currentAccount = AccountUtils.GetAccountsWithIds(new List<string> { Params.AccountId }).FirstOrDefault();

        var data = new Dictionary<string, object>();
        foreach (var entry in Params.RelatedObjectFields)
        {
            var objectName = entry.Key;
            var fields = entry.Value;

            if (!_supportedObjects.Contains(objectName))
                continue;

            var fieldData = new Dictionary<string, object>();
            foreach (var fieldName in fields)
            {
                var rawValue = GetValue(currentAccount, objectName, fieldName);
                if (rawValue != null)
                {
                    fieldData[fieldName] = rawValue;
                }
            }

            // Unsupported objects are omitted from the reply, while each supported object gets an
            // entry even when no field produced a value.
            data[objectName] = fieldData;
        }

        return new Dictionary<string, object>
        {
            { "command", CommandName },
            { "data", new Dictionary<string, object>
                {
                    { "accountId", Params.AccountId },
                    { "relatedObjectFields", data }
                }
            }
        };
    }

    /// <summary>
    /// Returns null when the field is not in the object's describe result (name matched
    /// case-insensitively), when the account is null, or when it has no default address.
    /// </summary>
    private object? GetValue(MAccount? account, string objectName, string fieldName)
    {
        var field = _metadataProvider.GetDescribeObjectResult(objectName)?.Fields
                        ?.FirstOrDefault(f => string.Equals(f.Name, fieldName, StringComparison.OrdinalIgnoreCase));

        if (field == null)
            return null;

        if (string.Equals(objectName, "address__v", StringComparison.OrdinalIgnoreCase) && account != null)
        {
            var address = SeltaVo.Repository.RepoAccounts.getDefaultAddress(account.id);
            if (address != null)
            {
                var rawValue = address.GetValue(fieldName);
                // The display value is computed from the original raw value, possibly null, before
                // the raw value is replaced with an empty string for the reply.
                var displayValue = StakeholderNavigatorUtils.GetFormattedDisplayValue(rawValue, account, field);
                rawValue ??= string.Empty;
                return StakeholderNavigatorUtils.GetFieldValueDict(rawValue, displayValue);
            }
        }

        return null;
    }

    private class MessageParameters
    {
        public string AccountId { get; set; } = string.Empty;
        public Dictionary<string, List<string>> RelatedObjectFields { get; set; } = new();
    }
}
