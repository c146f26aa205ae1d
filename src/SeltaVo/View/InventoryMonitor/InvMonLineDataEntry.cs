/*
 * Data-entry page for an inventory monitoring line. Any field that maps to a contract line field
 * shows that contract's target value. SetDataContext keeps the line view model that both label
 * builders read; while it or its ContractLine is null they add nothing. GetLabelUIElement stacks a
 * target text under the normal label, and its colour is bound to the field value through
 * TargetTextColorConverter. GetExtraLabel returns a grid holding two copies of the target text.
 * Their visibility converters are exact opposites, so one copy shows in the page foreground when
 * the value equals the target, and the other shows in red when it differs.
 */
using System;
using System.Collections.Generic;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

using CommonServiceLocator;

using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.InventoryMonitor;


namespace SeltaVo.View.InventoryMonitor
{
    internal class InvMonLineDataEntry : DataEntryPage
    {
        /// <summary>
        /// Set by SetDataContext. While null, both label builders leave the page unchanged.
        /// </summary>
        private VMInvMonLine _vmLine;
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Built once in the constructor from the catalog entry (default "T") plus a trailing
        /// space. It is prefixed to every formatted target value.
        /// </summary>
        private string _msgContractTarget;

        public InvMonLineDataEntry(TortenexPage page, ISet<string> notToDisplayFields)
            : base(page, notToDisplayFields) 
        {
            _msgContractTarget = MessageManager.getMessageCatalogWithDefault("INVENTORY_CONTRACT_TARGET", MessageCatalogConstants.MSG_CAT_CONTRACTS, "T") + " ";
        }
        protected override FrameworkElement GetLabelUIElement(TortenexPageField vField)
        {
            var labelElement = base.GetLabelUIElement(vField);
            if (_vmLine == null || _vmLine.ContractLine == null || labelElement == null)
            {
                return labelElement;
            }
            string fieldName = vField.VMField.DescribeControl.DefnField.Name;
            string contractFieldName = null;
            // Only fields listed in the line-to-contract-line map get a target. Every other field
            // keeps its plain label.
            if (!MInventoryMonitoringLine.GetLineToContractLineField().TryGetValue(fieldName, out contractFieldName))
            {
                return labelElement;
            }
            var value = _vmLine.ContractLine.GetValue(contractFieldName);
            // A null or empty-string target means there is nothing to show.
            if (value == null || (value is string && (string)value == string.Empty))
            {
                return labelElement;
            }
            //using nested stackpanel, as this could be hard to find element on data entry page, and dynamic implementation of this element is easiest
            StackPanel container = new StackPanel()
            {
                Orientation = Orientation.Vertical
            };
            container.Children.Add(labelElement);
            // With an invalid contract timeframe the container holds only the original label, so
            // no target text appears.
            if (_vmLine.HasInvalidContractTimeframe == false)
            {
                TextBlock label = new TextBlock()
                {
                    Style = Application.Current.Resources["FieldLabelOnTop"] as Style,
                    Margin = new Thickness(15, 0, 0, 0)
                };

                // The binding reads the field's own value and compares it with the target passed
                // as ConverterParameter. For example, with a target of 10 an entered 8 turns the
                // text red, and an entered 10 gives the ColorF brush.
                label.SetBinding(TextBlock.ForegroundProperty, new Binding()
                {
                    Path = vField.PageFieldBinding.Path,
                    ConverterParameter = value,
                    Converter = new TargetTextColorConverter()
                });

                // The target is formatted with the contract line field definition and the contract
                // line's culture, not those of the inventory line.
                var type = _metadataProvider.GetFieldDefn("contract_line__v", contractFieldName, true);
                string valueStr = ValueFormatterAPI.ValueToFormatString(value, type, _vmLine.ContractLine.GetCultureInfo());
                
                label.Text = _msgContractTarget + valueStr;
                
                container.Children.Add(label);
            }
            return container;
        }

        //the display of the label if record is adjusted, so binding appropriately
        protected override FrameworkElement GetExtraLabel(TortenexPageField vField)
        {
            if (_vmLine == null || _vmLine.ContractLine == null)
            {
                return null;
            }
            string fieldName = vField.VMField.DescribeControl.DefnField.Name;
            string contractFieldName = null;
            if (!MInventoryMonitoringLine.GetLineToContractLineField().TryGetValue(fieldName, out contractFieldName))
            {
                return null;
            }
            var value = _vmLine.ContractLine.GetValue(contractFieldName);
            if (value == null || (value is string && (string)value == string.Empty))
            {
                return null;
            }
            if (_vmLine.HasInvalidContractTimeframe == false)
            {
                var grid = new Grid();
                TextBlock label = new TextBlock()
                {
                    Style = Application.Current.Resources["DataEntryLeftTextBlock"] as Style,
                    Margin = new Thickness(16, 0, 0, 0)
                };
                // This copy is visible only while the field value equals the target.
                label.SetBinding(TextBlock.VisibilityProperty, new Binding()
                {
                    Path = vField.PageFieldBinding.Path,
                    ConverterParameter = value,
                    Converter = new TargetTextVisibilityConverter()
                });

                // Its colour follows DataSetting.Foreground of the element named rootPage, which
                // must exist in the name scope for the binding to resolve.
                label.SetBinding(TextBlock.ForegroundProperty, new Binding()
                {
                    Path = new PropertyPath("DataSetting.Foreground"),
                    ElementName = "rootPage",
                });

                var type = _metadataProvider.GetFieldDefn("contract_line__v", contractFieldName, true);
                string valueStr = ValueFormatterAPI.ValueToFormatString(value, type, _vmLine.ContractLine.GetCultureInfo());
                
                label.Text = _msgContractTarget + valueStr;
                grid.Children.Add(label);

                // The red copy shares the grid cell. TargetTextCollapsedConverter is the inverse
                // of TargetTextVisibilityConverter, so exactly one of the two texts is visible at
                // a time.
                var labelRed = new TextBlock()
                {
                    Style = Application.Current.Resources["DataEntryLeftTextBlock"] as Style,
                    Margin = new Thickness(16, 0, 0, 0)
                };
                labelRed.SetBinding(TextBlock.VisibilityProperty, new Binding()
                {
                    Path = vField.PageFieldBinding.Path,
                    ConverterParameter = value,
                    Converter = new TargetTextCollapsedConverter()
                });
                labelRed.Foreground = Application.Current.Resources["Red"] as Brush;
                labelRed.Text = _msgContractTarget + valueStr;

                grid.Children.Add(labelRed);
                return grid;
            }
            return null;
        }
        protected override ViewModel.VMBase SetDataContext(IMassDataEntry massData)
        {
            // If the base data context is not a VMInvMonLine, the cast yields null and the label
            // builders fall back to the default labels.
            _vmLine = base.SetDataContext(massData) as VMInvMonLine;
            return _vmLine;
        }
    }

    internal class TargetTextColorConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // parameter is the target, which is never null because labels are only built for a
            // non-null target. Equals on boxed values also requires matching types, so a null or
            // differently typed value counts as not equal and shows red.
            return (!parameter.Equals(value)) ?
                new SolidColorBrush(Microsoft.UI.Colors.Red) :
                Application.Current.Resources["ColorF"] as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // These bindings only display values, so converting back is not supported.
            throw new NotImplementedException();
        }
    }
    internal class TargetTextVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (!parameter.Equals(value)) ?
                Visibility.Collapsed :
                Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
    internal class TargetTextCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return !(parameter.Equals(value)) ?
                Visibility.Visible :
                Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
