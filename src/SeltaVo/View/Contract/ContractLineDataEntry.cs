/*
 * Builds the data entry page for a contract line and shows each mapped contract target next to the
 * matching input. For each field, the line field name is mapped to a contract line field. When the
 * contract line holds a non-empty value there and the line's contract timeframe is valid, the
 * label gets a target text and an extra label pair is added. The text's colour and the pair's
 * visibility are bound to the field's value through the three converters. Both label methods use
 * the line stored by SetDataContext and return the base result, or nothing, while it is unset.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.View.Converter;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Contracts;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.Localization;
using Colors = Microsoft.UI.Colors;

namespace SeltaVo.View.Contract
{
    class ContractLineDataEntry : DataEntryPage
    {
        /// <summary>
        /// Line view model stored by SetDataContext; it is null until then, which turns both label
        /// overrides into pass-throughs.
        /// </summary>
        private VMContractLine _vmLine;
        /// <summary>
        /// Parent of the line view model, stored with it in SetDataContext.
        /// </summary>
        private VMContract _vmInventory;
        /// <summary>
        /// Prefix for every target text: the catalog message, or its default, followed by one space
        /// so the formatted value reads after it.
        /// </summary>
        private string _msgContractTarget;
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public ContractLineDataEntry(TortenexPage page, ISet<string> notToDisplayFields) : base(page, notToDisplayFields)
        {
            _msgContractTarget = MessageManager.getMessageCatalogWithDefault("INVENTORY_CONTRACT_TARGET", MessageCatalogConstants.MSG_CAT_CONTRACTS, "T") + " ";
        }

        protected override FrameworkElement GetLabelUIElement(TortenexPageField vField)
        {
            FrameworkElement result = base.GetLabelUIElement(vField);

            // Without a line, its contract line or a base label there is nothing to decorate, so
            // the base label is returned unchanged.
            if (_vmLine == null || _vmLine.ContractLine == null || result == null)
                return result;

            string lineFieldName = vField.VMField.DescribeControl.DefnField.Name;
            string contractLineFieldName = null;
            // Only fields present in the line-to-contract-line map have a contract target; all
            // other fields keep their plain label.
            if (!MInventoryMonitoringLine.GetLineToContractLineField().TryGetValue(lineFieldName, out contractLineFieldName))
                return result;

            object contractTargetValue = _vmLine.ContractLine.GetValue(contractLineFieldName);
            // A null or empty-string target means no target applies to this field.
            if (contractTargetValue == null ||
                contractTargetValue is string && (string)contractTargetValue == string.Empty)
                return result;

            // The base label and the target text sit side by side; with an invalid contract
            // timeframe the panel holds only the label.
            StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            stackPanel.Children.Add(result);

            // add contract target next to the page label
            if (!_vmLine.HasInvalidContractTimeframe)
            {
                TextBlock txtBlockTarget = new TextBlock()
                {
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["FieldLabelOnTop"] as Style,
                    Margin = new Thickness(15, 0, 0, 0)
                };

                // The text turns red whenever the bound field value differs from the target, and
                // uses the ColorF resource brush when they are equal.
                txtBlockTarget.SetBinding(TextBlock.ForegroundProperty,
                                            new Binding { Path = vField.PageFieldBinding.Path,
                                                          ConverterParameter = contractTargetValue,
                                                          Converter = new TargetTextColorConverter() }
                                          );
                // The target is formatted with the contract line field's definition and the
                // contract line's culture, so it reads like the contract's own value.
                var targetVal = ValueFormatterAPI.ValueToFormatString(contractTargetValue,
                                                                      _metadataProvider.GetFieldDefn("contract_line__v", contractLineFieldName, true),
                                                                      _vmLine.ContractLine.GetCultureInfo());
                txtBlockTarget.Text = _msgContractTarget + targetVal;

                stackPanel.Children.Add(txtBlockTarget);
            }

            return stackPanel;
        }

        protected override FrameworkElement GetExtraLabel(TortenexPageField vField)
        {
            if (_vmLine == null || _vmLine.ContractLine == null)
                return null;

            string lineFieldName = vField.VMField.DescribeControl.DefnField.Name;
            string contractLineFieldName = null;
            if (!MInventoryMonitoringLine.GetLineToContractLineField().TryGetValue(lineFieldName, out contractLineFieldName))
                return null;

            object contractTargetValue = _vmLine.ContractLine.GetValue(contractLineFieldName);
            // Same early exits as the label: no line, an unmapped field, or a null or empty target
            // yield no extra label.
            if (contractTargetValue == null ||
                contractTargetValue is string && (string)contractTargetValue == string.Empty)
                return null;

            // not invalid contract timeframe, display the target (if not applied, nothing is displayed)
            if (!_vmLine.HasInvalidContractTimeframe)
            {
                // Both text blocks share the single grid cell, and their visibility converters are
                // opposites, so exactly one of them shows at a time. For example, with a target of
                // 10 and a bound value of 10 of the same type, the first block shows in page
                // colour, while a bound value of 8 shows the red second block.
                Grid grid = new Grid();
                TextBlock txtBlock1 = new TextBlock()
                {
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["DataEntryLeftTextBlock"] as Style,
                    Margin = new Thickness(16, 0, 0, 0)
                };

                // bind the visibility & color so we only display the control text when needed
                txtBlock1.SetBinding(TextBlock.VisibilityProperty,
                                                new Binding { Path = vField.PageFieldBinding.Path,
                                                              ConverterParameter = contractTargetValue,
                                                              Converter = new TargetTextVisibilityConverter() }
                                               );
                // Takes its colour from the DataSetting.Foreground property of the element named
                // rootPage, so it follows the page's text colour.
                txtBlock1.SetBinding(TextBlock.ForegroundProperty,
                                                new Binding { Path = new PropertyPath("DataSetting.Foreground"),
                                                              ElementName = "rootPage" }
                                               );

                var targetValueStr = ValueFormatterAPI.ValueToFormatString(contractTargetValue,
                                                                           _metadataProvider.GetFieldDefn("contract_line__v",
                                                                                                          contractLineFieldName,
                                                                                                          true),
                                                                           _vmLine.ContractLine.GetCultureInfo());
                txtBlock1.Text = _msgContractTarget + targetValueStr;
                grid.Children.Add(txtBlock1);

                // Shown only when the field value differs from the target, drawn with the Red
                // resource brush and carrying the same target text as the first block.
                TextBlock txtBlock2 = new TextBlock()
                {
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["DataEntryLeftTextBlock"] as Style,
                    Margin = new Thickness(16, 0, 0, 0)
                };

                // bind the visibility so we only display the control text when needed
                txtBlock2.SetBinding(TextBlock.VisibilityProperty,
                                                new Binding { Path = vField.PageFieldBinding.Path,
                                                              ConverterParameter = contractTargetValue,
                                                              Converter = new TargetTextCollapsedConverter() }
                                               );
                txtBlock2.Foreground = Microsoft.UI.Xaml.Application.Current.Resources["Red"] as Microsoft.UI.Xaml.Media.Brush;
                txtBlock2.Text = _msgContractTarget + targetValueStr;
                grid.Children.Add(txtBlock2);

                return grid;
            }

            // With an invalid contract timeframe no extra label is shown.
            return null;
        }

        /// <summary>
        /// The base call sets the data context; its result is kept as the line view model together
        /// with its parent for the label overrides, and returned.
        /// </summary>
        protected override VMBase SetDataContext(View.IMassDataEntry massData)
        {
            _vmLine = base.SetDataContext(massData) as VMContractLine;
            _vmInventory = _vmLine.Parent;
            return _vmLine;
        }
    }

    /// <summary>
    /// Foreground for the target text beside the label; the field value arrives as value and the
    /// contract target as parameter.
    /// </summary>
    class TargetTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Equals on boxed values also compares their types, so for example a decimal 5 and an
            // int 5 count as different and give the red brush.
            return !parameter.Equals(value) ?
                            new Microsoft.UI.Xaml.Media.SolidColorBrush(Colors.Red) :
                            Microsoft.UI.Xaml.Application.Current.Resources["ColorF"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
    class TargetTextVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Visible only when the field value equals the target; this drives the first
            // extra-label block.
            return (!parameter.Equals(value)) ?
                            Visibility.Collapsed :
                            Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
    class TargetTextCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The inverse of TargetTextVisibilityConverter: visible only when the field value
            // differs from the target.
            return (parameter.Equals(value)) ?
                            Visibility.Collapsed :
                            Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
