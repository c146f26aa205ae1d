/*
 * Builds the delivery-split section of an order line on the order page and runs the wizard that
 * adds or edits one delivery date. CreateControlInstance lays out a grid with a read-only header
 * of quantities, one editable quantity row per delivery date of the parent order, and an Add
 * Delivery button. The button and a row's edit action both lead to ShowSplitWizard, which picks or
 * appends a DeliveryDate, fills in defaults and hands a set of picker and date controls to the
 * ExtPanel's split mode. The panel's finish and cancel events reach this class through the
 * ExtPanel setter. Finishing a new delivery grows each order line and the grid by one split;
 * canceling drops the appended date. _tempDate and _newDate carry the date being worked on from
 * the wizard through date validation to those handlers, so a session has to start in
 * ShowSplitWizard before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Media = Microsoft.UI.Xaml.Media;
using Automation = Microsoft.UI.Xaml.Automation;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.OrderManagement
{
    /// <summary>
    /// Page field with no label, VM field or describe config of its own (see the overrides near the
    /// end); everything it shows comes from the grid built in CreateControlInstance. The ExtPanel
    /// property ties it to the panel's split mode, whose finish and cancel events drive the
    /// handlers below.
    /// </summary>
    internal class OrderLineNewSplitFieldsPageField : TortenexPageField, Controls.IDataEntryExtPanelSupport
    {
        #region Private Members

        /// <summary>
        /// Resolved from the service locator when the instance is created. It is used for field
        /// definitions, which decide whether a control or default applies at all, and for
        /// edit-layout checks on the order's record type.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        /// <summary>
        /// Created once, since CreateControlInstance only builds it while it is null. It also
        /// anchors the warnings shown during split mode, and it is collapsed once the order reaches
        /// its maximum delivery count.
        /// </summary>
        private Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton _addDeliveryBtn;
        /// <summary>
        /// Holds the Add Delivery button. Its background takes the split-mode brush while the
        /// wizard runs and is cleared on finish or cancel; SplitModeFinished moves it to the row
        /// below the newest split.
        /// </summary>
        private Grid _buttonContainer;
        /// <summary>
        /// Root grid returned by CreateControlInstance. SplitModeFinished inserts new rows into it
        /// and uses it as the key into ExtPanel.mapParentChild when it rebuilds navigation.
        /// </summary>
        private Grid _mainGrid;
        /// <summary>
        /// Delivery-window rules and the minimum-window rule of the parent order, loaded in
        /// CreateControlInstance after its early returns. GetErrorsForDate reads both, so they stay
        /// unset if the control was never built.
        /// </summary>
        private List<ViewModel.OrderManagement.OrderRule> _orderDeliveryWindowRule;
        private ViewModel.OrderManagement.OrderRule _orderDeliveryMinWindowRule;
        /// <summary>
        /// The delivery date of the current split-mode session: an existing entry of the order's
        /// DeliveryDates when editing, or a new one already appended to that list when adding.
        /// Picker controls bind to it two-way, so their choices land on it directly.
        /// </summary>
        private DeliveryDate _tempDate;
        /// <summary>
        /// True when ShowSplitWizard appended _tempDate. It decides whether cancel removes the
        /// date, whether finish pads every line with a new split, and whether pickers that are
        /// already preset get skipped.
        /// </summary>
        private bool _newDate;

        #endregion

        #region Construction

        public OrderLineNewSplitFieldsPageField(Metadata.DescribeFieldConfig descr)
            : base(descr)
        {
            DisplayNone = true;
        }

        /// <summary>
        /// Nothing is prepared per section; all state is set up in CreateControlInstance.
        /// </summary>
        internal override void InitPageField(TortenexSection section)
        {

        }

        /// <summary>
        /// Returns null, so nothing is shown, unless the data context is an order line whose parent
        /// order is not a delivery order and whose page config lists delivery_date__v among its
        /// new-split fields. Otherwise the grid gets one Auto row each for the header, every
        /// existing delivery date and the button container, in that order, with rowIndex counting
        /// them. Example: two dates below the maximum give row 0 header, rows 1 and 2 splits, row 3
        /// button.
        /// </summary>
        internal override FrameworkElement CreateControlInstance()
        {
            ViewModel.OrderManagement.OrderLine.VMOrderLine orderLine = GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine;
            if (orderLine == null || orderLine.Parent == null)
            {
                return null;
            }

            if (orderLine.Parent.Order.delivery_order__v)
            {
                return null;
            }

            Metadata.OrderManagement.DescribeOrderPageConfig orderPage = orderLine.Parent.DescrPageControl as Metadata.OrderManagement.DescribeOrderPageConfig;
            if (!orderPage.NewSplitFieldFlags.Contains("delivery_date__v"))
            {
                return null;
            }

            _mainGrid = new Grid()
            {
                Name = "MainSplitStack",
            };

            // Cached here for GetErrorsForDate, which validates dates entered later in split mode.
            _orderDeliveryWindowRule = orderLine.Parent.Rules.GetOrderDeliveryWindow();
            _orderDeliveryMinWindowRule = orderLine.Parent.Rules.GetOrderMinimumWindow();
            int rowIndex = 0;

            // The header with the delivery quantity, remaining and bundle-split totals appears
            // only once there is at least one delivery; SplitModeFinished adds it when the first
            // split is created.
            if (orderLine.Parent.DeliveryDates.Count > 0)
            {
                FrameworkElement header = BuildDeliveryHeader();
                _mainGrid.Children.Add(header);
                _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto});
                Grid.SetRow(header, rowIndex++);

                for (int i = 0; i < orderLine.Parent.DeliveryDates.Count; i++)
                {
                    DeliveryDate item = orderLine.Parent.DeliveryDates[i];
                    // The list position i is also the index into the order line's split-quantity
                    // indexer that BuildDeliveryInfo binds to.
                    FrameworkElement split = BuildDeliveryInfo(i, item);
                    _mainGrid.Children.Add(split);
                    _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(split, rowIndex++);
                }
            }

            // The button is built only on the first call and only while the order is below the
            // maximum number of delivery dates.
            if (_addDeliveryBtn == null && orderLine.Parent.DeliveryDates.Count < Model.OrderManagement.MOrder.GetMaxDeliveryDates())
            {
                _buttonContainer = new Grid();
                _buttonContainer.BorderBrush = Application.Current.Resources["LineGrey"] as Media.SolidColorBrush;
                _buttonContainer.BorderThickness = new Thickness(0,0,0,1);
                // The negative right margin lets the bottom border line run 16 units past the
                // grid's right edge.
                _buttonContainer.Margin = new Thickness(0, 0,-16, 0);
                _buttonContainer.Padding = new Thickness(0, 0, 0, 0);
                // The catalog text, with Add Delivery as fallback, serves as both the visible
                // caption and the accessibility name.
                string addDeliversMsg = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_ADD_DELIVERY, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Add Delivery");
                _addDeliveryBtn = new Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton()
                {
                    Padding = new Thickness(15, 5, 15, 5),
                    Style = Application.Current.Resources["AddIconBeforeHyperlinkDSButtonStyle"] as Style,
                    Text = addDeliversMsg,

                };
                // With KitComponentsFixed set, kit item lines get the button collapsed, so no new
                // split can be started from them; BuildDeliveryInfo likewise makes their split
                // quantities read-only.
                if (Settings.TortenexSettings.KitComponentsFixed && orderLine is ViewModel.OrderManagement.OrderLine.VMKitItemOrderLine)
                {
                    _addDeliveryBtn.Visibility = Visibility.Collapsed;
                }
                Automation.AutomationProperties.SetName(_addDeliveryBtn, addDeliversMsg);
                // Clicking starts the wizard with index -1, which means a new delivery; Cleanup
                // removes this handler.
                _addDeliveryBtn.Click += CreateNewSplit;

                _buttonContainer.Children.Add(_addDeliveryBtn);

            }
            // Checked apart from the creation block, so a container made on an earlier call is
            // still placed in the bottom row.
            if (_buttonContainer != null)
            {

                _mainGrid.Children.Add(_buttonContainer);
                _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(_buttonContainer, rowIndex++);
            }

            return _mainGrid;
        }

        /// <summary>
        /// Builds the read-only summary block above the split rows: the line's delivery quantity, a
        /// Remaining value from OrderLineRemainingPageField, and one row per bundle split. Each
        /// field comes from a page field's CreateControl and is stacked in its own Auto row. Only
        /// ExtField results get the split-mode background as their default brush; the border itself
        /// gets no background.
        /// </summary>
        private FrameworkElement BuildDeliveryHeader()
        {
            Border border = new Border();
            Media.SolidColorBrush backgroundBrush = Application.Current.Resources["SplitModeBackground"] as Media.SolidColorBrush;
            Grid grid = new Grid();
            border.Child = grid;

            
            // Bound to OrderLine.delivery_quantity__v on the data context and read-only, with the
            // same width for label and control as this page field.
            Controls.TortenexNumericField tortenexQuantity = new Controls.TortenexNumericField(new Metadata.DescribeFieldConfig(_metadataProvider.GetFieldDefn("order_line__v", "delivery_quantity__v")) { DescribeField = { BindProperty = "OrderLine.delivery_quantity__v" }, ReadOnly = true, Parent = VMField.DescribeControl.Parent }) { DataEntryField = true, Parent = Parent };
            tortenexQuantity.LabelWidth = tortenexQuantity.ControlWidth = ControlWidth;
            tortenexQuantity.SkipRequired = true;
            FrameworkElement quantityInfoFramework = tortenexQuantity.CreateControl();
            if (quantityInfoFramework is Controls.ExtField extQuantity)
            {
                extQuantity.DataSetting.DefaultBackgroundBrush = backgroundBrush;
            }
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(quantityInfoFramework, 0);
            grid.Children.Add(quantityInfoFramework);

            // The Remaining and bundle-split fields are synthetic custom fields that borrow
            // quantity__v's type and min/max, so they carry the same numeric bounds.
            VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn("order_line__v", "quantity__v");
            Metadata.DescribeFieldConfig remainingFieldConfig = new Metadata.DescribeFieldConfig(new VaultObject.Field
            {
                Name = "Remaining",
                IsCustom = true,
                Label = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_REMAINING, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Remaining"),
                Type = fieldDefn.Type,
                MinValue = fieldDefn.MinValue,
                MaxValue = fieldDefn.MaxValue
            })
            {
                DescribeField = { BindProperty = "Remaining" },
                ReadOnly = true,
                Parent = VMField.DescribeControl.Parent
            };
            OrderLineRemainingPageField tortenexRemaining = new OrderLineRemainingPageField(remainingFieldConfig) { DataEntryField = true, Parent = Parent };
            tortenexRemaining.LabelWidth = tortenexRemaining.ControlWidth = ControlWidth;
            tortenexRemaining.SkipRequired = true;
            FrameworkElement remainingInfoFramework = tortenexRemaining.CreateControl();
            if (remainingInfoFramework is Controls.ExtField extRemaining)
            {
                extRemaining.DataSetting.DefaultBackgroundBrush = backgroundBrush;
            }
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Count - 1 is the row just added: 1 for Remaining, then 2, 3 and so on for bundle
            // splits.
            Grid.SetRow(remainingInfoFramework, grid.RowDefinitions.Count - 1);
            grid.Children.Add(remainingInfoFramework);

            ViewModel.OrderManagement.OrderLine.VMOrderLine parentOrderLine = GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine;

            // One read-only row per bundle split of this order line; with no bundle splits only
            // the two rows above remain.
            for (int i = 0; i < parentOrderLine.BundleSplits.Count; i++)
            {
                Metadata.DescribeFieldConfig remainingBundleFieldConfig = new Metadata.DescribeFieldConfig(new VaultObject.Field
                {
                    Name = "BundleSplit" + i,
                    IsCustom = true,
                    Type = fieldDefn.Type,
                    MinValue = fieldDefn.MinValue,
                    MaxValue = fieldDefn.MaxValue
                })
                {
                    // Each row binds to its own element of BundleSplits by position i.
                    DescribeField = { BindProperty = string.Format("BundleSplits[{0}].DeliveryQuantity", i) },
                    ReadOnly = true,
                    Parent = VMField.DescribeControl.Parent
                };
                Controls.TortenexNumericField tortenexBundleSplit = new Controls.TortenexNumericField(remainingBundleFieldConfig) { DataEntryField = true, Parent = Parent };
                tortenexBundleSplit.LabelWidth = tortenexBundleSplit.ControlWidth = ControlWidth;
                tortenexBundleSplit.SkipRequired = true;
                FrameworkElement splitBundle = tortenexBundleSplit.CreateControl();
                if (splitBundle is Controls.ExtField extSplit)
                {
                    extSplit.DataSetting.DefaultBackgroundBrush = backgroundBrush;
                    // The label follows the delivery date that the bundle split belongs to, found
                    // through its Index into the order's DeliveryDates rather than through i.
                    // BundleDateText passes through StringFormatConverter with the bundle pack
                    // name as parameter.
                    string bundleSourcePath = string.Format("Parent.DeliveryDates[{0}].BundleDateText", parentOrderLine.BundleSplits[i].Index);
                        extSplit.SetBinding(Controls.ExtField.LabelProperty, new Binding
                    {
                        Path = new PropertyPath(bundleSourcePath),
                        Mode = BindingMode.OneWay,
                        ConverterParameter = parentOrderLine.BundleSplits[i].BundlePackName,
                        Converter = new Converter.StringFormatConverter(),
                    });
                    // The secondary label mirrors the same delivery date's SecondaryText one way.
                    extSplit.SetBinding(Controls.ExtField.SecondaryLabelProperty, new Binding
                    {
                        Path = new PropertyPath(string.Format("Parent.DeliveryDates[{0}].SecondaryText", parentOrderLine.BundleSplits[i].Index)),
                        Mode = BindingMode.OneWay
                    });
                }
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(splitBundle, grid.RowDefinitions.Count - 1);
                grid.Children.Add(splitBundle);

            }
            return border;
        }


        /// <summary>
        /// Builds the editable quantity row for delivery date item at position index. The numeric
        /// field writes through the order line's indexer, while the text it shows comes one way
        /// from SplitQuantityDescription[index]. It is shown as a case/box field, takes its date
        /// labels from the order's DeliveryDates, and opens the wizard for this date through
        /// EditAction. If CreateControl does not yield an ExtField, the border is returned empty.
        /// </summary>
        private FrameworkElement BuildDeliveryInfo(int index, DeliveryDate item)
        {
            Border border = new Border();

            border.Name = "DeliveryItem" + index;
            Media.SolidColorBrush backgroundBrush = Application.Current.Resources["SplitModeBackground"] as Media.SolidColorBrush;
            border.Background = backgroundBrush;

            VaultObject.Field fieldDefn = _metadataProvider.GetFieldDefn("order_line__v", "quantity__v");
            Metadata.DescribeFieldConfig descrField = new Metadata.DescribeFieldConfig(new VaultObject.Field
            {
                Name = "qty" + index,
                MinValue = fieldDefn.MinValue,
                MaxValue = fieldDefn.MaxValue,
                Type = fieldDefn.Type,
                IsCustom = true,
                Label = string.Empty,
            })
            {
                // Locked deliveries get a read-only quantity, and the config disallows negative
                // numbers.
                ReadOnly = item.Locked,
                AllowNegativeNumber = false
            };
            // "[index]" binds to the order line's indexer; SplitModeFinished writes through the
            // same indexer when it pads a new split with 0.
            descrField.DescribeField.BindProperty = "[" + index + "]";
            descrField.Parent = VMField.DescribeControl.Parent;
            // EnableBinding ties the field to AddedToOrder on the order line.
            descrField.EnableBinding = new Binding
            {
                Path = new PropertyPath("AddedToOrder"),
            };
            ViewModel.OrderManagement.OrderLine.VMOrderLine temp = GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine;
            if (Settings.TortenexSettings.KitComponentsFixed && temp is ViewModel.OrderManagement.OrderLine.VMKitItemOrderLine)
            {
                // Same kit rule as for the Add Delivery button: the quantity is read-only whatever
                // Locked says.
                descrField.ReadOnly = true;
            }

            Controls.TortenexNumericField tortenexNumber = new Controls.TortenexNumericField(descrField) { DataEntryField = true, Parent = Parent};
            tortenexNumber.LabelWidth = tortenexNumber.ControlWidth = ControlWidth;
            tortenexNumber.SkipRequired = true;
            Controls.ExtField res = tortenexNumber.CreateControl() as Controls.ExtField;
            Binding bind = new Binding() { Mode = BindingMode.OneWay, Path = new PropertyPath("SplitQuantityDescription[" + index + "]") };

            if (res != null)
            {
                res.DataSetting.DefaultBackgroundBrush = backgroundBrush;
                res.SetBinding(Controls.ExtField.TextProperty, bind);
                res.SetBinding(Controls.ExtField.BoxPerCaseProperty, new Binding { Path = new PropertyPath("Product.Product.quantity_per_case__v"), Mode = BindingMode.OneWay });
                // Every split row is a CaseBox field, but box and case labels are only added when
                // the product has a positive quantity per case.
                res.FieldType = Controls.ExtFieldType.CaseBox;
                //CASE BOX
                if (temp.Product.Product.quantity_per_case__v != null)
                {
                    // A null or zero quantity per case leaves the case labels unset and
                    // BoxesEnabled unbound.
                    if (temp.Product.Product.quantity_per_case__v > 0)
                    {
                        // The box label is the product's sample unit of measure turned into its
                        // picklist label. The case labels come from the samples message catalog
                        // with English fallbacks, and the per-case text keeps a {0} placeholder.
                        res.LabelBoxes = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToPicklistLabel(temp.Product.Product.sample_u_m__v, _metadataProvider.GetFieldDefn("product__v", "sample_u_m__v"));
                        res.LabelCases = Settings.MessageManager.getMessageCatalogWithDefault("CASE", "SAMPLES_MGMT", "Case");
                        res.LabelCasesPerCase = Settings.MessageManager.getMessageCatalogWithDefault("QUANTITY_PER_CASE", "SAMPLES_MGMT", "({0} per case)");
                        Binding bindingBox = new Binding { Mode = BindingMode.OneWay, Path = new PropertyPath("DeliveryBoxesEnabled"), }; //NOT editable unless case trans qty on split 0
                        res.SetBinding(Controls.ExtField.BoxesEnabledProperty, bindingBox);
                    }
                }

                // The position comes from IndexOf(item) in the order's list at build time, and the
                // path string is fixed then; it does not follow later reordering of the list.
                res.SetBinding(Controls.ExtField.LabelProperty, new Binding
                {
                    Path = new PropertyPath(string.Format("Parent.DeliveryDates[{0}].DateText", temp.Parent.DeliveryDates.IndexOf(item))),
                    Mode = BindingMode.OneWay
                });
                res.SetBinding(Controls.ExtField.SecondaryLabelProperty, new Binding
                {
                    Path = new PropertyPath(string.Format("Parent.DeliveryDates[{0}].SecondaryText", temp.Parent.DeliveryDates.IndexOf(item))),
                    Mode = BindingMode.OneWay
                });
                // EditSplit receives the order line and this DeliveryDate object and looks the
                // position up again, so the index used is the one current when the user edits.
                res.EditParameter = new Tuple<ViewModel.OrderManagement.OrderLine.VMOrderLine, DeliveryDate>(GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine, item);
                res.EditAction = new Action<object>(EditSplit);
                border.Child = res;
            }
            return border;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// EditAction callback of a split row. Any parameter that is not the tuple set in
        /// BuildDeliveryInfo is ignored. If the date is no longer in DeliveryDates, IndexOf gives
        /// -1, which ShowSplitWizard takes as a new delivery.
        /// </summary>
        private void EditSplit(object parameter)
        {
            if (!(parameter is Tuple<ViewModel.OrderManagement.OrderLine.VMOrderLine, DeliveryDate>))
            {
                return;
            }

            Tuple<ViewModel.OrderManagement.OrderLine.VMOrderLine, DeliveryDate> temp = (Tuple<ViewModel.OrderManagement.OrderLine.VMOrderLine, DeliveryDate>)parameter;
            int index = temp.Item1.Parent.DeliveryDates.IndexOf(temp.Item2);
            ShowSplitWizard(index);
        }

        /// <summary>
        /// Returns a TextBlock for vField's describe label in the FieldLabelOnTop style, or null
        /// when the label is null or empty, so callers can leave the element out.
        /// </summary>
        protected virtual FrameworkElement GetLabelUIElement(TortenexPageField vField)
        {
            string label = vField.VMField.DescribeControl.Label;
            if (string.IsNullOrEmpty(label))
            {
                return null;
            }
            else
            {
                return new TextBlock
                {
                    Style = Application.Current.Resources["FieldLabelOnTop"] as Style,
                    Text = label,
                    Margin = new Thickness(15, 0, 2, 0)
                };
            }
        }

        /// <summary>
        /// Add Delivery click handler; -1 tells ShowSplitWizard to create and append a new
        /// DeliveryDate.
        /// </summary>
        private void CreateNewSplit(object sender, RoutedEventArgs e)
        {
            ShowSplitWizard(-1);
        }

        /// <summary>
        /// Starts one split-mode session for the delivery at index, or for a new one when index is
        /// negative. It sets _tempDate and _newDate, fills defaults for a new date, builds one
        /// control bound to _tempDate for each flag in the page config's NewSplitFieldFlags, and
        /// passes them to ExtPanel.ActivateSplitMode. The session then ends in SplitModeFinished or
        /// SplitModeCanceled, which both read the state set here.
        /// </summary>
        private void ShowSplitWizard(int index)
        {
            // This runs before _tempDate and _newDate are overwritten below, so a cancel handler
            // still sees the earlier session's values.
            if (ExtPanel.InSplitMode)
            {
                //if we are already in SplitMode, lets cancel it before creating a new one
                ExtPanel.RaiseSplitModeCanceled();
            }
            Media.SolidColorBrush backgroundBrush = Application.Current.Resources["SplitModeBackground"] as Media.SolidColorBrush;
            // The button area keeps the split-mode background for the length of the session;
            // finish and cancel clear it.
            if (_buttonContainer != null)
            {
                _buttonContainer.Background = backgroundBrush;
            }
            ViewModel.OrderManagement.OrderLine.VMOrderLine orderLine = GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine;
            ViewModel.OrderManagement.VMOrder order = orderLine.Parent;
            Metadata.OrderManagement.DescribeOrderPageConfig orderPage = order.DescrPageControl as Metadata.OrderManagement.DescribeOrderPageConfig;

            List<Controls.ExtField> splitExtControls = new List<Controls.ExtField>();

            int currentIndex = 0;

            // Editing an existing delivery: _tempDate is that list entry itself, so the pickers
            // edit it in place and cancel leaves it in the list.
            if (index >= 0)
            {
                _tempDate = order.DeliveryDates[index];
                currentIndex = index;
                _newDate = false;
            }
            else
            {
                // A new delivery starts unlocked and is appended to the order at once, at position
                // currentIndex, the previous count; cancel removes it again. Example: with two
                // deliveries the new one gets currentIndex 2 and the list grows to three.
                _tempDate = new DeliveryDate();
                _tempDate.Locked = false;
                currentIndex = order.DeliveryDates.Count;
                order.DeliveryDates.Add(_tempDate);
                _newDate = true;
                // For the first delivery, defaults come from the order header; later deliveries
                // copy from the delivery right before them.
                if (currentIndex == 0)
                {
                    // Without account partners, the ship-to address and wholesaler are copied only
                    // when the order object defines those fields.
                    if (!Model.OrderManagement.MOrder.UsingAccountPartnerForSplit())
                    {
                        if (_metadataProvider.GetFieldDefn("order__v", "ship_to_address__v") != null)
                        {
                            _tempDate.Address = order.ShipAddress;
                        }
                        if (_metadataProvider.GetFieldDefn("order__v", "wholesaler__v") != null)
                        {
                            // Picks the order's wholesaler from WholeSalers by id; it stays null
                            // when none matches.
                            _tempDate.WholeSaler = order.WholeSalers.FirstOrDefault(x => x.id == order.Order.wholesaler__v);
                        }
                    }
                    else
                    {
                        //Account Partner fields
                        if (orderPage.NewSplitFieldFlags.Contains("payer__v"))
                        {
                            // Account partner mode: if the field is on the order's edit layout for
                            // its record type, the order's chosen partner is reused. Otherwise a
                            // partner is preset only when exactly one entry is flagged default, so
                            // zero or several defaults leave it empty and its picker is shown. The
                            // same pattern repeats for delivery address and wholesaler.
                            if (_metadataProvider.IsFieldOnEditLayout("order__v", order.RecordTypeId, "payer__v"))
                            {
                                _tempDate.Payer = order.AccountPartnerPayer;
                            }
                            else
                            {
                                var items = order.Payers.Where(x => x.default__v).ToList();
                                if (items.Count == 1)
                                {
                                    _tempDate.Payer = items[0];
                                }
                            }
                        }

                        if (orderPage.NewSplitFieldFlags.Contains("delivery_address__v"))
                        {
                            if (_metadataProvider.IsFieldOnEditLayout("order__v", order.RecordTypeId, "delivery_location__v"))
                            {
                                _tempDate.PartnerAddress = order.AccountPartnerDeliveryAdddress;
                            }
                            else
                            {
                                var items = order.PartnerDeliveryLocations.Where(x => x.default__v).ToList();

                                if (items.Count == 1)
                                {
                                    _tempDate.PartnerAddress = items[0];
                                }
                            }
                        }
                        if (orderPage.NewSplitFieldFlags.Contains("delivery_wholesaler__v"))
                        {
                            if (_metadataProvider.IsFieldOnEditLayout("order__v", order.RecordTypeId, "wholesaler_account_partner__v"))
                            {
                                _tempDate.PartnerWholesaler = order.AccountPartnerWholesaler;
                            }
                            else
                            {
                                var items = order.PartnerWholeSalers.Where(x => x.default__v).ToList();

                                if (items.Count == 1)
                                {
                                    _tempDate.PartnerWholesaler = items[0];
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Copies from the delivery just before the new one, at currentIndex - 1.
                    DeliveryDate prevSplit = order.DeliveryDates[currentIndex - 1];
                    if (!Model.OrderManagement.MOrder.UsingAccountPartnerForSplit())
                    {
                        if (_metadataProvider.GetFieldDefn("order__v", "ship_to_address__v") != null)
                        {
                            _tempDate.Address = prevSplit.Address;
                        }
                        if (_metadataProvider.GetFieldDefn("order__v", "wholesaler__v") != null)
                        {
                            // The wholesaler still comes from the order header, not from prevSplit
                            // as the address does.
                            _tempDate.WholeSaler = order.WholeSalers.FirstOrDefault(x => x.id == order.Order.wholesaler__v);
                        }
                    }
                    else
                    {
                        if (orderPage.NewSplitFieldFlags.Contains("payer__v"))
                        {
                            _tempDate.Payer = prevSplit.Payer;
                        }
                        if (orderPage.NewSplitFieldFlags.Contains("delivery_address__v"))
                        {
                            _tempDate.PartnerAddress = prevSplit.PartnerAddress;
                        }
                        if (orderPage.NewSplitFieldFlags.Contains("delivery_wholesaler__v"))
                        {
                            _tempDate.PartnerWholesaler = prevSplit.PartnerWholesaler;
                        }
                    }
                }
            }

            // Starting the first delivery while any line has a quantity or free goods warns that
            // all existing quantities go to this delivery. Editing delivery 0 shows no warning
            // because _newDate is false there.
            if (currentIndex == 0)
            {
                if (order.OrderLines.Any(x => (x.OrderLine.free_goods__v > 0 || x.OrderLine.LineQuantity > 0)) && _newDate)
                {
                    new Controls.TortenexMessageOK(Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_FIRST_SPLIT_WARNING, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Warning: all previously entered products will be allocated to this delivery")).Show(_addDeliveryBtn);
                }
            }

            // Controls are built in the order the flags are listed. For a new delivery, a picker
            // whose value is already preset to a real partner or address is left out, so only open
            // choices are asked; when editing, every picker is shown. A flag whose order field has
            // no definition yields no control, and unrecognized flags are ignored.
            foreach (string fieldName in orderPage.NewSplitFieldFlags)
            {
                switch (fieldName)
                {
                    case "payer__v":
                        if (_newDate && _tempDate.Payer != null && _tempDate.Payer != Model.MAccountPartner.AccountNone)
                        {
                            break;
                        }
                        VaultObject.Field payer = _metadataProvider.GetFieldDefn("order__v", "payer__v");
                        if (payer == null)
                        {
                            break;
                        }
                        // Name and label carry the delivery position; for example, the second
                        // delivery gets the name payer1 and the field label followed by " 1".
                        Metadata.DescribeFieldConfig payerConfig = new Metadata.DescribeFieldConfig(new VaultObject.Field() { Name= "payer" +currentIndex.ToString(), Type = VaultObject.FieldType.Picklist, Label = payer.Label + " " + currentIndex.ToString()})
                        {
                            ReadOnly = true,
                            AllowNegativeNumber = false,
                        };
                        payerConfig.DescribeField.BindProperty = "Payer";
                        Controls.ExtField payerSelect = Controls.ExtField.CreateExtField(payerConfig.CreateTortenexPageField());
                        payerSelect.FieldType = Controls.ExtFieldType.SplitPickList;
                        payerSelect.DataContext = _tempDate;
                        List<Controls.SplitPickDescription> payerValues = new List<Controls.SplitPickDescription>();
                        // The first entry shows AccountNone's name with a null value, so the payer
                        // can be cleared.
                        payerValues.Add(new Controls.SplitPickDescription()
                        {
                            MainText = Model.MAccountPartner.AccountNone.name__v, 
                            Value = null,

                        });
                        foreach (var s in order.Payers)
                        {
                            Controls.SplitPickDescription info = new Controls.SplitPickDescription()
                            {
                                MainText = s.name__v,
                            };
                            // A partner id, when present, is added as extra text for the entry.
                            if (!string.IsNullOrEmpty(s.account_partner_id__v))
                            {
                                info.AdditionalText.Add(s.account_partner_id__v);
                            }
                            info.Value = s;
                            payerValues.Add(info);
                        }
                        payerSelect.ItemsSource = payerValues;
                        payerSelect.DisplayMemberPath = "Key";
                        payerSelect.SelectedValuePath = "Value";
                        payerSelect.ParentPanel = ExtPanel;
                        // Two-way on the session date, so a choice writes straight to
                        // _tempDate.Payer; SplitModeCanceled does not restore earlier values of an
                        // existing delivery.
                        payerSelect.SetBinding(Controls.ExtField.SelectedValueProperty, new Binding { Path = new PropertyPath("Payer"), Mode = BindingMode.TwoWay });

                        splitExtControls.Add(payerSelect);
                        break;
                    case "delivery_date__v":
                        // Date control is built when delivery_date__v is defined on the order; for
                        // an edit it shows the existing date.
                        VaultObject.Field deliveryDate = _metadataProvider.GetFieldDefn("order__v", "delivery_date__v");
                        if (deliveryDate == null)
                        {
                            break;
                        }
                        Metadata.DescribeFieldConfig dateConfig = new Metadata.DescribeFieldConfig(new VaultObject.Field() { Name = "deliveryDate" + currentIndex.ToString(), Type=VaultObject.FieldType.Date,Label = deliveryDate.Label + " " + currentIndex.ToString() })
                        {
                            ReadOnly = true,
                            AllowNegativeNumber = false,
                        };
                        dateConfig.DescribeField.BindProperty = "Date";
                        Controls.ExtField dateExtCtl = Controls.ExtField.CreateExtField(dateConfig.CreateTortenexPageField());
                        // A new delivery with count 1 is the only delivery, so its date is preset
                        // to the day after the order date. The date stays null if the order has no
                        // order date.
                        if (_newDate && order.DeliveryDates.Count==1)
                        {
                            _tempDate.Date = order.Order.order_date__v?.AddDays(1);
                        }
                        dateExtCtl.DataContext = _tempDate;
                        dateExtCtl.ParentPanel = ExtPanel;
                        // Each change of the date is checked against the order's rules by
                        // dateExtCtl_ValueChanged.
                        dateExtCtl.ValueChanged += dateExtCtl_ValueChanged;
                        splitExtControls.Add(dateExtCtl);
                        break;
                    case "delivery_address__v":
                        // Account partner mode uses delivery_location__v partners bound to
                        // PartnerAddress; otherwise the order's ship-to addresses are bound to
                        // Address.
                        if (Model.OrderManagement.MOrder.UsingAccountPartnerForSplit())
                        {
                            if (_newDate && _tempDate.PartnerAddress != null && _tempDate.PartnerAddress != Model.MAccountPartner.AccountNone)
                            {
                                break;
                            }
                            VaultObject.Field deliveryLocation = _metadataProvider.GetFieldDefn("order__v", "delivery_location__v");
                            if (deliveryLocation == null)
                            {
                                break;
                            }
                            Metadata.DescribeFieldConfig deliveryLocationFieldConfig = new Metadata.DescribeFieldConfig(new VaultObject.Field() { Name = "address" + currentIndex.ToString(), Type = VaultObject.FieldType.Picklist, Label = deliveryLocation.Label + " " + currentIndex.ToString() })
                            {
                                ReadOnly = true,
                                AllowNegativeNumber = false,
                            };
                            deliveryLocationFieldConfig.DescribeField.BindProperty = "PartnerAddress";
                            Controls.ExtField locationSelect = Controls.ExtField.CreateExtField(deliveryLocationFieldConfig.CreateTortenexPageField());
                            locationSelect.FieldType = Controls.ExtFieldType.SplitPickList;
                            locationSelect.DataContext = _tempDate;
                            List<Controls.SplitPickDescription> locationValues = new List<Controls.SplitPickDescription>();
                            locationValues.Add(new Controls.SplitPickDescription()
                            {
                                MainText = Model.MAccountPartner.AccountNone.name__v,
                                Value = null,

                            });
                            foreach (var s in order.PartnerDeliveryLocations)
                            {
                                Controls.SplitPickDescription info = new Controls.SplitPickDescription()
                                {
                                    MainText = s.name__v,
                                };
                                if (!string.IsNullOrEmpty(s.account_partner_id__v))
                                {
                                    info.AdditionalText.Add(s.account_partner_id__v);
                                }
                                info.Value = s;
                                locationValues.Add(info);
                            }
                            locationSelect.ItemsSource = locationValues;
                            locationSelect.DisplayMemberPath = "Key";
                            locationSelect.SelectedValuePath = "Value";
                            locationSelect.ParentPanel = ExtPanel;
                            locationSelect.SetBinding(Controls.ExtField.SelectedValueProperty, new Binding { Path = new PropertyPath("PartnerAddress"), Mode = BindingMode.TwoWay });

                            splitExtControls.Add(locationSelect);
                        }
                        else
                        {
                            if (_newDate && _tempDate.Address != null && _tempDate.Address != Model.MAddress.AddressNone)
                            {
                                break;
                            }
                            VaultObject.Field shipToAddress = _metadataProvider.GetFieldDefn("order__v", "ship_to_address__v");
                            if (shipToAddress == null)
                            {
                                break;
                            }
                            Metadata.DescribeFieldConfig shipToAddressFieldConfig = new Metadata.DescribeFieldConfig(new VaultObject.Field() { Name = "address" + currentIndex.ToString(), Type = VaultObject.FieldType.Picklist, Label = shipToAddress.Label + " " + currentIndex.ToString() })
                            {
                                ReadOnly = true,
                                AllowNegativeNumber = false,
                            };
                            shipToAddressFieldConfig.DescribeField.BindProperty = "Address";
                            Controls.ExtField addressSelect = Controls.ExtField.CreateExtField(shipToAddressFieldConfig.CreateTortenexPageField());
                            addressSelect.DataContext = _tempDate;
                            addressSelect.Value = order.ShipAddress;
                            // Unlike the partner pickers, this list has no none entry; each
                            // address is keyed by its full text including country.
                            List<Controls.SplitPickAddress> addressValues = new List<Controls.SplitPickAddress>();
                            foreach (var s in order.ShipAddresses)
                            {
                                addressValues.Add(new Controls.SplitPickAddress()
                                {
                                    Key = s.getFullAddressWithCountry(),
                                    Value = s,
                                });
                            }
                            addressSelect.ItemsSource = addressValues;
                            addressSelect.DisplayMemberPath = "Key";
                            addressSelect.SelectedValuePath = "Value";
                            addressSelect.ParentPanel = ExtPanel;
                            addressSelect.SetBinding(Controls.ExtField.SelectedValueProperty, new Binding { Path = new PropertyPath("Address"), Mode = BindingMode.TwoWay });

                            splitExtControls.Add(addressSelect);
                        }
                        break;
                    case "delivery_wholesaler__v":
                        if (Model.OrderManagement.MOrder.UsingAccountPartnerForSplit())
                        {
                            // Same rule as for the other pickers, written as its negation: shown
                            // unless a new delivery already has a real partner wholesaler.
                            if (!_newDate || _tempDate.PartnerWholesaler == null || _tempDate.PartnerWholesaler == Model.MAccountPartner.AccountNone)
                            {
                                VaultObject.Field accountPartnerWholesaler = _metadataProvider.GetFieldDefn("order__v", "wholesaler_account_partner__v");
                                if (accountPartnerWholesaler != null)
                                {
                                    Metadata.DescribeFieldConfig accountPartnerWholesalerConfig = new Metadata.DescribeFieldConfig(new VaultObject.Field() { Name = "WholeSaler" + currentIndex.ToString(), Type = VaultObject.FieldType.Picklist, Label = accountPartnerWholesaler.Label + " " + currentIndex.ToString() })
                                    {
                                        ReadOnly = true,
                                        AllowNegativeNumber = false,
                                    };
                                    accountPartnerWholesalerConfig.DescribeField.BindProperty = "PartnerWholesaler";
                                    Controls.ExtField wholeSaleSelect = Controls.ExtField.CreateExtField(accountPartnerWholesalerConfig.CreateTortenexPageField());
                                    wholeSaleSelect.FieldType = Controls.ExtFieldType.SplitPickList;
                                    wholeSaleSelect.DataContext = _tempDate;
                                    List<Controls.SplitPickDescription> whlSaleRes = new List<Controls.SplitPickDescription>();
                                    whlSaleRes.Add(new Controls.SplitPickDescription()
                                    {
                                        MainText = Model.MAccountPartner.AccountNone.name__v,
                                        Value = null,
                                    });
                                    foreach (Model.MAccountPartner s in order.PartnerWholeSalers)
                                    {
                                        Controls.SplitPickDescription info = new Controls.SplitPickDescription()
                                        {
                                            MainText = s.name__v,
                                        };
                                        if (!string.IsNullOrEmpty(s.account_partner_id__v))
                                        {
                                            info.AdditionalText.Add(s.account_partner_id__v);
                                        }
                                        if (!string.IsNullOrEmpty(s.contract__v))
                                        {
                                            Model.SObject contract;
                                            // Each wholesaler with a contract triggers a lookup of
                                            // the contract's name__v, which is added as extra text
                                            // if found, so the list costs one lookup per
                                            // contracted entry.
                                            contract = Repository.DataServiceUtils.GetObjectFromId("contract__v", s.contract__v, new HashSet<string> { "name__v" }, null);
                                            if (contract != null)
                                            {
                                                info.AdditionalText.Add(contract.name__v);
                                            }
                                        }
                                        info.Value = s;
                                        whlSaleRes.Add(info);
                                    }
                                    wholeSaleSelect.ItemsSource = whlSaleRes;
                                    wholeSaleSelect.DisplayMemberPath = "Key";
                                    wholeSaleSelect.SelectedValuePath = "Value";
                                    wholeSaleSelect.ParentPanel = ExtPanel;
                                    wholeSaleSelect.SetBinding(Controls.ExtField.SelectedValueProperty, new Binding
                                    {
                                        Path = new PropertyPath("PartnerWholesaler"),
                                        Mode = BindingMode.TwoWay,
                                    });
                                    
                                    splitExtControls.Add(wholeSaleSelect);
                                }
                            }
                        }
                        else
                        {
                            // Plain accounts: the skip test uses MAccount.AccountNone, and the
                            // list is keyed by account Name with no none entry.
                            if (!_newDate || _tempDate.WholeSaler == null || _tempDate.WholeSaler == Model.MAccount.AccountNone)
                            {
                                VaultObject.Field wholesaler = _metadataProvider.GetFieldDefn("order__v", "wholesaler__v");
                                if (wholesaler != null)
                                {
                                    Metadata.DescribeFieldConfig wholesalerMetaData = new Metadata.DescribeFieldConfig(new VaultObject.Field() { Name = "WholeSaler" + currentIndex.ToString(), Type = VaultObject.FieldType.Picklist, Label = wholesaler.Label + " " + currentIndex.ToString() })
                                    {
                                        ReadOnly = true,
                                        AllowNegativeNumber = false,
                                    };
                                    wholesalerMetaData.DescribeField.BindProperty = "WholeSaler";
                                    Controls.ExtField wholeSaleSelect = Controls.ExtField.CreateExtField(wholesalerMetaData.CreateTortenexPageField());
                                    wholeSaleSelect.DataContext = _tempDate;
                                    List<Controls.SplitPickAccount> whlSaleRes = new List<Controls.SplitPickAccount>();
                                    foreach (Model.MAccount s in order.WholeSalers)
                                    {
                                        whlSaleRes.Add(new Controls.SplitPickAccount()
                                        {
                                            Key = s.Name,
                                            Value = s,
                                        });
                                    }
                                    wholeSaleSelect.ItemsSource = whlSaleRes;
                                    wholeSaleSelect.DisplayMemberPath = "Key";
                                    wholeSaleSelect.SelectedValuePath = "Value";
                                    wholeSaleSelect.ParentPanel = ExtPanel;
                                    wholeSaleSelect.SetBinding(Controls.ExtField.SelectedValueProperty, new Binding
                                    {
                                        Path = new PropertyPath("WholeSaler"),
                                        Mode = BindingMode.TwoWay,
                                    });
                                    splitExtControls.Add(wholeSaleSelect);
                                }
                            }
                        }

                        break;
                }
            }
            // The list can be empty when every flag was skipped or undefined; it is passed on all
            // the same.
            ExtPanel.ActivateSplitMode(splitExtControls);
        }

        /// <summary>
        /// Validates the session date after a change of the date control and shows the collected
        /// errors: one as a simple OK message, several as a warning with the first text as main
        /// message and the rest as a list. A blocking error puts focus back on the date control.
        /// Once the date passes, the handler unhooks itself, so later changes in that control are
        /// no longer checked.
        /// </summary>
        private void dateExtCtl_ValueChanged(object sender, EventArgs e)
        {
            // The check runs on a copy of the order's DeliveryDates plus _tempDate. Since
            // _tempDate is already in that list, it appears twice; the gap test skips entries
            // equal to dt and Except in the window test drops duplicates.
            var items = new List<DeliveryDate>(((GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine).Parent).DeliveryDates);
            items.Add(_tempDate);
            var ctl = sender as Controls.ExtField;
            var errors = GetErrorsForDate(_tempDate, items);

            if (errors.Count > 0)
            {
                Controls.TortenexWarning x = null;
                if (errors.Count == 1)
                {
                    x = new Controls.TortenexMessageOK(errors[0]);
                }
                else
                {
                    string s = errors[0];
                    errors.RemoveAt(0);
                    x = new Controls.TortenexWarning(s, Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"), null, null, null, errors);
                }
                x.Show(_addDeliveryBtn);
            }
            // ErrorDate is non-empty only for blocking errors: missing date, date before the order
            // date, or a failed limit-bound rule. Warnings alone let focus move on.
            if (!string.IsNullOrEmpty(_tempDate.ErrorDate))
            {
                ctl.SkipNextNavigation = true;
                ExtPanel.ProcessExtFieldFocus(sender as Controls.ExtField);
            }
            else
            {
                ctl.ValueChanged -= dateExtCtl_ValueChanged;
            }
        }

        /// <summary>
        /// Collects error texts for delivery dt among deliveryDates and leaves dt.ErrorDate holding
        /// the last blocking error; warnings go only into the returned list. Three checks run in
        /// turn: required and not before the order date, delivery windows, then the minimum gap
        /// between deliveries. For both rule checks, a detected configuration conflict replaces the
        /// check with one message naming the conflicting price books.
        /// </summary>
        List<string> GetErrorsForDate(DeliveryDate dt, List<DeliveryDate> deliveryDates)
        {
            var orderLine = GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine;
            var parentOrder = orderLine.Parent;
            // Reset first, so a date fixed since the last check no longer counts as blocked.
            dt.ErrorDate = string.Empty;
            List<string> returnErrors = new List<string>();
            // Date missing or before the order date blocks. Without an order date only the
            // missing date is checked here.
            if (!dt.Date.HasValue)
            {
                // A missing date blocks. The window test below then finds no rule satisfied, so
                // its rule messages can be added as well, while the gap test skips the date.
                dt.ErrorDate = Settings.MessageManager.getMessageCatalog(Settings.MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, Settings.MessageCatalogConstants.MSG_CAT_TABLET);
                returnErrors.Add(Settings.MessageManager.getMessageCatalog(Settings.MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, Settings.MessageCatalogConstants.MSG_CAT_TABLET));
            }
            else if (parentOrder.Order.order_date__v.HasValue && dt.Date.Value.CompareTo(parentOrder.Order.order_date__v.Value) < 0)
            {
                dt.ErrorDate = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_EARLY_DELIVERY_DATE, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Date can not be earlier than the order date.");
                returnErrors.Add(Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_EARLY_DELIVERY_DATE, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Date can not be earlier than the order date."));
            }
            // A false result from CheckDateConflictDeliveryRules lets the windows be checked; a
            // true result is reported as a configuration conflict instead. With no window rules
            // there is nothing to check.
            if (!parentOrder.RuleEngine.CheckDateConflictDeliveryRules(_orderDeliveryWindowRule))
            {
                if (_orderDeliveryWindowRule.Count > 0)
                {
                    //delivery window problem
                    var ddIdx = new HashSet<DeliveryDate>();
                    var drs = _orderDeliveryWindowRule;
                    // When any rule is limit-bound, only limit-bound rules are tested and
                    // reported, and those block; otherwise every rule is tested and reported as a
                    // warning only.
                    if (_orderDeliveryWindowRule.Any(x => x.limit_bound__v))
                    {
                        drs = _orderDeliveryWindowRule.Where(x => x.limit_bound__v).ToList();

                    }
                    foreach (var dr in drs)
                    {
                        foreach (var item in deliveryDates)
                        {
                            if (!(dr.delivery_start_date__v == null
                                        && dr.delivery_end_date__v == null))
                            {
                                // only do the windows if defined
                                if (dt.Date != null && dr.IsDeliveryWindowSatified((DateTime)dt.Date))
                                {
                                    // Both the test and what gets added depend on dt's date, not
                                    // on item's: one rule accepting dt marks every date as fine.
                                    // Rules with neither start nor end date accept nothing.
                                    ddIdx.Add(item);
                                }
                            }
                        }
                    }

                    // So bad is empty when some tested rule accepts dt and holds every date
                    // otherwise. Example: two tested rules, neither accepting dt, add both
                    // messages; if one accepts it, none are added.
                    List<DeliveryDate> bad = deliveryDates.Except(ddIdx).ToList();

                    if (bad.Count > 0)
                    {
                        foreach (ViewModel.OrderManagement.OrderRule dr in drs)
                        {
                           
                            returnErrors.Add(dr.GetDeliveryWindowErrorMessage());
                            if (dr.limit_bound__v)
                            {
                                dt.ErrorDate = dr.GetDeliveryWindowErrorMessage();
                            }
                        }
                    }
                }
            }
            else
            {
                // Conflict case: one message with the order name and the distinct non-empty price
                // books of the window rules joined by ";;", so books A and B give "A;;B". It is a
                // warning only and leaves ErrorDate alone.
                var text = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_PRICE_BOOK_DELIVERY_ERROR, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Rule for ({0}) could not be verified due to a configuration conflict between ({1})");
                StringBuilder rulesBuilder = new StringBuilder();
                List<string> decs = new HashSet<string>(_orderDeliveryWindowRule.Where(x => !string.IsNullOrEmpty(x.price_book__v)).ToList().Select(x => x.price_book__v)).ToList();
                for (int x = 0; x < decs.Count; x++)
                {
                    rulesBuilder.Append(decs[x]);
                    if (x != decs.Count - 1)
                    {
                        rulesBuilder.Append(";;");
                    }
                }
                string conflictingPricebookName = string.Format(text, parentOrder.Order.name__v, rulesBuilder);
                returnErrors.Add(conflictingPricebookName);
            }
            // Two or more minimum-window conflict rules are reported as a conflict, as above; with
            // fewer, the single cached minimum rule, if any, is applied.
            List<ViewModel.OrderManagement.OrderRule> minDeliveryWdow = parentOrder.Rules.GetMinimumWindowConflictRules();
            if (minDeliveryWdow.Count < 2)
            {
                if (_orderDeliveryMinWindowRule != null)
                {
                    for (int i = 0; i < deliveryDates.Count; i++)
                    {
                        // A date-less dt skips the gap test for every entry.
                        if (dt.Date == null)
                        {
                            continue;
                        }
                        // Only other deliveries that have a date are compared.
                        if (deliveryDates[i].Date != null && dt != deliveryDates[i])
                        {
                            // The gap is measured in days, fractions included, in either
                            // direction. Example: min time frame 3, dt on the 10th, another
                            // delivery on the 12th gives 2 < 3 and an error; a delivery on the
                            // 13th is exactly 3 apart and passes.
                            if (Math.Abs(((DateTime)dt.Date - (DateTime)deliveryDates[i].Date).TotalDays) < _orderDeliveryMinWindowRule.min_delivery_time_frame__v)
                            {
                                string error = string.Format(Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_MIN_DELIVERY_TIME_FRAME_WARNING, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "{0} is not valid. Minimum of {1} days is required between deliveries."), ((DateTime)dt.Date).ToString("d", SeltaVo.Localization.LocalizationUtils.Culture), _orderDeliveryMinWindowRule.min_delivery_time_frame__v);

                                returnErrors.Add(error);
                                if (_orderDeliveryMinWindowRule.limit_bound__v)
                                {
                                    dt.ErrorDate = error;
                                }
                                // One message per check; further deliveries that are too close are
                                // not reported.
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Same conflict message as for window rules, built from the price books of the
                // minimum-window conflict rules.
                var text = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_OM_PRICE_BOOK_DELIVERY_ERROR, Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Rule for ({0}) could not be verified due to a configuration conflict between ({1})");
                StringBuilder rulesBuilder = new StringBuilder();
                List<string> decs = new HashSet<string>(minDeliveryWdow.Where(x => !string.IsNullOrEmpty(x.price_book__v)).ToList().Select(x => x.price_book__v)).ToList();
                for (int x = 0; x < decs.Count; x++)
                {
                    rulesBuilder.Append(decs[x]);
                    if (x != decs.Count - 1)
                    {
                        rulesBuilder.Append(";;");
                    }
                }
                string conflictingPricebookName = string.Format(text, parentOrder.Order.name__v, rulesBuilder);
                returnErrors.Add(conflictingPricebookName);
            }
            return returnErrors;
        }

        /// <summary>
        /// Split mode completed. For an edited delivery only focus is restored. For a new one, each
        /// order and bundle-pack line gets a zero entry for the new split where it lacks one, the
        /// order recalculates deliveries, and a row for the new date, plus the header for the first
        /// date, is added to the grid and wired into the panel's navigation.
        /// </summary>
        private void SplitModeFinished(object sender, EventArgs e)
        {
            if (_buttonContainer != null)
            {
                _buttonContainer.Background = null;
            }

            var orderLine = GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine;
            ViewModel.OrderManagement.VMOrder order = orderLine.Parent;

            //if we arent a new date, we are changing something on an existing date
            if (!_newDate)
            {
                // mapParentChild[_mainGrid] is the panel's navigation list for this grid; focus
                // goes to the entry at the delivery's position when that position exists. This
                // branch returns before the reset at the end, so _tempDate stays set.
                List<Microsoft.UI.Xaml.UIElement> children = ExtPanel.mapParentChild[_mainGrid];
                //this becomes our current list for navigation.
                int newIndex = order.DeliveryDates.IndexOf(_tempDate);
                // A date no longer in the list ends the handler without moving focus.
                if (newIndex < 0)
                {
                    return;
                }
                if (newIndex < children.Count)
                {
                    ExtPanel.mapChild = children;
                    ExtPanel.ProcessExtFieldFocus(children[newIndex]);
                }
                return;

            }
            else
            {
                foreach (ViewModel.OrderManagement.OrderLine.VMOrderLine line in order.SafeOrderLines)
                {
                    //when saving the split we unlock the controls which can recalc the whole order.  We want to push that back to the
                    //original line so it doesnt try and modify all the lines either.

                    line.UpdateDeliveryQuantities();

                    // DeliveryChangeFromCalc is true only around the writes below and is reset
                    // right after them.
                    line.DeliveryChangeFromCalc = true;
                    //insert into the split count for new qty
                    //may not be distributed or something else so make sure
                    if (line.SplitQuantity.Count != order.DeliveryDates.Count) //Set value to 0 if split quantity was added
                    {
                        // A line whose split list is one short gets 0 at the last index, the new
                        // split; with three deliveries that is line[2] = 0. Free-goods splits get
                        // the same when manual free goods are enabled.
                        line[order.DeliveryDates.Count - 1] = 0;
                        if (line.Parent.IsSplitManualFreeGoodsEnabled)
                        {
                            line.SplitFreeGoods[order.DeliveryDates.Count - 1] = 0;
                        }
                    }
                    line.DeliveryChangeFromCalc = false;

                }
                // Bundle-pack lines get the same padding but no UpdateDeliveryQuantities call.
                foreach (ViewModel.OrderManagement.OrderLine.VMBundlePackOrderLine line in order.BundlePackLines)
                {
                    line.DeliveryChangeFromCalc = true;
                    //insert into the split count for new qty
                    //may not be distributed or something else so make sure
                    if (line.SplitQuantity.Count != order.DeliveryDates.Count) //Set value to 0 if split quantity was added
                    {
                        line[order.DeliveryDates.Count - 1] = 0;
                        if (line.Parent.IsSplitManualFreeGoodsEnabled)
                        {
                            line.SplitFreeGoods[order.DeliveryDates.Count - 1] = 0;
                        }
                    }
                    line.DeliveryChangeFromCalc = false;
                }
                // Recalculated once all lines have an entry for the new split.
                order.RuleEngine.CalculateDeliveryOrder();

                //add in the new split to the order page
                if (order.DeliveryDates.Count == 1)
                {
                    // The first delivery also brings the header, which goes to row 0 with a row
                    // definition added for it.
                    FrameworkElement header = BuildDeliveryHeader();
                    _mainGrid.Children.Insert(0,  header);
                    _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(header, 0);
                }
                // The new split goes in row newRow + 1 because the header holds row 0, and the
                // button moves below it. Example: the first delivery gives header 0, split 1,
                // button 2; a third gives split 3, button 4. Placement comes from Grid.SetRow, not
                // from the insert position.
                int newRow = order.DeliveryDates.Count - 1;
                FrameworkElement split = BuildDeliveryInfo(newRow, _tempDate);
                _mainGrid.Children.Insert(newRow, split);
                _mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(split, newRow + 1);
                Grid.SetRow(_buttonContainer, newRow + 2);
                List<Microsoft.UI.Xaml.UIElement> children = ExtPanel.mapParentChild[_mainGrid];

                //this becomes our current list for navigation.
                ExtPanel.mapChild = children;
                // After the panel processes the new split, the last entry of the navigation list
                // is mapped back to _mainGrid. Focus goes to that entry when the line is already
                // added to the order, and otherwise to the control after the split.
                ExtPanel.ProcessControlInfo(split, false);
                //make sure it is part of our list
                if (children.Count - 1 >= 0)
                {
                    ExtPanel.mapChildParent[children[children.Count - 1]] = _mainGrid;
                    if (orderLine.AddedToOrder)
                    {
                        ExtPanel.ProcessExtFieldFocus(children[children.Count - 1]);
                    }
                    else
                    {
                        ExtPanel.NavigateNextFocus(split);
                    }
                }
                else
                {
                    ExtPanel.NavigateNextFocus(split);
                }
                //if we have now added our max splits we remove the button.
                if (order.DeliveryDates.Count >= Model.OrderManagement.MOrder.GetMaxDeliveryDates())
                {
                    // At the maximum number of deliveries the button is collapsed; nothing here
                    // makes it visible again.
                    _addDeliveryBtn.Visibility = Visibility.Collapsed;
                }
            }
            // Ends the session for a new delivery, which now belongs to the order.
            _tempDate = null;
        }

        /// <summary>
        /// Split mode aborted: the button background is cleared, and a delivery appended by
        /// ShowSplitWizard is removed from the order. An existing delivery stays, with any picker
        /// choices already written to it.
        /// </summary>
        private void SplitModeCanceled(object sender, EventArgs e)
        {
            if (_buttonContainer != null)
            {
                _buttonContainer.Background = null;
            }

            ViewModel.OrderManagement.OrderLine.VMOrderLine orderLine = GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine;
            ViewModel.OrderManagement.VMOrder order = orderLine.Parent;
            if (_newDate && _tempDate != null)
            {
                order.DeliveryDates.Remove(_tempDate);
            }

        }


        #endregion

        #region Override TortenexPageField

        // Need to override this so we avoid UserControls created for this type.
        public override FrameworkElement CreateLabel()
        {
            return null;
        }

        /// <summary>
        /// Together with GetVMFields and GetDescribe, this returns no VM field, an empty list and
        /// no describe config, so the generic field handling has nothing of this field to work
        /// with.
        /// </summary>
        internal override ViewModel.VMField GetVMField()
        {
            return null;
        }

        internal override List<ViewModel.VMField> GetVMFields()
        {
            return new List<ViewModel.VMField>();
        }

        internal override Metadata.DescribeBaseConfig GetDescribe()
        {
            return null;
        }

        #endregion

        #region Properties

        private Controls.ExtPanel _extPanel;

        /// <summary>
        /// Setting the panel moves the SplitModeFinished and SplitModeCanceled subscriptions from
        /// the old panel to the new one. Setting the same panel again changes nothing, and null
        /// only unsubscribes. Split mode reaches this field's handlers only while a panel is set.
        /// </summary>
        public Controls.ExtPanel ExtPanel
        {
            get { return _extPanel; }
            set
            {
                if (_extPanel != value)
                {
                    if (_extPanel != null)
                    {
                        _extPanel.SplitModeFinished -= SplitModeFinished;
                        _extPanel.SplitModeCanceled -= SplitModeCanceled;
                    }
                    _extPanel = value;

                    if (_extPanel != null)
                    {
                        _extPanel.SplitModeFinished += SplitModeFinished;
                        _extPanel.SplitModeCanceled += SplitModeCanceled;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Unhooks from the panel and the button and drops the grid. SplitModeFinished reads
        /// _mainGrid, and after this it can no longer be reached through the panel.
        /// </summary>
        public override void Cleanup()
        {
            ExtPanel = null;

            if (_addDeliveryBtn != null)
            {
                _addDeliveryBtn.Click -= CreateNewSplit;
            }

            _mainGrid = null;
        }
    }
}
