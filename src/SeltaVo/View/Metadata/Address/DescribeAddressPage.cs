/*
 * Configures the address detail page. It renders as a VAddressPage, uses DescribeAddressSection
 * for sections and adjusts the legacy detail buttons. It also lazily loads the DCR field types
 * that address fields look up. The button step runs after the base list is built: it removes
 * record_call__v when calls cannot be created. Otherwise it adds record-call, start-media and
 * send-to-maps actions that the layout lacks.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using AutoMapper;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Model.Network;
using SeltaVo.Settings;
using SeltaVo.View.Address;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Metadata.Address;

internal class DescribeAddressPage : DescribePageConfigBase
{
    public DescribeAddressPage(string objectName, string objectType,
        DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
    {
    }

    protected override void InitLegacyDetailButtons()
    {
        base.InitLegacyDetailButtons();

        // buttonNames is a deferred query over DescribeLayoutActions, so each Contains below sees
        // the list as it stands at that moment, including actions added or removed above it.
        var buttonNames = DescribeLayoutActions.Select(x => x.Name);
        DescribeLayoutAction? buttonConfig = null;
        // One call-creation check drives both the record-call and the start-media buttons.
        var canCreateCall = _metadataProvider.CanCreate("call2__v");
        if (!canCreateCall)
        {
            DescribeLayoutActions.RemoveAll(x => x.Name == "record_call__v");
        }
        else if (!buttonNames.Contains("record_call__v"))
        {
            buttonConfig = new DescribeLayoutAction();
            buttonConfig.Name = "record_call__v";
            buttonConfig.Label =
                MessageManager.getMessageCatalogWithDefault("RECORD_CALL", "TABLET", "Record a Call");
            buttonConfig.IsCustom = true;
            DescribeLayoutActions.Add(buttonConfig);
        }

        // Start Media needs CLM enabled as well as call creation rights; unlike the other added
        // actions it is not flagged custom.
        if (!buttonNames.Contains("launch_media__v") && VMCLM.IsClmEnabled() &&
            canCreateCall)
        {
            buttonConfig = new DescribeLayoutAction();
            buttonConfig.Name = "launch_media__v";
            buttonConfig.Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_START_MEDIA,
                MessageCatalogConstants.MSG_CAT_COMMON, "Start Media");
            DescribeLayoutActions.Add(buttonConfig);
        }

        // Send To Maps is added whenever the list lacks it, with no permission check.
        if (!buttonNames.Contains("map__v"))
        {
            buttonConfig = new DescribeLayoutAction();
            buttonConfig.Name = "map__v";
            buttonConfig.Label =
                MessageManager.getMessageCatalogWithDefault("SEND_TO_MAPS", "iPad", "Send To Maps");
            buttonConfig.IsCustom = true;
            DescribeLayoutActions.Add(buttonConfig);
        }
    }
    
    public override TortenexPage CreateTortenexPage(VMBase? vm = null)
    {
        return new VAddressPage(this);
    }
    
    protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
    {
        return new DescribeAddressSection(this, section);
    }
    
    /// <summary>
    /// Once filled, the cached list is returned even if ObjectType or the login user's country
    /// changes later.
    /// </summary>
    private List<MDCRFieldType>? _dcrFieldTypes;
    /// <summary>
    /// The DCR field types of this object for the login user's country and this page's object type, read once.
    /// </summary>
    public List<MDCRFieldType> DCRFieldTypes => _dcrFieldTypes ??= _autoMapper.Map<List<MDCRFieldType>>(
        ServiceLocator.Current.GetInstance<global::Tortenex.CrmDesktop.Services.Interfaces.IDataChangeRequestService>()
            .GetDCRFieldTypesByCountryCode(global::Tortenex.CrmDesktop.Common.Features.VObjectName.Address, ObjectType, global::SeltaVo.Model.MUser.LoginUser?.country_code__v));
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    private readonly IMapper _autoMapper = ServiceLocator.Current.GetInstance<IMapper>();

}
