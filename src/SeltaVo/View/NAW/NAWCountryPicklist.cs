/*
 * Country picklist for a NAW detail page. CreateControlInstance builds a ComboBox of country-code
 * mappings for the field and binds the selected MappedValue to the page field. It then preselects
 * the entry that matches the detail page's country code. After the control exists, a user
 * selection that changes the country makes the page's parent control reinitialize with the new
 * country code.
 */
using System.Linq;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.NAW;
using SeltaVo.ViewModel;

namespace SeltaVo.View.NAW
{	
    internal class NAWCountryPicklist : TortenexPageField
    {
        private IEnumerable<string> _networkMappingID;
        
        public NAWCountryPicklist(DescribeFieldConfig descr, IEnumerable<string> networkMappingID) : base(descr)
        {
            _networkMappingID = networkMappingID;
        }

        /// <summary>
        /// The initial SelectedItem is set before ctrl_SelectionChanged is attached, so building
        /// the control never triggers the country reinitialization.
        /// </summary>
        internal override FrameworkElement CreateControlInstance()
        {
            var ctrl = new ComboBox
            {
                Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style
            };
            
            AutomationProperties.SetAutomationId(ctrl,GetAutomationId());
            SeltaVo.ViewModel.VMBase viewModel = GetDataContext();
            List<NetworkCountryCodeMapping> mappedLabels = NetworkCRMMappingUtil.GetCountryCodesForField(VMField.DescribeControl.DefnField, viewModel.SObjectName, viewModel.IsPerson());

            ctrl.DataContext = GetDataContext();
            ctrl.ItemsSource = mappedLabels;
            // Items are NetworkCountryCodeMapping objects, and SelectedValuePath makes the binding
            // read and write their MappedValue rather than the whole item.
            ctrl.SelectedValuePath = "MappedValue";
            
            ctrl.SetBinding(Selector.SelectedValueProperty, PageFieldBinding);

            if (Parent != null  && Parent.ParentPage != null)
            {
                var descPage = Parent.ParentPage.DescribePage as DescribeNAWDetailPage;
                // Picks the mapping with the page's country code, skipping any entry labelled
                // MessageManager.StringNone. With no match, the first item is selected instead.
                var mapping = mappedLabels.FirstOrDefault(x => x.CountryCode == descPage.CountryCode && x.Label != MessageManager.StringNone);
                if (mapping == null)
                {
                    ctrl.SelectedItem = mappedLabels[0];
                }
                else
                {
                    ctrl.SelectedItem = mapping;
                }
            }
            else
            {
                ctrl.SelectedItem = mappedLabels[0];
            }

            IsNew = false;
            updateControlledFields();

            if (VMField.ReadOnly) ctrl.IsEnabled = false;

            ctrl.SelectionChanged += ctrl_SelectionChanged;

            return ctrl;
        }
        
        void ctrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var value = ((sender as ComboBox)!).SelectedItem as NetworkCountryCodeMapping;
            if (value != null)
            {
                var nawDetailPage = Parent.ParentPage as NAWDetailPage;
                // Reinitialization runs unless the page's Country equals both the item's
                // CountryCode and its MappedValue.
                if (nawDetailPage!.Country != value.CountryCode || nawDetailPage.Country != value.MappedValue)
                {
                    nawDetailPage.ParentCtrl.InitializeControl(value.CountryCode);
                }
            }
        }
    }
}
