/*
 * Field config for medical inquiry control fields. The constructor resolves the field name to a
 * MedicalInquiryControlFieldType once, and CreateTortenexPageField uses that value: the disclaimer
 * control gets an MIDisclaimerPageField, while every other control uses the base page field.
 */
using System;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.MedicalInquiry;

namespace SeltaVo.View.Metadata.MedicalInquiry
{
    internal sealed class DescribeMedicalInquiryControlFieldConfig : DescribeControlFieldConfig
    {
        /// <summary>
        /// Set only by the three-argument constructor; the parameterless constructor leaves it at
        /// the enum's default value.
        /// </summary>
        private readonly MedicalInquiryControlFieldType _medicalInquiryControlFieldType;
        public DescribeMedicalInquiryControlFieldConfig() { }
        public DescribeMedicalInquiryControlFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : base(field, item, section)
        {
            // Field names that are not members of the enum fall back to None, so they get the
            // base page field.
            _medicalInquiryControlFieldType = Enum.TryParse(field.Name, out MedicalInquiryControlFieldType type) ? type : MedicalInquiryControlFieldType.None;
        }
        public override TortenexPageField CreateTortenexPageField()
        {
            TortenexPageField field;
            if (_medicalInquiryControlFieldType == MedicalInquiryControlFieldType.disclaimer_field_control__v)
            {
                field = new MIDisclaimerPageField(this);
            }
            else
            {
                field = base.CreateTortenexPageField();
            }
            return field;
        }
    }
}
