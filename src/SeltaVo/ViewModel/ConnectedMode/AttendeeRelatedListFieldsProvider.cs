/*
 * Decides which columns the event attendee related list shows and builds the XAML elements that
 * draw its special attendee fields. AttendeeRelatedListFieldsProvider asks the metadata provider
 * whether signature_datetime__v is on the layout and editable. If it is, the provider keeps at
 * most three layout fields and adds a synthetic signature column; otherwise it passes the layout
 * fields through unchanged. Both the custom flag and the field list are worked out on first use
 * and cached in the instance. AttendeeRelatedListSignatureHelper then takes one field and one grid
 * column at a time, says whether that field needs custom rendering and builds the matching
 * TextBlock, CheckBox or signature control as an XElement.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CommonServiceLocator;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.ConnectedMode
{
    /// <summary>
    /// Builds the attendee related list columns, adding a signature column when
    /// signature_datetime__v is on the layout and editable.
    /// </summary>
    public class AttendeeRelatedListFieldsProvider
    {
        /// <summary>
        /// Resolved when the instance is created, so the service locator must already be set up
        /// before the constructor runs.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private readonly string _sobjectName;
        private readonly DescribeRelatedListConfig _originalDesc;
        /// <summary>
        /// Null until GetDescFieldControls first runs; after that it holds the built column list,
        /// which may be empty.
        /// </summary>
        private List<DescribeFieldConfig> _descFieldCtrls;
        /// <summary>
        /// Null means the flag has not been worked out yet; IsCustom fills it on its first call.
        /// </summary>
        private bool? _isCustom;

        public AttendeeRelatedListFieldsProvider(DescribeRelatedListConfig originalDesc)
        {
            _isCustom = null;
            _sobjectName = (originalDesc != null) ? originalDesc.ObjectName : null;
            _originalDesc = originalDesc;
            // The object name is always event_attendee__v, whatever the passed config names.
            _sobjectName = "event_attendee__v";
        }

        /// <summary>
        /// Result is computed once and cached; a null config gives false.
        /// </summary>
        public bool IsCustom()
        {
            if (_isCustom != null)
            {
                return _isCustom.Value;
            }

            // Stays false when there is no config or the field is missing, so those cases are also
            // cached as not custom.
            bool t = false;
            if (_originalDesc != null)
            {
                // Only checks that the field is on the layout; the metadata lookup below decides
                // whether it is editable.
                if (_originalDesc.PageFields.Any(x => x.GetFieldName() == "signature_datetime__v"))
                {
                    // The lookup always uses event_attendee__v, which the constructor sets. A
                    // field the metadata does not know gives null and so counts as not custom.
                    Field f = _metadataProvider.GetObjectField("signature_datetime__v", _sobjectName);
                    t = f != null && f.Editable;
                }
            }
            _isCustom = t;
            return t;
        }

        /// <summary>
        /// The page shape comes from input, but the fields come from the config passed to the
        /// constructor, so input's own fields never reach the result.
        /// </summary>
        public DescribeRelatedListConfig GetDescribeRelatedListControl(DescribeRelatedListConfig input)
        {
            if (input == null)
            {
                return null;
            }

            // Returns the cached list, so repeated calls rebuild nothing and hand back the same
            // field objects each time.
            List<DescribeFieldConfig> descFieldCtrls = GetDescFieldControls();
            if ((descFieldCtrls != null) && (descFieldCtrls.Count > 0))
            {
                // Works on a clone so the caller's config keeps its own fields.
                DescribeRelatedListConfig ret = input.Clone();
                if (ret == null)
                {
                    return null;
                }

                // Cleared first so none of the clone's copied fields get mixed with the built
                // list.
                ret.PageFields.Clear();

                foreach (DescribeFieldConfig d in descFieldCtrls)
                {
                    ret.PageFields.Add(d);
                }

                // Column count follows the built field list, for example 3 layout fields plus the
                // signature column give 4.
                ret.ColumnCount = descFieldCtrls.Count;
                return ret;
            }

            // Returns null when no fields could be built, as well as for null input.
            return null;
        }

        /// <summary>
        /// Built once per instance; later layout changes are not seen.
        /// </summary>
        private List<DescribeFieldConfig> GetDescFieldControls()
        {
            if (_descFieldCtrls != null)
            {
                return _descFieldCtrls;
            }

            // Assigned before it is filled, so even an empty result is cached and later calls skip
            // the rebuild.
            _descFieldCtrls = new List<DescribeFieldConfig>();
            // IsCustom returns true only when the config is non-null, so the loop below can read
            // _originalDesc.PageFields without a null check.
            if (IsCustom())
            {
                int counter = 0;
                // Keeps at most the first 3 layout fields so the signature control becomes the 4th
                // column.
                foreach (DescribeFieldConfig d in _originalDesc.PageFields)
                {
                    _descFieldCtrls.Add(d);
                    counter++;
                    // Checked after each add, so exactly three fields are kept when the layout has
                    // three or more; with two layout fields both are kept and the signature makes
                    // three columns.
                    if (counter >= 3)
                    {
                        break;
                    }
                }
                // Added once, after the kept layout fields, so the signature column is always
                // last.
                _descFieldCtrls.Add(CreateSignatureCtrlField());
            }
            else if (_originalDesc != null)
            {
                // Without the signature case, every layout field is passed through in order with
                // no limit on the count.
                foreach (DescribeFieldConfig d in _originalDesc.PageFields)
                {
                    _descFieldCtrls.Add(d);
                }
            }

            return _descFieldCtrls;
        }

        /// <summary>
        /// Synthetic field carrying no data; only its name is used later to render the signature
        /// input.
        /// </summary>
        private DescribeFieldConfig CreateSignatureCtrlField()
        {
            // GetAssociatedElement matches this name to produce the signature input. The type is
            // left at its default value and the label is empty.
            return new DescribeFieldConfig(new Field()
                                            {
                                                Type = default(global::Metadata.SeltaVo.Metadata.VaultObject.FieldType),
                                                Name = AttendeeRelatedListSignatureHelper.AttendeeRLSignatureCtrlName,
                                                Label = string.Empty,
                                            },
                                            _originalDesc,
                                            true);
        }
    }

    /// <summary>
    /// Stateless helpers that turn one field and its grid column index into a XAML element for a
    /// related list row.
    /// </summary>
    public static class AttendeeRelatedListSignatureHelper
    {
        /// <summary>
        /// Must match the name used in CreateSignatureCtrlField, in specialFields and in the check
        /// inside GetAssociatedElement.
        /// </summary>
        public static readonly string AttendeeRLSignatureCtrlName = "AttdRL__SignatureCtrl__";
        public static readonly string VmRl_AttendeeRLSignatureCtrl = "VMRl__AttdRL__SignatureCtrl__";

        /// <summary>
        /// The standard XAML presentation namespace; the TextBlock and CheckBox elements below are
        /// created in it so a XAML parser can resolve them.
        /// </summary>
        private static readonly XNamespace xmlns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Field names whose rendering is replaced by the custom controls below, including the
        /// synthetic signature control name.
        /// </summary>
        private static readonly List<string> specialFields = new List<string>
        {
            "signature_datetime__v",
            "event_attendee_status__v",
            AttendeeRLSignatureCtrlName,
            "signature__v",
            "meal_opt_in__v",
            "signee__v",
        };

        /// <summary>
        /// Customizes only when the context implements ICustomDescRelatedListCtrl and reports
        /// custom mode; a null field counts as an empty name.
        /// </summary>
        public static bool NeedToCustomize(DescribeFieldConfig field, object inputContext)
        {
            // Any context that does not implement the interface, null included, gives false.
            ICustomDescRelatedListCtrl obj = inputContext as ICustomDescRelatedListCtrl;
            if (obj != null)
            {
                string fieldName = (field != null) ? (field.GetFieldName() ?? string.Empty) : string.Empty;
                // List.Contains uses ordinal string equality, so a name must match exactly,
                // including case.
                if (specialFields.Contains(fieldName))
                {
                    return obj.IsCustomDescRelatedListCtrl;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a read-only TextBlock in the given column; the DateTimeToStringConverter and
        /// style resources must be reachable wherever this XAML is loaded.
        /// </summary>
        public static XElement DisplaySignatureDateTimeCtrl(DescribeFieldConfig field, int gridCount)
        {
            if (field == null)
            {
                return null;
            }
           // IsHitTestVisible false lets clicks pass through to the row underneath.
           return new XElement(xmlns + "TextBlock",
                                        new XAttribute("Text", @"{Binding signature_datetime__v, Converter={StaticResource DateTimeToStringConverter}}"),
                                        new XAttribute("Grid.Column", gridCount),
                                        new XAttribute("IsHitTestVisible", false),
                                        new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                                        new XAttribute("HorizontalAlignment", "Left"),
                                        new XAttribute("Margin", "16,0,0,0"));
        }

        /// <summary>
        /// Used for event_attendee_status__v, but the text binds to the row item's Status_vod__c
        /// property.
        /// </summary>
        public static XElement DisplayStatusCtrl(DescribeFieldConfig field, int gridCount)
        {
            if (field == null)
            {
                return null;
            }

            return new XElement(xmlns + "TextBlock",
                                        new XAttribute("Text", @"{Binding Status_vod__c}"),
                                        new XAttribute("Grid.Column", gridCount),
                                        new XAttribute("IsHitTestVisible", false),
                                        new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                                        new XAttribute("HorizontalAlignment", "Left"),
                                        new XAttribute("Margin", "16,0,0,0"));
        }

        /// <summary>
        /// Shows the row's signee__v value as plain text, with the same style, margin and column
        /// placement as the other text cells.
        /// </summary>
        public static XElement DisplaySigneeCtrl(DescribeFieldConfig field, int gridCount)
        {
            if (field == null)
            {
                return null;
            }

            return new XElement(xmlns + "TextBlock",
                                        new XAttribute("Text", @"{Binding signee__v}"),
                                        new XAttribute("Grid.Column", gridCount),
                                        new XAttribute("IsHitTestVisible", false),
                                        new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                                        new XAttribute("HorizontalAlignment", "Left"),
                                        new XAttribute("Margin", "16,0,0,0"));
        }

        /// <summary>
        /// Maps the synthetic signature column to the signature input control; only the null check
        /// uses the field.
        /// </summary>
        public static XElement SignatureInputCtrl(DescribeFieldConfig field, int gridCount)
        {
            if (field == null)
            {
                return null;
            }

            // Uses a custom control from its own XAML namespace; DataContext passes the whole row
            // item on.
            return new XElement((XNamespace)"using:SeltaVo.View.EM.AttendeeRelatedListSignature" + "AttdendeeRelatedListSignatureCtrl",
                                new XAttribute("DataContext", @"{Binding}"),
                                new XAttribute("Grid.Column", gridCount),
                                new XAttribute("Margin", "16,0,0,0"),
                                new XAttribute("MaxHeight", "50"));
        }

        /// <summary>
        /// The field is used only for the null check; the bound property, meal_opt_in__v, is fixed.
        /// </summary>
        public static XElement DisplayMealOptInCtrl(DescribeFieldConfig field, int gridCount)
        {
            if (field == null)
            {
                return null;
            }

            // Display-only checkbox: disabled and ignoring input, it only shows meal_opt_in__v.
            return new XElement(xmlns + "CheckBox",
                                        new XAttribute("HorizontalAlignment", "Left"),
                                        new XAttribute("VerticalAlignment", "Center"),
                                        new XAttribute("Style", "{StaticResource TortenexCheckBox}"),
                                        new XAttribute("MaxHeight", "50"),
                                        new XAttribute("Grid.Column", gridCount),
                                        new XAttribute("IsHitTestVisible", false),
                                        new XAttribute("IsEnabled", false),
                                        new XAttribute("Margin", "16,0,0,0"),
                                        new XAttribute("IsChecked", "{Binding meal_opt_in__v}"));
        }

        /// <summary>
        /// A negative column or null field yields null, as does any name without a custom control,
        /// such as signature__v.
        /// </summary>
        public static XElement GetAssociatedElement(DescribeFieldConfig field, int gridCount, VMRelatedList dataContext)
        {
            // Checked first so no name lookup happens for a missing field or an invalid column.
            if ((field == null) || (gridCount < 0))
            {
                return null;
            }

            // Names are compared exactly, and each branch matches a different name, so at most one
            // builder runs. For example, meal_opt_in__v at column 2 gives a disabled CheckBox with
            // Grid.Column set to 2.
            string fieldStr = field.GetFieldName();
            if (fieldStr == "signature_datetime__v")
            {
                return AttendeeRelatedListSignatureHelper.DisplaySignatureDateTimeCtrl(field, gridCount);
            }

            if (fieldStr == AttendeeRelatedListSignatureHelper.AttendeeRLSignatureCtrlName)
            {
                return AttendeeRelatedListSignatureHelper.SignatureInputCtrl(field, gridCount);
            }

            if (fieldStr == "event_attendee_status__v")
            {
                return AttendeeRelatedListSignatureHelper.DisplayStatusCtrl(field, gridCount);
            }

            if (fieldStr == "meal_opt_in__v")
            {
                return AttendeeRelatedListSignatureHelper.DisplayMealOptInCtrl(field, gridCount);
            }

            if (fieldStr == "signee__v")
            {
                return AttendeeRelatedListSignatureHelper.DisplaySigneeCtrl(field, gridCount);
            }

            // Any other name ends up here, ordinary layout fields included.
            return null;
        }

    }
}
