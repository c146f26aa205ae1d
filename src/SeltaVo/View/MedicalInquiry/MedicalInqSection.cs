/*
 * Builds the Medical Inquiry section and inserts delivery-method detail fields where the layout's
 * delivery_method_field_control__v entry sits. The constructor finds that entry's index,
 * subscribes to the model's delivery_method__v changes and to the view model's New_Check_*
 * changes, and installs the custom edit or view renderer. Each such change runs RefreshSection,
 * which clears errors on the old detail fields, rebuilds PageFields through InitControls, hands
 * the VM fields back to the view model and re-renders. AddDeliveryDetailPageFields records the
 * inserted field names, and the renderers read them through IsDeliveryMethodDetailField to stack
 * those fields at the control entry's position.
 */
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.View.Metadata.MedicalInquiry;

namespace SeltaVo.View.MedicalInquiry
{
    /// <summary>
    /// Custom section for Medical Inquiry page to handle dynamic delivery method field rendering.
    /// </summary>
    internal class MedicalInqSection : TortenexSection
    {
        /// <summary>
        /// Position of delivery_method_field_control__v in the configured field list, or -1 when
        /// the layout has none. It is fixed at construction and reused as the insertion point on
        /// every rebuild, so it expects PageFields to come back in that same order.
        /// </summary>
        private readonly int _indexDeliveryMethodFieldControl;
        /// <summary>
        /// Names of the detail fields inserted by the most recent AddDeliveryDetailPageFields call.
        /// The set is replaced whole on each rebuild and stays empty until the first one.
        /// </summary>
        private HashSet<string> _deliveryMethodDetailFieldNames = [];

        /// <summary>
        /// Fields made read-only once the inquiry has a signature date; see CreateTortenexPageField.
        /// </summary>
        internal static List<string> LOCKED_FIELDS =
        [
            "call2__v",
            "inquiry_text__v",
            "account__v",
            "group_identifier__v",
            "product__v",
            "delivery_method__v",
        ];

        /// <summary>
        /// Field types kept when fields are borrowed from the address__c section in
        /// GetAddressSectionFields; fields of any other type are dropped.
        /// </summary>
        internal static List<FieldType> ALLOWED_ADDR_FIELDS =
        [
            FieldType.Address,
            FieldType.String,
            FieldType.Picklist,
        ];

        /// <summary>
        /// View-model property names whose change triggers RefreshSection, so toggling one of these
        /// check boxes rebuilds the detail fields.
        /// </summary>
        private readonly HashSet<string> _newCheckFields = new HashSet<string>
        {
            "New_Check_email__v", "New_Check_fax__v", "New_Check_mail__v", "New_Check_phone__v"
        };

        private VMMedicalInquiry MIData { get; }

        /// <summary>
        /// DataContext and MIData hold the same view model; MIData keeps the typed reference that
        /// the handlers and field builders use.
        /// </summary>
        public MedicalInqSection(TortenexPage parentPage, SeltaVo.View.Metadata.DescribeSectionConfig descr, VMMedicalInquiry dataContext)
            : base(parentPage, descr)
        {
            DataContext = dataContext;
            MIData = dataContext;
            _indexDeliveryMethodFieldControl = descr.PageFields.FindIndex(i => i.GetFieldName() == "delivery_method_field_control__v");
            // Handlers and custom renderers are attached only when the layout contains the control
            // field and the model is an MMedicalInquiry. Otherwise _sectionRender stays as the
            // base left it and no refresh ever fires.
            if (_indexDeliveryMethodFieldControl >= 0 && MIData.Model is SeltaVo.Model.MMedicalInquiry m)
            {
                m.PropertyChanged += MedicalInquiry_PropertyChanged;
                MIData.PropertyChanged += MIData_PropertyChanged;
                _sectionRender = IsEditMode ? new MedicalInqSectionRenderEditMode(this) : new MedicalInqSectionRenderViewMode(this);
            }
        }

        /// <summary>
        /// True when the field's name is among the detail fields from the latest rebuild; a null
        /// field or an empty name yields false.
        /// </summary>
        public bool IsDeliveryMethodDetailField(TortenexBasePageField field)
        {
            string name = field?.GetDescribe().GetFieldName();
            return !string.IsNullOrEmpty(name) && _deliveryMethodDetailFieldNames.Contains(name);
        }

        /// <summary>
        /// Static name check, so the renderers can spot the placeholder entry without a section
        /// instance. A null field gives null, which does not equal the name, so the result is
        /// false.
        /// </summary>
        public static bool IsDeliveryMethodFieldControl(TortenexBasePageField field)
        {
            return field?.GetDescribe().GetFieldName() == "delivery_method_field_control__v";
        }

        private void MedicalInquiry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "delivery_method__v")
            {
                RefreshSection();
            }
        }

        private void MIData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && _newCheckFields.Contains(e.PropertyName))
            {
                RefreshSection();
            }
        }

        /// <summary>
        /// Errors are cleared for the previous detail field names before InitControls overwrites
        /// _deliveryMethodDetailFieldNames. This stops errors on fields that disappear after a
        /// method change from lingering.
        /// </summary>
        internal void RefreshSection()
        {
            foreach (var fieldName in _deliveryMethodDetailFieldNames)
            {
                MIData.ClearFieldError(fieldName, null);
            }

            InitControls();

            // Collects the VM fields of the rebuilt list, including the inserted detail fields,
            // and returns them to the view model, whose entries InitControls removed.
            var vmFields = PageFields.Select(x => x.GetVMField()).ToList();
            if (vmFields != null)
            {
                MIData.AddVMFields(vmFields);
            }

            // Re-renders at the page's current width so the grid shows the new set of fields.
            RenderSection(ParentPage.PageWidth, MIData);
        }

        /// <summary>
        /// Tears down the current field set before rebuilding: clears AddedVMFields, removes each
        /// field's VM entry from MIData.VMFields by definition name, and detaches the existing text
        /// boxes.
        /// </summary>
        internal override void InitControls()
        {
            AddedVMFields.Clear();
            foreach (TortenexBasePageField field in PageFields)
            {
                SeltaVo.ViewModel.VMField vmField = field.GetVMField();
                if (vmField != null)
                {
                    MIData.VMFields.Remove(vmField.DescribeControl.DefnField.Name);
                }
            }

            // Each TextBox in the old grid is tagged with the No_Event_Handling marker and rebound
            // to a fresh Binding, so it no longer targets the VM field being discarded.
            foreach (UIElement child in section.Children)
            {
                foreach (var control in child.GetDescendantsOfType<TextBox>())
                {
                    var element = (FrameworkElement)control;
                    element.Tag = "No_Event_Handling";
                    element.SetBinding(TextBox.TextProperty, new Binding());
                }
            }

            // PageFields is emptied so base.InitControls starts from an empty list. The detail
            // fields are then inserted at the stored index, which places them ahead of the control
            // entry; InsertRange pushes that entry after them.
            PageFields.Clear();
            base.InitControls();

            if (_indexDeliveryMethodFieldControl >= 0)
            {
                AddDeliveryDetailPageFields(_indexDeliveryMethodFieldControl);
            }
        }

        /// <summary>
        /// After the base builds a field, any name in LOCKED_FIELDS is made read-only if the
        /// inquiry has a signature date. Other fields, and all fields of unsigned inquiries, are
        /// returned unchanged.
        /// </summary>
        protected override TortenexPageField CreateTortenexPageField(SeltaVo.View.Metadata.DescribeFieldConfig descrField)
        {
            TortenexPageField result = base.CreateTortenexPageField(descrField);
            if (LOCKED_FIELDS.Contains(descrField.DescribeField.DefnField.Name) && MIData.HasSignatureDate)
            {
                result.VMField.ReadOnly = true;
            }
            return result;
        }

        /// <summary>
        /// Builds the detail fields for the chosen delivery method and for each other optional
        /// method, then inserts them into PageFields at initialIndex. Editable inquiries get
        /// picklists, a New check box and, when the method is flagged new, either address fields
        /// for mail or one required text field. Read-only inquiries get text fields and read-only
        /// versions of those controls. Every VM field created here is also appended to
        /// AddedVMFields.
        /// </summary>
        private void AddDeliveryDetailPageFields(int initialIndex)
        {
            List<TortenexBasePageField> pageFields = [];
            // If delivery_method__v does not parse, deliveryMethod keeps the enum's default value.
            Enum.TryParse(MIData.MedicalInquiry.delivery_method__v, out DeliveryMethod deliveryMethod);
            // Urgent mail reuses the mail fields, so both take the address branch below.
            if (deliveryMethod == DeliveryMethod.urgent_mail__v)
            {
                deliveryMethod = DeliveryMethod.mail__v;
            }

            // Any state other than OBJECT_STATE_READONLY takes the editable branch.
            if (MIData.VMState != eObjectState.OBJECT_STATE_READONLY)
            {
                if (deliveryMethod != DeliveryMethod.none__v)
                {
                    // isNew tells whether the view model marks this method as new; the picklist
                    // receives its negation.
                    bool isNew = MIData.IsNew(deliveryMethod);
                    TortenexPageField field = new DeliveryDetailPicklistField(DescribeDeliveryDetail.GetPicklistField(deliveryMethod, false, !isNew, DescribeSection));
                    field.Parent = this;
                    pageFields.Add(field);
                    AddedVMFields.Add(field.VMField);

                    // The New check box is added only when AllowedNew permits it for this method.
                    // Without the check box, no new-value fields are built, even when isNew is
                    // true.
                    bool isChecked = DescribeDeliveryDetail.AllowedNew(deliveryMethod, MIData);
                    if (isChecked)
                    {
                        MedicalInqLockedField lockField = new MedicalInqLockedField(DescribeDeliveryDetail.GetCheckboxControl(deliveryMethod, DescribeSection));
                        lockField.Parent = this;
                        lockField.InitPageField(this);
                        pageFields.Add(lockField);
                        AddedVMFields.Add(lockField.VMField);

                        if (isNew)
                        {
                            if (deliveryMethod == DeliveryMethod.mail__v)
                            {
                                // Mail takes its new value as address fields, which become
                                // read-only once the inquiry has a signature date.
                                pageFields.AddRange(GetAddressSectionFields(deliveryMethod, MIData.HasSignatureDate));
                            }
                            else
                            {
                                // Every other method takes a single new-value text field, marked
                                // required.
                                var textFieldConfig = DescribeDeliveryDetail.GetNewTextField(deliveryMethod, isNew, DescribeSection);
                                textFieldConfig.Required = true;
                                var textField = textFieldConfig.CreateTortenexPageField();
                                AddedVMFields.Add(textField.VMField);
                                textField.Parent = this;
                                textField.SetBindingConverterParamter();
                                pageFields.Add(textField);
                            }
                        }
                    }
                }

                // Each other method that IsOptionalMethod accepts gets its own picklist, in
                // orderedMethods order. The selected method is skipped so it never appears twice.
                foreach (DeliveryMethod method in DescribeDeliveryDetail.orderedMethods)
                {
                    if (method != deliveryMethod && DescribeDeliveryDetail.IsOptionalMethod(method, MIData))
                    {
                        TortenexPageField field = new DeliveryDetailPicklistField(DescribeDeliveryDetail.GetPicklistField(method, false, false, DescribeSection));        
                        AddedVMFields.Add(field.VMField);
                        field.Parent = this;
                        pageFields.Add(field);
                    }
                }
            }
            else
            {
                // Read-only inquiries show the selected method as a display field. Nothing is
                // added when GetDeliveryDetailTextField returns null.
                var selectedTextField = GetDeliveryDetailTextField(deliveryMethod);
                if (selectedTextField != null)
                {
                    pageFields.Add(selectedTextField);
                }

                if (DescribeDeliveryDetail.AllowedNew(deliveryMethod, MIData))
                {
                    MedicalInqLockedField newField = new MedicalInqLockedField(DescribeDeliveryDetail.GetCheckboxControl(deliveryMethod, DescribeSection));
                    newField.Parent = this;
                    newField.InitPageField(this);
                    // The check box is forced read-only here, and so are the address and text
                    // fields built below.
                    newField.VMField.ReadOnly = true;
                    pageFields.Add(newField);
                    AddedVMFields.Add(newField.VMField);

                    if (MIData.IsNew(deliveryMethod))
                    {
                        if (deliveryMethod == DeliveryMethod.mail__v)
                        {
                            pageFields.AddRange(GetAddressSectionFields(deliveryMethod, true));
                        }
                        else
                        {
                            var textFieldConfig = DescribeDeliveryDetail.GetNewTextField(deliveryMethod, false, DescribeSection);
                            textFieldConfig.ReadOnly = true;
                            var textField = textFieldConfig.CreateTortenexPageField();
                            AddedVMFields.Add(textField.VMField);    
                            textField.Parent = this;
                            pageFields.Add(textField);
                        }
                    }
                }

                // Other optional methods appear as display fields, in the same order as in the
                // editable branch.
                foreach (DeliveryMethod method in DescribeDeliveryDetail.orderedMethods)
                {
                    if (method != deliveryMethod && DescribeDeliveryDetail.IsOptionalMethod(method, MIData))
                    {
                        var textField = GetDeliveryDetailTextField(method);
                        if (textField != null)
                        {
                            pageFields.Add(textField);
                        }
                    }
                }
            }

            // Names are recorded from exactly this call's list, so IsDeliveryMethodDetailField
            // matches only the fields being inserted now.
            _deliveryMethodDetailFieldNames = pageFields.Select(i => i.GetDescribe().GetFieldName()).ToHashSet();
            PageFields.InsertRange(initialIndex, pageFields);
        }

        /// <summary>
        /// Builds a method's display field from GetPicklistField called with true as its second
        /// argument, initialises it against this section and registers its VM field. Returns null
        /// when GetPicklistField returns null.
        /// </summary>
        private TortenexBasePageField GetDeliveryDetailTextField(DeliveryMethod method) {
            TortenexBasePageField textField = null;
            var picklistField = DescribeDeliveryDetail.GetPicklistField(method, true, false, DescribeSection);
            if (picklistField != null)
            {
                TortenexPageField pageField = picklistField.CreateTortenexPageField();
                pageField.Parent = this;
                pageField.InitPageField(this);
                AddedVMFields.Add(pageField.VMField);
                textField = pageField;
            }

            return textField;
        }

        /// <summary>
        /// Prefers fields borrowed from the page's address__c section, keeping only
        /// ALLOWED_ADDR_FIELDS types and setting each to readOnly. Without that section it builds
        /// fallback address fields from DescribeDeliveryDetail. Returns an empty list when the
        /// parent page or its describe is missing.
        /// </summary>
        private List<TortenexBasePageField> GetAddressSectionFields(DeliveryMethod method, bool readOnly)
        {
            List<TortenexBasePageField> fields = [];

            if (ParentPage != null && ParentPage.DescribePage != null)
            {
                TortenexSection descrSection = GetAddressSection();

                if (descrSection != null)
                {
                    // The borrowed section runs InitControls first so its PageFields exist; each
                    // field that is kept is reparented to this section.
                    descrSection.InitControls();
                    foreach (var field in descrSection.PageFields)
                    {
                        var vmField = field.GetVMField();
                        if (vmField != null && ALLOWED_ADDR_FIELDS.Contains(vmField.DescribeControl.DefnField.Type))
                        {
                            field.Parent = this;
                            vmField.ReadOnly = readOnly;
                            fields.Add(field);
                            AddedVMFields.Add(vmField);
                        }
                    }
                }
                else
                {
                    var addressFields = DescribeDeliveryDetail.GetAddressFields(readOnly, DescribeSection);

                    foreach (var field in addressFields)
                    {
                        TortenexPageField pageField = field.CreateTortenexPageField();
                        pageField.Parent = this;
                        pageField.SetBindingConverterParamter();
                        fields.Add(pageField);
                        AddedVMFields.Add(pageField.VMField);
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Loads the page's bound custom properties into the view model, gives the grid the same
        /// data context, renders it at the page width and returns the grid for the caller to host.
        /// </summary>
        public FrameworkElement BuildSection()
        {
            this.DataContext.InitBoundCustomProperties(this.DescribeSection.ParentPage.BoundCustomProperties);
            this.section.DataContext = DataContext;
            RenderSection(this.ParentPage.PageWidth, DataContext);
            return section;
        }

        /// <summary>
        /// Finds the page section titled address__c and wraps it in a plain TortenexSection;
        /// returns null when the page has none.
        /// </summary>
        private TortenexSection GetAddressSection()
        {
            var section = DescribeSection.ParentPage.VSections.FirstOrDefault(x => x.Title.Equals("address__c"));

            if (section != null)
            {
                return new TortenexSection(this.ParentPage, section);
            }

            return null;
        }

        /// <summary>
        /// Detaches both handlers from the view model and its model. In C#, removing a handler that
        /// was never attached does nothing, which covers sections built without the control field.
        /// </summary>
        public override void CleanUp()
        {
            if (MIData.Model is SeltaVo.Model.MMedicalInquiry m)
            {
                m.PropertyChanged -= MedicalInquiry_PropertyChanged;
            }
            MIData.PropertyChanged -= MIData_PropertyChanged;
            base.CleanUp();
        }
    }
}
