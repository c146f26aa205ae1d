/*
 * Configures the detail page for a content acknowledgement record. It renders as a VAOCPage and
 * hands each layout section to DescribeAOCSection. It adds a sign action when the signature date
 * field exists. In edit mode it swaps in a child-page related list for acknowledgement items. Init
 * runs the base setup first and then sets showAOCItems only when item records can be created and
 * the page is not in view mode. CreateRelatedListConfig stores the resolved item record type in
 * AOCItemRecordType, so that field is filled only once the item related list section has been
 * configured.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Settings;
using SeltaVo.View.AOC;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Metadata.AOC;

using global::Metadata.SeltaVo.Metadata.VaultObject;
using global::SeltaVo.Model;

internal class DescribeAOCPage : DescribePageConfigBase
{
    /// <summary>
    /// Stays false in view mode or when acknowledgement items cannot be created; only Init sets it.
    /// </summary>
    internal bool showAOCItems;
    /// <summary>
    /// Null until CreateRelatedListConfig reaches the item related list in edit mode.
    /// </summary>
    internal MObjectType AOCItemRecordType;

    private readonly IMetadataProvider _metadataProvider =
        ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public DescribeAOCPage(string objectName, string objectType,
        DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
    {
    }

    internal override void Init()
    {
        base.Init();
        var itemRecordType = _metadataProvider.GetDescribeObjectResult(
            "content_acknowledgement_item__v");
        
        if (_metadataProvider.CanCreate("content_acknowledgement_item__v") 
            && !ViewMode)
        {
            showAOCItems = true;
        }
    }

    public override TortenexPage CreateTortenexPage(VMBase vm)
    {
        return new VAOCPage(this);
    }

    protected override void InitLegacyDetailButtons()
    {
        base.InitLegacyDetailButtons();
        //sign button
        var signDateField = _metadataProvider.GetObjectField("signature_date__v", "content_acknowledgement__v");
        // The sign action is offered only when the acknowledgement object has a signature date
        // field in metadata; it is marked custom and labelled from the message catalog, with
        // "Sign" as the default.
        if (signDateField != null)
        {
            DescribeLayoutActions.Add(new DescribeLayoutAction
            {
                Name = "sign__v",
                Label = MessageManager.getMessageCatalogWithDefault("SIGN", "TABLET", "Sign"),
                IsCustom = true
                    
            });
        }
    }
    
    protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
    {
        return new DescribeAOCSection(this, section);
    }

    internal override DescribeRelatedListConfig CreateRelatedListConfig(DescribeLayoutRelatedObjectSection section)
    {
        if (section.RelatedObject == "content_acknowledgement_item__v" && !ViewMode)
        {
            var objectType = _metadataProvider.GetObjectTypeById(ObjectType, ObjectName);
            // When the page's object type cannot be resolved, an empty API name is passed on to
            // the fallback lookup.
            var currentType = objectType?.ApiName ?? string.Empty;
            AOCItemRecordType = (MObjectType) _metadataProvider.GetObjectTypeByApiWithFallback(currentType, 
                "content_acknowledgement_item__v", ObjectTypeFilter.Record);
            // The item list is keyed by the id of the resolved record type.
            DescribeRelatedListConfig result =
                new DescribeRelatedListConfigByChildPage(this, AOCItemRecordType.id);
            result.InitializeRelatedlistFromMetadata(section);
            return result;
        }
        // Other related objects, and the item list in view mode, keep the base configuration.
        return base.CreateRelatedListConfig(section);
    }
}
