/*
 * Page fields for medical insight records. The description config produces a page field that binds
 * Model.description__v to a RichTextBlock when read-only, or to a CKEditor control when editable.
 * The record type page field shows a sorted combo box of object types only while the record may
 * still change type. When the selection changes, it rebuilds the view model with the new type and
 * navigates to it. _currentType holds the last type navigated to, so repeated selection events are
 * ignored. Each Cleanup detaches whatever its CreateControlInstance attached.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Suggestions;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MedicalInsights;
using ComboBox = Microsoft.UI.Xaml.Controls.ComboBox;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.ViewModel;

namespace SeltaVo.View.MedicalInsights
{
    internal class DescribeMedInsDescFieldControl : DescribeFieldConfig
    {
        public DescribeMedInsDescFieldControl()
        {
        }

        internal DescribeMedInsDescFieldControl(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
            : base(field, item, section)
        {
        }

        internal DescribeMedInsDescFieldControl(Field field, DescribeRelatedListConfig rl, bool viewMode)
            : base(field, rl, viewMode)
        {
        }

        public override TortenexPageField CreateTortenexPageField()
        {
            // The page field is chosen by the field's own name, so a config built for any other
            // field still gets the base page field.
            return DefnField.Name == "description__v" ? new MedicalInsightDescriptionPageField(this) : base.CreateTortenexPageField();
        }
    }

    internal class MedicalInsightDescriptionPageField : TortenexPageField
    {
        private TortenexCKEditorControl _ckEditorControl;
        public MedicalInsightDescriptionPageField(DescribeFieldConfig descr)
            : base(descr)
        {
        }
        internal override FrameworkElement CreateControlInstance()
        {
            // OneWay for display only; TwoWay so edits made in the editor are written back to
            // Model.description__v.
            var binding = new Binding { Path = new PropertyPath("Model.description__v"), Mode = VMField.ReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };

            FrameworkElement fieldControl = null;
            if (VMField.ReadOnly)
            {
                var richTextBlock = new RichTextBlock();
                // The value goes through the HtmlText attached property, so its markup is rendered
                // instead of shown as raw text.
                richTextBlock.SetBinding(RichTextBlockHelper.HtmlTextProperty, binding);
                fieldControl = richTextBlock;
            }
            else
            {
                // Kept in a field so Cleanup can release it; the read-only path leaves it null.
                _ckEditorControl = new TortenexCKEditorControl();
                _ckEditorControl.SetBinding(TortenexCKEditorControl.RichTextProperty, binding);
                fieldControl = _ckEditorControl;
            }

            return fieldControl;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Null-conditional because only the editable path creates an editor.
            _ckEditorControl?.Cleanup();
        }
    }

    internal class MedicalInsightRecordTypePageField : TortenexPageField
    {
        private bool _notReadOnly;

        private ComboBox _cmbRecordTypes;
        /// <summary>
        /// Object type the record was last shown with, compared against the model to skip selection
        /// events that bring no real change.
        /// </summary>
        private string _currentType;

        public MedicalInsightRecordTypePageField(DescribeFieldConfig descr)
            : base(descr)
        {
        }
        /// <summary>
        /// Null when the page's DataContext is not a VMMedicalInsight; CreateControlInstance then
        /// falls back to the base control.
        /// </summary>
        internal VMMedicalInsight MedicalInsight => Parent.ParentPage.DataContext as VMMedicalInsight;

        internal override FrameworkElement CreateControlInstance()
        {
			if (VMField.ReadOnly || MedicalInsight?.MedicalInsight == null) return base.CreateControlInstance();

			var medicalInsight = MedicalInsight.MedicalInsight;
			// True when a status is set and differs from submitted__v; an empty or null status
			// gives false.
			var isSubmittedorPending = !string.IsNullOrEmpty(medicalInsight.medical_insight_status__v) && medicalInsight.medical_insight_status__v != "submitted__v";
            var vmState = MedicalInsight.VMState;
            // Example: a New record with two object types gets the combo box. An Updated record
            // whose status is submitted__v, or any record with a single object type, gets the base
            // control.
            _notReadOnly = (vmState == eObjectState.New || (vmState == eObjectState.Updated && isSubmittedorPending)) && MedicalInsight.ObjectTypes.Count > 1;

            if (_notReadOnly)
            {
                _cmbRecordTypes = new ComboBox();

                // Types are sorted by label, and Id is used as the selected value so the bound
                // object type value matches an item.
                _cmbRecordTypes.ItemsSource = MedicalInsight.ObjectTypes.OrderBy(x => x.Label).ToList();
                _cmbRecordTypes.SelectedValuePath = "Id";
                _cmbRecordTypes.Style = Application.Current.Resources[Common.StaticConstants.PageFieldComboBoxStyle] as Style;
                _cmbRecordTypes.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
                AutomationProperties.SetAutomationId(_cmbRecordTypes, GetAutomationId());
                _cmbRecordTypes.SelectionChanged += recordTypes_SelectionChanged;
                _currentType = MedicalInsight.Model.object_type__v;

                return _cmbRecordTypes;
            }

            return base.CreateControlInstance();
        }

        private void recordTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignore events that do not swap one selection for another, such as the first
            // selection when the list is populated.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0)
            {
                return;
            }

            // If same record type as before, return
            if (e.AddedItems[0].Equals(e.RemovedItems[0]))
            {
                return;
            }

            // If record type changed via serialization/deserialization when going to HTML controls.
            if (MedicalInsight.Model.object_type__v == _currentType)
            {
                return;
            }

            // Update object type
            _currentType = MedicalInsight.Model.object_type__v;

			// Go to the new record page
			var dicParameters = new Dictionary<string, object>();
			// Existing navigation parameters are copied first, then the identity keys and the new
			// object type overwrite them.
			foreach (var entry in MedicalInsight.Parameters)
			{
				dicParameters[entry.Key] = entry.Value;
			}
			dicParameters["id"] = MedicalInsight.Model.id;
			dicParameters["mobile_id__v"] = MedicalInsight.Model.mobile_id__v;
			dicParameters["Name"] = MedicalInsight.Model.name__v;
			dicParameters["object_type__v"] = _currentType;

			// A fresh view model is built for the same id and state with the new type, so the
			// record is shown again under that type.
			var medicalInsightVm = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
				MedicalInsight.Model.id,
				"medical_insight__v",
				_currentType,
				MedicalInsight.VMState,
				dicParameters);
			medicalInsightVm.NavigationService.Navigate("medical_insight__v", medicalInsightVm);
		}

        public override void Cleanup()
        {
            base.Cleanup();
            if (_cmbRecordTypes != null)
            {
                // Only the editable path subscribed, so only then is there a handler to remove.
                _cmbRecordTypes.SelectionChanged -= recordTypes_SelectionChanged;
            }
        }
    }
}
