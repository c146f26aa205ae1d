/*
 * Builds the field controls for the delivery-method part of the medical inquiry detail page. For
 * each delivery method it can make a picklist of existing contact values, a checkbox and a text
 * field for entering a new value, and the set of address fields used for mail. Picklist and
 * new-value fields get synthetic names made of a prefix plus the method's enum name, and
 * GetModelFieldName strips that prefix to map a view-model field name back to the real object
 * field through methodFieldNameMapping. The editable state of each control is bound one-way to a
 * view-model property named "Enable_New_<method>" or "Enable_Picklist_<method>". Labels are read
 * from the metadata provider on each call.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel.MedicalInq;

namespace SeltaVo.View.Metadata.MedicalInquiry;

using FieldType = global::Metadata.SeltaVo.Metadata.VaultObject.FieldType;
using DescribeLayoutItem = global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutItem;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.MedicalInquiry;

internal class DescribeDeliveryDetail
{
    /// <summary>
    /// Resolves the provider from the service locator on every access, so getFieldLabel copies it
    /// into a local to look it up once per call.
    /// </summary>
    private static IMetadataProvider MetadataProvider =>
        CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    // Want to maintain a specific order for our delivery method options
    public static List<DeliveryMethod> orderedMethods = new List<DeliveryMethod>
    {
        DeliveryMethod.mail__v,
        DeliveryMethod.fax__v,
        DeliveryMethod.phone__v,
        DeliveryMethod.email__v
    };

    /// <summary>
    /// Prefix for synthetic picklist field names, such as "NewPicklist_fax__v"; GetModelFieldName
    /// detects it and cuts off its length to recover the method name.
    /// </summary>
    public static string PICKLIST_PREFIX = "NewPicklist_";
    /// <summary>
    /// Prefix for synthetic new-value text field names, such as "NewText_email__v";
    /// GetModelFieldName detects it the same way as PICKLIST_PREFIX.
    /// </summary>
    public static string TEXT_PREFIX = "NewText_";

    /// <summary>
    /// Keys are DeliveryMethod enum names and values are the medical_inquiry__v fields that hold
    /// the contact value; both mail kinds map to address__v. GetPicklistField indexes this
    /// directly, so any method passed there needs an entry here.
    /// </summary>
    private static Dictionary<string, string> methodFieldNameMapping = new Dictionary<string, string>
    {
        {
            "fax__v",
            "fax_number__v"
        }, // The DeliveryMethod.ToString() does not match the the field on the object
        {
            "phone__v",
            "phone_number__v"
        },
        {
            "email__v",
            "email__v"
        },
        {
            "mail__v",
            "address__v"
        },
        {
            "urgent_mail__v",
            "address__v"
        }
    };

    /// <summary>
    /// Compares with string.Equals, which is ordinal and case-sensitive, so only the exact enum
    /// names of mail__v and urgent_mail__v give true; null or empty gives false.
    /// </summary>
    public static bool IsMailMethod(string deliveryMethod)
    {
        if (!string.IsNullOrEmpty(deliveryMethod) && (deliveryMethod.Equals(DeliveryMethod.mail__v.ToString()) ||
                                                      deliveryMethod.Equals(DeliveryMethod.urgent_mail__v.ToString())))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// For fax, email and phone it returns the label of the matching medical_inquiry__v field. Both
    /// mail kinds return the label of the address__v object itself. Any other method, for example
    /// none__v, falls out of the switch with no field and gives null.
    /// </summary>
    public static string getFieldLabel(DeliveryMethod method)
    {
        var metadataProvider = MetadataProvider;
        Field? deliveryFieldDef = null;

        switch (method)
        {
            case DeliveryMethod.fax__v:
                deliveryFieldDef = metadataProvider.GetObjectField("fax_number__v", "medical_inquiry__v");
                break;
            case DeliveryMethod.email__v:
                deliveryFieldDef = metadataProvider.GetObjectField("email__v", "medical_inquiry__v");
                break;
            case DeliveryMethod.phone__v:
                deliveryFieldDef = metadataProvider.GetObjectField("phone_number__v", "medical_inquiry__v");
                break;
            case DeliveryMethod.mail__v:
            case DeliveryMethod.urgent_mail__v:
                // Mail labels come from the object describe, not a field, and fall back to the
                // literal "Address" when the describe result is null.
                var describeAddress = metadataProvider.GetDescribeObjectResult("address__v");
                string addressLabel = "Address";
                if (describeAddress != null)
                {
                    addressLabel = describeAddress.Label;
                }

                return addressLabel;
        }

        // Null both for methods with no case and for fields the provider could not find.
        return deliveryFieldDef != null ? deliveryFieldDef.Label : null;
    }

    /// <summary>
    /// The Boolean field is built in memory and never read from metadata. Its name, such as
    /// "New_Check_fax__v", is also passed as the control's bind path. Because the type is Boolean,
    /// DescribeMedicalInqDetailField sets no ItemsSourceBinding for it.
    /// </summary>
    internal static DescribeFieldConfig GetCheckboxControl(DeliveryMethod method, DescribeSectionConfig sec)
    {
        var methodStr = method.ToString();
        string newCheckFieldName = "New_Check_" + methodStr;
        var mockField = new Field
        {
            Type = FieldType.Boolean,
            Name = newCheckFieldName,
            Editable = true,
        };

        var c = new DescribeMedicalInqDetailField(method, newCheckFieldName, mockField, sec)
        {
            Label = VMMedicalInquiryUtils.GetMethodNewLabel(method),
        };
        return c;
    }

    /// <summary>
    /// Gets a new textfield control for entering new information (New Email, New Phone, New Fax)
    /// </summary>
    /// <param name="method"></param>
    /// <param name="sec"></param>
    /// <returns></returns>
    internal static DescribeFieldConfig GetNewTextField(DeliveryMethod method, bool isRequired,
        DescribeSectionConfig sec)
    {
        // The field definition is named "NewText_<method>", but the control binds to
        // "New_<method>". For phone__v the field is NewText_phone__v and the bind path is
        // New_phone__v.
        var prodField = GetNewTextField(method);
        var c = new DescribeMedicalInqDetailField(method, "New_" + method.ToString(), prodField,
                sec)
            {ReadOnly = false, Required = isRequired, Label = VMMedicalInquiryUtils.GetMethodLabel(method)};
        // OneWay means the control follows the view-model flag but never writes it back.
        Binding bind = new Binding()
        {
            Path = new PropertyPath("Enable_New_" + method.ToString()),
            Mode = BindingMode.OneWay,
        }; // bind the editable attribute of the fields to a property
        c.EnableBinding = bind;
        return c;
    }

    /// <summary>
    /// Only email gets an explicit String type and the email format mask; other methods keep
    /// whatever Type a new Field has by default.
    /// </summary>
    public static Field GetNewTextField(DeliveryMethod method)
    {
        Field prodField = new Field();
        prodField.Name = GetNewTextFieldName(method);
        if (method == DeliveryMethod.email__v)
        {
            prodField.Type = FieldType.String;
            prodField.FormatMask = "EmailFormat()";
        }

        prodField.Label = VMMedicalInquiryUtils.GetMethodLabel(method);
        return prodField;
    }

    /// <summary>
    /// For fax__v this gives "NewText_fax__v", which GetModelFieldName maps back to
    /// "fax_number__v".
    /// </summary>
    public static string GetNewTextFieldName(DeliveryMethod method)
    {
        return TEXT_PREFIX + method.ToString();
    }

    /// <summary>
    /// none__v gives no control only when read-only. Otherwise the bind path is "Model." plus the
    /// mapped object field, so fax__v binds to "Model.fax_number__v". getFieldLabel runs twice,
    /// once inside GetPicklistField and once here, so the metadata is queried twice.
    /// </summary>
    internal static DescribeFieldConfig GetPicklistField(DeliveryMethod method, bool isReadonly, bool isRequired,
        DescribeSectionConfig sec)
    {
        if (method == DeliveryMethod.none__v && isReadonly)
            return null;

        var prodField = GetPicklistField(method);
        var c = new DescribeMedicalInqDetailField(method, "Model." + methodFieldNameMapping[method.ToString()], prodField,
            sec) {ReadOnly = isReadonly, Required = isRequired, Label = getFieldLabel(method)};
        Binding bind = new Binding()
        {
            Path = new PropertyPath("Enable_Picklist_" + method.ToString()),
            Mode = BindingMode.OneWay,
        }; // bind the editable attribute of the fields to a property
        c.EnableBinding = bind;
        return c;
    }

    /// <summary>
    /// Note that the Field is never added to the object, for all cases it is just used to construct the picklist field
    /// </summary>
    /// <param name="method"></param>
    /// <returns></returns>
    public static Field GetPicklistField(DeliveryMethod method)
    {
        // The Picklist type is what makes DescribeMedicalInqDetailField attach the matching
        // collection as the items source.
        Field prodField = new Field
        {
            Name = GetPicklistFieldName(method),
            Type = FieldType.Picklist,
            Label = getFieldLabel(method)
        };
        return prodField;
    }

    /// <summary>
    /// For email__v this gives "NewPicklist_email__v".
    /// </summary>
    public static string GetPicklistFieldName(DeliveryMethod method)
    {
        return PICKLIST_PREFIX + method.ToString();
    }

    /// <summary>
    /// If a new text field control should be shown by the detail page for a given method. Check the flags on the VMMedicalInquiry object
    /// </summary>
    /// <param name="method"></param>
    /// <returns></returns>
    public static bool AllowedNew(DeliveryMethod method, VMMedicalInquiry vmMedicalInquiry)
    {
        // Each method reads exactly one Allow_new_* flag, and both mail kinds share
        // Allow_new_mail. none__v and any other method give false.
        switch (method)
        {
            case DeliveryMethod.email__v:
                if (vmMedicalInquiry.Allow_new_Email)
                {
                    return true;
                }

                return false;
            case DeliveryMethod.phone__v:
                if (vmMedicalInquiry.Allow_new_phone)
                {
                    return true;
                }

                return false;
            case DeliveryMethod.fax__v:
                if (vmMedicalInquiry.Allow_new_fax)
                {
                    return true;
                }

                return false;
            case DeliveryMethod.mail__v:
            case DeliveryMethod.urgent_mail__v:
                if (vmMedicalInquiry.Allow_new_mail)
                {
                    return true;
                }

                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Check the MVVMedicalInquiry model to see if the field should be optional
    /// </summary>
    /// <param name="method"></param>
    /// <param name="vmMedicalInquiry"></param>
    /// <returns></returns>
    public static bool IsOptionalMethod(DeliveryMethod method, VMMedicalInquiry vmMedicalInquiry)
    {
        // Each method reads one Enable_* flag (email reads Enable_Eamil), and both mail kinds
        // share Enable_Mail. Unlisted methods give false.
        switch (method)
        {
            case DeliveryMethod.email__v:
                if (vmMedicalInquiry.Enable_Eamil)
                {
                    return true;
                }

                return false;
            case DeliveryMethod.phone__v:
                if (vmMedicalInquiry.Enable_Phone)
                {
                    return true;
                }

                return false;
            case DeliveryMethod.fax__v:
                if (vmMedicalInquiry.Enable_Fax)
                {
                    return true;
                }

                return false;
            case DeliveryMethod.mail__v:
            case DeliveryMethod.urgent_mail__v:
                if (vmMedicalInquiry.Enable_Mail)
                {
                    return true;
                }

                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// The order here sets the order of the controls GetAddressFields returns.
    /// </summary>
    internal static string[] addrFields = new string[]
    {
        "address_line_1__v", "address_line_2__v", "city__v",
        "state_province__v", "zip__v", "country__v"
    };

    /// <summary>
    /// Only these three address fields are marked required; the others keep their default Required
    /// value.
    /// </summary>
    internal static string[] requiredFields = new string[]
    {
        "city__v", "state_province__v", "address_line_1__v"
    };

    /// <summary>
    /// Create controls for the address fields
    /// </summary>
    /// <returns></returns>
    public static List<DescribeFieldConfig> GetAddressFields(bool ReadOnly, DescribeSectionConfig sec)
    {
        List<DescribeFieldConfig> retVal = new List<DescribeFieldConfig>();

        foreach (string field in addrFields)
        {
            // Definitions are read from medical_inquiry__v, and a field the provider does not
            // return is skipped, so the result can hold fewer than six controls or be empty.
            var addrField =
                MetadataProvider.GetFieldDefn("medical_inquiry__v", field);
            if (addrField != null)
            {
                DescribeFieldConfig fieldControl = new DescribeFieldConfig(addrField, null, sec);
                fieldControl.ReadOnly = ReadOnly;
                if (requiredFields.Contains(addrField.Name))
                {
                    fieldControl.Required = true;
                }

                fieldControl.SetDataBinding();

                // Every address control shares mail__v's Enable_New binding, urgent mail included,
                // so they are all enabled or disabled together.
                Binding bind = new Binding()
                {
                    Path = new PropertyPath("Enable_New_" + DeliveryMethod.mail__v.ToString()),
                    Mode = BindingMode.OneWay
                }; // bind the editable attribute of the fields to a property
                fieldControl.EnableBinding = bind;

                retVal.Add(fieldControl);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Maps a synthetic name back to the object field. For example, "NewPicklist_fax__v" yields
    /// "fax__v" and then "fax_number__v", and "NewText_mail__v" yields "address__v". Names without
    /// a prefix, with an empty suffix, or with a suffix that is not a mapping key come back
    /// unchanged. The suffix is cut by prefix length, which assumes the prefix sits at the start.
    /// </summary>
    public static string GetModelFieldName(string vmFieldName)
    {
        if (vmFieldName.Contains(PICKLIST_PREFIX) || vmFieldName.Contains(TEXT_PREFIX))
        {
            string method = null;
            // The picklist prefix is tested first, so a name containing both prefixes is treated
            // as a picklist name.
            if (vmFieldName.Contains(PICKLIST_PREFIX))
            {
                method = vmFieldName.Substring(PICKLIST_PREFIX.Length);
            }
            else
            {
                method = vmFieldName.Substring(TEXT_PREFIX.Length);
            }

            if (!string.IsNullOrEmpty(method))
            {
                if (methodFieldNameMapping.ContainsKey(method))
                {
                    return methodFieldNameMapping[method];
                }

                return vmFieldName;
            }

            return vmFieldName;
        }

        return vmFieldName;
    }
}
