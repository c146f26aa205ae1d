/*
 * Builds the field configurations behind a response's delivery details: a picker of existing
 * contact points, a text box for a new one, a checkbox and the address fields, each tied to a
 * DeliveryMethod. The static helpers on DescribeResponseDeliveryDetail create synthetic Field
 * definitions whose names join a prefix with the method's enum name. They wrap these in
 * DescribeMIFResponseDetailField, which picks a picklist's item source from the method, and set
 * their binding paths. GetModelFieldName maps such prefixed names back to model fields through the
 * same table the picker bindings use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MedicalInq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
namespace SeltaVo.View.Metadata.MedicalInqFFResponse
{
    internal class DescribeMIFFResponseField : DescribeFieldConfig
    {
        public DescribeMIFFResponseField()
        {
            
        }

        internal DescribeMIFFResponseField(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : base(field, item, section)
        {
        }

        public override TortenexPageField CreateTortenexPageField()
        {
            // Only mifr_delivery_method__v gets the dedicated delivery method page field; any
            // other definition falls back to the base page field.
            if (DefnField.Name == "mifr_delivery_method__v")
            {
                return new MIZvodDeliveryMethodPageField(this);
            }
            return base.CreateTortenexPageField();
        }
    }

    internal class DescribeMIFResponseDetailField : DescribeFieldConfig
    {
        /// <summary>
        /// Delivery method this field belongs to; the constructor uses it to choose the item source
        /// and template.
        /// </summary>
        DeliveryMethod _method;
        public DescribeMIFResponseDetailField()
        {

        }

        /// <summary>
        /// No layout item is passed to the base because these fields come from the static helpers
        /// below, not from a layout item; bind becomes the field's binding path.
        /// </summary>
        internal DescribeMIFResponseDetailField(DeliveryMethod method, string bind, Field fieldDefn, DescribeSectionConfig section)
            : base(fieldDefn, null, section)
        {
            _method = method;
            DescribeField.BindProperty = bind;
            // Only picklist fields get an item source, so the Boolean checkbox and the text fields
            // skip this. For example, an email__v picklist binds its items to Emails. mail__v and
            // urgent_mail__v both bind to Addresses and show each entry with the
            // MAddressWithCountryTemplate resource. none__v sets no item source.
            if (DescribeField.DefnField.Type == FieldType.Picklist)
            {
                switch (_method)
                {
                    case DeliveryMethod.email__v:
                        DescribeField.ItemsSourceBinding = "Emails";
                        break;
                    case DeliveryMethod.phone__v:
                        DescribeField.ItemsSourceBinding = "Phones";
                        break;
                    case DeliveryMethod.fax__v:
                        DescribeField.ItemsSourceBinding = "Faxes";
                        break;
                    case DeliveryMethod.mail__v:
                    case DeliveryMethod.urgent_mail__v:
                        DescribeField.ItemsSourceBinding = "Addresses";
                        CtrlDataTemplate = Application.Current.Resources["MAddressWithCountryTemplate"] as DataTemplate;
                        break;
                }
            }
        }
    }

    public class DescribeResponseDeliveryDetail : DescribePageConfigBase
    {
        /// <summary>
        /// Response object fields shown for a mailing address, in display order; GetAddressFields
        /// builds one config per entry.
        /// </summary>
        internal static string[] addrFields = ["address_line_1__v", "address_line_2__v", "city__v", "state_province__v", "zip__v", "country__v"];
        static IMetadataProvider MetadataProvider
        {
            get
            {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }
        /// <summary>
        /// The synthetic Boolean field and its binding share one name, so email__v gives a checkbox
        /// named and bound to New_Check_email__v.
        /// </summary>
        internal static DescribeFieldConfig GetCheckboxControl(DeliveryMethod deliveryMethod, DescribeSectionConfig describeMIFResponseSection)
        {
            string methodName = deliveryMethod.ToString();
            string fieldName = "New_Check_" + methodName;
            Field defn = new Field()
            {
                Type = FieldType.Boolean,
                Name = fieldName,
                Editable = true
            };

            DescribeFieldConfig tortenexFieldConfig = new DescribeMIFResponseDetailField(
                deliveryMethod, fieldName, defn, describeMIFResponseSection
                )
            {
                Label = VMMedicalInquiryUtils.GetMethodNewLabel(deliveryMethod)
            };
            return tortenexFieldConfig;
        }

        internal static DescribeFieldConfig? GetPicklistField(DeliveryMethod method, bool isReadonly, bool isRequired, DescribeSectionConfig sec)
        {
            // A read-only picker for none__v has nothing to show, so null is returned and callers
            // must handle it.
            if (method == DeliveryMethod.none__v && isReadonly)
            {
                return null;
            }

            Field defn = GetPicklistField(method);

            // methodFieldNameMapping has no entry for none__v, so requesting an editable picker for
            // it throws KeyNotFoundException.
            var config = new DescribeMIFResponseDetailField(method, "Model." + methodFieldNameMapping[method.ToString()], defn, sec)
            {
                ReadOnly = isReadonly,
                Required = isRequired,
                Label = VMMedicalInquiryUtils.GetMethodLabel(method)
            };
            // The value binding above is Model. plus the mapped field, for example
            // Model.fax_number__v. The enabled state reads the view-model property
            // Enable_Picklist_fax__v one way, so the picker never writes it.
            var enableBinding = new Microsoft.UI.Xaml.Data.Binding { Path = new Microsoft.UI.Xaml.PropertyPath("Enable_Picklist_" + method.ToString()), Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay };
            config.EnableBinding = enableBinding;
            return config;
        }

        /// <summary>
        /// The definition's name, such as NewPicklist_phone__v, is what GetModelFieldName later
        /// maps back to phone_number__v.
        /// </summary>
        public static Field GetPicklistField(DeliveryMethod method)
        {
            return new Field()
            {
                Name = GetPicklistFieldName(method),
                Type = FieldType.Picklist,
                Label = VMMedicalInquiryUtils.GetMethodLabel(method)
            };
        }

        public static string GetPicklistFieldName(DeliveryMethod method)
        {
            return PICKLIST_PREFIX + method.ToString();
        }

        public static Field GetNewTextField(DeliveryMethod method)
        {
            Field defn = new Field();
            defn.Name = GetNewTextFieldName(method);
            // Only email gets a String type and the email format mask; for other methods the Type
            // keeps the Field default.
            if (method == DeliveryMethod.email__v)
            {
                defn.Type = FieldType.String;
                defn.FormatMask = "EmailFormat()";
            }
            defn.Label = VMMedicalInquiryUtils.GetMethodLabel(method);

            return defn;
        }

        public static string GetNewTextFieldName(DeliveryMethod method)
        {
            return TEXT_PREFIX + method.ToString();
        }

        /// <summary>
        /// The definition is named with TEXT_PREFIX, for example NewText_email__v, but the field is
        /// bound to New_email__v.
        /// </summary>
        internal static DescribeFieldConfig GetNewTextField(DeliveryMethod method, bool isRequired, DescribeSectionConfig sec)
        {
            Field defn = GetNewTextField(method);
            return new DescribeMIFResponseDetailField(method, "New_" + method.ToString(), defn, sec)
            {
                ReadOnly = false,
                Required = isRequired,
                Label = VMMedicalInquiryUtils.GetMethodLabel(method)
            };
        }

        public static List<DescribeFieldConfig> GetAddressFields(bool ReadOnly, DescribeSectionConfig sec)
        {
            List<DescribeFieldConfig> fieldConfigs = new List<DescribeFieldConfig>();
            foreach (string fieldName in addrFields)
            {
                // The null-forgiving operator assumes every name in addrFields exists on
                // medical_inquiry_fulfillment_response__v.
                Field defn = MetadataProvider.GetFieldDefn("medical_inquiry_fulfillment_response__v", fieldName, true)!;
                DescribeFieldConfig tortenexFieldConfig = new DescribeFieldConfig(defn, null, sec);
                tortenexFieldConfig.ReadOnly = ReadOnly;
                tortenexFieldConfig.Label = VMMedicalInquiryUtils.GetFieldLabel(fieldName);
                // Only city__v, state_province__v and address_line_1__v are forced required;
                // Required is left as created for the other three.
                if (requiredFields.Contains(defn.Name))
                {
                    tortenexFieldConfig.Required = true;
                }

                tortenexFieldConfig.SetDataBinding();
                fieldConfigs.Add(tortenexFieldConfig);
            }
            return fieldConfigs;
        }

        public static string GetModelFieldName(string vmFieldName)
        {
            // Names that carry neither prefix, or whose method part is unmapped (for example
            // NewText_none__v), are returned unchanged.
            if (vmFieldName.Contains(PICKLIST_PREFIX) || vmFieldName.Contains(TEXT_PREFIX))
            {
                // The picklist prefix is checked first. Its length is then cut from the front, so
                // NewPicklist_email__v yields email__v, which maps to email__v, and
                // NewText_urgent_mail__v yields urgent_mail__v, which maps to address__v.
                string? method = null;
                if (vmFieldName.Contains(PICKLIST_PREFIX))
                {
                    method = vmFieldName.Substring(PICKLIST_PREFIX.Length);
                }
                else
                {
                    method = vmFieldName.Substring(TEXT_PREFIX.Length);
                }
                if (!string.IsNullOrEmpty(method) && methodFieldNameMapping.ContainsKey(method))
                {
                    return methodFieldNameMapping[method];
                }
                return vmFieldName;
            }
            return vmFieldName;

        }

        /// <summary>
        /// Maps a method's enum name to the model field it writes; mail__v and urgent_mail__v share
        /// address__v, and none__v has no entry.
        /// </summary>
        private static Dictionary<string, string> methodFieldNameMapping = new Dictionary<string, string>()
        {
            { DeliveryMethod.fax__v.ToString(), "fax_number__v" },
            { DeliveryMethod.phone__v.ToString(), "phone_number__v" },
            { DeliveryMethod.email__v.ToString(), "email__v" },
            { DeliveryMethod.mail__v.ToString(), "address__v" },
            { DeliveryMethod.urgent_mail__v.ToString(), "address__v" }
        };

        public static string[] requiredFields = ["city__v", "state_province__v", "address_line_1__v"];

        /// <summary>
        /// GetModelFieldName strips these prefixes by length, so they must match the names built by
        /// GetPicklistFieldName and GetNewTextFieldName.
        /// </summary>
        public static string PICKLIST_PREFIX = "NewPicklist_";
        public static string TEXT_PREFIX = "NewText_";

        public DescribeResponseDeliveryDetail(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
        {
        }
    }
}
