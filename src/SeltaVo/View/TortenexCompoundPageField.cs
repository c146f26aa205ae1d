/*
 * Lays out several sub-fields of one compound describe entry, such as salutation and first name,
 * as a single page field with one shared label. The constructor turns each describe field control
 * into a child page field and collects their view-model fields and maximum lengths. InitPageField
 * must run before CreateLabel or CreateControl, because it decides whether the compound renders as
 * editable inputs or as one read-only text. When the salutation comes before the first name,
 * CreateLabel and createCompoundFields build matching grid columns, and a size handler keeps the
 * salutation label as wide as its input. The data change request badge on the label comes from the
 * first suitable sub-field.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using MelneDor.Common.Wrappers;

namespace SeltaVo.View
{
    public class TortenexCompoundPageField : TortenexBasePageField
    {
        /// <summary>
        /// Child page fields in describe order; their indexes drive the column widths and the
        /// salutation/first name order checks.
        /// </summary>
        List<TortenexPageField> _pageFields = new List<TortenexPageField>();
        List<VMField> _VMFields = new List<VMField>();
        DescribeCompoundConfig DescribeControl;
        /// <summary>
        /// Sum of the sub-fields' MaxLength values, used to split the width among fields that are
        /// neither salutation nor first name.
        /// </summary>
        int _totalLength = 0;
        /// <summary>
        /// Stays false until InitPageField runs, so by default the editable layout is built.
        /// </summary>
        bool _readOnly = false;
        /// <summary>
        /// Set only by CreateSalutationAndFirstNameLabels and resized by Control_SizeChanged to
        /// match the salutation input.
        /// </summary>
        private FrameworkElement _salutationLabel;
        public TortenexCompoundPageField(DescribeCompoundConfig descrCtrl, TortenexSection vsection)
        {
            DescribeControl = descrCtrl;
            Parent = vsection;

            // A read-only compound gets no sub-fields unless data change request metadata exists
            // and the owning page is an account page; it then keeps an empty field list and a
            // total length of 0.
            if (descrCtrl.ReadOnly && (!ServiceLocator.Current.GetInstance<IDataChangeRequestService>().HasDCRMetadata() || descrCtrl.Parent.ParentPage is not DescribeAccountPage)) return;

            foreach (var ctrl in descrCtrl.DescribeFieldControls)
            {
                var pgField = ctrl.CreateTortenexPageField();
                // Controls that produce no page field are skipped and add nothing to the field
                // list, the view-model list or the total length.
                if (pgField == null) continue;

                pgField.Parent = vsection;
                pgField.SetBindingConverterParamter();
                _pageFields.Add(pgField);

                _VMFields.Add(pgField.VMField);

                _totalLength += ctrl.DefnField.MaxLength;
            }
            
        }
        public override FrameworkElement CreateControl()
        {
            return CreateControlInstance();
           
        }
        public override FrameworkElement CreateLabel()
        {
            // The split label is used only for editable compounds where a visible salutation comes
            // before a visible first name, so it lines up with the grid built by
            // createCompoundFields.
            if (!_readOnly && ContainSalutationAndFirstNameFields())
            {
                return CreateSalutationAndFirstNameLabels();
            }

            return CreateTortenexLabel();
        }
        private FrameworkElement CreateTortenexLabel()
        {
            DCRInfo dCRInfo = CreateDCRInfo();
            TortenexLabel tortenexLabel = new TortenexLabel();
            tortenexLabel.DCRInfo = dCRInfo;
            tortenexLabel.LabelText = DescribeControl.Label;
            return tortenexLabel;
        }
        private FrameworkElement CreateSalutationLabel(TortenexPageField salutationFld)
        {
            TextBlock label = new TextBlock
            {
                Style = Application.Current.Resources["FieldLabel"] as Style,
                Text = salutationFld.VMField.DescribeControl.DefnField.Label
            };
           return label;
        }
        private FrameworkElement CreateSalutationAndFirstNameLabels()
        {
            var mainPanel = new Grid
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Stretch   
            };
            int index = 0;
            for (int i = 0; i < _pageFields.Count; i++)
            {
                var fld = _pageFields[i];
                if (fld.DisplayNone) continue;
                FrameworkElement label = null;
                // The salutation gets a plain styled label with its own field label, and any other
                // visible field gets the compound's label with its change request badge.
                if (fld.VMField.DescribeControl.DefnField.Name == "salutation__v")
                {
                    label = _salutationLabel = CreateSalutationLabel(fld);
                }
                else
                {
                    label = CreateTortenexLabel();
                }
                
                if (label == null) continue;

                ColumnDefinition col = new ColumnDefinition();

                // The test uses the raw list index, so hidden fields still count; the field at
                // index 1 takes the remaining width and the others size to content, the same rule
                // used for the controls.
                if (i == 1)
                {
                    col.Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    col.Width = new GridLength(0, GridUnitType.Auto);
                }

                mainPanel.ColumnDefinitions.Add(col);

                Grid.SetColumn(label, index);
                mainPanel.Children.Add(label);
                index++;
                
                // Every label after the first gets the same 16 pixel left gap as the controls, so
                // columns stay aligned.
                if (mainPanel.Children.Count > 1)
                {
                    label.Margin = new Thickness(16, 0, 0, 0);
                }
                
            }
            // Returns null when every sub-field is hidden, so no label is shown.
            return mainPanel.Children.Count > 0 ? mainPanel : null;
        }
        private bool ContainSalutationAndFirstNameFields()
        {
            int idx1 = _pageFields.FindIndex(x => x.VMField.DescribeControl.DefnField.Name == "first_name_cda__v" && !x.DisplayNone);
            int idx2 = _pageFields.FindIndex(x => x.VMField.DescribeControl.DefnField.Name == "salutation__v" && !x.DisplayNone);
            // True only when both fields are visible and the salutation comes first, e.g.
            // salutation at index 0 and first name at index 1.
            if (idx1 != -1 && idx2 != -1 && idx2 < idx1)
            {
                return true;
            }
            return false;
        }
        internal virtual FrameworkElement CreateControlInstance()
        {
            // Editable when at least one sub-field's view-model field is writable, as decided in
            // InitPageField.
            if (!_readOnly)
            {
                return createCompoundFields();
            }
            var builder = new StringBuilder();
            var context = GetDataContext();
            var builder2 = new StringBuilder(Parent.ParentPage.GetAutomationIndex(context));
            // A space follows each value only when every entry is a plain describe field, so
            // "Anna" and "Berg" become "Anna Berg " with a trailing space.
            bool allDescribeField = DescribeControl.DescribeFields.All(x => x is DescribeField);
            foreach(var fld in DescribeControl.DescribeFields)
            {
                if (fld is DescribeField)
                {
                    string fieldName = (fld as DescribeField).DefnField.Name;
                    // The automation id is the page's automation index followed by "_" and the
                    // name of each describe field in order.
                    builder2.Append("_").Append(fieldName);
                }
               var text = fld.GetText(context);
                // A null value adds no text, but the separating space is still appended.
                if (text != null)
                {
                    builder.Append(text);
                }
                if (allDescribeField)
                {
                    builder.Append(" ");
                }
            }
            var control = GetReadonlyTextControl(null, builder.ToString());
            AutomationProperties.SetAutomationId(control, builder2.ToString());
            return control;
        }
        public string GetAutomationId(string field)
        {
            // Combines the page's automation index, the describe page's object name, "_" and the
            // given field name.
            StringBuilder builder = new StringBuilder(Parent.ParentPage.GetAutomationIndex(GetDataContext()));
            
            builder.Append(DescribeControl.Parent.ParentPage.ObjectName).Append("_").Append(field);
            return builder.ToString();
        }
        internal override VMField GetVMField()
        {
            // A compound has no single view-model field; callers get its parts through
            // GetVMFields.
            return null;
        }
        internal override List<VMField> GetVMFields()
        {
            return _VMFields;
        }

        FrameworkElement createCompoundFields()
        {
            int idx1 = _pageFields.FindIndex(x => x.VMField.DescribeControl.DefnField.Name == "first_name_cda__v" && !x.DisplayNone);
            int idx2 = _pageFields.FindIndex(x => x.VMField.DescribeControl.DefnField.Name == "salutation__v" && !x.DisplayNone);
            // When the first name comes before the salutation, both visible, a two-control
            // horizontal layout is used instead of the grid.
            if (idx2 != -1 && idx1 != -1 && idx2 > idx1)
            {
                return createCompoundFields_FirstNameAndSalutation();
            }

            var mainPanel = new Grid
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
                    
          
            int index = 0;

            for (int i=0; i<_pageFields.Count; i++)
            {
                var fld = _pageFields[i];
                if (fld.DisplayNone) continue;

                // Widths are assigned before each control is created. With ControlWidth 300, the
                // salutation gets 90 and a following first name gets 300 * 0.7 - 16 = 194, so that
                // with the 16 pixel margin the row fills 300.
                if (fld.VMField.DescribeControl.DefnField.Name == "salutation__v")
                {
                    fld.ControlWidth = ControlWidth * 0.3;
                }
                else if (fld.VMField.DescribeControl.DefnField.Name == "first_name_cda__v")
                {
                    if (mainPanel.Children.Count > 0)
                        fld.ControlWidth = ControlWidth * 0.7 -16;
                    else
                        fld.ControlWidth = ControlWidth;
                }
                else
                {
                    // Other fields get a share of the width in proportion to their MaxLength, e.g.
                    // 300 * 40 / 100 = 120.
                    fld.ControlWidth = ControlWidth * fld.VMField.DescribeControl.DefnField.MaxLength / _totalLength;
                }
                
                var fe = fld.CreateControl();
                if (fe == null) continue;


                if (fld.VMField.DescribeControl.DefnField.Name == "salutation__v")
                {
                    // Keeps the separate salutation label, when one was built, as wide as this
                    // input.
                    fe.SizeChanged += Control_SizeChanged;
                }
                ColumnDefinition col = new ColumnDefinition();

                // Uses the same list-index rule as CreateSalutationAndFirstNameLabels so labels
                // and inputs share column widths.
                if (i == 1)
                {
                    col.Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    col.Width = new GridLength(0, GridUnitType.Auto);
                }
                mainPanel.ColumnDefinitions.Add(col);

                Grid.SetColumn(fe, index);
                mainPanel.Children.Add(fe);
                index++;
                if (mainPanel.Children.Count > 1)
                {
                    fe.Margin = new Thickness(16, 0, 0, 0);
                }

            }
            return mainPanel.Children.Count > 0 ? mainPanel : null;
        }

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is FrameworkElement fld && _salutationLabel != null)
            {
                _salutationLabel.Width = fld.ActualWidth;
            }
        }

        internal override DescribeBaseConfig GetDescribe()
        {
            return DescribeControl;
        }
        internal override DCRInfo CreateDCRInfo()
        {
            // Calls CreateControl on each candidate to test it and skips the salutation, so the
            // badge reflects the first visible sub-field that renders a control.
            var field = _pageFields.FirstOrDefault(p=> !p.DisplayNone && p.CreateControl() != null && p.VMField.DescribeControl.DefnField.Name != "salutation__v");
            if (field != null)
            {
                DCRInfo dcrInfo = CreateDCRInfo(field.VMField);
                if (dcrInfo == null)
                {
                    // Falls back to a pending-request badge when the field does not qualify for an
                    // editable change request.
                    dcrInfo = CreatePendingDCRInfo(field.VMField);
                }
                return dcrInfo;
            }
            return null;
        }
        private DCRInfo CreateDCRInfo(VMField field)
        {
            DCRInfo dCRInfo = null;                      
            // A badge is created only for writable fields that have a change request definition,
            // on an account view model that supports change requests, and whose change request
            // type is not None.
            if (!field.ReadOnly && field.DCRFieldTypeDefn != null)
            {
                VMBase mvbase = GetDataContext();
                if (mvbase.SObjectName == "account__v")
                {
                    if (mvbase is IVMBaseDCR vm)
                    {
                        Tortenex.CrmDesktop.Common.Features.DCRFieldType dCRFieldType = field.GetDCRFieldType();
                        if (dCRFieldType != Tortenex.CrmDesktop.Common.Features.DCRFieldType.None)
                        {
                            string fieldName = field.DescribeControl.GetFieldName();
                            // Records the current model value before any edit so later changes can
                            // be compared against it.
                            field.BeforeChangeValue = mvbase.Model.GetValue(fieldName);
                            dCRInfo = new DCRInfo(vm.HasPendingDRC(field.DCRFieldTypeDefn.field_api_name__v), dCRFieldType, false);
                        }
                    }
                }
            }
            return dCRInfo;
        }
        private DCRInfo CreatePendingDCRInfo(VMField field)
        {
            var dcrType = Tortenex.CrmDesktop.Common.Features.DCRFieldType.Pending;
            var context = GetDataContext();
            if (context.SObjectName != "account__v")
            {
                return null;
            }
            var fieldConfig = field.DescribeControl.DescribeField;
            if (fieldConfig != null && context is IVMBaseDCR vm)
            {                   
                // A badge is returned only when a pending request exists for this field's name;
                // otherwise the result is null.
                if (vm.HasPendingDRC(fieldConfig.DefnField.Name))
                {
                    return new DCRInfo(vm.HasPendingDRC(fieldConfig.DefnField.Name), dcrType, true);
                }
            }            
            return null;
        }
        internal override void InitPageField(TortenexSection section)
        {
            // The compound is read-only only if every sub-field is read-only, and an empty field
            // list also leaves it read-only.
            _readOnly = true;
            foreach (var x in _pageFields)
            {
                x.InitPageField(section);
                if (!x.VMField.ReadOnly)
                {
                    _readOnly = false;
                }
            }
        }

        FrameworkElement createCompoundFields_FirstNameAndSalutation()
        {
            var panel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Top
            };

            // Only these two fields are placed in this layout; any other sub-fields are not
            // rendered here.
            var firstNameField = _pageFields.FirstOrDefault(x => x.VMField.DescribeControl.DefnField.Name == "first_name_cda__v");
            var salutation = _pageFields.FirstOrDefault(x => x.VMField.DescribeControl.DefnField.Name == "salutation__v");

            FrameworkElement firstNameElement = null;
            FrameworkElement salutationElement = null;
         
            // Margins are 2 pixels here instead of 16, so the first name gets 70% of the width
            // minus 2, e.g. 300 * 0.7 - 2 = 208.
            salutation.ControlWidth = ControlWidth * 0.3;
            salutationElement = salutation.CreateControl();
            if (salutationElement != null)
            {
                salutationElement.Margin = new Thickness(2, 3, 0, 0);
            }
            firstNameField.ControlWidth = ControlWidth * 0.7 - 2;
            firstNameElement = firstNameField.CreateControl();

            // The first name goes first in the panel, even though the salutation control is
            // created first.
            if (firstNameElement != null)
            {
                panel.Children.Add(firstNameElement);
            }
            if (salutationElement != null)
            {
                panel.Children.Add(salutationElement);
            }

            return panel.Children.Count > 0 ? panel : null;
        }
        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
