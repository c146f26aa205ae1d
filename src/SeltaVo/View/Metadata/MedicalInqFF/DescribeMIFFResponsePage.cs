/*
 * Builds the layout description for a medical inquiry fulfillment response page: the page creates
 * one DescribeMIFFResponseSection per layout section, and that section decides how each field is
 * configured. Most fields get the base configuration. Four reference and completion fields are
 * forced read-only, the delivery method gets its own field config type, and the assign-to-user
 * control is rebuilt from a field definition looked up in metadata.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.MedicalInqFF;
using SeltaVo.View.Metadata.MedicalInqFFResponse;

namespace SeltaVo.View.Metadata.MedicalInqFF
{
    internal class DescribeMIFFResponsePage : DescribePageConfigBase
    {
        public DescribeMIFFResponsePage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode)
        {
        }
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeMIFFResponseSection(this, section);
        }
    }


    internal class DescribeMIFFResponseSection : DescribeSectionConfig
    {
        /// <summary>
        /// Names of the two layout controls this section treats as app control fields; exposed
        /// through ValidAppControlFields and handled by matching cases in
        /// CreateDescribeFieldConfig.
        /// </summary>
        private readonly HashSet<string> _validAppControlFields = new HashSet<string>() { "mifr_assign_to_user_field_control__v", "mifr_delivery_method__v" };
        public DescribeMIFFResponseSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : base(parentPage, section)
        {
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new MIFFResponseSection(tortenexPage, this);
        }
        internal override SeltaVo.View.Metadata.DescribeFieldConfig? CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            var descField = base.CreateDescribeFieldConfig(field, item, section);
            switch (field.Name)
            {
                case "interaction__v":
                case "medical_inquiry_fulfillment__v":
                case "completed_by__v":
                case "completed_datetime__v":
                    descField.ReadOnly = true;
                    break;
                case "mifr_delivery_method__v":
                    // The base config built above is dropped here so that
                    // DescribeMIFFResponseField can supply the delivery method's own page field.
                    return new DescribeMIFFResponseField(field, item, section);
                case "mifr_assign_to_user_field_control__v":
                    // The control has no definition of its own, so it is shown using the
                    // assign_to_user__v field of the response object. When metadata has no such
                    // field, null is returned and the control gets no config.
                    var userField = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>().GetFieldDefn("medical_inquiry_fulfillment_response__v", "assign_to_user__v", true);
                    if(userField == null)
                    {
                        return null;
                    }
                    Field newField = userField.Clone();
                    return base.CreateDescribeFieldConfig(newField, item, section);
            }
            return descField;
        }
        internal override HashSet<string> ValidAppControlFields { get { return _validAppControlFields; } }
    }
}
