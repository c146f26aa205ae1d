/*
 * Configures each field of an order line section: CreateDescribeFieldConfig hides some fields and
 * ties the rest to view-model flags that decide when they can be edited, while BuildPageFields
 * inserts discount control placeholders when new split mode is on. The enable bindings carry only
 * a path, so they resolve against the data context of the rendered control. CreateTortenexSection
 * hands this config to OrderLineSection for display.
 */
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.OrderManagement;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model.OrderManagement;
using Metadata;

namespace SeltaVo.View.Metadata.OrderManagement
{
    internal class DescribeOrderLineSection : DescribeSectionConfig
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Fields never shown in an order line section, matched by exact API name.
        /// </summary>
        private IReadOnlySet<string> _hiddenFields = new HashSet<string>()
        {
            "zvod_Product_Grouping_vod__c",
            "bundle_pack_name__v",
            "name__v",
            "order__v",
            "local_currency__sys",
            "modified_by__v",
            "modified_date__v",
            "created_by__v",
            "created_date__v"
        };

        public DescribeOrderLineSection(DescribePageConfigBase parentPage, DescribeLayoutSection section)
            : base(parentPage, section)
        {
        }

        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // No config is created for a field in the hidden set, a name ending in corpv__sys, a
            // custom __c long text field, or a special discount delivery field while delivery
            // discount rules are off.
            if (_hiddenFields.Contains(field.Name) || field.Name.EndsWith("corpv__sys") ||
                (field.Name.EndsWith("__c") && (field.Type == FieldType.LongText || field.Type == FieldType.LongText)) ||
                (MOrderLine.SpecialDiscountDeliveryFields.Contains(field.Name) &&
                !MOrder.AreDeliveryDiscountRulesEnabled()))
            {
                return null;
            }

            // The base config is built first so the switch below only adjusts it; a binding
            // already set there survives the default branch.
            DescribeFieldConfig fieldConfig = base.CreateDescribeFieldConfig(field, item, section);

            // Each editable price, discount and payment field binds its enabled state to its own
            // flag, e.g. net_price__v and line_discount__v both follow CanEditDiscountNow;
            // quantity and free goods also refuse negative numbers.
            switch (field.Name)
            {
                case "quantity__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEdit") };
                    fieldConfig.AllowNegativeNumber = false;
                    break;

                // price
                case "net_price__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEditDiscountNow") };
                    break;

                // Discounts
                case "line_discount__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEditDiscountNow") };
                    break;
                case "free_goods__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEditFreeGoodsNow") };
                    fieldConfig.AllowNegativeNumber = false;
                    break;
                case "brand_discount__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEditBrandDiscountNow") };
                    break;
                case "group_discount__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEditGroupDiscountNow") };
                    break;

                // Payments
                case "payment__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEditPaymentNow") };
                    break;
                case "payment_brand__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEditBrandPaymentNow") };
                    break;
                case "payment_group__v":
                    fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("CanEditGroupPaymentNow") };
                    break;
                default:
                    // Order matters: fields in the read-only lists are locked before any binding
                    // is considered, dependent picklists follow a per-field indexer entry, and any
                    // other field without a binding from the base config becomes editable only
                    // once it is AddedToOrder.
                    if (MOrderLine.OrderLineReadOnlyFields.Contains(field.Name))
                    {
                        fieldConfig.ReadOnly = true;
                    }
                    else if (MOrderLine.SuggestedRetailFields.Contains(field.Name))
                    {
                        fieldConfig.ReadOnly = true;
                    }
                    else if (MOrderLine.GetZvodOrderLinePullInFields().ContainsKey(field.Name))
                    {
                        fieldConfig.ReadOnly = true;
                    }
                    else if (fieldConfig.DefnField.DependentPicklist)
                    {
                        fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath($"DependentPicklistEnabled[{fieldConfig.DefnField.Name}]") };
                    }
                    else if (fieldConfig.EnableBinding == null)
                    {
                        fieldConfig.EnableBinding = new Binding { Path = new Microsoft.UI.Xaml.PropertyPath("AddedToOrder") };
                    }
                    break;

            }

            return fieldConfig;
        }

        protected override List<DescribeBaseConfig> BuildPageFields(DescribeLayoutDetailSection detailSection)
        {
            List<DescribeBaseConfig> pageFields = new List<DescribeBaseConfig>();
            // Computed once per section: whether free_goods__v is on the view or the edit layout
            // for this object type, chosen by the parent page's view mode.
            var isFieldOnLayouts = ParentPage.ViewMode ?
                _metadataProvider.IsFieldOnViewLayout("order_line__v", ParentPage.ObjectType, "free_goods__v") :
                _metadataProvider.IsFieldOnEditLayout("order_line__v", ParentPage.ObjectType, "free_goods__v");
            const string chosenSectionDropdownSelectionPlacholder = "NewSplitSection";
            const string chosenFreeGoodsPlacholder = "NewSplitFreeGoods";

            foreach (var pageField in base.BuildPageFields(detailSection))
            {
                pageFields.Add(pageField);

                // In new split mode a read-only PODDiscounts control with an empty label is
                // inserted right after quantity__v.
                if (pageField.GetFieldName() == "quantity__v" && MOrder.NewSplitModeEnabled())
                {
                    var nsDiscCtrlFld = new DescribeFieldConfig(new Field()
                    {
                        Name = chosenSectionDropdownSelectionPlacholder,
                        Type = FieldType.String,
                        IsCustom = true,
                        Label = string.Empty
                    },
                                                              null,
                                                              this)
                    {
                        ReadOnly = true
                    };
                    nsDiscCtrlFld.DescribeField.CtrlType = global::Metadata.ControlType.PODDiscounts;
                    pageFields.Add(nsDiscCtrlFld);
                }
                else
                {
                    // The free goods placeholder goes after free_goods__v, or after
                    // free_goods_rule__v when free_goods__v is not on the layout; for layout
                    // [quantity__v, free_goods_rule__v, net_price__v] without free_goods__v the
                    // result is [quantity__v, NewSplitSection, free_goods_rule__v,
                    // NewSplitFreeGoods, net_price__v].
                    if (MOrder.NewSplitModeEnabled()
                        && ((!isFieldOnLayouts
                            && pageField.GetFieldName() == "free_goods_rule__v")
                            || pageField.GetFieldName() == "free_goods__v")
                    )
                    {
                        var nsDiscCtrlFld = new DescribeFieldConfig(new Field()
                        {
                            Name = chosenFreeGoodsPlacholder,
                            Type = FieldType.String,
                            IsCustom = true,
                            Label = string.Empty
                        },
                         null,
                         this)
                        {
                            ReadOnly = true
                        };
                        nsDiscCtrlFld.DescribeField.CtrlType = global::Metadata.ControlType.PODDiscounts;
                        pageFields.Add(nsDiscCtrlFld);
                    }
                }
            }
            return pageFields;
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new OrderLineSection(tortenexPage, this);
        }
    }
}
