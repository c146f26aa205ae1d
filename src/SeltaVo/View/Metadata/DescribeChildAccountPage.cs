/*
 * Page configuration for child account records. It supplies the child account page and section
 * types, adds a DCR primary checkbox to the last form section when the DCR field types include
 * primary__v, and rebuilds the detail buttons for view mode. Services come from the service
 * locator when the object is constructed. The DCR field types are fetched and mapped on first read
 * and then reused.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Metadata;

internal partial class DescribeChildAccountPage(
    string objectName,
    string objectType,
    DescribeLayout layout,
    bool viewMode)
    : DescribePageConfigBase(objectName, objectType, layout, viewMode)
{
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    private readonly IMapper _autoMapper = ServiceLocator.Current.GetInstance<IMapper>();
    /// <summary>
    /// Stays null until DCRFieldTypes is first read; after that the mapped list is reused and not
    /// fetched again.
    /// </summary>
    private List<MDCRFieldType> _dcrFieldTypes;
    /// <summary>
    /// The DCR field types of this object for the login user's country and this page's object type, read once.
    /// </summary>
    public List<MDCRFieldType> DCRFieldTypes => _dcrFieldTypes ??= _autoMapper.Map<List<MDCRFieldType>>(
        ServiceLocator.Current.GetInstance<global::Tortenex.CrmDesktop.Services.Interfaces.IDataChangeRequestService>()
            .GetDCRFieldTypesByCountryCode(global::Tortenex.CrmDesktop.Common.Features.VObjectName.ChildAccount, ObjectType, global::SeltaVo.Model.MUser.LoginUser?.country_code__v));
    internal bool HasTSF;
    /// <summary>
    /// Read by InitLegacyDetailButtons, so it must be set before the buttons are built for the
    /// Ratings button to appear in view mode.
    /// </summary>
    public bool HasRatings { get; set; } = false;

    public override TortenexPage CreateTortenexPage(VMBase vm = null)
    {
        return new VChildAccountPage(this);
    }

    protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
    {
        return new ChildAccount.DescribeChildAccountSection(this, section);
    }

    internal override void Init()
    {
        // The base init builds VSections, and the primary checkbox below is appended to the last
        // of them.
        base.Init();

        // While MChildAccount.CreateChildAcctObject is set, no primary checkbox is added.
        if (MChildAccount.CreateChildAcctObject) return;

        var primaryField = DCRFieldTypes.FirstOrDefault(x => x.field_api_name__v == "primary__v");
        if (primaryField != null)
        {
            // Show the primary__v box at the very bottom of the form, in the last section.
            var defn = _metadataProvider.GetFieldDefn("child_account__v", "primary__v");
            // When there are no sections, or child_account__v has no primary__v definition, the
            // checkbox is skipped without error.
            if (defn != null && VSections.Count > 0)
            {
                var lastSection = VSections[^1];
                // Built with no layout item, so the binding and control type are set by hand
                // below: it binds to Model.DCRPrimary and shows as a checkbox whatever the field's
                // own type is.
                var primaryFieldConfig = new ChildAccount.DescribeChildAccountField(defn, null, lastSection);
                primaryFieldConfig.ForNewOnly = true; // This field should not appear in edit mode
                primaryFieldConfig.DescribeField.BindProperty = "Model.DCRPrimary";
                primaryFieldConfig.DescribeField.CtrlType = global::Metadata.ControlType.CheckBoxControl;
                
                lastSection.PageFields.Add(primaryFieldConfig);
            }
        }
    }

    protected override void InitLegacyDetailButtons()
    {
        base.InitLegacyDetailButtons();

        // Takes a snapshot of the layout's actions before the removals, so the removed buttons can
        // be added back later.
        var buttons = new List<DescribeLayoutAction>();
        foreach (var button in DescribeLayoutActions)
        {
            buttons.Add(button);
        }

        // These three are removed in every mode. In view mode the buttons are appended again in
        // this order: record a call, start media, view hierarchy, then ratings.
        DescribeLayoutActions.RemoveAll(x => x.Name == "record_a_call__v");
        DescribeLayoutActions.RemoveAll(x => x.Name == "view_hierarchy__v");
        DescribeLayoutActions.RemoveAll(x => x.Name == "launch_media__v");

        if (ViewMode)
        {
            // Record a call comes back only when the user can create call2__v and the layout had
            // that button.
            if (_metadataProvider.CanCreate("call2__v"))
            {
                var record_a_call = buttons.FirstOrDefault(x => x.Name == "record_a_call__v");
                if (record_a_call != null)
                    DescribeLayoutActions.Add(record_a_call);
            }

            var clmPresenDescObj = _metadataProvider.GetDescribeObjectResult("clm_presentation__v");
            // Start Media is created new instead of restored from the snapshot. It needs a
            // retrievable clm_presentation__v describe and create permission on call2__v.
            if (clmPresenDescObj != null && clmPresenDescObj.Retrieveable &&
                _metadataProvider.CanCreate("call2__v"))
            {
                var launchMedia = new DescribeLayoutAction
                {
                    Name = "launch_media__v",
                    Label = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_START_MEDIA,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "Start Media"),
                    IsCustom = true
                };
                DescribeLayoutActions.Add(launchMedia);
            }

            // View hierarchy comes back whenever the layout had it, with no permission check.
            var viewHierarchy = buttons.FirstOrDefault(x => x.Name == "view_hierarchy__v");
            if (viewHierarchy != null)
                DescribeLayoutActions.Add(viewHierarchy);

            if (HasRatings)
            {
                var ratings = new DescribeLayoutAction()
                {
                    Name = "ratings__v",
                    Label = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_RATINGS_RATINGS,
                        MessageCatalogConstants.MSG_CAT_RATINGS,
                        "Ratings"),
                    IsCustom = true
                };
                DescribeLayoutActions.Add(ratings);
            }
        }
    }
}
