/*
 * Turns imported records into saved local accounts. Each record's id and field map become a new
 * MAccount flagged as new, with list-valued fields flattened to text first. The account is saved
 * through AccountDataService only if it ends up with a display name or the caller allows saving it
 * anyway.
 */
using CommonServiceLocator;
using Newtonsoft.Json.Linq;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace Tortenex.CrmDesktop.Services.GlobalAccountSearch;

public class AccountImportService : IAccountImportService
{
    public List<MAccount> SaveImportedAccounts(IEnumerable<ImportedRecordDto> importData)
    {
        var retVal = new List<MAccount>();
        // Records of other object types are ignored, and records that SaveImportedAccount rejects
        // are left out, so the result can be shorter than the input.
        var dataList = importData.Where(d => d.ObjectName == "account__v"
                                             || d.ObjectName == "child_account__v")
                                 .ToList();
        foreach (var data in dataList)
        {
            var account = SaveImportedAccount(data);
            if (account != null)
                retVal.Add(account);
        }

        return retVal;
    }


    public MAccount SaveImportedAccount(ImportedRecordDto accountDataDto, bool allowSaveInvalidAccount = false)
    {
        var account = new MAccount {
            id = accountDataDto.Id,
            IsNew_vod = true,
            IsShadowNew_vod = true
        };

        var fieldValueMap = accountDataDto.FieldValueMap ?? new Dictionary<string, object>();
        // Keys are copied first because values are replaced inside the loop. A JSON array such as
        // ["A","B"] becomes the single string "A B". When the record has a map, this rewrites the
        // record's own dictionary.
        foreach (var key in fieldValueMap.Keys.ToList())
        {
            if (fieldValueMap[key] is JArray jArray)
            {
                string[] filtersArray = jArray.ToObject<string[]>() ?? Array.Empty<string>(); // Converts JArray to a string array
                string combinedString = string.Join(" ", filtersArray);
                fieldValueMap[key] = combinedString;
            }
        }

        account.InitInstance(fieldValueMap);
        // Without a display name the account is not saved and null is returned, unless
        // allowSaveInvalidAccount is set.
        if (allowSaveInvalidAccount || !string.IsNullOrWhiteSpace(account.DisplayName))
        {
            var accountService = ServiceLocator.Current.GetInstance<AccountDataService>();
            accountService.Save(account);
            return account;
        }
        return null;
    }
}
