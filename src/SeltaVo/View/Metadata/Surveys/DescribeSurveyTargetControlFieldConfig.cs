/*
 * A field configuration for app-control items on survey target layouts that decides, once at
 * construction, how the control renders. The field name is parsed to SurveyTargetControlFieldType.
 * Only address__v yields SurveyTargetAddressPageField; every other value falls back to the base
 * page field.
 */
using System;
using Metadata;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.View.Surveys;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata.Surveys
{
    public sealed class DescribeSurveyTargetControlFieldConfig : DescribeControlFieldConfig
    {
        /// <summary>
        /// Set in the field constructor; the parameterless constructor leaves the enum's default
        /// value.
        /// </summary>
        private readonly SurveyTargetControlFieldType _surveyTargetControlFieldType;

        public DescribeSurveyTargetControlFieldConfig()
        {

        }

        public DescribeSurveyTargetControlFieldConfig(VaultObject.Field field, DescribeLayoutItem item, DescribeSectionConfig section)
            : base(field, item, section)
        {
            // A name that does not parse to the enum gives None, which uses the base field.
            _surveyTargetControlFieldType = Enum.TryParse(field.Name, out SurveyTargetControlFieldType controlFieldType) ? controlFieldType : SurveyTargetControlFieldType.None;
        }

        public override TortenexPageField CreateTortenexPageField()
        {
            TortenexPageField result;

            if (_surveyTargetControlFieldType == SurveyTargetControlFieldType.address__v)
            {
                result = new SurveyTargetAddressPageField(this);
            }
            else
            {
                result = base.CreateTortenexPageField();
            }

            return result;
        }
    }
}
