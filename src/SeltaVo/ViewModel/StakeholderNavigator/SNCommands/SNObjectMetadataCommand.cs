/*
 * Collects the metadata descriptions of the account, affiliation and address objects into one
 * response keyed by object name. Each description comes from the IMetadataProvider found through
 * the service locator. It is serialized to JSON with enum values written as their names, then
 * turned back into a plain dictionary by ConvertToSNDict.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

public class SNObjectMetadataCommand : ISNCommand
{
    private static List<string>? ObjectNames = ["account__v", "affiliation__v", "address__v"];

    public string CommandName => "objectMetadata";
    public Dictionary<string, object> Message { get; }
    
    public SNObjectMetadataCommand(Dictionary<string, object> message)
    {
        Message = message;
    }
    
    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        var data = new Dictionary<string, object>();
        
        foreach (var key in ObjectNames)
        {
            var describeObject = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>()
                .GetDescribeObjectResult(key);

            // An object with no description, or whose JSON does not convert, still gets a key
            // holding an empty dictionary, so the caller always sees all three names.
            if (describeObject == null)
            {
                data[key] = new Dictionary<string, object>();
                continue;
            }
            
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new StringEnumConverter());
            settings.Formatting = Formatting.Indented;
            var responseStr = JsonConvert.SerializeObject(describeObject, settings);
            
            data[key] = StakeholderNavigatorUtils.ConvertToSNDict(responseStr) ?? new Dictionary<string, object>();
        }
        
        return new ()
        {
            { "command", CommandName },
            { "data", data }
        };
    }
}
