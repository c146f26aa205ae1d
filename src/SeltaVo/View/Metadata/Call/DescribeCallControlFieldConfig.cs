/*
 * Specialises a call field's layout config by matching the field name against
 * CallControlFieldType. Four status fields become read-only and are rebound to another property
 * path. Several names get their own page field class or value converter. Every other name, and any
 * name that does not parse, falls back to the base behaviour.
 */
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Call;
using SeltaVo.View.Converter;

namespace SeltaVo.View.Metadata.Call
{
    internal sealed class DescribeCallControlFieldConfig : DescribeControlFieldConfig
    {
        /// <summary>
        /// Set once from the field name, and None when the name is not an enum member. The
        /// parameterless constructor leaves it at the enum's default value and runs no setup.
        /// </summary>
        private readonly CallControlFieldType _callControlFieldType;

        public DescribeCallControlFieldConfig()
        {
        }

        public DescribeCallControlFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
            : base(field, item, section)
        {
            // Enum.TryParse without ignoreCase is case-sensitive, so the field name must match a
            // member name exactly.
            _callControlFieldType = System.Enum.TryParse(field.Name, out CallControlFieldType controlFieldType)
                ? controlFieldType
                : CallControlFieldType.None;
            InitFieldConfig(_callControlFieldType);
        }

        /// <summary>
        /// Only the four status types change anything: they become read-only and bind to a property
        /// path other than the field's own. The sample, CDS and DEA ones bind under CallAddress,
        /// and the distributor one binds to StateDistributorStatus.
        /// </summary>
        private void InitFieldConfig(CallControlFieldType callControlFieldType)
        {
            switch (callControlFieldType)
            {
                case CallControlFieldType.account_sample_status__v:
                    ReadOnly = true;
                    DescribeField.BindProperty = "CallAddress.sample_status__v";
                    break;
                case CallControlFieldType.address_cds_status__v:
                    ReadOnly = true;
                    DescribeField.BindProperty = "CallAddress.cds_status__v";
                    break;
                case CallControlFieldType.address_dea_status__v:
                    ReadOnly = true;
                    DescribeField.BindProperty = "CallAddress.dea_status__v";
                    break;
                case CallControlFieldType.address_state_distr_status__v:
                    ReadOnly = true;
                    DescribeField.BindProperty = "StateDistributorStatus";
                    break;
            }
        }

        /// <summary>
        /// Picks a dedicated page field class for seven known types; None and any other type use
        /// the base field.
        /// </summary>
        public override TortenexPageField CreateTortenexPageField()
        {
            TortenexPageField field;
            switch (_callControlFieldType)
            {
                case CallControlFieldType.call_conflict_status__v:
                    field = new CallConflictStatusPageField(this);
                    break;
                case CallControlFieldType.business_account__v:
                    field = new CallLocationPageField(this);
                    break;
                case CallControlFieldType.state_distributor_address__v:
                    field = new CallStateDistributorAddressPageField(this);
                    break;
                case CallControlFieldType.address_state_distr_status__v:
                    field = new CallStateDistributorStatusPageField(this);
                    break;
                case CallControlFieldType.account_sample_status__v:
                    field = new CallSampleStatusPageField(this);
                    break;
                case CallControlFieldType.address_dea_status__v:
                    field = new CallDEAStatusPageField(this);
                    break;
                case CallControlFieldType.address_cds_status__v:
                    field = new CallCdsStatusPageField(this);
                    break;
                default:
                    field = base.CreateTortenexPageField();
                    break;
            }

            return field;
        }

        /// <summary>
        /// The sample, DEA and CDS status fields share one status converter, and the state
        /// distributor status uses a boolean one, matching the read-only bindings set in
        /// InitFieldConfig. All other types keep the base converter.
        /// </summary>
        internal override IValueConverter GetBindingConverter()
        {
            IValueConverter converter;
            switch (_callControlFieldType)
            {
                case CallControlFieldType.account_sample_status__v:
                    converter = new SampleStatusToStatusStateConverter();
                    break;
                case CallControlFieldType.address_dea_status__v:
                    converter = new SampleStatusToStatusStateConverter();
                    break;
                case CallControlFieldType.address_cds_status__v:
                    converter = new SampleStatusToStatusStateConverter();
                    break;
                case CallControlFieldType.address_state_distr_status__v:
                    converter = new BooleanToStatusStateConverter();
                    break;
                default:
                    converter = base.GetBindingConverter();
                    break;
            }

            return converter;
        }
    }
}
