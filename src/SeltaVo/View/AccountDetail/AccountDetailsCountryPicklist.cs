/*
 * Renders an account country field from network country-code mappings, chosen by the ids the
 * section passes in. The constructor attaches the matching DCR field type from the parent
 * DescribeAccountPage. CreateControlInstance shows the mapped label in a read-only TextBox when
 * the field is read-only or the record is being viewed. Otherwise it shows a ComboBox that binds
 * SelectedValue through PageFieldBinding. A selection change marks the field as no longer new and
 * refreshes the fields it controls.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Model.Network;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Common.Features;
using CommonServiceLocator;

namespace SeltaVo.View.AccountDetail
{
   class AccountDetailsCountryPicklist : TortenexPageField
    {
        /// <summary>
        /// Mapping ids that limit which country mappings NetworkCRMMappingUtil returns for this
        /// field.
        /// </summary>
        private IEnumerable<string> _networkMappingID;

        public AccountDetailsCountryPicklist(DescribeFieldConfig descr, IEnumerable<string> networkMappingID)
            : base(descr)
        {
            _networkMappingID = networkMappingID;

            if (VMField != null && ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Account))
            {
                var parentPage = descr.Parent.ParentPage as DescribeAccountPage;
                if (parentPage != null)
                {
                    // FirstOrDefault leaves DCRFieldTypeDefn null when no DCR field type has this
                    // field's API name.
                    VMField.DCRFieldTypeDefn = parentPage.DCRFieldTypes.FirstOrDefault(x => x.field_api_name__v == descr.DefnField.Name);
                }
            }
        }

        internal override Microsoft.UI.Xaml.FrameworkElement CreateControlInstance()
        {
            List<NetworkCountryCodeMapping> mappings = NetworkCRMMappingUtil.GetMappingsForField(this.VMField.DescribeControl.DefnField, _networkMappingID);
            SeltaVo.ViewModel.VMBase vm = GetDataContext();

            // Read-only and Viewing both produce plain text, never an editable picker.
            if (this.VMField.ReadOnly || vm.VMState == eObjectState.Viewing)
            {
                var control = new Microsoft.UI.Xaml.Controls.TextBox { Style = Microsoft.UI.Xaml.Application.Current.Resources["TortenexValueTextBoxStyle"] as Microsoft.UI.Xaml.Style };

                if (vm != null)
                {
                    // A null model value becomes the empty string, so it can still match a mapping
                    // whose MappedValue is empty.
                    string CurrentVal = vm.Model.GetValue(this.VMField.DescribeControl.DefnField.Name) == null
                        ? string.Empty
                        : vm.Model.GetValue(this.VMField.DescribeControl.DefnField.Name).ToString();

                    NetworkCountryCodeMapping mapping = mappings.FirstOrDefault(x => x.MappedValue == CurrentVal);

                    if (mapping == null)
                    {
                        control.Text = string.Empty;
                    }
                    else if (mapping.Label == MessageManager.StringNone)
                    {
                        control.Text = string.Empty;
                    }
                    else
                    {
                        control.Text = mapping.Label;
                    }
                }
                else
                {
                    control.Text = string.Empty;
                }

                return control;
            }

            var ctrl = new Microsoft.UI.Xaml.Controls.ComboBox { Style = Microsoft.UI.Xaml.Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Microsoft.UI.Xaml.Style };

            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(ctrl, GetAutomationId());
            ctrl.DataContext = vm;
            ctrl.ItemsSource = mappings;
            // With this path, the SelectedValue binding reads and writes the mapping's
            // MappedValue, not the mapping object.
            ctrl.SelectedValuePath = "MappedValue";
            ctrl.SetBinding(Microsoft.UI.Xaml.Controls.ComboBox.SelectedValueProperty, this.PageFieldBinding);

            if (vm != null)
            {
                string CurrentVal = vm.Model.GetValue(this.VMField.DescribeControl.DefnField.Name) == null
                           ? string.Empty
                           : vm.Model.GetValue(this.VMField.DescribeControl.DefnField.Name).ToString();

                // When the stored value matches no mapping, the first mapping is preselected.
                NetworkCountryCodeMapping matchingMapping = mappings.FirstOrDefault(x => x.MappedValue == CurrentVal);
                if (matchingMapping == null)
                {
                    ctrl.SelectedItem = mappings[0];
                }
                else
                {
                    ctrl.SelectedItem = matchingMapping;
                }
            }
            else
            {
                ctrl.SelectedItem = mappings[0];
            }            
            
            // The handler is attached after the initial selection is set, so that assignment does
            // not run it.
            ctrl.SelectionChanged += Ctrl_SelectionChanged;

            return ctrl;
        }

        private void Ctrl_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            Microsoft.UI.Xaml.Controls.ComboBox comboBox = sender as Microsoft.UI.Xaml.Controls.ComboBox;
            if (comboBox.SelectedItem != null) 
            {
                // Once a user selection exists, the field is marked not new before dependent
                // fields are recalculated.
                IsNew = false;
                updateControlledFields();
            }
        }
    }
}
