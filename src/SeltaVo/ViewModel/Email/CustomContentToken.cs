/*
 * Holds one custom content token: the object it reads from, the selected field with its optional
 * definition, the query results and the replacement text. IsAttachment and IsPicklist read that
 * definition and give false when none was passed.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Email
{
    public class CustomContentToken
    {
        public string FromObject { get; }
        public string SelectField { get; }
        public Field SelectFieldDefn { get; }
        public bool IsAttachment => SelectFieldDefn?.IsAttachment ?? false;
        public bool IsPicklist => SelectFieldDefn?.Type == FieldType.Picklist;

        public IList<SObject> Results { get; }
        /// <summary>
        /// The only settable member; it stays null until given in the constructor or assigned.
        /// </summary>
        public string ResolvedValue { get; set; } // replacement text

        public CustomContentToken(string fromObject, string selectField, IList<SObject> results, string resolvedValue = null, Field selectFieldDefn = null)
        {
            FromObject = fromObject;
            SelectField = selectField;
            SelectFieldDefn = selectFieldDefn;
            Results = results;
            ResolvedValue = resolvedValue;
        }
    }
}
