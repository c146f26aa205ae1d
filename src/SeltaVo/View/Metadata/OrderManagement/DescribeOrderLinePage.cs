/*
 * Page configuration for order lines that builds its sections as DescribeOrderLineSection,
 * produces no related lists and no legacy detail buttons, and during Init reads which fields are
 * blocked from printing for this object type.
 */
using System;
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultLayout;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;

namespace SeltaVo.View.Metadata.OrderManagement
{
    class DescribeOrderLinePage : DescribePageConfigBase
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        internal HashSet<string> PrintBlockedFields = new HashSet<string>();

        public DescribeOrderLinePage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode)
        {
        }

        internal override DescribeRelatedListConfig CreateRelatedListConfig(DescribeLayoutRelatedObjectSection section)
        {
            return null;
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeOrderLineSection(this, section); 
        }

        protected override void InitLegacyDetailButtons()
        {
        }

        internal override void Init()
        {
            base.Init();
            // The setting holds ';'-separated entries of the form "objectType:fields", with fields
            // separated by spaces or commas; "typeA:Foo__c, Bar__c;typeB:Baz__c" read for object
            // type typeA yields {"foo__c", "bar__c"}.
            string printBlockedFieldSettings = TortenexSettings.GetTextWithDefault("om_print_blocked_fields__v");
            // With no setting, or no object type found, PrintBlockedFields stays empty.
            if (printBlockedFieldSettings == null) return;

            var objDef = _metadataProvider.GetObjectTypeById(ObjectType, ObjectName);
            if (objDef == null) return;

            foreach (var objDefFieldConfig in printBlockedFieldSettings.Split(';'))
            {
                var objDefFields = objDefFieldConfig.Split(':');
                // Entries without exactly one colon are skipped; object type names compare
                // case-insensitively and field names are stored lowercased.
                if (objDefFields.Length != 2) continue;
                if (!objDefFields[0].Trim().Equals(objDef.ApiName, StringComparison.OrdinalIgnoreCase)) continue;
                foreach (var field in objDefFields[1].Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    PrintBlockedFields.Add(field.Trim().ToLower());
                }

                // Only the first entry matching the object type is used.
                break;
            }
        }
    }
}
