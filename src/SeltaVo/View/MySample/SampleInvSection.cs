/*
 * Builds page fields for a sample inventory section, making the no-sample-lots field read-only
 * whenever the sample lot repository returns at least one lot; every other field is created
 * unchanged by the base section.
 */
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.MySample;

namespace SeltaVo.View.MySample
{
    class SampleInvSection : TortenexSection
    {
        public SampleInvSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            if (descrField.DefnField.Name == "no_sample_lots__v")
            {
                var pgField = base.CreateTortenexPageField(descrField);

                int lotCount = RepoSampleLots.GetSampleLots().Count;
                // A lot count of zero leaves the field's editability exactly as the base section
                // set it.
                if (lotCount > 0)
                    pgField.VMField.ReadOnly = true;

                return pgField;
            }

            return base.CreateTortenexPageField(descrField);
        }
    }
}
