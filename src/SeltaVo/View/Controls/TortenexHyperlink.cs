/*
 * Builds the control for a hyperlink page field, choosing its form from the view model and the
 * field state. When the data context disables hyperlinks, a read-only value is empty, or a value
 * cannot become a URI, read-only text is returned. Other read-only values become a styled
 * HyperlinkButton inside a Border. Editable fields get a bound TortenexTextBox.
 */
using SeltaVo.Settings;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.View.Controls
{
    public class TortenexHyperlink : TortenexPageField
    {
        public TortenexHyperlink(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        internal override Microsoft.UI.Xaml.FrameworkElement CreateControlInstance()
        {
            // When the data context is null, the hyperlink check is skipped and a read-only field
            // reads its value as null, which leads to empty read-only text.
            VMBase vmForDataContext = GetDataContext();
            if (vmForDataContext != null && vmForDataContext.DisableHyperlink)
            {
                FrameworkElement readOnlyControlWithElipsisText = GetReadonlyTextControl(PageFieldBinding);
                AutomationProperties.SetAutomationId(readOnlyControlWithElipsisText, GetAutomationId());
               
                return readOnlyControlWithElipsisText;
            }

            String value;
            HyperlinkButton hyperlink;
            if (VMField.ReadOnly)
            {
                value = vmForDataContext?.GetValue(VMField.DescribeControl.DefnField.Name) as String;
                // A missing, empty or non-string value (the cast then yields null) gives unbound
                // read-only text instead of a link.
                if (String.IsNullOrEmpty(value))
                {
                    return GetReadonlyTextControl(null);
                }
                hyperlink = new HyperlinkButton();
                AutomationProperties.SetAutomationId(hyperlink, GetAutomationId());

                hyperlink.Style = Microsoft.UI.Xaml.Application.Current.Resources["HyperlinkButtonStyle3"] as Style;

                hyperlink.SetBinding(ContentControl.ContentProperty, PageFieldBinding);
                // If ValueToURI throws, the raw value is shown as plain read-only text.
                try
                {
                    hyperlink.NavigateUri = ValueFormatter.ValueToURI(value);
                    hyperlink.Content = value;
                }
                catch (Exception)
                {
                    return GetReadonlyTextControl(null, value);
                }

                // For the map field of an address object, the link text becomes the localized map
                // label, with "Map" as fallback. The link still navigates to the value's URI.
                if (VMField.DescribeControl.ObjectName == "address__v" && VMField.DescribeControl.DefnField.Name.Equals("map__v"))
                {
                    hyperlink.Content = TortenexSettings.GetTextWithDefault(MessageCatalogConstants.DEFAULT_HOME_CALENDAR_MAP_LINK, "Map", "tortenex_settings__v");
                }

                return new Microsoft.UI.Xaml.Controls.Border() { Child = hyperlink };
            }

            TortenexTextBox txtValue = new TortenexTextBox();
            // A max length of zero or less sets no limit and shows no counter. The counter appears
            // only outside data-entry fields.
            if (VMField.DescribeControl.DescribeField.DefnField.MaxLength > 0)
            {
                txtValue.MaxLength = VMField.DescribeControl.DescribeField.DefnField.MaxLength;
                if (!DataEntryField)
                {
                    txtValue.IsCounterEnabled = true;
                }
            }
            AutomationProperties.SetAutomationId(txtValue, GetAutomationId());
            txtValue.SetBinding(TextBox.TextProperty, PageFieldBinding);
            // For a field named X the path is VMFields[X].ReadOnly, negated, so ReadOnly true
            // disables the box. This happens only when a rule applies and no enable binding was
            // supplied.
            if (EnableBinding == null && VMField.DescribeControl. AddReadOnlyBecauseOfRule)
            {
                EnableBinding = new Microsoft.UI.Xaml.Data.Binding()
                {
                    Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].ReadOnly"),
                    Converter = new BooleanNegationConverter()
                };
            }

            if (EnableBinding != null && txtValue != null)
            {
                txtValue.SetBinding(Control.IsEnabledProperty, EnableBinding);
            }
            return txtValue;
        }
    }
}
