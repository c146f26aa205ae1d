/*
 * Builds the configuration for an order record page from a layout description, adding
 * order-specific checks, actions and related lists on top of the generic page configuration it
 * derives from. Init resolves the order line object type from the order's object type before base
 * initialization. CreateRelatedListConfig and InitViewModel then hand that type to the order line
 * list and the order view model. The action builders give different button sets in view and edit
 * mode. In edit mode they read the internal signature and contract flags, so those flags must hold
 * their values before the actions are built. VerifyConfiguration records a permission message when
 * metadata for the related order objects is unavailable.
 */
using CommonServiceLocator;
using Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using Field = Metadata.SeltaVo.Metadata.VaultObject.Field;
using LiveApi = SeltaVo.View.OrderManagement.VOrderPage;
using MObjectType = Metadata.SeltaVo.Metadata.VaultObject.ObjectType;
using O = SeltaVo.Settings.MessageCatalogConstants;

namespace SeltaVo.View.Metadata.OrderManagement
{
    public class DescribeOrderPageConfig : DescribePageConfigBase
    {
        /// <summary>
        /// Resolved from the service locator when the instance is created, before the constructor
        /// body runs, so the locator must already be configured by then.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        /// <summary>
        /// Starts empty and is only read here by IsNewSplitAvailable, which stays false until a
        /// caller adds "delivery_date__v".
        /// </summary>
        private List<String> _newSplitFieldFlags = new List<string>();

        /// <summary>
        /// Returns the same list instance, not a copy, so callers fill it by adding to the returned
        /// list.
        /// </summary>
        public List<String> NewSplitFieldFlags { get => _newSplitFieldFlags; }
        
        /// <summary>
        /// Set in Init and read by CreateRelatedListConfig and InitViewModel; it stays null until
        /// Init has run.
        /// </summary>
        internal MObjectType OrderLineRecordType;

        /// <summary>
        /// Takes no order-specific work; every argument goes unchanged to the base configuration.
        /// </summary>
        public DescribeOrderPageConfig(string objectName, string objectType, global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayout layout, Boolean viewMode)
            : base(objectName, objectType, layout, viewMode)
        {            
        }

        /// <summary>
        /// These flags are internal and are not assigned in this class. The edit-mode submit, sign
        /// and contract buttons read them, and HasFreeGoodSplitting is the only one set here.
        /// </summary>
        internal bool HasDeliveryAddressControl;
        internal bool HasDeliveryQuantity;
        internal bool HasDeliveryFree;
        internal bool HasDeliveryListAmount;
        internal bool HasDeliveryNetAmount;
        internal bool HasDeliveryWholesaler;
        internal bool HasDeliveryDate;
        internal bool IsSingleColumnDelivery;
        internal bool HasPayerControl;
        internal bool HasFreeGoodSplitting;
        internal bool IsOrderTotalQuantityOnLayout;
        internal bool IsOrderListAmountOnLayout;
        internal bool IsOrderNetAmountOnLayout;
        internal bool IsOrderTotalDiscountOnLayout;
        internal bool IsOrderTotalProfitOnLayout;
        internal bool IsSignatureDateOnLayout;
        internal bool IsSignatureDateRequired;
        internal bool IsSignatureOnLayout;
        internal bool IsSignatureRequired;
        internal bool IsContractOnLayout;
        /// <summary>
        /// Filled in Init only in edit mode and left null in view mode.
        /// </summary>
        internal DescribeFieldConfig WholeSalerFieldControl;

        /// <summary>
        /// Runs the base checks first, then checks each order-related object in turn. It adds one
        /// permission message and stops at the first one that is missing, so at most one message is
        /// added here.
        /// </summary>
        internal override void VerifyConfiguration()
        {
            base.VerifyConfiguration();

            // Local function so the message text is looked up only when a check actually fails;
            // the third argument is the fallback text.
            string noPermissionMessage() => SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_NO_PERMISSION, O.MSG_CAT_COMMON, "Your account does not have all the required permissions.");

            var describeObject = _metadataProvider.GetDescribeObjectResult("order__v");
            if (describeObject == null)
            {
                ConfigurationErrors.Add(noPermissionMessage());
                return;
            }

            // The describeObject variable is reused, so each later check overwrites the earlier
            // result.
            describeObject = _metadataProvider.GetDescribeObjectResult("order_line__v");
            if (describeObject == null)
            {
                ConfigurationErrors.Add(noPermissionMessage());
                return;
            }

            describeObject = _metadataProvider.GetDescribeObjectResult("order_campaign__v");
            if (describeObject == null)
            {
                ConfigurationErrors.Add(noPermissionMessage());
                return;
            }

            // The FirstOrDefault test passes when at least one of these names appears among the
            // campaign fields. With only start_date__v present, nothing is reported.
            var requiredFields = new HashSet<string> { "start_date__v", "end_date__v" };
            if (describeObject.Fields.FirstOrDefault(x => requiredFields.Contains(x.Name)) == null)
            {
                ConfigurationErrors.Add(noPermissionMessage());
                return;
            }

            describeObject = _metadataProvider.GetDescribeObjectResult("pricing_rule__v");
            if (describeObject == null)
            {
                ConfigurationErrors.Add(noPermissionMessage());
                return;
            }

            // Same test as above, now against the pricing rule fields: any single name from this
            // set is enough to pass.
            requiredFields = new HashSet<string> { "object_type__v", "start_date__v", "end_date__v", "product__v", "list_price__v", "limit_bound__v" };
            if (describeObject.Fields.FirstOrDefault(x => requiredFields.Contains(x.Name)) == null)
            {
                ConfigurationErrors.Add(noPermissionMessage());
                return;
            }
        }

        #region Control Config Creation
        /// <summary>
        /// Lets the base build every control section except the three cases handled here, for which
        /// no control config is returned.
        /// </summary>
        protected override DescribeControlConfig CreateControlConfig(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutControlSection section)
        {
            switch (section.ControlSectionType)
            {
                // VMobile doesn't support for free good splitting, so Please don't show this section
                case global::Metadata.ControlSectionType.free_good_splitting_section__v:                    
                    // The flag is recorded even though the section itself gets no control.
                    HasFreeGoodSplitting = true;                    
                    return null;                    
                //Order wizard can't use this kind of section. It is store in action framework.
                case global::Metadata.ControlSectionType.Function_Button_Group:
                case global::Metadata.ControlSectionType.Action_Button_Group:
                    return null;
                default:
                    return base.CreateControlConfig(section);
            }
        }
        #endregion
        #region Section Config Creation
        /// <summary>
        /// Every layout section becomes an order section config that keeps a reference back to this
        /// page configuration.
        /// </summary>
        protected override DescribeSectionConfig CreateSectionConfig(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutSection section)
        {
            return new DescribeOrderSectionConfig(this, section);
        }

        #endregion
        /// <summary>
        /// Adds order actions after the base actions. In view mode they come from the layout's own
        /// actions and from permissions; in edit mode they come from the internal layout flags.
        /// </summary>
        protected override void InitDescribeLayoutActions()
        {
            base.InitDescribeLayoutActions();
            if (ViewMode)
            {
                var describeLayoutActions = this.Layout.Actions;
                var voidAction = describeLayoutActions.FirstOrDefault(x => x.Name == "void__v");
                // The void button is added only if the layout defines void__v and the order can be
                // updated, and it keeps the layout's own label.
                if (voidAction != null && _metadataProvider.CanUpdate("order__v", true))
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "void__v",
                        IsCustom = true,
                        Label = voidAction.Label
                    });
                }

                var signatureDateOnEdit = getSignatureDateFieldOnEdit();
                var signatureOnEdit = getSignatureFieldOnEdit();
                // Without update or create rights on the signature field, the signature date
                // control is treated as absent. That both allows submit in more cases and hides
                // the sign button.
                if (!_metadataProvider.IsFieldUpdateOrCreatable("order__v", "signature__v")) { signatureDateOnEdit = null; }

                var submitAction = describeLayoutActions.FirstOrDefault(x => x.Name == "submit__v");
                // Submit is offered only when no signature control that is present is required.
                // The null checks make the dereferences safe: the second clause is reached only
                // when both are not null, so signatureOnEdit is set there. Example: signature date
                // control absent and signature control present with Required false gives submit;
                // if either present control is required, there is no submit.
                if (submitAction != null && 
                    ((signatureDateOnEdit == null && signatureOnEdit == null) || 
                    (signatureDateOnEdit == null && !signatureOnEdit.Required) || 
                    (signatureOnEdit == null && !signatureDateOnEdit.Required) || 
                    (signatureDateOnEdit != null && signatureOnEdit != null && !signatureDateOnEdit.Required && !signatureOnEdit.Required))){

                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "submit__v",
                        IsCustom = true,
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_SUBMIT, O.MSG_CAT_COMMON, "Submit")
                    });
                }
                //Always show the action even the contant field is required but not on layout
                if (signatureDateOnEdit != null)
                {
                    // Sign depends only on the signature date control surviving the permission
                    // check above, whether or not that field is required.
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "sign__v",
                        IsCustom = true,
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_TABLET_SIGN, O.MSG_CAT_TABLET, "Sign")
                    });
                }

                var copyAction = describeLayoutActions.FirstOrDefault(x => x.Name == "copy__v");
                if (copyAction != null)
                {                    
                    // The layout's copy__v action is re-exposed as clone__v, with its label looked
                    // up under the copy__v key.
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "clone__v",
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("copy__v", O.MSG_CAT_VAULTCRM_COMMON, "Copy")
                    });
                }

            }
            else
            {                
                // Same rule as in view mode but based on layout flags. Example: neither signature
                // field on the layout gives submit. Date on the layout and not required, with the
                // signature absent, passes the third clause. Date required with the signature
                // absent matches no clause, so submit is not added.
                if (Layout.Actions.FirstOrDefault(x => x.Name == "submit__v") != null &&
                ((!IsSignatureDateOnLayout && !IsSignatureOnLayout ) || 
                (IsSignatureDateOnLayout && IsSignatureOnLayout && !IsSignatureDateRequired && !IsSignatureRequired) || 
                ((!IsSignatureOnLayout && !IsSignatureDateRequired) || (!IsSignatureDateOnLayout && !IsSignatureRequired))))
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "submit__v",
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_SUBMIT, O.MSG_CAT_COMMON, "Submit")
                    });
                }                

                // Unlike view mode, sign here requires the signature date field to be on the
                // layout as well as the signature field being updatable or creatable.
                if (IsSignatureDateOnLayout && _metadataProvider.IsFieldUpdateOrCreatable("order__v", "signature__v"))
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "sign__v",
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_TABLET_SIGN, O.MSG_CAT_TABLET, "Sign")
                    });
                }

                // Save and cancel are always added in edit mode, in this order after submit and
                // sign.
                DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                {
                    Name = "save__v",
                    Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_SAVE, O.MSG_CAT_COMMON, "Save")
                });
                DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                {
                    Name = "cancel__v",
                    Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_CANCEL, O.MSG_CAT_COMMON, "Cancel")
                });

                // Custom navigation entries for the header and product-selection views of the
                // order page.
                DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                {
                    Name = "orderheader__v",
                    IsCustom = true,
                    Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("ORDER_HEADER", "ORDER_MANAGEMENT", "Order Header")
                });
                DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                {
                    Name = "orderlines__v",
                    IsCustom = true,
                    Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_OM_SEL_PRODUCTS, "ORDER_MANAGEMENT", O.MSG_OM_SEL_PRODUCTS_DEF)
                });
                // The report button is offered only when the html_report__v object can be
                // described.
                if (_metadataProvider.GetDescribeObjectResult("html_report__v") != null)
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "orderreport__v",
                        IsCustom = true,
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_OM_ORDERS_REPORT, O.MSG_CAT_ORDER_MANAGEMENT, "Report")
                    });
                }

                // Add attachment button -- to left
                if (IsAttachmentOnLayout && SeltaVo.Utils.PhotoAttachmentHelpers.IsPhotoAttachmentEnabled())
                {
                    // Inserted at index 0 after the other buttons have been added, so it ends up
                    // first in the list.
                    DescribeLayoutActions.Insert(0, new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "addattachment__v",
                        Label = AttachmentAndContentDocumentUtil.GetAddAttachmentLabel()
                    });
                }
                if (IsContractOnLayout)
                {
                    var contractObj = _metadataProvider.GetDescribeObjectResult("contract__v");
                    // A contract button needs the contract object to be describable and
                    // layoutable, and it uses that object's label.
                    if (contractObj != null && contractObj.Layoutable)
                    {
                        DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                        {
                            Name = "contract__v",
                            IsCustom = true,
                            Label = contractObj.Label
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds the action list without base actions: the list is cleared first. Edit mode adds
        /// the same buttons as InitDescribeLayoutActions. View mode adds edit and delete buttons on
        /// top of void, submit, sign and clone.
        /// </summary>
        protected override void InitLegacyDetailButtons()
        {
            DescribeLayoutActions.Clear();
            if (ViewMode)
            {
                var describeLayoutActions = this.Layout.Actions;
                var voidAction = describeLayoutActions.FirstOrDefault(x => x.Name == "void__v");
                if (voidAction != null && _metadataProvider.CanUpdate("order__v", true))
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "void__v",
                        IsCustom = true,
                        Label = voidAction.Label
                    });
                }

                var signatureDateOnEdit = getSignatureDateFieldOnEdit();
                var signatureOnEdit = getSignatureFieldOnEdit();
                // Dropping the signature date control here changes both the submit test and
                // whether sign is shown, as in InitDescribeLayoutActions.
                if (!_metadataProvider.IsFieldUpdateOrCreatable("order__v", "signature__v")) { signatureDateOnEdit = null; }

                var submitAction = describeLayoutActions.FirstOrDefault(x => x.Name == "submit__v");
                // Both present controls must be optional for submit. Each dereference happens only
                // after a clause has shown that control is not null.
                if (submitAction != null && 
                    ((signatureDateOnEdit == null && signatureOnEdit == null) || 
                    (signatureDateOnEdit == null && !signatureOnEdit.Required) || 
                    (signatureOnEdit == null && !signatureDateOnEdit.Required) || 
                    (signatureDateOnEdit != null && signatureOnEdit != null && !signatureDateOnEdit.Required && !signatureOnEdit.Required)))
                {

                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "submit__v",
                        IsCustom = true,
                        Label =  SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_SUBMIT, O.MSG_CAT_COMMON, "Submit")
                    });
                }
                //Always show the action even the contant field is required but not on layout
                if (signatureDateOnEdit != null)
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "sign__v",
                        IsCustom = true,
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_TABLET_SIGN, O.MSG_CAT_TABLET, "Sign")
                    });
                }

                var copyAction = describeLayoutActions.FirstOrDefault(x => x.Name == "copy__v");
                if (copyAction != null)
                {                    
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "clone__v",
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("copy__v", O.MSG_CAT_VAULTCRM_COMMON, "Copy")
                    });
                }

                // Edit and delete depend only on object-level permissions for order__v, not on the
                // layout's actions.
                if (_metadataProvider.CanUpdate("order__v", true))
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "edit__v",
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_EDIT, O.MSG_CAT_COMMON, "Edit")
                    });
                }
                if (_metadataProvider.CanDelete("order__v"))
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "delete__v",
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_DELETE, O.MSG_CAT_COMMON, "Delete")
                    });
                }
            }
            else
            {                
                // Same submit rule as the edit-mode branch of InitDescribeLayoutActions. For
                // example, the signature on the layout and required with the date absent matches
                // no clause.
                if (Layout.Actions.FirstOrDefault(x => x.Name == "submit__v") != null &&
                ((!IsSignatureDateOnLayout && !IsSignatureOnLayout) ||
                 (IsSignatureDateOnLayout && IsSignatureOnLayout && !IsSignatureDateRequired && !IsSignatureRequired) ||
                 ((!IsSignatureOnLayout && !IsSignatureDateRequired) || (!IsSignatureDateOnLayout && !IsSignatureRequired))))
                {

                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "submit__v",
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_SUBMIT, O.MSG_CAT_COMMON, "Submit")
                    });
                }                

                if (IsSignatureDateOnLayout && _metadataProvider.IsFieldUpdateOrCreatable("order__v", "signature__v"))
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "sign__v",
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_TABLET_SIGN, O.MSG_CAT_TABLET, "Sign")
                    });
                }

                DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                {
                    Name = "save__v",
                    Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_SAVE, O.MSG_CAT_COMMON, "Save")
                });
                DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                {
                    Name = "cancel__v",
                    Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_COMMON_CANCEL, O.MSG_CAT_COMMON, "Cancel")
                });

                DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                {
                    Name = "orderheader__v",
                    IsCustom = true,
                    Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("ORDER_HEADER", "ORDER_MANAGEMENT", "Order Header")
                });
                DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                {
                    Name = "orderlines__v",
                    IsCustom = true,
                    Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_OM_SEL_PRODUCTS, "ORDER_MANAGEMENT", O.MSG_OM_SEL_PRODUCTS_DEF)
                });
                if (_metadataProvider.GetDescribeObjectResult("html_report__v") != null)
                {
                    DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "orderreport__v",
                        IsCustom = true,
                        Label = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(O.MSG_OM_ORDERS_REPORT, O.MSG_CAT_ORDER_MANAGEMENT, "Report")
                    });
                }

                // Add attachment button -- to left
                if (IsAttachmentOnLayout && SeltaVo.Utils.PhotoAttachmentHelpers.IsPhotoAttachmentEnabled())
                {
                    // Placed at the front of the list, before the buttons already added.
                    DescribeLayoutActions.Insert(0, new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                    {
                        Name = "addattachment__v",
                        Label = AttachmentAndContentDocumentUtil.GetAddAttachmentLabel()
                    });
                }
                if (IsContractOnLayout)
                {
                    var contractObj = _metadataProvider.GetDescribeObjectResult("contract__v");
                    if (contractObj != null && contractObj.Layoutable)
                    {
                        DescribeLayoutActions.Add(new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction
                        {
                            Name = "contract__v",
                            IsCustom = true,
                            Label = contractObj.Label
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Only the order line related list gets the order-specific config, built for the order
        /// line object type. Every other related object falls through to the base.
        /// </summary>
        internal override DescribeRelatedListConfig CreateRelatedListConfig(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutRelatedObjectSection section)
        {
            if (section.RelatedObject == "order_line__v")
            {
                // Reads OrderLineRecordType.id, so Init must have set that type before an order
                // line section arrives; a null type throws here.
                var relatedList = new DescribeOrderLineRelatedListByChildPage(this, OrderLineRecordType.id);
                relatedList.InitializeRelatedlistFromMetadata(section);
                return relatedList;
            }
            else
            {
                return base.CreateRelatedListConfig(section);
            }
        }

        /// <summary>
        /// The view model argument is ignored; the page is built from this configuration alone.
        /// </summary>
        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            return new LiveApi(this);
        }

        /// <summary>
        /// Looks up the field control through GetDescrFieldControl; the result may be null, and the
        /// action builders treat null as meaning there is no such control.
        /// </summary>
        private DescribeFieldConfig getSignatureDateFieldOnEdit()
        {
            return GetDescrFieldControl("signature_date__v");
        }

        private DescribeFieldConfig getSignatureFieldOnEdit()
        {
            return GetDescrFieldControl("signature__v");
        }

        /// <summary>
        /// The view model must be a VMOrder: with any other type the as cast yields null and the
        /// property assignment throws.
        /// </summary>
        public override void InitViewModel(VMBase vm)
        {
            base.InitViewModel(vm);
            (vm as VMOrder).OrderLineRecordType = (Model.MObjectType)OrderLineRecordType;
        }

        /// <summary>
        /// Works out the order line object type before base.Init(), so it is already set for any
        /// work the base initialization does.
        /// </summary>
        internal override void Init()
        {
            // Maps the order's object type id to its API name, accepting any object type. The
            // fallback lookup then finds the matching order_line__v type.
            var apiObjectName = _metadataProvider.GetObjectTypeApiNameById(base.ObjectType, "order__v", ObjectTypeFilter.AnyObjectType);
            OrderLineRecordType = _metadataProvider.GetObjectTypeByApiWithFallback(apiObjectName, "order_line__v");
            base.Init();

            if (!ViewMode)
            {
                // Runs after base.Init() and only in edit mode, so WholeSalerFieldControl stays
                // null in view mode.
                WholeSalerFieldControl = GetDescrFieldControl("wholesaler__v");
            }
        }

        /// <summary>
        /// True when at least one section carries the billing and shipping fields signal; false
        /// when there are no sections.
        /// </summary>
        public bool HasAddressSectionSignal()
        {
            return VSections.Any(x => x.SectionSignals.Contains(global::Metadata.SectionSignalType.Billing_Shipping_Fields));
        }

        /// <summary>
        /// Both conditions must hold: new split mode must be enabled on the order model, and
        /// "delivery_date__v" must have been added to NewSplitFieldFlags.
        /// </summary>
        public bool IsNewSplitAvailable() => Model.OrderManagement.MOrder.NewSplitModeEnabled() && NewSplitFieldFlags.Contains("delivery_date__v");
    }
}
