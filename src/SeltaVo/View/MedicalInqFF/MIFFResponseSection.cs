/*
 * Builds the fulfillment response header section. Its fields become read-only when another user
 * owns the response or the response is completed, and delivery-detail fields are inserted after
 * the delivery method field. InitControls removes the previous fields and their view model
 * entries, rebuilds through the base, then calls AddDeliveryDetailPageFields. That method picks
 * fields by the record type's delivery method, the edit or view state, field-level access and
 * whether the new-value checkbox is set, and records each inserted field's view model in
 * AddedVMFields. RefreshSection reruns this cycle, hands the fields to the response view model and
 * re-renders. MIFFResponseUserLookup is the assigned-user lookup whose label and control show only
 * while reassignment is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.View.MedicalInquiryFFResponse;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MedicalInqFF;
using SeltaVo.ViewModel.MedicalInqFFResponse;
using static SeltaVo.Metadata.ConstantsAPI;
using static SeltaVo.ViewModel.MedicalInqFFResponse.MIFRUtil;
using static SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using SeltaVo.View;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.View.Controls.GenericView.Lookup.User;


namespace SeltaVo.View.MedicalInqFF;

/// <summary>
/// Class to handle the settings for the response for MedInq FF header section.
/// </summary>

public class MIFFResponseSection : TortenexSection
{
  private string _userId;
  internal VCallMIFR ParentControl;
  private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

  private VMMedicalInqFFResponse MIFResponseData => ParentPage.DataContext as VMMedicalInqFFResponse;

  internal static List<FieldType> ALLOWED_ADDR_FIELDS =
  [
    FieldType.String, FieldType.Date, FieldType.Number
  ];

  /// <summary>
  /// Caches the current user's id once per section, so ownership checks in CreateTortenexPageField
  /// compare against the user at construction time.
  /// </summary>
  public MIFFResponseSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
  {
    _userId = _metadataProvider.GetUserInfo().userId;
  }


  protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
  {
    // Because && binds tighter than ||, this reads as (owner set and not the cached user) or
    // status completed__v. For example, an empty owner with status saved__v gives false, while an
    // owner that differs from the cached user gives true. With no response data, nothing is
    // locked.
    var readOnly = MIFResponseData != null && (!string.IsNullOrEmpty(MIFResponseData.Model.ownerid__v) && MIFResponseData.Model.ownerid__v != _userId || MIFResponseData.Response.medical_inquiry_fulfillment_respo_status__v == "completed__v");

    var fieldName = descrField.DescribeField.DefnField.Name;
    switch (fieldName)
    {
      case "assign_to_user__v":
        var pageField = new MIFFResponseUserLookup(descrField);
        if (readOnly)
        {
          pageField.VMField.ReadOnly = true;
        }

        return pageField;
      case "assign_to_comments__v":
        var commentsField = new MIFFAssignedToCommentsField(descrField);
        if (readOnly)
        {
          commentsField.VMField.ReadOnly = true;
        }

        return commentsField;
      // When locked, the record type uses the base field made read-only instead of
      // MIFFResponseRecordtype.
      case "object_type__v":
        if (readOnly)
        {
          var recordTypeField = base.CreateTortenexPageField(descrField);
          recordTypeField.VMField.ReadOnly = true;
          return recordTypeField;
        }
        else
        {
          return new MIFFResponseRecordtype(descrField);
        }

      default:
        var field = base.CreateTortenexPageField(descrField);
        if (readOnly)
        {
          field.VMField.ReadOnly = true;
        }

        return field;
    }
  }

  internal override void InitControls()
  {
    // Each old field's view model entry is removed by field name from the parent control's
    // VMFields, so entries from the previous build are dropped before new fields are created.
    AddedVMFields.Clear();
    foreach (var basePageField in PageFields)
    {
      var field = basePageField.GetVMField();
      if (field != null)
      {
        ParentControl.ViewModel.VMFields.Remove(field.DescribeControl.DefnField.Name);
      }
    }

    // Existing text boxes are tagged No_Event_Handling and rebound to an empty Binding, which
    // detaches them from the old field values before the section is rebuilt.
    foreach (var uiElement in section.Children)
    {
      foreach (var fe in uiElement.GetDescendantsOfType<TextBox>())
      {
        var f = (FrameworkElement)fe;
        f.Tag = "No_Event_Handling";
        f.SetBinding(TextBox.TextProperty, new Binding());
      }
    }

    // PageFields must be empty before base.InitControls repopulates it; the delivery detail insert
    // below relies on the rebuilt order.
    PageFields.Clear();

    base.InitControls();

    int insertIndex;

    // Delivery detail fields go right after the delivery method field: if that field sits at index
    // 3, they are inserted from index 4. If the layout lacks the field or it was not built,
    // nothing is added.
    if (DescribeSection.GetDescribeFieldConfig("mifr_delivery_method__v") != null)
    {
      insertIndex =
        PageFields.FindIndex(x =>
          "mifr_delivery_method__v".Equals(x.GetDescribe().GetFieldName()));

      if (insertIndex >= 0)
      {
        AddDeliveryDetailPageFields(insertIndex + 1);
      }
    }
  }

  private void AddDeliveryDetailPageFields(int initialIndex)
  {
    // A record type that maps to none__v adds no delivery detail fields.
    var defaultDeliveryMethod = GetResponseDeliveryMethodFromRecordType(MIFResponseData);
    if (defaultDeliveryMethod == DeliveryMethod.none__v)
    {
      return;
    }

    var fields = new List<TortenexBasePageField>();
    // Any state other than ViewMode builds editable fields. hasNewId is passed inverted to
    // GetPicklistField and also decides whether an input for a new value follows the checkbox.
    if (ParentPage.DataContext.VMState != SeltaVo.Metadata.eObjectState.ViewMode)
    {
      var hasNewId = MIFResponseData.NewChecked(defaultDeliveryMethod);
      TortenexPageField deliveryDetailField =
        new DeliveryDetailPicklistField(
          GetPicklistField(defaultDeliveryMethod, false, !hasNewId, DescribeSection));
      deliveryDetailField.Parent = this;
      deliveryDetailField.SetBindingConverterParamter();
      fields.Add(deliveryDetailField);
      AddedVMFields.Add(deliveryDetailField.VMField);
      // Without field-level access to the method's target field(s), only the picklist is inserted.
      // It is inserted before the early return, which skips the InsertRange below.
      if (!CheckDeliveryMethodHasFLS(defaultDeliveryMethod))
      {
        PageFields.InsertRange(initialIndex, fields);
        return;
      }

      var checkbox = new MIFRNewCheckboxField(GetCheckboxControl(defaultDeliveryMethod, DescribeSection));
      checkbox.Parent = this;
      checkbox.InitPageField(this);
      fields.Add(checkbox);
      AddedVMFields.Add(checkbox.VMField);
      // When the checkbox is set, mail adds the editable address fields and every other method
      // adds one required text field for the new value.
      if (hasNewId)
      {
        if (defaultDeliveryMethod == DeliveryMethod.mail__v)
        {
          fields.AddRange(GetAddressSectionFields(defaultDeliveryMethod, false /*readonly false*/));
        }
        else
        {
          var newTextField =
            GetNewTextField(defaultDeliveryMethod, hasNewId, DescribeSection);
          newTextField.Required = true;
          var textField = newTextField.CreateTortenexPageField();

          AddedVMFields.Add(textField.VMField);
          textField.Parent = this;
          textField.SetBindingConverterParamter();
          fields.Add(textField);
        }
      }
    }
    else
    {
      // View mode shows the delivery detail as a text field, omitted when no config comes back. It
      // is followed by a read-only checkbox and, when that is set, read-only new-value fields.
      var deliveryDetailField = GetDeliveryDetailTextField(defaultDeliveryMethod);
      if (deliveryDetailField != null)
      {
        fields.Add(deliveryDetailField);
      }

      // As in edit mode, the view mode text field is inserted before this early return, which
      // skips the final insert.
      if (!CheckDeliveryMethodHasFLS(defaultDeliveryMethod))
      {
        PageFields.InsertRange(initialIndex, fields);
        return;
      }

      var checkbox = new MIFRNewCheckboxField(GetCheckboxControl(defaultDeliveryMethod, DescribeSection));
      checkbox.Parent = this;
      checkbox.InitPageField(this);
      checkbox.VMField.ReadOnly = true;
      fields.Add(checkbox);
      AddedVMFields.Add(checkbox.VMField);
      if (MIFResponseData.NewChecked(defaultDeliveryMethod))
      {
        if (defaultDeliveryMethod == DeliveryMethod.mail__v)
        {
          fields.AddRange(GetAddressSectionFields(defaultDeliveryMethod, true /*readonly true*/));
        }
        else
        {
          var newTextField =
            GetNewTextField(defaultDeliveryMethod, false, DescribeSection);
          newTextField.ReadOnly = true;

          var textField = newTextField.CreateTortenexPageField();
          AddedVMFields.Add(textField.VMField);
          textField.Parent = this;
          fields.Add(textField);
        }
      }
    }

    // Inserting the whole list at once keeps the picklist or text field, the checkbox and the
    // new-value fields in that order right after the delivery method.
    PageFields.InsertRange(initialIndex, fields);
  }

  /// <summary>
  /// Each method maps to the response field or fields that hold its value, and mail needs all of
  /// MIFR_ADDRESS_FIELDS. Any other method, including none__v, returns false.
  /// </summary>
  private bool CheckDeliveryMethodHasFLS(DeliveryMethod defaultDeliveryMethod)
  {
    switch (defaultDeliveryMethod)
    {
      case DeliveryMethod.email__v:
        return _metadataProvider.HasFieldsFLS("medical_inquiry_fulfillment_response__v", new List<string> { "email__v" });

      case DeliveryMethod.phone__v:
        return _metadataProvider.HasFieldsFLS("medical_inquiry_fulfillment_response__v", new List<string> { "phone_number__v" });

      case DeliveryMethod.fax__v:
        return _metadataProvider.HasFieldsFLS("medical_inquiry_fulfillment_response__v", new List<string> {"fax_number__v"});

      case DeliveryMethod.mail__v:
        return _metadataProvider.HasFieldsFLS("medical_inquiry_fulfillment_response__v", MIFR_ADDRESS_FIELDS);

      default:
        return false;
    }
  }

  private List<TortenexBasePageField> GetAddressSectionFields(DeliveryMethod method, bool readOnly)
  {
    var addressFields = new List<TortenexBasePageField>();

    // Without a parent page or page description, an empty list is returned and no address fields
    // appear.
    if (ParentPage != null && ParentPage.DescribePage != null)
    {
      foreach (var describeFieldConfig in GetAddressFields(readOnly, DescribeSection))
      {
        var field = describeFieldConfig.CreateTortenexPageField();
        field.Parent = this;
        addressFields.Add(field);
        AddedVMFields.Add(field.VMField);
      }
    }

    return addressFields;
  }

  private TortenexPageField GetDeliveryDetailTextField(DeliveryMethod method)
  {
    TortenexPageField deliveryMethodField = null;
    // Returns null when GetPicklistField gives no config; the caller then skips the field.
    var describeFieldConfig = GetPicklistField(method, true, false, DescribeSection);

    if (describeFieldConfig != null)
    {
      deliveryMethodField = describeFieldConfig.CreateTortenexPageField();
      deliveryMethodField.Parent = this;
      deliveryMethodField.InitPageField(this);
      AddedVMFields.Add(deliveryMethodField.VMField);
    }

    return deliveryMethodField;
  }

  /// <summary>
  /// Rebuilds through InitControls, then passes every page field's view model to the response view
  /// model before rendering at the page width.
  /// </summary>
  internal void RefreshSection()
  {
    InitControls();
    var fields = PageFields.Select(x => x.GetVMField()).ToList();
    if (fields != null)
    {
      MIFResponseData.AddVMFields(fields);
    }

    RenderSection(ParentPage.PageWidth, MIFResponseData);
  }
}

public class MIFFResponseUserLookup : UserLinkLabelMVVM
{
  private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
  internal string Title = string.Empty;

  /// <summary>
  /// Title takes the assign_to_user__v label from metadata and stays empty if no field definition
  /// is found.
  /// </summary>
  public MIFFResponseUserLookup(DescribeFieldConfig descr) : base(descr)
  {
    var fieldDefn = _metadataProvider.GetFieldDefn("medical_inquiry_fulfillment_response__v", "assign_to_user__v", true);
    if (fieldDefn != null)
    {
      Title = fieldDefn.Label;
    }
  }

  protected override ViewModel.GenericVM.Lookup.VMLookup GetVMLookup(string sobjName, List<string> extraFields, string initialFilter = null)
  {
    // Each call builds a new lookup view model, so the previous one is cleaned up before it is
    // replaced.
    if (_lookupVM != null)
    {
      _lookupVM.Cleanup();
    }

    var vmBase = GetDataContext();
    _lookupVM = new VMMedicalInqFFAssignedUserLookup(sobjName, vmBase.Model, "assign_to_user__v", GetControllingFieldPredicate(sobjName));
    if (extraFields != null && extraFields.Count > 0)
    {
      _lookupVM.ExtraFieldNames.AddRange(extraFields);
    }

    _lookupVM.Initialize(GetLookupItems(), WhereClause(), initialFilter);
    // The metadata label replaces the lookup's title only when a label was found.
    if (Title.IsSomething(true))
    {
      _lookupVM.Title = Title;
    }
    return _lookupVM;
  }

  /// <summary>
  /// The label is visible only while Response.reassign__v is true.
  /// </summary>
  public override FrameworkElement CreateLabel()
  {
    var label = base.CreateLabel();
    label.SetBinding(Microsoft.UI.Xaml.UIElement.VisibilityProperty,
      new Binding { Path = new PropertyPath("Response.reassign__v"), Converter = new BooleanToVisibilityConverter() });
    return label;
  }

  public override FrameworkElement CreateControl()
  {
    var control = base.CreateControl();

    // The control is wrapped in a Border and the visibility binding is set on the wrapper, so the
    // same reassign flag hides the label and the control together.
    var b = new Border { Child = control  };
    b.SetBinding(Microsoft.UI.Xaml.UIElement.VisibilityProperty,
      new Binding { Path = new PropertyPath("Response.reassign__v"), Converter = new BooleanToVisibilityConverter() });

    return b;
  }
}
