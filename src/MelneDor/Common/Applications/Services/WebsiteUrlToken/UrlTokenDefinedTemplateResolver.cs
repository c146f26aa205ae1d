using System;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Models.Settings;

namespace MelneDor.Common.Applications.Services.WebsiteUrlToken
{
    /// <summary>
    /// The resolver for the token defined in the WebsiteUrlToken
    /// </summary>
    public class UrlTokenDefinedTemplateResolver : IUrlTokenResolver
    {
        /// <summary>
        /// The account for resolving
        /// </summary>
        Account _account;
        /// <summary>
        /// The user info for resolving
        /// </summary>
        private UserInfoSettings _userInfo;
        /// <summary>
        /// The metadata provider for resolving label of picklist fields
        /// </summary>
        private Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metaDataProvider;
        /// <summary>
        /// The object name of account in the token
        /// </summary>
        private const string AccountIdentifier = "Account";
        /// <summary>
        /// The object name of user in the token
        /// </summary>
        private const string UserIdentifier = "User";
        /// <summary>
        /// Create the object with account and userInfo
        /// </summary>
        /// <param name="account"></param>
        /// <param name="userInfo"></param>
        public UrlTokenDefinedTemplateResolver(Account account, UserInfoSettings userInfo, Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider metaDataProvider)
        {
            _account = account;
            _userInfo = userInfo;
            _metaDataProvider = metaDataProvider;
        }
        /// <summary>
        /// Check if token is supported and if account and user are not null, based on if the token is one of them.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool IsSupported(string token)
        {
            if (token.IsNothing())
            {
                return false;
            }
            // Enum names are matched case-sensitively here, so "accfname" does not take this path.
            if (Enum.TryParse(token, out WebsiteUrlAccountToken _))
            {
                // Named account tokens are claimed only when an account exists. Otherwise another
                // resolver may handle them.
                return _account != null;
            }
            if (Enum.TryParse(token, out WebsiteUrlUserToken _))
            {
                return _userInfo != null;
            }

            // Dotted tokens such as "Account.FirstName" are claimed whenever the prefix matches,
            // even when _account or _userInfo is null. They then resolve to null and stay
            // unresolved.
            var (objName, fieldName) = GetObjAndFieldName(token);
            // The prefix comparison is case-sensitive and has to equal "Account" or "User"
            // exactly.
            return objName == AccountIdentifier || objName == UserIdentifier;
        }
        /// <summary>
        /// Resolve one token and escape the data to be a URL format
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public string ResolveToken(string token)
        {
            if (!IsSupported(token))
            {
                return null;
            }
            var rawData = ResolveTokenRaw(token);
            // Null and empty results are returned unescaped. Null leaves the token unresolved, and
            // empty blanks it.
            if (!rawData.IsSomething())
            {
                //if input token is not valid, return null
                return rawData;
            }
            //Transform escaped chars to be URL valid
            return Uri.EscapeDataString(rawData);
        }
        /// <summary>
        /// Resolve the token without escape
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private string ResolveTokenRaw(string token)
        {
            // Named enum tokens are tried before the dotted Object.Field form, so a matching enum
            // name always takes precedence.
            if (Enum.TryParse(token, out WebsiteUrlAccountToken t1))
            {
                return ResolveAccountToken(t1);
            }
            if (Enum.TryParse(token, out WebsiteUrlUserToken t2))
            {
                return ResolveUserToken(t2);
            }
            var (objName, fieldName) = GetObjAndFieldName(token);
            return objName switch
            {
                AccountIdentifier => RetreieveAccountData(fieldName),
                UserIdentifier => RetrieveUserData(fieldName),
                _ => null,
            };
        }
        /// <summary>
        /// Resolve the token for account fields
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private string ResolveAccountToken(WebsiteUrlAccountToken token)
        {
            if (_account == null)
            {
                return null;
            }
            return token switch
            {
                WebsiteUrlAccountToken.accTitle => GetLabelFromAccountField(_account.Title ?? string.Empty, "salutation__v"),
                WebsiteUrlAccountToken.accFname => _account.FirstName ?? string.Empty,
                WebsiteUrlAccountToken.accLname => _account.LastName ?? string.Empty,
                WebsiteUrlAccountToken.accCredentials => GetLabelFromAccountField(_account.Credentials ?? string.Empty, "credentials__v"),
                _ => null,
            };
        }
        /// <summary>
        /// Gets the picklist label for an account field value.
        /// </summary>
        /// <param name="picklistValue">The picklist value from the account.</param>
        /// <param name="fieldName">The field name (before vault translation).</param>
        /// <returns>The label if found, otherwise returns the original value.</returns>
        private string GetLabelFromAccountField(string picklistValue, string fieldName)
        {
            // An empty code or a missing metadata provider falls back to the raw value instead of
            // failing.
            if (picklistValue.IsNothing() || _metaDataProvider == null)
            {
                return picklistValue;
            }
            try
            {
                var label = _metaDataProvider.GetPicklistLabel(picklistValue, "account__v", fieldName);
                return label.IsSomething() ? label : picklistValue;
            }
            catch
            {
                return picklistValue;
            }
        }
        /// <summary>
        /// Resolve the token for user fields
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private string ResolveUserToken(WebsiteUrlUserToken token)
        {
            if (_userInfo == null)
            {
                return null;
            }
            return token switch
            {
                WebsiteUrlUserToken.userEmailAddress => _userInfo.Email ?? string.Empty,
                WebsiteUrlUserToken.userName => _userInfo.UserName ?? string.Empty,
                _ => null,
            };
        }
        /// <summary>
        /// Resolve user data by property name, return null if there is no indicate
        /// property in the object
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private string RetrieveUserData(string property)
        {
            var result = GetObjectPropertyAsString(_userInfo, property, out var propertyExisted);
            // A missing property gives null, which leaves the token unresolved. An existing
            // property holding null gives an empty string.
            return propertyExisted ? result : null;
        }
        /// <summary>
        /// Resolve account data by property name, return null if there is no indicate
        /// property in the object
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private string RetreieveAccountData(string property)
        {
            var result = GetObjectPropertyAsString(_account, property, out var propertyExisted);
            return propertyExisted ? result : null;
        }
        /// <summary>
        /// This method is to get object property value as string if the property existed in
        /// the instance of className. <br></br>
        /// It will return empty string if the property value is null, and will return null
        /// with the out param propertyExisted as false if found no such property
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <param name="propertyExisted">Output param if the property existed in the class</param>
        /// <returns></returns>
        private string GetObjectPropertyAsString(object obj, string propertyName, out bool propertyExisted)
        {
            propertyExisted = false;
            if (obj == null || propertyName.IsNothing())
            {
                return null;
            }
            // The lookup ignores case, so "Account.firstname" finds FirstName. Only public
            // instance properties are reachable.
            var propInfo = obj.GetType().GetProperty(propertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (propInfo == null)
            {
                return null;
            }
            var value = propInfo.GetValue(obj);
            propertyExisted = true;
            // The value is formatted with its own ToString, so non-string properties follow that
            // type's default formatting.
            return value?.ToString() ?? string.Empty;
        }
        /// <summary>
        /// Extract the obj name and field name from the token
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private (string objName, string fieldName) GetObjAndFieldName(string token)
        {
            var objName = string.Empty;
            var fieldName = string.Empty;
            if (token.IsSomething())
            {
                var list = token.Split('.');
                // Anything other than exactly one dot yields empty names, which match neither
                // identifier.
                if (list.Length == 2)
                {
                    objName = list[0];
                    fieldName = list[1];
                }
            }
            return (objName, fieldName);
        }
    }
}
