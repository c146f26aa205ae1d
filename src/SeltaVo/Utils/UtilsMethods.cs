using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Approved-email token checks. A plain label token is valid when the field whose label it
    /// shows (the account and user fields the preview reads for it, or the call's date and time)
    /// exists in the metadata.
    /// </summary>
    public static class UtilsMethods
    {
        private static readonly Dictionary<string, (string ObjectName, string FieldName)> LabelTokenFields = new(StringComparer.OrdinalIgnoreCase)
        {
            ["ACCTITLE"] = ("account__v", "salutation__v"),
            ["ACCFNAME"] = ("account__v", "first_name_cda__v"),
            ["ACCLNAME"] = ("account__v", "last_name_cda__v"),
            ["ACCCREDENTIALS"] = ("account__v", "credentials__v"),
            ["USERNAME"] = ("user__sys", "name__v"),
            ["USEREMAILADDRESS"] = ("user__sys", "email__sys"),
            ["PARENTCALLDATETIME"] = ("call2__v", "call_datetime__v"),
        };

        public static bool IsValidLabelToken(string token)
        {
            return token != null && LabelTokenFields.TryGetValue(token, out var field)
                && ServiceLocator.Current.GetInstance<IMetadataProvider>().DoesFieldExist(field.ObjectName, field.FieldName);
        }
    }
}
