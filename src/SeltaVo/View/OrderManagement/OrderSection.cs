/*
 * Builds one section of an order page. CreateTortenexPageField maps field names to order-specific
 * page fields and drops some fields depending on signing, view mode and split mode. It then
 * applies read-only overrides for signing, for delivery orders and for suspended multi-call
 * orders. ToRender hides no-print sections while signing. BuildMultiPartElements lays the fields
 * out in a grid until it reaches an OrderZvodDeliveryPageField. At that point it closes that grid,
 * adds one delivery-date row for each possible date and an add-delivery row, and starts a new grid
 * for the remaining fields. It returns the parts in display order.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Controls.OrderManagement;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.NewSplitHeader;
using Expander = SeltaVo.View.Controls.Expander;
using Tortenex.CrmDesktop.Common.Features;
using static SeltaVo.Model.OrderManagement.MOrder;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderSection : TortenexSection
    {
        public OrderSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }

        /// <summary>
        /// Returning null omits the field from the section, and it also skips the default creation
        /// and the read-only pass at the end of the method.
        /// </summary>
        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            VMOrder viewModel = ParentPage.DataContext as VMOrder;

            TortenexPageField newField = null;
            // Names that are not listed here, and the disclaimer group below when it is shown,
            // leave newField null and fall through to the base creation.
            switch (descrField.DescribeField.DefnField.Name)
            {
                case "assortment__v":
                    newField = new OrderAssortmentPageField(descrField);
                    break;
                case "price_book__v":
                    newField = new OrderPriceBookPageField(descrField);
                    break;
                case "delivery_location__v":
                    newField = new OrderAccountPartnerDeliveryLocationPageField(descrField);
                    break;
                case "wholesaler_account_partner__v":
                    newField = new OrderAccountPartnerWholeSalerPageField(descrField);
                    break;
                case "payer__v":
                    newField = new OrderAccountPartnerPayerPageField(descrField);
                    break;
                case "delivery_date__v":
                    //--skips delivery date fields in the layout, but uses the values.
                    if (descrField.IsControlField)
                    {
                        // In edit mode without the new split mode, the control field is left out
                        // entirely.
                        if (viewModel.IsEditMode() && !MOrder.NewSplitModeEnabled())
                            return null;
                        newField = base.CreateTortenexPageField(descrField);
                        //The control is just there to add the date pickers in a field,
                        //It must span the entire cell so the add buttons placement works as expected
                        if (MOrder.NewSplitModeEnabled() && !viewModel.Order.delivery_order__v)
                            descrField.SpanAllColumns = true;
                        else
                            descrField.SpanAllColumns = false;
                        // The flag is set on the section rather than on the field, so a single
                        // delivery-date control field makes the whole section multipart for a
                        // non-delivery order.
                        if (!viewModel.Order.delivery_order__v)
                            IsMultipartPartSection = true;

                    }
                    else
                    {
                        // A non-control delivery date field gets its own page field type instead
                        // of being skipped.
                        newField = new OrderDeliveryDatePageField(descrField);
                    }
                    
                    break;
                case "billing_address__v":
                    newField = new OrderBillingAddress(descrField);
                    break;
                case "ship_to_address__v":
                    newField = new OrderShipAddress(descrField);
                    break;
                case "object_type__v":

                    newField = new OrderRecordTypePageField(descrField, viewModel);
                    // Two-way only when editing and there is an actual choice; with a single order
                    // type the binding mode stays as the base set it.
                    if (viewModel.IsEditMode() && viewModel.OrderTypes.Count > 1)
                    {
                        newField.PageFieldBinding.Mode = BindingMode.TwoWay;
                    }
                    break;
                case "order_campaign__v":
                    newField = new OrderCampaignPageField(descrField);
                    break;
                case "order_date__v":
                    newField = new OrderDatePageField(descrField);
                    break;
                case "wholesaler__v":
                    newField = new OrderWholeSalerPageField(descrField);
                    break;
                case "order_discount__v":
                    newField = new OrderDiscountPageField(descrField);
                    break;
                case "payment__v":
                    newField = new OrderPaymentPageField(descrField);
                    break;
                case "signature__v":
                    // The signature field appears only in view mode and only when the order is not
                    // being signed.
                    if (viewModel.ForSign || !ParentPage.ViewMode)
                        return null;
                    newField = new TortenexSignaturePageField(descrField);
                    break;
                case "disclaimer__v":
                case "request_receipt__v":
                case "signature_date__v":
                    // Under the same condition as the signature, these fields break out with
                    // newField still null, so the base creates them; in every other case they are
                    // omitted.
                    if(!viewModel.ForSign && ParentPage.ViewMode)
                        break;
                    return null;

                case "contract__v":
                    newField = new OrderContractPageField(descrField);
                    break;
                case "account__v":
                    newField = new OrderAccountPageField(descrField);
                    break;
                case "wholesaler_priority__v":
                    newField = base.CreateTortenexPageField(descrField);
                    if (viewModel.IsEditMode())
                    {
                        // While editing, the wholesaler priority is always shown read-only.
                        newField.VMField.ReadOnly = true;
                    }
                    break;
            }

            // If we haven't already gotten an instance of a newField, use the parent to create the default instance
            if (newField == null)
                newField = base.CreateTortenexPageField(descrField);

            // The base creation can still return null, so the overrides below run only for a real
            // field.
            if(newField is not null)
            {
                // Signing locks every field, and it also locks the matching VMFields entry by
                // name, so code that reads the view model's fields sees the same state.
                if (viewModel.ForSign)
                {
                    newField.VMField.ReadOnly = true;
                    if (viewModel.VMFields.ContainsKey(newField.VMField.DescribeControl.DefnField.Name))
                        viewModel.VMFields[newField.VMField.DescribeControl.DefnField.Name].ReadOnly = true;

                }
                else if (viewModel.Order.delivery_order__v)
                {
                    // On a delivery order, only the names in DeliveryOrderReadOnlyFields are
                    // locked; other fields keep their own setting.
                    if (VMOrder.DeliveryOrderReadOnlyFields.Contains(descrField.DescribeField.DefnField.Name))
                    {
                        newField.VMField.ReadOnly = true;
                    }
                }
                else if (viewModel.VMState == eObjectState.MultiCallObjSUSPENDED && descrField.DefnField.Name == "account__v")
                {
                    //this is a condtional, because we don't want to remove the explicit isReadonly attribute
                    //otherwise the description translation doesn't complete properly
                    newField.VMField.ReadOnly = false;
                }
            }

            return newField;
        }

        internal override Visibility ToRender()
        {
            Visibility visible = base.ToRender();
            // This applies only when the base would show the section and the order is being
            // signed; a section whose config is not an order section config is never collapsed
            // here.
            if (visible == Visibility.Visible && (ParentPage.DataContext as VMOrder).ForSign)
            {
                DescribeOrderSectionConfig describeOrderSectionConfig = DescribeSection as DescribeOrderSectionConfig;
                if (describeOrderSectionConfig != null)
                {
                    if (describeOrderSectionConfig.HasNoPrint)
                    {
                        return Visibility.Collapsed;
                    }
                }
            }
            return visible;
        }

        /// <summary>
        /// Without a split control field this yields one element: the section grid, or an expander
        /// around it. With a split control field it yields, in order, the first part, one grid per
        /// possible delivery date, the add-delivery grid and a closing grid for the remaining
        /// fields.
        /// </summary>
        public override List<object> BuildMultiPartElements(Thickness margin, VMBase dataContext = null, bool showBorders = true, Tortenex.CrmDesktop.Common.Features.TypographyThemeResourceKey headerTypographyKey = Tortenex.CrmDesktop.Common.Features.TypographyThemeResourceKey.SectionHeader)
        {
            var toReturnObjects = new List<object>();

            // This is null when dataContext is not a VMOrder; it is only used once the split
            // control field is reached.
            VMOrder viewModel = dataContext as VMOrder;
            section.Margin = margin;
            // Span-all controls get the page width minus the horizontal margins; for example, a
            // width of 800 with 20 on each side gives 760.
            double pageWidth = ParentPage.PageWidth - (margin.Left + margin.Right);
            
            if (dataContext != null)
                section.DataContext = dataContext;

            // Resets the renderer and columns so fields from an earlier build are not laid out
            // again.
            _sectionRender.Reset();
            SetupGridColumns(pageWidth);

            VMFields.Clear();
            bool hasSubsection = false;
            foreach (var pageField in PageFields)
            {
                if (!pageField.DisplayNone)
                {
                    if (pageField.IsSpacer)
                    {
                        _sectionRender.RenderSpacer();
                    }
                    else if (!(pageField is OrderZvodDeliveryPageField))
                    {
                        // A span-all field gets only a control sized to the full width and no
                        // label; this is how the delivery-date control field gets room for its add
                        // buttons.
                        if (pageField.GetDescribe().SpanAllColumns)
                        {
                            pageField.ControlWidth = pageWidth;
                            FrameworkElement control = pageField.CreateControl();
                            if (control != null)
                            {
                                _sectionRender.RenderSpanColumnControl(pageField, control);
                            }
                        }
                        else
                        {
                            pageField.ControlWidth = ControlWidth;
                            pageField.LabelWidth = LabelWidth;

                            FrameworkElement control = pageField.CreateControl();
                            FrameworkElement label = pageField.CreateLabel();

                            // A field that yields neither a label nor a control takes up no grid
                            // cell.
                            if (label != null || control != null)
                            {
                                _sectionRender.RenderField(pageField, label, control);
                            }
                        }
                    }
                    else
                    {
                        // Finishes the layout of the first part before it is emitted ahead of the
                        // split rows.
                        _sectionRender.OrganizeFields();
                        // An empty first part loses its top and bottom margins, so it adds no
                        // blank space above the rows.
                        if (section.Children.Count == 0)
                            section.Margin = new Thickness(margin.Left, 0, margin.Right, 0);

                        if (!DescribeSection.UseHeading)
                        {
                            toReturnObjects.Add(section);
                        }
                        else
                        {
                            Expander expander = new Expander(DescribeSection.Title, section, DescribeSection.SectionHeaderButtonInfo, ParentPage.DataContext, showBorders, headerTypographyKey, true);
                            // Only the top corners are rounded, and the bottom border is dropped,
                            // so the date rows below join the expander into one box.
                            expander.ExpanderPanel.CornerRadius = new CornerRadius(7, 7, 0, 0);
                            if (showBorders)
                            {
                                expander.ExpanderPanel.BorderThickness = new Thickness(1, 1, 1, 0);
                            }
                            toReturnObjects.Add(expander);
                        }
                        // One row is built for each possible delivery date; rows without a date
                        // are collapsed by the bindings below.
                        var maxDates = GetMaxDeliveryDates();

                        // Use same VM that navigation page uses
                        var splitHeaderVM = new VMSplitHeader(viewModel, viewModel.IsEditMode() ? viewModel.ForSign : true);
                        // The split header view model is created once and shared by every date row
                        // and by the add-delivery control.
                        for (int i = 0; i < maxDates; i++)
                        {
                            var splitGrid = new Grid();
                            splitGrid.Padding = new Thickness(margin.Left, 0, margin.Right, 0);
                            splitGrid.Background = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorBackground1);
                            if (showBorders)
                            {
                                splitGrid.BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorNeutral30);
                                splitGrid.BorderThickness = new Thickness(1, 0, 1, 0);
                            }
                            splitGrid.DataContext = splitHeaderVM;
                            var splitDateView = new NewSplitDateView();
                            // Binds row i's DataContext to item i of Dates through the converter;
                            // for example, the third row (i = 2) shows the third date.
                            var vmDeleteBinding = new Binding()
                            {
                                Path = new PropertyPath("Dates"),
                                Converter = new IndexToItemConverter(),
                                ConverterParameter = i
                            };
                            splitDateView.SetBinding(FrameworkElement.DataContextProperty, vmDeleteBinding);

                            // With no path, this binds to the view's own DataContext, which is the
                            // item picked above; the fallback collapses the row when no value can
                            // be produced.
                            var visibilityBinding = new Binding()
                            {
                                Converter = new ObjectToVisible(),
                                FallbackValue = Visibility.Collapsed
                            };
                            splitDateView.SetBinding(FrameworkElement.VisibilityProperty, visibilityBinding);

                            splitGrid.Children.Add(splitDateView);

                            toReturnObjects.Add(splitGrid);
                        }
                        // The add-delivery row comes after all the date rows and continues the
                        // side borders of the box.
                        var addDeliveryGrid = new Grid();
                        addDeliveryGrid.Background = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorBackground1);
                        if (showBorders)
                        {
                            addDeliveryGrid.BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorNeutral30);
                            addDeliveryGrid.BorderThickness = new Thickness(1, 0, 1, 0);
                        }
                        addDeliveryGrid.Padding = new Thickness(margin.Left, 0, margin.Right, 0);
                        var addDeliveryControl = new NewSplitAddDelivery();
                        addDeliveryControl.DataContext = splitHeaderVM;
                        addDeliveryGrid.Children.Add(addDeliveryControl);
                        toReturnObjects.Add(addDeliveryGrid);

                        // SECOND PART
                        section = new Grid();
                        // The new grid has bottom padding but no top padding, so it continues
                        // directly below the add-delivery row.
                        section.Padding = new Thickness(margin.Left, 0, margin.Right, margin.Bottom);
                        _sectionRender.Reset();
                        SetupGridColumns(pageWidth);
                        // Makes the remaining fields close the box as a plain grid instead of
                        // being wrapped in a second expander.
                        hasSubsection = true;
                    }
                }
            }
            // Lays out the fields collected after the split, or all of the fields when there was
            // no split.
            _sectionRender.OrganizeFields();
            // The bottom corners, bottom border and MinHeight of 7 close the box even when no
            // fields follow the split.
            if (!DescribeSection.UseHeading || hasSubsection)
            {
                section.CornerRadius = new CornerRadius(0, 0, 7, 7);
                section.MinHeight = 7;
                section.Background = ResourceLookup.GetThemeBrush(Tortenex.CrmDesktop.Common.Features.ColorThemeResourceKey.ColorBackground1);
                if (showBorders)
                {
                    section.BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorNeutral30);
                    section.BorderThickness = new Thickness(1, 0, 1, 1);
                }
                toReturnObjects.Add(section);
            }
            else
            {
                // With a heading and no split, the whole section becomes a single expander.
                section.Margin = margin;
                toReturnObjects.Add(new Expander(DescribeSection.Title, section, DescribeSection.SectionHeaderButtonInfo, ParentPage.DataContext, showBorders, headerTypographyKey, true));
            }


            return toReturnObjects;
        }
    }
}
