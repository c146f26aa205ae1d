/*
 * Configures the sample inventory page. After the base initialization it builds a related list of
 * sample inventory items from that child object's metadata, trims its columns to a fixed set, and
 * puts it first among the page's related lists. In edit mode it also adds a custom submit action
 * to the layout actions. Sections are created as DescribeSampleInvSection, and the page is
 * rendered as VSampleInvPage.
 */
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.MySample;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata
{
    public class DescribeSampleInvPage : DescribePageConfigBase
    {
        /// <summary>
        /// Resolved from the service locator once for each instance, when the instance is
        /// constructed.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public DescribeSampleInvPage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode)
        {
        }

        public override TortenexPage CreateTortenexPage(VMBase vm)
        {
            // The view model argument is not used; the page is built only from this configuration.
            return new View.MySample.VSampleInvPage(this);
        }

        internal override void Init()
        {
            base.Init();
            // Runs after base.Init, so a related list with the same name that is already in
            // VRelatedLists at this point gets removed and replaced.
            initSampleInvItemsRL();
        }

        protected override void InitLegacyDetailButtons()
        {
            base.InitLegacyDetailButtons();

            // View mode gets no submit action. Only edit mode appends it, after the base detail
            // buttons.
            if (ViewMode == false) {
                DescribeLayoutActions.Add(new()
                {
                    Name = "submit__v",
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit"),
                    IsCustom = true
                });
            }
         }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeSampleInvSection(this, section);
        }

        /// <summary>
        /// Inicializar a related list Sample Inventory Items
        /// </summary>
        private void initSampleInvItemsRL()
        {
            // Vai buscar o Describe object de Sample Inventory
            DescribeObjectResult describe = _metadataProvider.GetDescribeObjectResult("sample_inventory_item__v", null);

            // Without a describe for the child object, no related list is built and the existing
            // related lists stay as they are.
            if(describe is null)
            {
                return;
            }

            // Cria manualmente a section para injetar no page layout
            DescribeLayoutRelatedObjectSection section = new()
            {
                RelatedObject = "sample_inventory_item__v",
                Name = "sample_inventory__vr",
                Title = describe.LabelPlural
            };
            // The related list is built for the child object's default object type, from the
            // section created above rather than from one in the page layout.
            string objType = _metadataProvider.GetDefaultObjectTypeId("sample_inventory_item__v");
            var relatedList = new DescribeRelatedListConfigByChildPage(this, objType);
            relatedList.InitializeRelatedlistFromMetadata(section);
            PostInitializeRelatedlist(relatedList);
            // Only the first list with this name is removed, so it does not show up twice once the
            // new list is inserted.
            var repeatedSampleInvItem = VRelatedLists.FirstOrDefault(x => x.Name == "sample_inventory__vr");

            if (repeatedSampleInvItem != null)
            {
                VRelatedLists.Remove(repeatedSampleInvItem);
            }

            // Index 0 makes this the first related list, whatever order base.Init gave the others.
            VRelatedLists.Insert(0, relatedList);
        }

        /// <summary>
        /// The columns appear in this order, not in the order the layout metadata gives.
        /// </summary>
        private static readonly string[] _hardCodedColumnNames =
        { "sample__v", "lot__v", "expiration_date__v",
                "u_m__v", "count__v", "expected_quantity__v", "difference__v"};

        private void PostInitializeRelatedlist(DescribeRelatedListConfigByChildPage describeRelatedList)
        {
            // The fallback name matches the name that initSampleInvItemsRL looks up and removes.
            if (string.IsNullOrWhiteSpace(describeRelatedList.Name))
            {
                describeRelatedList.Name = "sample_inventory__vr";
            }

            // The columns are copied before Clear, because Clear would otherwise empty the list
            // the loop reads from.
            var defnPageFields = new List<DescribeFieldConfig>(describeRelatedList.PageFields);

            // Only hard coded fields admitted per requirements
            describeRelatedList.PageFields.Clear();

            // Names that have no matching field in the original columns are skipped, so the result
            // can have fewer than seven columns.
            foreach (string name in _hardCodedColumnNames)
            {
                // Buscar o describefield que esta no describeRelatedList que contem o NAME
                DescribeFieldConfig field = defnPageFields.FirstOrDefault(f => f.DefnField?.Name == name);

                // && binds tighter than ||. Most names only need a matching column, but
                // expected_quantity__v and difference__v also need the field to exist on
                // sample_inventory_item__v. For example, if difference__v is in the layout but not
                // in the object metadata, that column is dropped.
                if (field != null && (name != "expected_quantity__v" && name != "difference__v" || _metadataProvider.GetObjectField(name, "sample_inventory_item__v") != null))
                {
                    describeRelatedList.PageFields.Add(field);
                }
            }
        }
    }
}
