/*
 * Converts a global account search response into network account search DTOs, one per returned
 * account detail. Each DTO takes top-level values from the detail's account and address fields,
 * plus a nested detail object with the address, object type, parent accounts and all account
 * fields. Field names have the "account__v." qualifier removed, and labels come from account
 * metadata.
 */
using CommonServiceLocator;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

namespace SeltaVo.ViewModel.Network
{
  public class GAStoNASAccountDataUtils
  {
    /// <summary>
    /// Resolved once for the class and used only for field labels.
    /// </summary>
    protected static readonly IMetadataProvider MetadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public static ISet<string> AccountFieldsCleanup(ISet<string> gasFields)
    {
      // Replace removes every occurrence, so "account__v.formatted_name__v" becomes
      // "formatted_name__v". The set merges a qualified name with its bare form.
      return gasFields.Select(f => f.Replace("account__v.", "")).ToHashSet();
    }

    public static List<NASAccountDto> ToNASAccountDtoList(GlobalAccountSearchResponseDto response)
    {
      var nasAccounts = new List<NASAccountDto>();
      // A null response, null details or an empty array all give an empty list, never null.
      if (response?.AccountDetails == null || response.AccountDetails.Length == 0)
      {
        return nasAccounts;
      }

      foreach (var item in response.AccountDetails)
      {
        var nasAccountDto = new NASAccountDto
        {
          Id = item.Id,
          IsPersonAccount = item.GetAccountFieldValue<bool>("ispersonaccount__v"),
          ObjectTypeId = item.ObjectTypeId,
          AccountIdentifier = item.GetAccountFieldValue<string>("account_identifier__v"),
          PrimaryParent = item.GetAccountFieldValue<string>("primary_parent__v"),
          FormattedName = item.GetAccountFieldValue<string>("formatted_name__v"),
          Address = item.GetAddressFieldValue<string>("name__v"),
          Details = ConvertToNASAccountDetailDto(item)
        };
        
        nasAccounts.Add(nasAccountDto);
      }

      return nasAccounts;
    }

    private static NASAccountDetailDto ConvertToNASAccountDetailDto(GASAccountDetailDto item)
    {
      var nasDetailsDto = new NASAccountDetailDto
      {
        Addresses = 
          item.GetAddressFieldValue<string>("name__v") is { } addressName ? new[] { addressName } : System.Array.Empty<string>(),
        ObjectType =      
          new NASAccountDetailObjectTypeDto
          {
            ObjectTypeLabel =item.GetAccountFieldValue<string>("object_type__v"),
            ObjectTypeName = item.GetAccountFieldValue<string>("object_type__v")
          },
        AddressLabel = item.GetAddressFieldValue<string>("name__v"),
        FormattedName = item.GetAccountFieldValue<string>("formatted_name__v"),
        ParentAccounts = Enumerable.Range(0, item.ParentAccounts.Count)
          .Select(i => new NASParentAccountDto
          {
            AccountIdentifier = item.GetParentAccountFieldValue(i, "id"),
            FormattedName = item.GetParentAccountFieldValue(i, "formatted_name__v")
          })
          .ToArray(),
        Fields = GetFields(item)
      };
      return nasDetailsDto;
    }

    private static NASAccountDetailFieldDto[] GetFields(GASAccountDetailDto item)
    {
      // The array is sized to the field count and filled in the order the dictionary enumerates.
      var fields = new NASAccountDetailFieldDto[item.AccountFields.Count];
      var i = 0;
      foreach (var keyValuePair in item.AccountFields)
      {
        fields[i++] = new NASAccountDetailFieldDto
        {
          FieldName = keyValuePair.Key.Replace("account__v.", ""), 
          FieldLabel = GetAccountFieldLabel(keyValuePair.Key), 
          Value = ConvertValueForNAS(keyValuePair.Value)
        };
      }

      return fields;
    }

    private static object? ConvertValueForNAS(object? fieldValue)
    {
      if (fieldValue == null) return fieldValue;

      // Multi-value fields keep only their first element as text; an empty array gives null.
      if (fieldValue is Newtonsoft.Json.Linq.JArray jArray)
      {
        return jArray.Count > 0 ? jArray[0].ToString() : null;
      }
      else
      {
        return fieldValue;
      }
    }

    private static string GetAccountFieldLabel(string key)
    {
      var fieldName = key.Replace("account__v.", "");
      var field = MetadataProvider.GetObjectField(fieldName, "account__v", true);
      // Falls back to the stripped name when metadata has no such field or no label, so
      // "account__v.formatted_name__v" yields "formatted_name__v".
      return field?.Label ?? fieldName;
    }
  }
}
